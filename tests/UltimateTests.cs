/*
 * Casts the two-part special. The first dash passes through monsters and swaps the special to a
 * second cast. The second cast deals damage scaled by the target's missing health and leaves the
 * special empty until its cooldown.
 */
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

public class UltimateTests
{
    [Fact]
    public void TheFirstDashHitsEachMonsterOnceAndOpensTheSecondCast()
    {
        var host = new Host();
        var monsters = new[] { host.SpawnMonster(0, 8), host.SpawnMonster(0, 14) }.Select(m => m.GetComponent<HealthComponent>()).ToArray();
        host.Press("special");
        // The invincibility buff is on at the press itself, before any step runs.
        Assert.True(host.Akali.GetComponent<CharacterBody>().HasBuff(BuffIndex.HiddenInvincibility));
        PlayerLoop.Run(1.2f);

        // 0.85 × 35 = 29.75; precision 0 rounds both sides to whole numbers, so the dash must end
        // near z 30.
        Assert.Equal(0.85f * 35f, host.Akali.transform.position.z, 0);
        Assert.All(monsters, m => Assert.Equal(480f - 5 * 12f, m.health));
        Assert.Equal(new[] { "CastR1", "CastR1Hit" }, host.Animator.triggers.Take(2));
        // Two monsters are hit, yet the dash-hit sound is posted once.
        Assert.Equal(1, AkSoundEngine.posted.Count(p => p.Key == Akali.Sounds.AkaliDash1Hit));
        Assert.Same(Akali.Akali.Ultimate2Def, host.Special.skillDef);
        Assert.Equal(1, host.Special.stock);

        PlayerLoop.Run(10f);
        Assert.Equal("Perfect Execution", host.Special.skillDef.skillNameToken);
    }

    [Fact]
    public void TheSecondCastScalesWithMissingHealthAndEmptiesTheSpecial()
    {
        var host = new Host();
        var monster = host.SpawnMonster(0, 8).GetComponent<HealthComponent>();
        host.Press("special");
        PlayerLoop.Run(1.2f);
        // After the dash the monster at z 8 is behind her, so she aims backward.
        host.Input.aimDirection = -Vector3.forward;
        host.Press("special");
        PlayerLoop.Run(1.2f);

        Assert.Equal(new[] { "CastR2" }, host.Animator.triggers.Where(t => t == "CastR2"));
        Assert.Contains(PlayerLoop.LiveObjects, g => g.name == "KDAGraffitiTrail(Clone)" && g.transform.parent == null);
        // After the first dash the monster has 420 of 480 health, so wounded = 0.875 and Lerp(3,
        // 1, 0.875) = 1.25. The second cast therefore takes 5 × 12 × 1.25 = 75, leaving 345.
        var wounded = 420f / 480f;
        Assert.Equal(420f - 5 * 12f * Mathf.Lerp(3f, 1f, wounded), monster.health, 3);
        Assert.Equal("Perfect Execution", host.Special.skillDef.skillNameToken);
        Assert.Equal(0, host.Special.stock);
        // The stock is still 0 after 8 s and back to 1 by 10 s.
        PlayerLoop.Run(8f);
        Assert.Equal(0, host.Special.stock);
        PlayerLoop.Run(2f);
        Assert.Equal(1, host.Special.stock);
    }
}
