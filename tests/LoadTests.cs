/*
 * Builds a Host and checks the content that ends up registered. That covers the survivor named
 * Akali with its body prefab's skill names in slot order, passive, base health, armour and main
 * state type, its display prefab's renderers, and the plugin's RPC action fields. Parallel runs
 * are turned off for the assembly because the stubbed player loop and recording lists are static,
 * so every test shares them.
 */
using System.Linq;
using Example;
using MiniRpcLib.Action;
using RoR2;
using UnityEngine;
using Xunit;
using Plugin = Akali.Akali;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoadTests
{
    [Fact]
    public void LoadingThePluginAddsAkaliToTheGameContent()
    {
        new Host();
        var survivor = ContentManager.survivorDefs.Single(s => s.cachedName == "Akali");
        var body = survivor.bodyPrefab;
        Assert.Equal("akaliBody", body.name);
        var locator = body.GetComponent<SkillLocator>();
        Assert.Equal(new[] { "Basic Attack", "Five Point Strike", "Twilight Shroud", "Perfect Execution" },
            new[] { locator.primary, locator.secondary, locator.utility, locator.special }.Select(s => s.skillDef.skillNameToken));
        Assert.True(locator.passiveSkill.enabled);
        Assert.Equal("Assassin's Mark", locator.passiveSkill.skillNameToken);
        Assert.Equal(145f, body.GetComponent<CharacterBody>().baseMaxHealth);
        Assert.Equal(18f, body.GetComponent<CharacterBody>().baseArmor);
        Assert.Equal(typeof(EntityStates.Akali.Akali), body.GetComponent<EntityStateMachine>().mainStateType.stateType);

        Assert.Equal("akaliDisplay", survivor.displayPrefab.name);
        var shown = survivor.displayPrefab.GetComponentsInChildren<Renderer>();
        Assert.Equal("akali_display", Assert.Single(shown).name);
        // With true, inactive renderers count too: three in all, against the single one found
        // above, so two of them sit on inactive objects.
        Assert.Equal(3, survivor.displayPrefab.GetComponentsInChildren<Renderer>(true).Length);

        var actions = typeof(Plugin).GetFields().Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(IRpcAction<>));
        Assert.Equal(10, actions.Count(f => f.GetValue(null) != null));
    }
}
