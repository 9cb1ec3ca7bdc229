/*
 * Drops a smoke screen and drives the stealth it grants. OnEnter places the smoke on the ground
 * below the body, replaces any earlier smoke tracked by AkaliPassiveHandler, and starts two
 * coroutines on characterBody that keep running after this state ends. HandleSmokeScreen grows the
 * particle shape's radius and later stops the particles, while HandleCloakSpeedBoost checks each
 * fixed step whether the body stands in a ring tied to that growing radius and toggles cloak
 * buffs, stealth materials and the handler's stealthEnabled flag. Both coroutines stop early once
 * their particle system is destroyed, which is how a newer cast ends an older one.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using Akali;

namespace EntityStates.Akali
{
    public class Utility : BaseState
    {
        private global::Akali.Akali.ClientAnimatorTriggerContainer triggerContainer;
        private NetworkUser thisUser;
        private AkaliPassiveHandler passiveHandler;

        public override void OnEnter()
        {
            base.OnEnter();

            Vector3 pos = this.transform.position;
            Vector3 dir = Vector3.down;
            // Looks up to 15 units straight down for world geometry to rest the smoke on.
            float maxDistance = 15f;

            GameObject smokeObj;

            // With a ground hit the smoke sits at the hit point + 1 (playerSmokeYOffset) + 1
            // (smokeSpawnOffset) = 2 units above ground; without one, 1 unit above the body.
            if (Physics.Raycast(pos, dir, out RaycastHit raycastInfo, maxDistance, LayerIndex.world.mask))
            {
                smokeObj = GameObject.Instantiate(Assets.SmokeScreen, raycastInfo.point + Vector3.up * playerSmokeYOffset + smokeSpawnOffset, Assets.SmokeScreen.transform.rotation);
            }
            else
            {
                smokeObj = GameObject.Instantiate(Assets.SmokeScreen, transform.position + smokeSpawnOffset, Assets.SmokeScreen.transform.rotation);
            }


            // The handler holds the one current smoke object shared across casts.
            passiveHandler = GetComponent<AkaliPassiveHandler>();

            // Destroying the earlier smoke also destroys its particle system, so the older
            // coroutines see null and exit; its sounds are stopped on the authority.
            if (passiveHandler.currentSmokeParticles != null)
            {
                if (isAuthority)
                {
                    AkSoundEngine.StopAll(characterDirection.modelAnimator.gameObject);
                }

                GameObject.Destroy(passiveHandler.currentSmokeParticles);

            }

            // Stored before the coroutines start so the next cast can find and replace it.
            passiveHandler.currentSmokeParticles = smokeObj;

            // Started on characterBody because this state ends on its first authoritative tick.
            base.characterBody.StartCoroutine(HandleSmokeScreen(smokeObj));
            base.characterBody.StartCoroutine(HandleCloakSpeedBoost(smokeObj));

            // This handles the networking for the triggers, and is decently important.
            if (!base.isAuthority) return;
            // FirstOrDefault is null for a body no NetworkUser owns.
            thisUser = NetworkUser.readOnlyInstancesList.Where(x => x.GetCurrentBody() == characterBody).FirstOrDefault();

            triggerContainer = new global::Akali.Akali.ClientAnimatorTriggerContainer()
            {
                animName = triggerName,
                characterDirection = characterDirection.gameObject
            };

            // The local animator gets the trigger directly; the same trigger goes to
            // NetServerRequestAnimTrigger with the owning user.
            characterDirection.modelAnimator.SetTrigger(triggerName);
            global::Akali.Akali.NetServerRequestAnimTrigger.Invoke(triggerContainer, thisUser);

            AkSoundEngine.PostEvent(Sounds.AkaliW, characterBody.gameObject);
        }

        /// <summary>
        /// Grows the smoke over smokeRadiusLerpDuration, holds it until smokeDuration, then stops
        /// emission.
        /// </summary>
        IEnumerator HandleSmokeScreen(GameObject smokeObj)
        {
            var particles = smokeObj.GetComponentInChildren<ParticleSystem>();
            // ShapeModule is a handle into the particle system, so assigning shape.radius below
            // changes the live system.
            ParticleSystem.ShapeModule shape = particles.shape;

            float count = 0;

            float initRadius = shape.radius;

            // count rises by fixedDeltaTime / 5 per fixed step; at a 0.02 s step that is 250
            // steps, about 5 s, with the last lerped value just under smokeEndRadius.
            while (count < 1)
            {
                // Unity's == reports destroyed objects as null, so smoke destroyed by a later cast
                // ends this coroutine.
                if (particles == null)
                {
                    yield break;
                }

                shape.radius = Mathf.Lerp(initRadius, smokeEndRadius, count);
                count += Time.fixedDeltaTime / smokeRadiusLerpDuration;

                yield return new WaitForFixedUpdate();
            }

            if (particles == null)
            {
                yield break;
            }

            // Snaps to the exact end radius, then waits 7 − 5 = 2 s so the smoke lasts
            // smokeDuration in all; the check skips the wait when the lerp is not shorter.
            shape.radius = smokeEndRadius;
            if (smokeDuration - smokeRadiusLerpDuration > 0)
                yield return new WaitForSeconds(smokeDuration - smokeRadiusLerpDuration);

            if (particles != null)
            {
                // Stops emission so existing particles can fade, and destroys the ParticleSystem 3
                // s later.
                particles.Stop();
                GameObject.Destroy(particles, 3f);
            }
        }

        /// <summary>
        /// Runs for smokeDuration plus 0.5 s, re-evaluating every fixed step; buffs and materials
        /// change only on a transition, while stealthEnabled is written each step.
        /// </summary>
        IEnumerator HandleCloakSpeedBoost(GameObject smokeObj)
        {
            var particles = smokeObj.GetComponentInChildren<ParticleSystem>();
            ParticleSystem.ShapeModule shape = particles.shape;

            float initRadius = shape.radius;

            SkinnedMeshRenderer akaliModel = characterDirection.modelAnimator.GetComponentInChildren<SkinnedMeshRenderer>();

            float timer = 0;

            Vector3 playerPos = Vector3.zero;
            // Smoke position is captured once for the height check, while the horizontal check
            // reads the live transform.
            Vector3 smokePos = smokeObj.transform.position;

            float durationPadding = 0.5f;

            // Copied once so the loop, which keeps running after the state has exited, uses the
            // value from when the smoke was cast.
            bool isAuthority = base.isAuthority;

            while (timer < smokeDuration + durationPadding)
            {
                if (particles == null)
                {
                    yield break;
                }

                // The band moves out with the smoke's growth g = shape.radius − initRadius: at g =
                // 0 it is (−2.25, 5.5), so any distance under 5.5 counts; at g = 4 it is (1.75,
                // 9.5).
                float minRadius = shape.radius - initRadius - smokeMinRadiusOffset;
                float maxRadius = shape.radius - initRadius + smokeMaxRadiusOffset;

                playerPos = transform.position;
                // Distance is horizontal: the player's height is set to the smoke's before
                // measuring.
                playerPos.y = smokeObj.transform.position.y;

                bool eligibleForBuffs = false;

                if (Vector3.Distance(smokeObj.transform.position, playerPos) > minRadius && Vector3.Distance(smokeObj.transform.position, playerPos) < maxRadius)
                {
                    // Counts only while the current state allows interruption at Any, the lowest
                    // priority.
                    if (this.outer.CanInterruptState(InterruptPriority.Any))
                        eligibleForBuffs = true;
                }

                // Check if the player has wandered too high above or below the smokescreen.
                if (Mathf.Abs((smokePos - transform.position).y) > smokeMaxYOffset)
                {
                    eligibleForBuffs = false;
                }

                if (eligibleForBuffs)
                {
                    // Add Cloak and CloakSpeed
                    if (!HasBuff(BuffCatalog.FindBuffIndex("Cloak")))
                        characterBody.AddBuff(BuffCatalog.FindBuffIndex("Cloak"));

                    if (!HasBuff(BuffCatalog.FindBuffIndex("CloakSpeed")))
                        characterBody.AddBuff(BuffCatalog.FindBuffIndex("CloakSpeed"));

                    // Slot 0's texture shows which set is on, so the swap, burst effect and music
                    // happen once per transition; slots 0 and 2 take the body material, 1 and 4
                    // the scythe material, so the renderer needs at least five slots.
                    if (akaliModel.materials[0].mainTexture == Assets.BodyMat.mainTexture)
                    {
                        Material[] arr = akaliModel.materials.ToArray();
                        arr[0] = Assets.BodyMatStealth;
                        arr[2] = Assets.BodyMatStealth;
                        arr[1] = Assets.ScytheMatStealth;
                        arr[4] = Assets.ScytheMatStealth;

                        akaliModel.materials = arr;

                        var smoke = GameObject.Instantiate(Assets.SmokeBurstFx, transform.position + Vector3.down, Assets.SmokeBurstFx.transform.rotation);
                        GameObject.Destroy(smoke, 3f);

                        if (isAuthority)
                            AkSoundEngine.PostEvent(Sounds.AkaliW_Music, characterDirection.modelAnimator.gameObject);
                    }

                    // Written on the authority only, every step while eligible.
                    if (isAuthority)
                            passiveHandler.stealthEnabled = true;


                }
                else
                {
                    // Remove Cloak and CloakSpeed
                    if (HasBuff(BuffCatalog.FindBuffIndex("Cloak")))
                        characterBody.RemoveBuff(BuffCatalog.FindBuffIndex("Cloak"));

                    if (HasBuff(BuffCatalog.FindBuffIndex("CloakSpeed")))
                        characterBody.RemoveBuff(BuffCatalog.FindBuffIndex("CloakSpeed"));

                    // Reverse swap, only when slot 0 currently holds the stealth texture, so
                    // leaving the smoke plays the burst and stops sounds once.
                    if (akaliModel.materials[0].mainTexture == Assets.BodyMatStealth.mainTexture)
                    {
                        Material[] arr = akaliModel.materials.ToArray();
                        arr[0] = Assets.BodyMat;
                        arr[2] = Assets.BodyMat;
                        arr[1] = Assets.ScytheMat;
                        arr[4] = Assets.ScytheMat;

                        akaliModel.materials = arr;

                        var smoke = GameObject.Instantiate(Assets.SmokeBurstFx, transform.position + Vector3.down, Assets.SmokeBurstFx.transform.rotation);
                        GameObject.Destroy(smoke, 3f);

                        if (isAuthority)
                            AkSoundEngine.StopAll(characterDirection.modelAnimator.gameObject);
                    }

                    if (isAuthority)
                        passiveHandler.stealthEnabled = false;

                }

                // timer advances one fixed step per loop, so the loop covers 7.5 s of fixed steps.
                timer += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            // After the loop the buffs, materials and flag are reset regardless of where the body
            // stands, ending stealth when the smoke expires.
            if (HasBuff(BuffCatalog.FindBuffIndex("Cloak")))
                characterBody.RemoveBuff(BuffCatalog.FindBuffIndex("Cloak"));

            if (HasBuff(BuffCatalog.FindBuffIndex("CloakSpeed")))
                characterBody.RemoveBuff(BuffCatalog.FindBuffIndex("CloakSpeed"));

            if (akaliModel.materials[0].mainTexture == Assets.BodyMatStealth.mainTexture)
            {
                Material[] arr = akaliModel.materials.ToArray();
                arr[0] = Assets.BodyMat;
                arr[2] = Assets.BodyMat;
                arr[1] = Assets.ScytheMat;
                arr[4] = Assets.ScytheMat;

                akaliModel.materials = arr;

                var smoke = GameObject.Instantiate(Assets.SmokeBurstFx, transform.position + Vector3.down, Assets.SmokeBurstFx.transform.rotation);
                GameObject.Destroy(smoke, 3f);

                if (isAuthority)
                    AkSoundEngine.StopAll(characterDirection.modelAnimator.gameObject);
            }

            if (isAuthority)
                passiveHandler.stealthEnabled = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority) return;
            

            // hitDuration stays 0, so the first authoritative tick returns to the main state while
            // the coroutines carry on.
            if (base.fixedAge >= hitDuration)
            {
                this.outer.SetNextStateToMain();
            }

            return;
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // PrioritySkill as minimum priority: lower-priority interrupts cannot end this state.
            return InterruptPriority.PrioritySkill;
        }

        private float hitDuration = 0f;
        private string triggerName = "CastW";

        /// <summary>
        /// Total smoke life in seconds; the cloak loop runs 0.5 s longer.
        /// </summary>
        private float smokeDuration = 7f;
        private float smokeRadiusLerpDuration = 5f;
        private float smokeEndRadius = 9f;

        /// <summary>
        /// Ring edges around the growth: the inner edge sits 2.25 inside it, the outer edge 5.5
        /// beyond it.
        /// </summary>
        private float smokeMinRadiusOffset = 2.25f;
        private float smokeMaxRadiusOffset = 5.5f;

        private Vector3 smokeSpawnOffset = new Vector3(0, 1, 0);
        /// <summary>
        /// Largest vertical gap between the body and the smoke's starting position for cloak to
        /// apply.
        /// </summary>
        private float smokeMaxYOffset = 5f;

        /// <summary>
        /// Lift above the ground hit point, added on top of smokeSpawnOffset.
        /// </summary>
        private float playerSmokeYOffset = 1f;
    }
}
