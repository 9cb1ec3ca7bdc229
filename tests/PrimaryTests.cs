/*
 * Drives the basic attack against one monster 4 units ahead and one 6 behind, checking the swing
 * triggers, damage, hit records and hit sounds. Also checks that pressing primary relays the
 * attackSpeed float to another user's client.
 */
using System.Linq;
using Example;
using MiniRpcLib;
using RoR2;
using UnityEngine;
using Xunit;
using Plugin = Akali.Akali;

public class PrimaryTests
{
    [Fact]
    public void BasicAttackAlternatesSwingsAndHitsOnlyTheEnemyAhead()
    {
        var host = new Host();
        var ahead = host.SpawnMonster(0, 4).GetComponent<HealthComponent>();
        var behind = host.SpawnMonster(0, -6).GetComponent<HealthComponent>();
        host.Press("primary");
        PlayerLoop.Run(0.5f);
        host.Press("primary");
        PlayerLoop.Run(0.5f);

        Assert.Equal(new[] { "attack_1", "attack_2" }, host.Animator.triggers);
        // Each of the two swings takes 4 × 12 = 48 from the monster ahead, 96 in all, and
        // enemiesHit lists it once per swing. The monster behind and Akali's own 145 health are
        // untouched.
        Assert.Equal(480f - 2 * 4 * 12f, ahead.health);
        Assert.Equal(480f, behind.health);
        Assert.Equal(2, GlobalEventManager.instance.enemiesHit.Count(g => g == ahead.gameObject));
        Assert.Equal(145f, host.Akali.GetComponent<HealthComponent>().health);
        Assert.Equal(2, AkSoundEngine.posted.Count(p => p.Key == Akali.Sounds.AkaliAttackHit));
    }

    [Fact]
    public void AttackSpeedReachesAnotherUsersClient()
    {
        var host = new Host();
        var remote = host.AddUser();
        host.Press("primary");

        // No step runs after the press, so the relay is sent during the press itself.
        var relayed = MiniRpc.Delivered.Where(d => d.target == Target.Client && d.user == remote)
            .Select(d => d.message).OfType<Plugin.ClientAnimatorFloatContainer>().Single(m => m.animName == "attackSpeed");
        Assert.Same(host.Akali, relayed.characterDirection);
        Assert.Equal(1f, relayed.animFloat);
    }
}
