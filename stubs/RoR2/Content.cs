// Stand-in for the game's content and network users (namespace RoR2). Not the game: content packs
// are set once by the host, through every hook on them; the game keeps the survivors, bodies and
// skills it is given.
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
    }

    public class ArtifactDef : ScriptableObject { }
    public class BuffDef : ScriptableObject { }
    public class EffectDef { }
    public class EliteDef : ScriptableObject { }
    public class EntityStateConfiguration : ScriptableObject { }
    public class EquipmentDef : ScriptableObject { }
    public class GameEndingDef : ScriptableObject { }
    public class Run : MonoBehaviour { }
    public class ItemDef : ScriptableObject { }
    public class MusicTrackDef : ScriptableObject { }
    public class NetworkSoundEventDef : ScriptableObject { }
    public class SceneDef : ScriptableObject { }
    public class SurfaceDef : ScriptableObject { }
    public class UnlockableDef : ScriptableObject { }

    public class ContentPack
    {
        public ArtifactDef[] artifactDefs;
        public GameObject[] bodyPrefabs;
        public BuffDef[] buffDefs;
        public EffectDef[] effectDefs;
        public EliteDef[] eliteDefs;
        public EntityStateConfiguration[] entityStateConfigurations;
        public EquipmentDef[] equipmentDefs;
        public GameEndingDef[] gameEndingDefs;
        public Run[] gameModePrefabs;
        public ItemDef[] itemDefs;
        public GameObject[] masterPrefabs;
        public MusicTrackDef[] musicTrackDefs;
        public GameObject[] networkedObjectPrefabs;
        public NetworkSoundEventDef[] networkSoundEventDefs;
        public GameObject[] projectilePrefabs;
        public SceneDef[] sceneDefs;
        public SkillDef[] skillDefs;
        public SkillFamily[] skillFamilies;
        public SurfaceDef[] surfaceDefs;
        public SurvivorDef[] survivorDefs;
        public UnlockableDef[] unlockableDefs;
    }

    public static class ContentManager
    {
        public static SurvivorDef[] survivorDefs { get; private set; } = new SurvivorDef[0];
        public static GameObject[] bodyPrefabs { get; private set; } = new GameObject[0];
        public static SkillDef[] skillDefs { get; private set; } = new SkillDef[0];
        public static SkillFamily[] skillFamilies { get; private set; } = new SkillFamily[0];

        // Every hook wraps the call, the last added outermost.
        public static void SetContentPacks(List<ContentPack> newContentPacks)
        {
            On.RoR2.ContentManager.orig_SetContentPacks call = Keep;
            foreach (var hook in On.RoR2.ContentManager.hooks.ToArray())
            {
                var inner = call;
                call = packs => hook(inner, packs);
            }
            call(newContentPacks);
        }

        private static void Keep(List<ContentPack> packs)
        {
            survivorDefs = packs.SelectMany(p => p.survivorDefs ?? new SurvivorDef[0]).ToArray();
            bodyPrefabs = packs.SelectMany(p => p.bodyPrefabs ?? new GameObject[0]).ToArray();
            skillDefs = packs.SelectMany(p => p.skillDefs ?? new SkillDef[0]).ToArray();
            skillFamilies = packs.SelectMany(p => p.skillFamilies ?? new SkillFamily[0]).ToArray();
        }
    }

    public class NetworkUser : UnityEngine.Networking.NetworkBehaviour
    {
        private static readonly List<NetworkUser> instancesList = new List<NetworkUser>();

        // A user of this machine's players; MiniRpc sends as the first one unless given another.
        public bool isLocalPlayer;

        // The body this user plays; the host sets it when it spawns the user's body.
        public CharacterBody currentBody;

        public CharacterBody GetCurrentBody() => currentBody;

        public static IReadOnlyList<NetworkUser> readOnlyInstancesList => instancesList.Where(u => u).ToList();

        private void Awake() => instancesList.Add(this);
    }

    // Runs the game's on-hit events; here it counts them, for the host to read.
    public class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();
        public readonly List<GameObject> enemiesHit = new List<GameObject>(), objectsHit = new List<GameObject>();

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => enemiesHit.Add(victim);
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) => objectsHit.Add(hitObject);
    }
}
