// Stand-in for the game's skills (namespaces RoR2 and RoR2.Skills). Not the game: skill defs and
// families, and skills with stocks that recharge, overrides, and activation through a state machine.
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName, skillName, skillNameToken, skillDescriptionToken;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        /// <summary>
        /// GenericSkill in this stub reads none of these flags, so they change nothing here; in the
        /// game they decide, for example, whether the cooldown waits for the skill to end and
        /// whether sprinting stops.
        /// </summary>
        public bool beginSkillCooldownOnSkillEnd, isCombatSkill, cancelSprintingOnActivation = true, canceledFromSprinting, mustKeyPress;
        public InterruptPriority interruptPriority;
        public Sprite icon;
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => variants[defaultVariantIndex].skillDef;

        public struct Variant
        {
            public SkillDef skillDef;
            public string unlockableName;
            public ViewablesCatalog.Node viewableNode;
        }
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;

            /// <summary>
            /// The parent argument is ignored here and the node is not added under it, unlike the
            /// game, where a node given a parent becomes one of that parent's children.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Contextual, Replacement }

        private SkillFamily _skillFamily;
        private List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();
        private SkillDef stockedDef;
        private float rechargeTimer;
        public int stock;

        public SkillFamily skillFamily { get => _skillFamily; internal set => _skillFamily = value; }

        // The highest override, the last set first among equals; else the family's default.
        public SkillDef skillDef => overrides.Count > 0
            ? overrides.OrderByDescending(o => o.priority).First().def
            : _skillFamily ? _skillFamily.defaultSkillDef : null;

        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;

        private void Awake() => FillIfChanged();

        // A change of skill def fills the stock of the new def.
        private void FillIfChanged()
        {
            if (skillDef == stockedDef) return;
            stockedDef = skillDef;
            stock = maxStock;
            rechargeTimer = 0f;
        }

        private void FixedUpdate()
        {
            if (stock >= maxStock)
            {
                rechargeTimer = 0f;
                return;
            }
            rechargeTimer += Time.fixedDeltaTime;
            if (rechargeTimer < skillDef.baseRechargeInterval - 1e-4f) return;
            rechargeTimer = 0f;
            stock = System.Math.Min(stock + skillDef.rechargeStock, maxStock);
        }

        public bool ExecuteIfReady()
        {
            var def = skillDef;
            if (!def || stock < def.requiredStock) return false;
            var machine = GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == def.activationStateMachineName);
            if (!machine || !machine.CanInterruptState(def.interruptPriority)) return false;
            machine.SetNextState(EntityStateCatalog.InstantiateState(def.activationState));
            stock -= def.stockToConsume;
            return true;
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Insert(0, (source, skillDef, priority));
            FillIfChanged();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.Remove((source, skillDef, priority));
            FillIfChanged();
        }

        public void RemoveAllStocks() => stock = 0;
    }
}
