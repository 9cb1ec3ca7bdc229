/*
 * Steps a freshly built Akali forward and then stops her, checking the swapped model and hidden
 * Commando renderers, the crosshair and item display rules, and the walk bool and position.
 */
using System.Linq;
using Example;
using RoR2;
using UnityEngine;
using Xunit;

public class SpawnTests
{
    [Fact]
    public void SpawningSwapsTheModelAndWalksOnTheMoveInput()
    {
        var host = new Host();
        host.Input.moveVector = Vector3.forward;
        PlayerLoop.Run(0.5f);

        var hidden = host.Akali.GetComponentsInChildren<Renderer>(true).Where(r => !r.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "CommandoBodyMesh", "CommandoBodyGun" }, hidden.Select(r => r.name));
        Assert.Equal("Akali_Obj(Clone)", host.Animator.name);
        Assert.Equal("mdlCommandoBody", host.Animator.transform.parent.name);
        Assert.Equal("SimpleDotCrosshair", host.Akali.GetComponent<CharacterBody>().crosshairPrefab.name);
        Assert.Null(host.Akali.GetComponentInChildren<CharacterModel>().itemDisplayRuleSet);
        // 3.5 is 0.5 s at the move speed of 7 that PassiveTests reads; after the input stops it
        // stays at 3.5.
        Assert.Equal(3.5f, host.Akali.transform.position.z, 3);
        Assert.True(host.Animator.bools["isWalking"]);

        host.Input.moveVector = Vector3.zero;
        PlayerLoop.Run(0.5f);
        Assert.False(host.Animator.bools["isWalking"]);
        Assert.Equal(3.5f, host.Akali.transform.position.z, 3);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
