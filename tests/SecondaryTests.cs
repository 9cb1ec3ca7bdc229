/*
 * Casts the secondary with and without monsters in reach and checks damage, ring placement,
 * charges, knives and triggers.
 */
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

public class SecondaryTests
{
    private static GameObject Ring() => PlayerLoop.LiveObjects.SingleOrDefault(g => g.name == "PassiveCircle(Clone)");

    [Fact]
    public void FivePointStrikeHitsEachMonsterOnceAndPlacesTheRingAtTheNearestHit()
    {
        var host = new Host();
        var near = host.SpawnMonster(0, 6).GetComponent<HealthComponent>();
        var far = host.SpawnMonster(2, 9).GetComponent<HealthComponent>();
        host.Press("secondary");
        PlayerLoop.Run(1f);

        Assert.Equal(480f - 3 * 12f, near.health);
        Assert.Equal(480f - 3 * 12f, far.health);
        // The ring lands at (0, 1, 5), one unit short of the nearer monster at z 6, not by the one
        // at (2, 9).
        Assert.Equal(new Vector3(0, 1, 5), Ring().transform.position);
        Assert.Equal(2, host.Akali.GetComponent<SkillLocator>().secondary.stock);
        // Five knives exist after 1 s, and none remain after 3 s more.
        Assert.Equal(5, PlayerLoop.LiveObjects.Count(g => g.name == "KnifePrefab(Clone)"));
        PlayerLoop.Run(3f);
        Assert.DoesNotContain(PlayerLoop.LiveObjects, g => g.name == "KnifePrefab(Clone)");
    }

    [Fact]
    public void ACastThatHitsNothingPlacesNoRingAndAPressDuringACastDoesNothing()
    {
        var host = new Host();
        host.Press("secondary");
        host.Press("secondary");
        // Two presses before any step leave the same 2 charges as one press in the first test, so
        // the press made during the cast spends nothing.
        Assert.Equal(2, host.Akali.GetComponent<SkillLocator>().secondary.stock);
        PlayerLoop.Run(1f);
        Assert.Null(Ring());
        Assert.Equal(new[] { "CastQ" }, host.Animator.triggers);
    }
}
