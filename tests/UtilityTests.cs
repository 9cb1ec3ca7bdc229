/*
 * Drives one scripted run of Akali's utility skill through Host and PlayerLoop.Run, checking
 * buffs, renderer materials, the stealth vignette and sound at set elapsed times. The phases
 * depend on each other in order, since elapsed time and Akali's position carry over from one to
 * the next.
 */
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void TheSmokeRingCloaksAkaliOnlyInItsBand()
    {
        var host = new Host();
        host.Press("utility");
        var body = host.Akali.GetComponent<CharacterBody>();
        var renderer = host.Animator.GetComponentInChildren<SkinnedMeshRenderer>();
        var vignette = PlayerLoop.LiveObjects.Single(g => g.name == "StealthCanvas(Clone)").GetComponentInChildren<Image>();
        PlayerLoop.Run(0.5f);

        Assert.Equal(new Vector3(0, 2, 0), PlayerLoop.LiveObjects.Single(g => g.name == "SmokeScreen(Clone)").transform.position);
        Assert.True(body.HasBuff(BuffIndex.Cloak) && body.HasBuff(BuffIndex.CloakSpeed));
        // The expected list keeps the null slot as null, while the other slots switch to their
        // stealth materials.
        Assert.Equal(new[] { "AkaliBodyMatStealth", "AkaliScytheMatStealth", "AkaliBodyMatStealth", null, "AkaliScytheMatStealth" },
            renderer.materials.Select(m => m?.name));
        Assert.Equal(0.5f, vignette.color.a, 3);

        PlayerLoop.Run(2f);
        Assert.False(body.HasBuff(BuffIndex.Cloak) || body.HasBuff(BuffIndex.CloakSpeed));
        Assert.Equal("AkaliBodyMat", renderer.materials[0].name);
        Assert.Equal(0f, vignette.color.a, 3);
        Assert.Contains(host.Animator.gameObject, AkSoundEngine.stopped);

        // At (6,1,0), about six units from the smoke at (0,2,0), Akali is expected to be cloaked
        // again.
        host.Akali.transform.position = new Vector3(6, 1, 0);
        PlayerLoop.Run(0.5f);
        Assert.True(body.HasBuff(BuffIndex.Cloak));
        PlayerLoop.Run(6f);
        Assert.Empty(body.activeBuffs);
        Assert.Equal("AkaliBodyMat", renderer.materials[0].name);
    }
}
