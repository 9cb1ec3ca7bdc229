// Stand-in for the game's own prefabs (namespace RoR2), built in code: the commando body and
// display, the crosshair, and one monster body, all in Resources before any plug-in loads.
using EntityStates;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Game
    {
        public const string CommandoBody = "prefabs/characterbodies/commandobody";
        public const string MonsterBody = "prefabs/characterbodies/lemurianbody";

        // Builds the game's prefabs once and returns the game's own content pack.
        public static ContentPack Load()
        {
            var crosshair = new GameObject("SimpleDotCrosshair", false);
            Resources.prefabs["prefabs/crosshair/simpledotcrosshair"] = crosshair;
            var commando = Body("CommandoBody", 110f, 12f);
            commando.GetComponent<CharacterBody>().crosshairPrefab = new GameObject("StandardCrosshair", false);
            Resources.prefabs[CommandoBody] = commando;
            Resources.prefabs[MonsterBody] = Body("LemurianBody", 480f, 11f);

            var display = new GameObject("CommandoDisplay", false);
            var displayModel = display.AddChild("mdlCommandoDualies");
            displayModel.AddChild("CommandoMesh").AddComponent<SkinnedMeshRenderer>();
            displayModel.AddChild("CommandoGuns").AddComponent<MeshRenderer>();
            Resources.prefabs["prefabs/characterdisplays/commandodisplay"] = display;

            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.cachedName = "Commando";
            survivor.bodyPrefab = commando;
            survivor.displayPrefab = display;
            // The pack holds one survivor and two bodies, unlike the game's own content, which has
            // many of each.
            return new ContentPack { survivorDefs = new[] { survivor }, bodyPrefabs = new[] { commando, (GameObject)Resources.prefabs[MonsterBody] } };
        }

        private static GameObject Body(string name, float maxHealth, float damage)
        {
            var root = new GameObject(name, false);
            root.AddComponent<NetworkIdentity>();
            var body = root.AddComponent<CharacterBody>();
            body.baseMaxHealth = maxHealth;
            body.baseDamage = damage;
            var direction = root.AddComponent<CharacterDirection>();
            root.AddComponent<CharacterMotor>();
            root.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            root.AddComponent<InputBankTest>();
            root.AddComponent<TeamComponent>();
            var health = root.AddComponent<HealthComponent>();
            var locator = root.AddComponent<SkillLocator>();
            // Each of the four slots gets a one-variant family whose def only enters Idle on the
            // Weapon machine, unlike the game's commando, whose four skills each enter their own
            // state.
            locator.primary = Skill(root, "Primary");
            locator.secondary = Skill(root, "Secondary");
            locator.utility = Skill(root, "Utility");
            locator.special = Skill(root, "Special");
            Machine(root, "Body", typeof(GenericCharacterMain));
            Machine(root, "Weapon", typeof(Idle));

            var model = root.AddChild("mdl" + name);
            direction.modelAnimator = model.AddComponent<Animator>();
            direction.modelAnimator.runtimeAnimatorController = new RuntimeAnimatorController();
            model.AddComponent<CharacterModel>().itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            var group = model.AddComponent<HurtBoxGroup>();
            model.AddChild(name + "Mesh").AddComponent<SkinnedMeshRenderer>();
            model.AddChild(name + "Gun").AddComponent<MeshRenderer>();
            var hurtBoxObject = model.AddChild("HurtBox");
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBoxObject.AddComponent<SphereCollider>().radius = 1f;
            var hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            return root;
        }

        private static GenericSkill Skill(GameObject root, string slot)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.skillName = def.skillNameToken = slot;
            def.activationState = new SerializableEntityStateType(typeof(Idle));
            def.activationStateMachineName = "Weapon";
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = def } };
            var skill = root.AddComponent<GenericSkill>();
            skill.skillFamily = family;
            return skill;
        }

        private static void Machine(GameObject root, string name, System.Type mainState)
        {
            var machine = root.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.mainStateType = new SerializableEntityStateType(mainState);
        }
    }
}
