// Stand-in for the game's character body parts (namespace RoR2). Not the game: stats, buffs,
// health, hurt boxes, teams, movement and input, with only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral, Player, Monster }

    public enum BuffIndex { None = -1, Cloak, CloakSpeed, HiddenInvincibility }

    public static class BuffCatalog
    {
        public static BuffIndex FindBuffIndex(string buffName) =>
            Enum.TryParse(buffName, out BuffIndex index) ? index : BuffIndex.None;
    }

    public class CharacterBody : NetworkBehaviour
    {
        public float baseMoveSpeed = 7f, baseDamage = 12f, baseAttackSpeed = 1f, baseCrit, baseMaxHealth = 110f, levelMaxHealth;
        public float baseRegen, levelRegen, baseArmor, baseJumpPower;
        public int baseJumpCount = 1;
        public bool isSprinting;
        public GameObject crosshairPrefab, preferredPodPrefab;
        public Texture portraitIcon;
        private Dictionary<BuffIndex, int> buffCounts = new Dictionary<BuffIndex, int>();
        private List<KeyValuePair<BuffIndex, float>> timedBuffs = new List<KeyValuePair<BuffIndex, float>>();

        public float moveSpeed { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float maxHealth { get; private set; }
        public BuffIndex[] activeBuffs => buffCounts.Where(b => b.Value > 0).Select(b => b.Key).ToArray();

        private void Awake() => RecalculateStats();

        // CloakSpeed is the one buff here that moves a stat: 40% more move speed.
        public void RecalculateStats()
        {
            moveSpeed = baseMoveSpeed * (HasBuff(BuffIndex.CloakSpeed) ? 1.4f : 1f);
            damage = baseDamage;
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            maxHealth = baseMaxHealth;
        }

        public bool HasBuff(BuffIndex buffType) => buffCounts.TryGetValue(buffType, out var count) && count > 0;

        public void AddBuff(BuffIndex buffType)
        {
            buffCounts[buffType] = (buffCounts.TryGetValue(buffType, out var count) ? count : 0) + 1;
            RecalculateStats();
        }

        public void RemoveBuff(BuffIndex buffType)
        {
            if (!HasBuff(buffType)) return;
            buffCounts[buffType]--;
            RecalculateStats();
        }

        public void AddTimedBuff(BuffIndex buffType, float duration)
        {
            AddBuff(buffType);
            timedBuffs.Add(new KeyValuePair<BuffIndex, float>(buffType, Time.time + duration));
        }

        private void FixedUpdate()
        {
            foreach (var expired in timedBuffs.Where(b => Time.time >= b.Value).ToArray())
            {
                timedBuffs.Remove(expired);
                RemoveBuff(expired.Key);
            }
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health;

        public float fullHealth => body.maxHealth;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            health = fullHealth;
        }

        public void TakeDamage(DamageInfo damageInfo) =>
            health = Math.Max(0f, health - damageInfo.damage * (damageInfo.crit ? 2f : 1f));
    }

    public class HurtBoxGroup : MonoBehaviour { }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;

        public TeamIndex teamIndex => healthComponent ? healthComponent.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
        public Collider collider => GetComponent<Collider>();
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Animator modelAnimator;
        public Vector3 forward = Vector3.forward;
    }

    // Moves its body by its velocity in each physics step; grounded while ground is right below.
    public class CharacterMotor : MonoBehaviour, IPhysicsStep
    {
        public Vector3 velocity;
        public bool isGrounded;

        void IPhysicsStep.PhysicsStep()
        {
            transform.position += velocity * Time.fixedDeltaTime;
            isGrounded = Physics.Raycast(transform.position, Vector3.down, out _, 1.05f, LayerIndex.world.mask);
        }
    }

    public class ItemDisplayRuleSet : ScriptableObject { }

    public class CharacterModel : MonoBehaviour
    {
        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 moveVector;
        // The four skill buttons, primary to special, held down or not.
        public bool skill1, skill2, skill3, skill4;

        public Vector3 aimOrigin => transform.position;
    }

    public struct LayerIndex
    {
        public int intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 14 };

        public LayerMask mask => new LayerMask { value = 1 << intVal };
    }

    public static class Util
    {
        private static readonly System.Random random = new System.Random();

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static bool CheckRoll(float percentChance) => percentChance > 0f && random.NextDouble() * 100 < percentChance;
    }

    public enum DamageColorIndex : byte { Default }

    [Flags]
    public enum DamageType : uint { Generic = 0 }

    public class DamageInfo
    {
        public GameObject attacker;
        public bool crit;
        public float damage, procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public Vector3 force, position;
    }

    public static class NetworkExtensions
    {
        public static void Write(this NetworkWriter writer, DamageColorIndex value) => writer.Write((byte)value);
        public static void Write(this NetworkWriter writer, DamageType value) => writer.Write((uint)value);
        public static DamageColorIndex ReadDamageColorIndex(this NetworkReader reader) => (DamageColorIndex)reader.ReadByte();
        public static DamageType ReadDamageType(this NetworkReader reader) => (DamageType)reader.ReadUInt32();
    }
}
