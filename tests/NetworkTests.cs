/*
 * Invokes the plugin's network actions directly, with null as the second argument, and checks the
 * result on the host's objects and in the entries of MiniRpc.Delivered, compared by target, user
 * and message. Covers a buff that runs out, an effect spawned per user, an animator trigger relay,
 * and a walk relayed for a second local player.
 */
using System.Linq;
using Example;
using MiniRpcLib;
using RoR2;
using UnityEngine;
using Xunit;
using Plugin = Akali.Akali;

public class NetworkTests
{
    [Fact]
    public void AGivenBuffArrivesByNameAndRunsOut()
    {
        var host = new Host();
        var body = host.Akali.GetComponent<CharacterBody>();
        Plugin.NetRequestGiveBuff.Invoke(new Plugin.ServerBuffContainer(BuffIndex.Cloak, 2f, body), null);
        // The buff was given for 2 s, so it is still there after 1 s and gone after 2.5 s in all.
        PlayerLoop.Run(1f);
        Assert.True(body.HasBuff(BuffIndex.Cloak));
        PlayerLoop.Run(1.5f);
        Assert.False(body.HasBuff(BuffIndex.Cloak));
    }

    [Fact]
    public void AnEffectPlaysOnEveryUsersClientThenStopsAndGoes()
    {
        var host = new Host();
        host.AddUser();
        Plugin.NetServerRequestSpawnFx.Invoke(new Plugin.ClientFxContainer("SmokeBurstFx", 0.5f, 2f, new Vector3(1, 0, 2), Quaternion.identity), null);
        Plugin.NetServerRequestSpawnFx.Invoke(new Plugin.ClientFxContainer("NoSuchFx", 0.5f, 2f, Vector3.zero, Quaternion.identity), null);

        // With one user added, there is one clone per user's client; the unknown effect name
        // spawns nothing and, by the last assertion, raises no exception.
        var effects = PlayerLoop.LiveObjects.Where(g => g.name == "SmokeBurstFx(Clone)").ToArray();
        Assert.Equal(2, effects.Length);
        Assert.All(effects, e => Assert.Equal(new Vector3(1, 0, 2), e.transform.position));
        // After 0.6 s the particles have stopped and after 2.1 s in all the clones are destroyed,
        // matching the 0.5 and 2 passed in the container. Assert.False(e) uses Unity's rule that a
        // destroyed object compares false.
        PlayerLoop.Run(0.6f);
        Assert.All(effects, e => Assert.False(e.GetComponentInChildren<ParticleSystem>().isPlaying));
        PlayerLoop.Run(1.5f);
        Assert.All(effects, e => Assert.False(e));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void AnAnimatorRelayReachesTheOtherUserButNotTheSender()
    {
        var host = new Host();
        var remote = host.AddUser();
        // One step lets the new behaviours run Start, and clearing the record afterwards leaves
        // only what the relay itself sends.
        PlayerLoop.Step();
        MiniRpc.Delivered.Clear();
        Plugin.NetServerRequestAnimTrigger.Invoke(new Plugin.ClientAnimatorTriggerContainer { characterDirection = host.Akali, animName = "wave" }, null);

        Assert.Equal(new[] { remote }, MiniRpc.Delivered.Where(d => d.target == Target.Client).Select(d => d.user));
        Assert.Equal(new[] { "wave" }, host.Animator.triggers);
    }

    [Fact]
    public void ASecondLocalPlayersWalkIsRelayedAsHersToTheFirstPlayer()
    {
        var host = new Host();
        var first = NetworkUser.readOnlyInstancesList.Single(u => u.isLocalPlayer);
        var second = host.AddUser();
        // The added user becomes a second local player and takes the body from the first one. Her
        // walk bool must then go to the server as sent by the second user and come back to the
        // first user's client.
        second.isLocalPlayer = true;
        second.currentBody = first.currentBody;
        first.currentBody = null;
        host.Input.moveVector = Vector3.forward;
        PlayerLoop.Run(0.1f);

        var walking = MiniRpc.Delivered.Where(d => d.message is Plugin.ClientAnimatorBoolContainer b && b.animName == "isWalking");
        Assert.Equal(new[] { second }, walking.Where(d => d.target == Target.Server).Select(d => d.user).Distinct());
        Assert.Equal(new[] { first }, walking.Where(d => d.target == Target.Client).Select(d => d.user).Distinct());
    }
}
