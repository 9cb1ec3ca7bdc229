// The host's part, as the loader and the game do it and no more: builds the game's prefabs and a
// stage, loads the plug-in, sets the content packs, makes the local network user and spawns Akali;
// then runs commands and prints status lines. The world is built once a process; each new Host
// clears what the last one spawned.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using MiniRpcLib;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using Plugin = global::Akali.Akali;
using Object = UnityEngine.Object;

namespace Example
{
    public class Host
    {
        private static SurvivorDef survivor;
        private static HashSet<GameObject> world;
        private static NetworkUser localUser;
        private static readonly Dictionary<uint, string> soundNames = typeof(global::Akali.Sounds).GetFields()
            .ToDictionary(f => (uint)f.GetValue(null), f => f.Name);

        public readonly GameObject Akali;
        public readonly List<GameObject> Monsters = new List<GameObject>();
        private int soundsShown, stopsShown, triggersShown, errorsShown;

        public Host()
        {
            if (survivor == null) Load();
            foreach (var go in PlayerLoop.LiveObjects.Where(g => g.transform.parent == null && !world.Contains(g))) Object.DestroyImmediate(go);
            AkSoundEngine.posted.Clear();
            AkSoundEngine.stopped.Clear();
            MiniRpc.Delivered.Clear();
            PlayerLoop.Exceptions.Clear();
            Akali = Spawn(survivor.bodyPrefab, 0, 0, TeamIndex.Player);
            localUser.currentBody = Akali.GetComponent<CharacterBody>();
        }

        public InputBankTest Input => Akali.GetComponent<InputBankTest>();
        public Animator Animator => Akali.GetComponent<CharacterDirection>().modelAnimator;
        public GenericSkill Special => Akali.GetComponent<SkillLocator>().special;

        private static void Load()
        {
            var gamePack = Game.Load();
            var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            var box = ground.AddComponent<BoxCollider>();
            box.size = new Vector3(1000, 1, 1000);
            box.center = new Vector3(0, -0.5f, 0);

            var plugins = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "PlayableAkali.dll"));
            var manager = new GameObject("BepInEx_Manager");
            foreach (var type in plugins.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);
            if (PlayerLoop.Exceptions.Count > 0) throw PlayerLoop.Exceptions[0];

            ContentManager.SetContentPacks(new List<ContentPack> { gamePack });
            var user = new GameObject("LocalUser");
            user.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            localUser = user.AddComponent<NetworkUser>();
            localUser.isLocalPlayer = true;
            survivor = ContentManager.survivorDefs.First(s => s.cachedName == "Akali");
            world = new HashSet<GameObject>(PlayerLoop.LiveObjects);
        }

        // Another player's network user, gone with the next Host.
        public NetworkUser AddUser()
        {
            var user = new GameObject("RemoteUser");
            user.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            return user.AddComponent<NetworkUser>();
        }

        public GameObject SpawnMonster(float x, float z)
        {
            var monster = Spawn(Resources.Load<GameObject>(Game.MonsterBody), x, z, TeamIndex.Monster);
            Monsters.Add(monster);
            return monster;
        }

        private static GameObject Spawn(GameObject prefab, float x, float z, TeamIndex team)
        {
            var body = Object.Instantiate(prefab, new Vector3(x, 1, z), Quaternion.identity);
            body.GetComponent<TeamComponent>().teamIndex = team;
            return body;
        }

        public string Found() =>
            $"survivor {survivor.cachedName}: body {survivor.bodyPrefab.name}, display {survivor.displayPrefab.name}, " +
            $"skills {string.Join(", ", Skills().Select(s => s.skillDef.skillNameToken))}";

        private GenericSkill[] Skills()
        {
            var locator = Akali.GetComponent<SkillLocator>();
            return new[] { locator.primary, locator.secondary, locator.utility, locator.special };
        }

        public void Press(string slot)
        {
            var index = Array.IndexOf(new[] { "primary", "secondary", "utility", "special" }, slot);
            if (index < 0) throw new FormatException($"no skill slot '{slot}'");
            SetButton(index, true);
            PlayerLoop.Step();
            SetButton(index, false);
        }

        private void SetButton(int index, bool down)
        {
            if (index == 0) Input.skill1 = down;
            if (index == 1) Input.skill2 = down;
            if (index == 2) Input.skill3 = down;
            if (index == 3) Input.skill4 = down;
        }

        public void Execute(string[] args, TextWriter output)
        {
            for (var i = 0; i < args.Length; i++)
            {
                var command = args[i];
                float Number() => float.Parse(args[++i], CultureInfo.InvariantCulture);
                try
                {
                    switch (command)
                    {
                        case "monster": SpawnMonster(Number(), Number()); break;
                        case "aim": Input.aimDirection = new Vector3(Number(), 0, Number()).normalized; break;
                        case "move": Input.moveVector = new Vector3(Number(), 0, Number()); break;
                        case "warp": Akali.transform.position = new Vector3(Number(), 1, Number()); break;
                        case "press": Press(args[++i]); break;
                        case "fx":
                            Plugin.NetServerRequestSpawnFx.Invoke(new Plugin.ClientFxContainer(args[++i], 0.5f, 2f, Akali.transform.position, Quaternion.identity), null);
                            break;
                        case "buff":
                            var buff = (BuffIndex)Enum.Parse(typeof(BuffIndex), args[++i]);
                            Plugin.NetRequestGiveBuff.Invoke(new Plugin.ServerBuffContainer(buff, Number(), Akali.GetComponent<CharacterBody>()), null);
                            break;
                        case "wait":
                            PlayerLoop.Run(Number());
                            output.WriteLine(Status());
                            break;
                        default: throw new FormatException("unknown command");
                    }
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    output.WriteLine($"skipped '{command}': {e.Message}");
                }
            }
        }

        public string Status()
        {
            var body = Akali.GetComponent<CharacterBody>();
            var machines = Akali.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}");
            var ring = PlayerLoop.LiveObjects.FirstOrDefault(g => g.name == "PassiveCircle(Clone)");
            var canvas = PlayerLoop.LiveObjects.FirstOrDefault(g => g.name == "StealthCanvas(Clone)");
            var bundleNames = global::Akali.Assets.MainAssetBundle.LoadAllAssets<GameObject>().Select(g => g.name + "(Clone)").ToList();
            var copies = PlayerLoop.LiveObjects.Where(g => bundleNames.Contains(g.name))
                .Select(g => g.name.Replace("(Clone)", "") + (g.GetComponentsInChildren<ParticleSystem>().Any(p => !p.isPlaying) ? "(stopped)" : ""))
                .GroupBy(n => n).OrderBy(g => g.Key).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key);
            var monsters = Monsters.Where(m => m).Select(m => $"{m.transform.position} {m.GetComponent<HealthComponent>().health:F0}/{m.GetComponent<HealthComponent>().fullHealth:F0}");
            var sounds = AkSoundEngine.posted.Skip(soundsShown).Select(p => soundNames.TryGetValue(p.Key, out var n) ? n : p.Key.ToString())
                .Concat(AkSoundEngine.stopped.Skip(stopsShown).Select(g => "StopAll"));
            var triggers = Animator.triggers.Skip(triggersShown);
            var errors = PlayerLoop.Exceptions.Skip(errorsShown).Select(e => e.GetType().Name + ": " + e.Message);
            var line = $"t={Time.time:F2} akali={Akali.transform.position} {string.Join(" ", machines)} " +
                $"ring={(ring ? ring.transform.position.ToString() : "none")} passive={(Akali.GetComponent<global::Akali.AkaliPassiveHandler>().IsInPassive ? "on" : "off")} " +
                $"buffs=[{string.Join(", ", body.activeBuffs)}] moveSpeed={body.moveSpeed:F2} " +
                $"anim[{string.Join(" ", Animator.bools.OrderBy(b => b.Key).Select(b => $"{b.Key}={b.Value}"))}] " +
                $"skills[{string.Join(" ", Skills().Select(s => $"{s.skillDef.skillNameToken}:{s.stock}"))}] slot0={Animator.GetComponentInChildren<SkinnedMeshRenderer>().materials[0]?.name} " +
                $"vignette={(canvas ? canvas.GetComponentInChildren<Image>().color.a : 0):F2} monsters[{string.Join(", ", monsters)}] " +
                $"live[{string.Join(", ", copies)}] sounds[{string.Join(", ", sounds)}] triggers[{string.Join(", ", triggers)}]" +
                (errors.Any() ? $" errors[{string.Join("; ", errors)}]" : "");
            (soundsShown, stopsShown, triggersShown, errorsShown) = (AkSoundEngine.posted.Count, AkSoundEngine.stopped.Count, Animator.triggers.Count, PlayerLoop.Exceptions.Count);
            return line;
        }
    }
}
