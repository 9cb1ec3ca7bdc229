/*
 * Plays out the passive around the ring that the secondary leaves. Leaving the ring raises move
 * speed and charges the next basic attack. A ring that is never left expires with no passive, and
 * while it stands a second press places no second ring.
 */
using System.Linq;
using Akali;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

public class PassiveTests
{
    private static bool RingStands() => PlayerLoop.LiveObjects.Any(g => g.name == "PassiveCircle(Clone)");

    [Fact]
    public void LeavingTheRingChargesTheNextBasicAttackToTenTimes()
    {
        var host = new Host();
        var monster = host.SpawnMonster(0, 6).GetComponent<HealthComponent>();
        var passive = host.Akali.GetComponent<AkaliPassiveHandler>();
        var body = host.Akali.GetComponent<CharacterBody>();
        host.Press("secondary");
        PlayerLoop.Run(1f);
        Assert.True(RingStands());
        Assert.False(passive.IsInPassive);

        // z −6 is 11 units from the ring, which SecondaryTests finds at (0, 1, 5) for a monster at
        // (0, 6).
        host.Akali.transform.position = new Vector3(0, 1, -6);
        PlayerLoop.Run(0.3f);
        Assert.True(passive.IsInPassive);
        Assert.True(host.Animator.bools["isPassive"]);
        Assert.Contains("beginPassive", host.Animator.triggers);
        Assert.True(body.moveSpeed > 7f * 1.2f);
        // 0.9 s later the ring is gone and speed is back to the plain 7.
        PlayerLoop.Run(0.9f);
        Assert.False(RingStands());
        Assert.Equal(7f, body.moveSpeed);

        host.Akali.transform.position = new Vector3(0, 1, 3);
        var before = monster.health;
        host.Press("primary");
        PlayerLoop.Run(0.5f);
        // 10 × 12 = 120, against 4 × 12 = 48 for a plain swing in PrimaryTests, and the charge is
        // spent by this hit.
        Assert.Equal(before - 10 * 12f, monster.health);
        Assert.Equal("attack_1_passive", host.Animator.triggers.Last());
        Assert.False(passive.IsInPassive);
    }

    [Fact]
    public void ARingThatIsNotLeftExpiresWithNoPassiveAndBlocksASecondRing()
    {
        var host = new Host();
        host.SpawnMonster(0, 6);
        host.Press("secondary");
        PlayerLoop.Run(1.1f);
        // This press comes at 1.1 s, while the first ring still stands; 1 s later only one ring
        // exists.
        host.Press("secondary");
        PlayerLoop.Run(1f);
        Assert.Single(PlayerLoop.LiveObjects, g => g.name == "PassiveCircle(Clone)");
        PlayerLoop.Run(3f);
        Assert.False(RingStands());
        Assert.False(host.Akali.GetComponent<AkaliPassiveHandler>().IsInPassive);
    }
}
