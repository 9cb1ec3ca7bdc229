/*
 * Adds a playable survivor by cloning the stock commando body and display prefabs, replacing the
 * visible model with one from the mod's asset bundle, and swapping in new skill families and base
 * stats. The survivor reaches the game through a content pack that a hook appends whenever the
 * game sets its content packs. The file also sets up MiniRpc messages. Clients ask the server to
 * apply damage, timed buffs and particle effects, and the server relays animator bool, float and
 * trigger changes to the other clients. Each message container writes and reads its fields in one
 * fixed order, which is its whole wire format.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using BepInEx;
using EntityStates;
using EntityStates.Akali;
using MiniRpcLib;
using MiniRpcLib.Action;
using On;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace Akali
{
    /// <summary>
    /// BepInEx loads this plugin only after R2API and MiniRpc are present, and the listed R2API
    /// submodules are the ones the registration code below calls into.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("dev.wildbook.libminirpc", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(MODUID, "Akali", "1.0.5")]
    // Defines required submodules on R2API for this mod.
    [R2APISubmoduleDependency(
        nameof(SurvivorAPI), 
        nameof(LoadoutAPI),
        nameof(SoundAPI),
        nameof(ResourcesAPI),
        nameof(LanguageAPI),
        nameof(FontAPI), 
        nameof(PrefabAPI)
    )]
    public class Akali : BaseUnityPlugin
    {
        /// <summary>
        /// Serves both as the BepInEx plugin id and as the key for the MiniRpc instance in
        /// RegisterNetworking, so the RPC channel and the plugin share one identity.
        /// </summary>
        public const string MODUID = "com.Selvinia.Akali";
        /// <summary>
        /// Stays null until RegisterAkali builds it; AddContent then hands this same object to the
        /// game each time content packs are set.
        /// </summary>
        private static ContentPack contentPack = null;
        /// <summary>
        /// Feeds the survivorDefs array of the content pack; RegisterAkali adds one entry before
        /// the arrays are copied out.
        /// </summary>
        private static List<SurvivorDef> survivorDefinitions = new List<SurvivorDef>();
        /// <summary>
        /// Feeds the bodyPrefabs array of the content pack, in step with survivorDefinitions.
        /// </summary>
        private static List<GameObject> bodyPrefabs = new List<GameObject>();

        /// <summary>
        /// Server-bound handle, assigned in RegisterNetworking; invoking it sends a
        /// ServerDamageContainer to the server, where RPCHandleServerDamage applies it.
        /// </summary>
        public static IRpcAction<ServerDamageContainer> NetRequestDoDamage = null;
        
        [Server]
        private void RPCHandleServerDamage(NetworkUser arg1, ServerDamageContainer arg2)
        {
            // The sender argument is not used. Any exception from DealDamage, for example a target
            // with no HealthComponent, is caught here and goes no further.
            try
            {
                arg2.DealDamage();
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Carries only part of a DamageInfo across the network: attacker, crit, damage, color,
        /// type, force, proc coefficient and position, plus the target object. Any other DamageInfo
        /// field arrives at its default value.
        /// </summary>
        public class ServerDamageContainer : MessageBase
        {
            public ServerDamageContainer(DamageInfo damage, GameObject enemyHurboxGO)
            {
                this.damage = damage;
                this.enemyGO = enemyHurboxGO;
            }

            public DamageInfo damage;
            public GameObject enemyGO;
            /// <summary>
            /// Set fresh on each DealDamage call from the target object; it is not kept in sync
            /// between calls.
            /// </summary>
            private HealthComponent _healthComponent;

            public void DealDamage()
            {
                // GetComponentInChildren checks the target object itself first and then its
                // descendants, so either a body root or a parent of the health component works as
                // the target.
                _healthComponent = enemyGO.GetComponentInChildren<HealthComponent>();
                _healthComponent.TakeDamage(damage);
                // After the damage lands, the game's global on-hit handlers are run for the
                // victim, so this remote hit goes through the same handlers as a hit dealt
                // locally.
                GlobalEventManager.instance.OnHitEnemy(damage, _healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(damage, _healthComponent.gameObject);
            }
            
            public override void Deserialize (NetworkReader reader)
            {
                // A new DamageInfo is built, and each field is read in exactly the order Serialize
                // writes it. Changing the order or adding a field on one side without the other
                // shifts every value after it.
                damage = new DamageInfo();
                damage.attacker = reader.ReadGameObject();
                damage.crit = reader.ReadBoolean();
                damage.damage = reader.ReadSingle();
                damage.damageColorIndex = reader.ReadDamageColorIndex();
                damage.damageType = reader.ReadDamageType();
                damage.force = reader.ReadVector3();
                damage.procCoefficient= reader.ReadSingle();
                damage.position = reader.ReadVector3();
                enemyGO = reader.ReadGameObject();
            }

            public override void Serialize (NetworkWriter writer)
            {
                // GameObjects go over the wire as network identities, so the attacker and the
                // target resolve on the server only if they are networked objects.
                writer.Write(damage.attacker);
                writer.Write(damage.crit);
                writer.Write(damage.damage);
                writer.Write(damage.damageColorIndex);
                writer.Write(damage.damageType);
                writer.Write(damage.force);
                writer.Write(damage.procCoefficient);
                writer.Write(damage.position);
                writer.Write(enemyGO);
            }
        }

        /// <summary>
        /// Server-bound handle; invoking it asks the server to put a timed buff on a body through
        /// RPCHandleServerBuff.
        /// </summary>
        public static IRpcAction<ServerBuffContainer> NetRequestGiveBuff = null;
        
        [Server]
        private void RPCHandleServerBuff(NetworkUser arg1, ServerBuffContainer arg2)
        {
            try
            {
                // Exceptions from Execute, such as a body that did not resolve during
                // deserialization, are swallowed here.
                arg2.Execute();
            }
            catch (Exception)
            {
            }
        }
        
        
        /// <summary>
        /// Names a buff, a duration and a target body. The server applies the buff, and the sending
        /// client only builds and sends the request.
        /// </summary>
        public class ServerBuffContainer : MessageBase
        {
            public ServerBuffContainer(BuffIndex buff, float buffDuration, CharacterBody body)
            {
                this.buff = buff;
                this.buffDuration = buffDuration;
                this.body = body;
            }

            public BuffIndex buff;
            public float buffDuration;
            public CharacterBody body;

            public void Execute()
            {
                // AddTimedBuff runs on whichever side handles the RPC, which the registration
                // makes the server.
                body.AddTimedBuff(buff, buffDuration);
            }

            public override void Deserialize(NetworkReader reader)
            {
                // The buff arrives as the text ToString produced and is parsed back with
                // Enum.Parse. A named member round-trips by its name, and a value with no name is
                // sent as its digits, which Enum.Parse also accepts.
                buff = (BuffIndex)Enum.Parse(typeof(BuffIndex), reader.ReadString());
                buffDuration = reader.ReadSingle();
                // The body is found by reading the game object and then taking its CharacterBody,
                // so the object sent must carry that component on its root.
                body = reader.ReadGameObject().GetComponent<CharacterBody>();
            }

            public override void Serialize(NetworkWriter writer)
            {
                // Writes the same three values in the order Deserialize reads them: name,
                // duration, object.
                writer.Write(buff.ToString());
                writer.Write(buffDuration);
                writer.Write(body.gameObject);
            }
        }


        /// <summary>
        /// Client-bound handle; RPCHandleServerToClientFx uses it to tell one client to play an
        /// effect through RPCHandleClientFx.
        /// </summary>
        public static IRpcAction<ClientFxContainer> NetRequestSpawnFx = null;
        
        /// <summary>
        /// Names a prefab in the mod's asset bundle instead of sending an object, so each client
        /// loads and spawns the effect on its own. emissionLife is how long particles keep
        /// emitting, and destroyLife is when the spawned object is removed.
        /// </summary>
        public class ClientFxContainer : MessageBase
        {
            public string prefabName;
            public float emissionLife;
            public float destroyLife;
            public Vector3 position;
            public Quaternion rotation;
            
            
            public ClientFxContainer(string prefabName, float emissionLife, float destroyLife, Vector3 pos, Quaternion rot)
            {
                this.prefabName = prefabName;
                this.emissionLife = emissionLife;
                this.destroyLife = destroyLife;
                this.position = pos;
                this.rotation = rot;
            }
            
            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(prefabName);
                writer.Write(emissionLife);
                writer.Write(destroyLife);
                writer.Write(position);
                writer.Write(rotation);

            }

            public override void Deserialize(NetworkReader reader)
            {
                 prefabName = reader.ReadString();
                 emissionLife = reader.ReadSingle();
                 destroyLife = reader.ReadSingle();
                 position = reader.ReadVector3();
                 rotation = reader.ReadQuaternion();
                
            }
        }
        
        /// <summary>
        /// Server-bound entry point for effects: a client sends a ClientFxContainer here, and the
        /// server passes it on to every client.
        /// </summary>
        public static IRpcAction<ClientFxContainer> NetServerRequestSpawnFx = null;
        
        [Server]
        private void RPCHandleServerToClientFx(NetworkUser arg1, ClientFxContainer arg2)
        {
            // Sends to every network user, including the one who asked, so the requester sees the
            // effect through this same path. Each send has its own try, so one failing user does
            // not stop the rest.
            foreach (NetworkUser networkUser in NetworkUser.readOnlyInstancesList)
            {
                try
                {
                    NetRequestSpawnFx.Invoke(arg2, networkUser);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }
        
        [Client]
        private void RPCHandleClientFx(NetworkUser arg1, ClientFxContainer arg2)
        {
            try
            {
                // Looks up the prefab by name in the asset bundle each time, then runs the timed
                // play as a coroutine on this plugin's component.
                StartCoroutine(RPCPlayFx(Assets.MainAssetBundle.LoadAsset<GameObject>(arg2.prefabName), arg2.position, arg2.rotation, arg2.emissionLife, arg2.destroyLife));
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Spawns the effect, schedules its removal after destroyLife, waits emissionLife and then
        /// stops every particle system so the particles already emitted can fade. With emissionLife
        /// 1 and destroyLife 3, emission stops at 1 s and the object is gone at 3 s.
        /// </summary>
        private IEnumerator RPCPlayFx(GameObject particle, Vector3 pos, Quaternion rot, float emissionLife, float destroyLife)
        {
            GameObject go = Instantiate(particle, pos, rot);
            ParticleSystem[] particles = go.GetComponentsInChildren<ParticleSystem>();
            // Removal is scheduled before the wait, so the object still goes away on time even if
            // the coroutine never resumes.
            Destroy(go, destroyLife);
            yield return new WaitForSeconds(emissionLife);
            foreach (var par in particles)
            {
                // Unity's overloaded null check also catches systems already destroyed, which
                // happens when destroyLife is not longer than emissionLife.
                if (par != null)
                    par.Stop();
            }
        }

        public static IRpcAction<ServerMagnetContainer> NetRequestSpawnMagnet = null;
        
        /// <summary>
        /// Defines only a wire layout with no Execute of its own: killTime, orbDuration, spawnPoint
        /// and maxDistanceFromOrb, written and read in that order.
        /// </summary>
        public class ServerMagnetContainer : MessageBase
        {
            public ServerMagnetContainer(float killTime, float orbDuration, Vector3 spawnPos, float maxDistFromOrb)
            {
                this.killTime = killTime;
                this.orbDuration = orbDuration;
                this.spawnPoint = spawnPos;
                this.maxDistanceFromOrb = maxDistFromOrb;
            }

            public float killTime;
            public float orbDuration;
            public Vector3 spawnPoint;
            public float maxDistanceFromOrb;
            
            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(killTime);
                writer.Write(orbDuration);
                writer.Write(spawnPoint);
                writer.Write(maxDistanceFromOrb);

            }

            public override void Deserialize(NetworkReader reader)
            {
                killTime = reader.ReadSingle();
                orbDuration = reader.ReadSingle();
                spawnPoint = reader.ReadVector3();
                maxDistanceFromOrb = reader.ReadSingle();

            }
        }

        
        //ANIMATOR CODE BEGIN
        //------------------------

        

        public class ClientAnimatorBoolContainer : MessageBase
        {
            /// <summary>
            /// Identifies the character by its game object. Execute reaches the animator through
            /// that object's CharacterDirection rather than through a direct animator reference.
            /// </summary>
            public GameObject characterDirection;
            public bool animBool;
            public string animName;
            
            public void Execute()
            {
                // Throws if the object has no CharacterDirection or that component has no model
                // animator; the client handler catches this.
                var _characterDirection = characterDirection.GetComponent<CharacterDirection>();
                _characterDirection.modelAnimator.SetBool(animName, animBool);
            }
            
            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(characterDirection);
                writer.Write(animBool);
                writer.Write(animName);
            }

            public override void Deserialize(NetworkReader reader)
            {
                characterDirection = reader.ReadGameObject();
                animBool = reader.ReadBoolean();
                animName = reader.ReadString();
            }
        }
        
        /// <summary>
        /// Server-bound handle: a client that has already changed its own animator bool sends it
        /// here to have it repeated on the other clients.
        /// </summary>
        public static IRpcAction<ClientAnimatorBoolContainer> NetServerRequestAnimBool = null;
        
        [Server]
        private void RPCHandleServerAnimBool(NetworkUser arg1, ClientAnimatorBoolContainer arg2)
        {
            try
            {
                // Forwards to every network user except the sender, matched by netId, because the
                // sender has already applied the change locally. When arg1 is null, no user is
                // skipped.
                foreach (NetworkUser networkUser in NetworkUser.readOnlyInstancesList)
                {
                    if (arg1 != null)
                        if (arg1.netId == networkUser.netId)
                        {
                            continue;
                        }

                    NetClientRequestAnimBool.Invoke(arg2, networkUser);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Client-bound handle the server relay uses to deliver a bool change to a single client.
        /// </summary>
        public static IRpcAction<ClientAnimatorBoolContainer> NetClientRequestAnimBool = null;
        
        [Client]
        private void RPCHandleClientAnimBool(NetworkUser arg1, ClientAnimatorBoolContainer arg2)
        {
            try
            {
                // Applies the relayed bool on this client; lookup failures are swallowed.
                arg2.Execute();
            }
            catch (Exception)
            {
            }
        }
        
        
        //------------------------
        //ANIMATOR FLOAT
        //------------------------

        

        public class ClientAnimatorFloatContainer : MessageBase
        {
            /// <summary>
            /// Same layout as the bool message except that the value is a float, sent in the order
            /// object, value, name.
            /// </summary>
            public GameObject characterDirection;
            public float animFloat;
            public string animName;
            
            public void Execute()
            {
                // Sets the float on the model animator found through CharacterDirection, just as
                // the bool message does.
                var _characterDirection = characterDirection.GetComponent<CharacterDirection>();
                _characterDirection.modelAnimator.SetFloat(animName, animFloat);
            }
            
            public override void Serialize(NetworkWriter writer)
            {

                writer.Write(characterDirection);
                writer.Write(animFloat);
                writer.Write(animName);
            }

            public override void Deserialize(NetworkReader reader)
            {
                characterDirection = reader.ReadGameObject();
                animFloat = reader.ReadSingle();
                animName = reader.ReadString();
            }
        }
        
        /// <summary>
        /// Server-bound handle for float changes; the relay below sends them to every client except
        /// the sender.
        /// </summary>
        public static IRpcAction<ClientAnimatorFloatContainer> NetServerRequestAnimFloat = null;
        
        [Server]
        private void RPCHandleServerAnimFloat(NetworkUser arg1, ClientAnimatorFloatContainer arg2)
        {
            try
            {
                // Skips the sender by netId and sends to the other users; a null sender means no
                // user is skipped.
                foreach (NetworkUser networkUser in NetworkUser.readOnlyInstancesList)
                {
                    if (arg1 != null)
                        if (arg1.netId == networkUser.netId)
                        {
                            continue;
                        }

                    NetClientRequestAnimFloat.Invoke(arg2, networkUser);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Client-bound handle that carries one float change from the server relay to a single
        /// client.
        /// </summary>
        public static IRpcAction<ClientAnimatorFloatContainer> NetClientRequestAnimFloat = null;
        
        [Client]
        private void RPCHandleClientAnimFloat(NetworkUser arg1, ClientAnimatorFloatContainer arg2)
        {
            try
            {
                // Applies the relayed float on this client; exceptions are swallowed.
                arg2.Execute();
            }
            catch (Exception)
            {
            }
        }

        
        //------------------------
        //ANIMATOR TRIGGER
        //------------------------

        
        public class ClientAnimatorTriggerContainer : MessageBase
        {
            /// <summary>
            /// Carries no value, only the object and the trigger name, because a trigger is fired
            /// rather than set.
            /// </summary>
            public GameObject characterDirection;
            public String animName;
            
            public void Execute()
            {
                var _characterDirection = characterDirection.GetComponent<CharacterDirection>();
                // Fires the trigger on the model animator that CharacterDirection points to.
                _characterDirection.modelAnimator.SetTrigger(animName);
            }
            
            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(characterDirection);
                writer.Write(animName);
            }

            public override void Deserialize(NetworkReader reader)
            {
                characterDirection = reader.ReadGameObject();
                animName = reader.ReadString();
            }
        }

        /// <summary>
        /// Server-bound handle for triggers; the sender fires the trigger locally and sends it here
        /// for the other clients.
        /// </summary>
        public static IRpcAction<ClientAnimatorTriggerContainer> NetServerRequestAnimTrigger = null;
        
        [Server]
        private void RPCHandleServerAnimTrigger(NetworkUser arg1, ClientAnimatorTriggerContainer arg2)
        {
            try
            {
                foreach (NetworkUser networkUser in NetworkUser.readOnlyInstancesList)
                {
                    // Same rule as the bool and float relays: the sender, matched by netId, is
                    // skipped, and a null sender means everyone receives it.
                    if (arg1 != null)
                    {
                        if (arg1.netId == networkUser.netId)
                        {
                            continue;
                        }
                    }
                    
                    NetClientRequestAnimTrigger.Invoke(arg2, networkUser);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Client-bound handle that carries one trigger from the server relay to a single client.
        /// </summary>
        public static IRpcAction<ClientAnimatorTriggerContainer> NetClientRequestAnimTrigger = null;
        
        [Client]
        private void RPCHandleClientAnimTrigger(NetworkUser arg1, ClientAnimatorTriggerContainer arg2)
        {
            try
            {
                // Fires the relayed trigger on this client; exceptions are swallowed.
                arg2.Execute();
            }
            catch (Exception)
            {
            }
        }
        
        //-------------------------
        //ANIMATOR CODE END
        //-------------------------
        
        
        
        
        
        
        public static RoR2.Skills.SkillDef Ultimate2Def;
        
        /// <summary>
        /// Sets up the plugin in a fixed order: bundle assets first, then the survivor, then the
        /// RPC channel. The numbered console lines show how far setup got if a step throws.
        /// </summary>
        private void Awake()
        {
            Console.ForegroundColor = ConsoleColor.Cyan;
            
            Console.WriteLine("Akali 1");
            // Must come before RegisterAkali, because registration reads the model prefab and
            // every icon from Assets.
            Assets.PopulateAssets();
            Console.WriteLine("Akali 2");
            RegisterAkali();
            Console.WriteLine("Akali 3");
            RegisterNetworking();
            Console.WriteLine("Akali 4");
            
            Console.ResetColor();
        }

        /// <summary>
        /// Creates one MiniRpc instance under MODUID and registers every handler. Each handle is
        /// set only while it is still null, so a second call does not register the same action
        /// again. Server-targeted actions run their handler on the server, and client-targeted ones
        /// run it on the receiving client.
        /// </summary>
        private void RegisterNetworking()
        {
            var minirpc = MiniRpc.CreateInstance(MODUID);
            if(NetRequestDoDamage == null)
                NetRequestDoDamage = minirpc.RegisterAction(Target.Server, (Action<NetworkUser, ServerDamageContainer>)RPCHandleServerDamage);
            if(NetRequestGiveBuff == null)
                NetRequestGiveBuff = minirpc.RegisterAction(Target.Server, (Action<NetworkUser, ServerBuffContainer>)RPCHandleServerBuff);
            // The effect flow uses two registrations: the server-bound relay registered next and
            // this client-bound player. The animator messages below follow the same server and
            // client pairing.
            if(NetRequestSpawnFx == null)
                NetRequestSpawnFx = minirpc.RegisterAction(Target.Client, (Action<NetworkUser, ClientFxContainer>)RPCHandleClientFx);
            if(NetServerRequestSpawnFx == null)
                NetServerRequestSpawnFx = minirpc.RegisterAction(Target.Server,
                    (Action<NetworkUser, ClientFxContainer>)RPCHandleServerToClientFx);
            if(NetServerRequestAnimBool == null)
                NetServerRequestAnimBool = minirpc.RegisterAction(Target.Server, (Action<NetworkUser, ClientAnimatorBoolContainer>)RPCHandleServerAnimBool);
            if(NetClientRequestAnimBool == null)
                NetClientRequestAnimBool = minirpc.RegisterAction(Target.Client, (Action<NetworkUser, ClientAnimatorBoolContainer>)RPCHandleClientAnimBool);
            if(NetServerRequestAnimFloat == null)
                NetServerRequestAnimFloat = minirpc.RegisterAction(Target.Server, (Action<NetworkUser, ClientAnimatorFloatContainer>)RPCHandleServerAnimFloat);
            if(NetClientRequestAnimFloat == null)
                NetClientRequestAnimFloat = minirpc.RegisterAction(Target.Client, (Action<NetworkUser, ClientAnimatorFloatContainer>)RPCHandleClientAnimFloat);
            if(NetServerRequestAnimTrigger == null)
                NetServerRequestAnimTrigger = minirpc.RegisterAction(Target.Server, (Action<NetworkUser, ClientAnimatorTriggerContainer>)RPCHandleServerAnimTrigger);
            if(NetClientRequestAnimTrigger == null)
                NetClientRequestAnimTrigger = minirpc.RegisterAction(Target.Client, (Action<NetworkUser, ClientAnimatorTriggerContainer>)RPCHandleClientAnimTrigger);
        }
        
        // Registers the character model. A child of the prefab is a model.
        private void RegisterModelSwap(GameObject bodyPrefab, GameObject displayPrefab)
        {
            // Both renderer lists are gathered before the new model is attached, so the new
            // model's own renderers are not among those hidden below.
            SkinnedMeshRenderer[] bodyModels = displayPrefab.GetComponentsInChildren<SkinnedMeshRenderer>();
            MeshRenderer[] meshModels = displayPrefab.GetComponentsInChildren<MeshRenderer>();
            
            // Clones the bundle model as a local, non-networked object for the character select
            // display.
            var cachedPrefab = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("Akali_Obj"), "akali_display", false);
            bool first = false;
            foreach (SkinnedMeshRenderer model in bodyModels)
            {
                // The first skinned renderer's parent becomes the new model's parent, so the model
                // hangs where the stock mesh did; its world position is then set to the origin.
                if (!first)
                {
                    cachedPrefab.transform.parent = model.transform.parent;
                    cachedPrefab.transform.position = Vector3.zero;
                    first = true;
                }
                
                // Hides every stock skinned mesh, and the next loop hides every plain mesh, which
                // leaves the cloned model as the only renderer gathered from the display.
                model.gameObject.SetActive(false);
            }
            
            foreach (MeshRenderer model in meshModels)
            {
                model.gameObject.SetActive(false);
            }
            
            // The body prefab's meshes are not changed here; the body only receives an
            // AkaliModelSwap component.
            bodyPrefab.AddComponent<AkaliModelSwap>();
        }
        
        private void RegisterAkali()
        {
            // Clone the commando prefab and use that as our body. 
            // Temporary measure to ensure nothing gets overwritten from other
            // characters when the ragdoll and body get synced.
            GameObject bodyPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/characterbodies/commandobody"), "akaliBody");
            // The uncloned commando body is loaded only as a source for the drop pod fallback
            // below.
            var commandoBodyPrefab = Resources.Load<GameObject>("prefabs/characterbodies/commandobody");
            // The display clone is not registered as networked, because character select only
            // shows it locally.
            GameObject displayPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/characterdisplays/commandodisplay"), "akaliDisplay", false);
            
            // The model swap and the skill setup both run on the clones, before the body's stats
            // are read or changed.
            RegisterModelSwap(bodyPrefab, displayPrefab);
            RegisterSkills(bodyPrefab);
            
            CharacterBody bodyComponent = bodyPrefab.GetComponentInChildren<CharacterBody>();
            RegisterStats(bodyComponent);

            // Copies the drop pod from the stock commando only when the clone has none; the Unity
            // object check treats a destroyed reference as missing too.
            if(!bodyComponent.preferredPodPrefab)
                bodyComponent.preferredPodPrefab = commandoBodyPrefab.GetComponentInChildren<CharacterBody>().preferredPodPrefab;

            // Changes the main state of the first EntityStateMachine on the body, which decides
            // the state the character returns to when idle.
            EntityStateMachine entstate = bodyComponent.GetComponent<EntityStateMachine>();
            entstate.mainStateType = new SerializableEntityStateType(typeof(EntityStates.Akali.Akali));
            bodyComponent.portraitIcon = Assets.AkaliIcon.texture;
            
            
            // Builds the survivor definition from the cloned body and display; its tokens are
            // given as literal text.
            var customSurvivor = (SurvivorDef)ScriptableObject.CreateInstance(typeof(SurvivorDef));
            customSurvivor.cachedName = "Akali";
            customSurvivor.displayNameToken = "Akali";
            customSurvivor.bodyPrefab = bodyPrefab;
            customSurvivor.descriptionToken = "Waifu...";
            customSurvivor.displayPrefab = displayPrefab;
            customSurvivor.primaryColor = new Color(0.25f, 0.25f, 0.25f);
            
            survivorDefinitions.Add(customSurvivor);
            bodyPrefabs.Add(bodyPrefab);

            // Only bodies and survivors are filled in, and every other array is empty rather than
            // null. Skills reach the game through LoadoutAPI in RegisterSkills rather than through
            // this pack.
            contentPack = new ContentPack
            {
                artifactDefs = new ArtifactDef[0],
                bodyPrefabs = bodyPrefabs.ToArray(),
                buffDefs = new BuffDef[0],
                effectDefs = new EffectDef[0],
                eliteDefs = new EliteDef[0],
                entityStateConfigurations = new EntityStateConfiguration[0],
                equipmentDefs = new EquipmentDef[0],
                gameEndingDefs = new GameEndingDef[0],
                gameModePrefabs = new Run[0],
                itemDefs = new ItemDef[0],
                masterPrefabs = new GameObject[0],
                musicTrackDefs = new MusicTrackDef[0],
                networkedObjectPrefabs = new GameObject[0],
                networkSoundEventDefs = new NetworkSoundEventDef[0],
                projectilePrefabs = new GameObject[0],
                sceneDefs = new SceneDef[0],
                skillDefs = new SkillDef[0],
                skillFamilies = new SkillFamily[0],
                surfaceDefs = new SurfaceDef[0],
                survivorDefs = survivorDefinitions.ToArray(),
                unlockableDefs = new UnlockableDef[0],
            };

            // The hook adds the pack each time the game sets its content packs, not just once.
            On.RoR2.ContentManager.SetContentPacks += AddContent;
        }

        private void AddContent(On.RoR2.ContentManager.orig_SetContentPacks orig, List<ContentPack> newContentPacks)
        {
            // The pack is appended before the original method runs, so the game sees it in the
            // same call.
            newContentPacks.Add(contentPack);
            orig(newContentPacks);
        }

        private void RegisterSkills(GameObject bodyPrefab)
        {
            // Every slot below reads activationStateMachineName from this locator's stock
            // secondary, so it must still hold commando's families at that point. The families are
            // replaced only at the end.
            SkillLocator locator = bodyPrefab.GetComponentInChildren<SkillLocator>();
            
            // The passive to always stay on.
            locator.passiveSkill.enabled = true;
            // The passive slot is switched on and given this mod's text and icon; no state is
            // attached to it here.
            locator.passiveSkill.skillDescriptionToken = "Akali's ability damage against enemy units create a ring around them for 4 seconds. Upon exiting this ring, gain a buff which increases her primary damage to 10x base damage.";
            locator.passiveSkill.skillNameToken = "Assassin's Mark";
            locator.passiveSkill.icon = Assets.PassiveIcon;
            
            //Primary
            SkillDef primary = ScriptableObject.CreateInstance<SkillDef>();
            // The activation state is set by type, and then the private _typeName field is
            // overwritten with the assembly-qualified name. If that field is not found, the
            // null-conditional calls skip the write.
            primary.activationState = new SerializableEntityStateType(typeof (EntityStates.Akali.Primary));
            FieldInfo primaryTypeNameFieldInfo = typeof(SerializableEntityStateType)
                ?.GetField("_typeName", BindingFlags.Instance | BindingFlags.NonPublic);
            primaryTypeNameFieldInfo?.SetValue(primary.activationState, typeof (EntityStates.Akali.Primary)?.AssemblyQualifiedName);
            // A 1 s recharge, while stockToConsume is 0, so activating it never spends its single
            // stock.
            primary.baseRechargeInterval = 1f;
            primary.baseMaxStock = 1;
            primary.rechargeStock = 1;
            primary.skillName = "SephSwipe";
            primary.skillNameToken = "Basic Attack";
            primary.skillDescriptionToken = "Akali slashes forward dealing 4x base damage; increased to 10x base damage if under her passive buff.";
            // Every skill here borrows the state machine name of commando's default secondary, so
            // all five run on that same machine.
            primary.activationStateMachineName = locator.secondary.skillFamily.variants[0].skillDef.activationStateMachineName; 
            primary.beginSkillCooldownOnSkillEnd = true;
            primary.interruptPriority = InterruptPriority.Any;
            primary.isCombatSkill = true;
            primary.cancelSprintingOnActivation = true;
            primary.canceledFromSprinting = false;
            primary.mustKeyPress = false;
            primary.requiredStock = 1;
            primary.stockToConsume = 0;
            primary.icon = Assets.PassiveIcon;

            // Each slot gets a family with a single variant, and the default index 0 points to it.
            SkillFamily primaryFamily = ScriptableObject.CreateInstance<SkillFamily>();
            primaryFamily.defaultVariantIndex = 0;
            primaryFamily.variants = new[]
            {
                new SkillFamily.Variant
                {
                    skillDef = primary, unlockableName = "", viewableNode = new ViewablesCatalog.Node("M1", false)
                }
            };
            primaryFamily.name = "akaliPrimary";

            //Secondary
            SkillDef secondary = ScriptableObject.CreateInstance<SkillDef>();
            secondary.activationState = new SerializableEntityStateType(typeof (EntityStates.Akali.Secondary));
            FieldInfo secondaryTypeNameFieldInfo = typeof(SerializableEntityStateType)
                ?.GetField("_typeName", BindingFlags.Instance | BindingFlags.NonPublic);
            secondaryTypeNameFieldInfo?.SetValue(secondary.activationState, typeof (EntityStates.Akali.Secondary)?.AssemblyQualifiedName);
            // Three charges that come back one at a time every 2.5 s, and the cooldown starts on
            // activation, not when the skill ends. Refilling all three from empty takes 7.5 s.
            secondary.baseRechargeInterval = 2.5f;
            secondary.baseMaxStock = 3;
            secondary.rechargeStock = 1;
            secondary.skillName = "SephSwipe";
            secondary.skillNameToken = "Five Point Strike";
            secondary.skillDescriptionToken = "Akali throws a flurry of kunais in the target direction, dealing 3x damage to enemies hit.";
            secondary.activationStateMachineName = locator.secondary.skillFamily.variants[0].skillDef.activationStateMachineName; 
            secondary.beginSkillCooldownOnSkillEnd = false;
            // Skill priority lets this secondary cut into the primary, which can be interrupted by
            // any priority.
            secondary.interruptPriority = InterruptPriority.Skill;
            secondary.isCombatSkill = true;
            secondary.canceledFromSprinting = false;
            secondary.mustKeyPress = true;
            secondary.requiredStock = 1;
            secondary.stockToConsume = 1;
            secondary.icon = Assets.KunaiIcon;

            SkillFamily secondaryFamily = ScriptableObject.CreateInstance<SkillFamily>();
            secondaryFamily.defaultVariantIndex = 0;
            secondaryFamily.variants = new[]
            {
                new SkillFamily.Variant
                {
                    skillDef = secondary, unlockableName = "", viewableNode = new ViewablesCatalog.Node("M1", false)
                }
            };
            secondaryFamily.name = "akaliSecondary";
            
            //Utility
            SkillDef utility = ScriptableObject.CreateInstance<SkillDef>();
            utility.activationState = new SerializableEntityStateType(typeof (EntityStates.Akali.Utility));
            FieldInfo utilityTypeNameFieldInfo = typeof(SerializableEntityStateType)
                ?.GetField("_typeName", BindingFlags.Instance | BindingFlags.NonPublic);
            utilityTypeNameFieldInfo?.SetValue(utility.activationState, typeof (EntityStates.Akali.Utility)?.AssemblyQualifiedName);
            // The longest cooldown of the skills here, counted only after the skill has ended.
            utility.baseRechargeInterval = 14f;
            utility.baseMaxStock = 1;
            utility.rechargeStock = 1;
            utility.skillName = "SephSwipe";
            utility.skillNameToken = "Twilight Shroud";
            utility.skillDescriptionToken = "Akali detonates a smoke bomb below her that renders her invisible and grants her bonus movement speed over the duration.";
            utility.activationStateMachineName = locator.secondary.skillFamily.variants[0].skillDef.activationStateMachineName; 
            utility.beginSkillCooldownOnSkillEnd = true;
            utility.interruptPriority = InterruptPriority.Skill;
            utility.isCombatSkill = true;
            utility.canceledFromSprinting = false;
            utility.mustKeyPress = true;
            utility.requiredStock = 1;
            utility.stockToConsume = 1;
            utility.icon = Assets.ShroudIcon;

            SkillFamily utilityFamily = ScriptableObject.CreateInstance<SkillFamily>();
            utilityFamily.defaultVariantIndex = 0;
            utilityFamily.variants = new[]
            {
                new SkillFamily.Variant
                {
                    skillDef = utility, unlockableName = "", viewableNode = new ViewablesCatalog.Node("M1", false)
                }
            };
            utilityFamily.name = "akaliUtility";
            
            //ULTIMATE 1
            SkillDef ultimate1 = ScriptableObject.CreateInstance<SkillDef>();
            // Uses PrioritySkill, the highest interrupt priority among these skills.
            ultimate1.activationState = new SerializableEntityStateType(typeof (EntityStates.Akali.Ultimate));
            FieldInfo ultimate1TypeNameFieldInfo = typeof(SerializableEntityStateType)
                ?.GetField("_typeName", BindingFlags.Instance | BindingFlags.NonPublic);
            ultimate1TypeNameFieldInfo?.SetValue(ultimate1.activationState, typeof (EntityStates.Akali.Ultimate)?.AssemblyQualifiedName);
            ultimate1.baseRechargeInterval = 10f;
            ultimate1.baseMaxStock = 1;
            ultimate1.rechargeStock = 1;
            ultimate1.skillName = "SephSwipe";
            ultimate1.skillNameToken = "Perfect Execution";
            ultimate1.skillDescriptionToken = "Akali dashes forward dealing 5x damage to all enemies hit. \nOn second cast, Akali dashes forward dealing 5x damage scaled upto 4x bonus damage based on opponents missing health.";
            ultimate1.activationStateMachineName = locator.secondary.skillFamily.variants[0].skillDef.activationStateMachineName; 
            ultimate1.beginSkillCooldownOnSkillEnd = true;
            ultimate1.interruptPriority = InterruptPriority.PrioritySkill;
            ultimate1.isCombatSkill = true;
            ultimate1.canceledFromSprinting = false;
            ultimate1.mustKeyPress = true;
            ultimate1.requiredStock = 1;
            ultimate1.stockToConsume = 1;
            ultimate1.icon = Assets.Ultimate1Icon;

            SkillFamily ultimate1Family = ScriptableObject.CreateInstance<SkillFamily>();
            ultimate1Family.defaultVariantIndex = 0;
            ultimate1Family.variants = new[]
            {
                new SkillFamily.Variant
                {
                    skillDef = ultimate1, unlockableName = "", viewableNode = new ViewablesCatalog.Node("M1", false)
                }
            };
            ultimate1Family.name = "akaliUltimate";
            
            //ULT 2
            SkillDef ultimate2 = ScriptableObject.CreateInstance<SkillDef>();
            // The second ultimate is built and registered but goes into no locator slot here; it
            // is only stored in Ultimate2Def for other code to use.
            ultimate2.activationState = new SerializableEntityStateType(typeof (EntityStates.Akali.Ultimate2));
            FieldInfo ultimate2TypeNameFieldInfo = typeof(SerializableEntityStateType)
                ?.GetField("_typeName", BindingFlags.Instance | BindingFlags.NonPublic);
            ultimate2TypeNameFieldInfo?.SetValue(ultimate2.activationState, typeof (EntityStates.Akali.Ultimate2)?.AssemblyQualifiedName);
            ultimate2.baseRechargeInterval = 1;
            ultimate2.baseMaxStock = 1;
            ultimate2.rechargeStock = 1;
            ultimate2.skillName = "akaliUlt2";
            ultimate2.skillNameToken = "akaliUlt2";
            ultimate2.skillDescriptionToken = "Sephiroth unleashes a barrage of deadly precise attacks at high speed.";
            ultimate2.activationStateMachineName = locator.secondary.skillFamily.variants[0].skillDef.activationStateMachineName; 
            ultimate2.beginSkillCooldownOnSkillEnd = true;
            ultimate2.interruptPriority = InterruptPriority.PrioritySkill;
            ultimate2.isCombatSkill = true;
            ultimate2.canceledFromSprinting = false;
            ultimate2.mustKeyPress = true;
            ultimate2.requiredStock = 1;
            ultimate2.stockToConsume = 1;
            ultimate2.icon = Assets.Ultimate2Icon;
            // A static reference, so code outside this class can reach this definition without
            // going through the locator.
            Ultimate2Def = ultimate2;

            SkillFamily ultimate2Family = ScriptableObject.CreateInstance<SkillFamily>();
            ultimate2Family.defaultVariantIndex = 0;
            ultimate2Family.variants = new[]
            {
                new SkillFamily.Variant()
                {
                    skillDef = ultimate2, unlockableName = "", viewableNode = new ViewablesCatalog.Node("M1", false)
                }
            };
            ultimate2Family.name = "akaliUlt2";

            

            // Each state type, skill definition and family is registered with LoadoutAPI; the
            // second ultimate is registered like the others.
            LoadoutAPI.AddSkill(typeof(EntityStates.Akali.Primary));
            LoadoutAPI.AddSkillDef(primary);
            LoadoutAPI.AddSkillFamily(primaryFamily);
            
            LoadoutAPI.AddSkill(typeof(EntityStates.Akali.Secondary));
            LoadoutAPI.AddSkillDef(secondary);
            LoadoutAPI.AddSkillFamily(secondaryFamily);
            
            LoadoutAPI.AddSkill(typeof(EntityStates.Akali.Utility));
            LoadoutAPI.AddSkillDef(utility);
            LoadoutAPI.AddSkillFamily(utilityFamily);

            LoadoutAPI.AddSkill(typeof(EntityStates.Akali.Ultimate));
            LoadoutAPI.AddSkillDef(ultimate1);
            LoadoutAPI.AddSkillFamily(ultimate1Family);
            
            LoadoutAPI.AddSkill(typeof(EntityStates.Akali.Ultimate2));
            LoadoutAPI.AddSkillDef(ultimate2);
            LoadoutAPI.AddSkillFamily(ultimate2Family);
            
            // Set our skills now to be the newly modified ones.
            Reflection.SetFieldValue<SkillFamily>(locator.primary, "_skillFamily", primaryFamily);
            Reflection.SetFieldValue<SkillFamily>(locator.secondary, "_skillFamily", secondaryFamily);
            Reflection.SetFieldValue<SkillFamily>(locator.utility, "_skillFamily", utilityFamily);
            // The special slot receives the first ultimate's family.
            Reflection.SetFieldValue<SkillFamily>(locator.special, "_skillFamily", ultimate1Family);
            
            // The passive handler is attached after the skills are in place on the same body
            // prefab.
            bodyPrefab.AddComponent<AkaliPassiveHandler>();
        }


        /// <summary>
        /// Only the listed stats change; every other stat keeps the value cloned from commando.
        /// Level fields are growth values that the game adds on top of the base values.
        /// </summary>
        private void RegisterStats(CharacterBody Body)
        {
            Body.baseJumpPower = 20;
            // Two jumps allow one jump in the air after the ground jump.
            Body.baseJumpCount = 2;
            
            Body.baseMaxHealth = 145;
            Body.levelMaxHealth = 45;
            Body.baseRegen = 4f;
            Body.levelRegen = 0.7f;
            Body.baseArmor = 18;
        }

        /// <summary>
        /// Spawns an effect only on the local machine and removes it after duration seconds; unlike
        /// RPCPlayFx it does not stop emission early and sends nothing over the network.
        /// </summary>
        public static void PlayFx(GameObject fx, Vector3 pos, Quaternion rotation, float duration)
        {
            GameObject go = Instantiate(fx, pos, rotation);
            Destroy(go, duration);
        }
    }
}
