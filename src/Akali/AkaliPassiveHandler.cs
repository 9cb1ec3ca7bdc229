/*
 * Runs the character's passive: a circle is spawned at a point, and leaving it beyond a radius
 * during its lifetime puts the character into a timed passive state. AttemptSpawnPassive creates
 * the circle and starts a short speed boost. Update turns the circle toward the character, expires
 * it, and checks the leave radius. On leaving, it starts the trail, the sound and a stronger
 * boost. Every frame it also sends the passive flag to the local animator and through a server
 * request. The class also keeps a two-step attack counter and, in FixedUpdate, fades a stealth
 * vignette toward stealthEnabled.
 */
using Akali;
using R2API.Utils;
using RoR2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static Akali.Akali;

namespace Akali
{
    public class AkaliPassiveHandler : MonoBehaviour
    {
        private CharacterDirection direction;
        private CharacterBody body;
        private NetworkUser thisUser;

        //Passive Spawn
        private GameObject PassiveCircle = null;
        /// <summary>
        /// Seconds a circle lives after CircleSpawnTime before Update fades it out unused.
        /// </summary>
        private float CircleDuration = 4f;
        private float CircleSpawnTime = 0f; //Set this when spawned
        private float CircleFadeTime = 0.25f;
        /// <summary>
        /// Set by DestroyCircle, because PassiveCircle stays non-null until the delayed Destroy
        /// runs 0.3 s later (0.25 + 0.05). It stops Update from fading the same circle twice or
        /// entering the passive from a dying circle.
        /// </summary>
        private bool IsDestroying = false;

        public bool IsInPassive = false;
        /// <summary>
        /// The passive ends once Time.time passes this plus IsInPassiveDuration (4 s);
        /// TurnOffPassiveState back-dates it to end early.
        /// </summary>
        private float IsInPassiveStartTime = 0f;//Set this when in the passive state
        private float IsInPassiveDuration = 4f;

        /// <summary>
        /// UpdateRotation moves the circle to the character's height first, so the distance test
        /// against this radius is effectively horizontal.
        /// </summary>
        private float CircleLeaveRadius = 7.6f;
        private float trailTravelDuration = 0.2f;

        public enum AttackCount
        {
            attack1,
            attack2
        }
        /// <summary>
        /// Cycled by IncrementAttackCount and read through GetCurrentAttackCount.
        /// </summary>
        private AttackCount currentAttack = AttackCount.attack1;

        //Buffs
        private float pickupPassiveMoveSpeedBuff = 1.6f;
        private float spawnPassiveMoveSpeedBuff = 1.25f;
        /// <summary>
        /// Both the spawn boost (1.25x) and the pickup boost (1.6x) decay over this same 1.1 s.
        /// </summary>
        private float pickupPassiveSpeedBuffDuration = 1.1f;
        /// <summary>
        /// Captured in Start before any boost changes body.baseMoveSpeed; every boost lerps from a
        /// multiple of it back down to it.
        /// </summary>
        private float baseMovementSpeed;
        /// <summary>
        /// Holds the running boost so that a new boost stops the old one instead of stacking.
        /// </summary>
        private Coroutine speedBuffCoroutine;

        //Stealth
        private float stealthOverlayOpacity = 0.5f;
        public bool stealthEnabled = false;
        private float stealthFadeDuration = 0.25f;
        /// <summary>
        /// Fade progress from 0 to 1; FixedUpdate moves it by fixedDeltaTime / 0.25, so a full fade
        /// in or out takes 0.25 s.
        /// </summary>
        private float stealthCurrentTimer = 0f;

        private GameObject stealthCanvas;
        private Image stealthOverlayImage;
        private Color stealthOverlayColor;
        private Color stealthOverlayEndColor;

        public GameObject currentSmokeParticles = null;
        /// <summary>
        /// These containers are reused for every request, and their animName is rewritten before
        /// each send.
        /// </summary>
        private ClientAnimatorTriggerContainer netTriggerContainer;
        private ClientAnimatorBoolContainer netBoolContainer;

    #region Passive Spawn Functions

        void Start()
        {
            direction = this.transform.GetComponentInChildren<CharacterDirection>();
            body = this.transform.GetComponentInChildren<CharacterBody>();
            // Picks the user who plays this body; can be null if none does, and that null is
            // passed to every network request below.
            thisUser = NetworkUser.readOnlyInstancesList.Where(x => x.GetCurrentBody() == body).FirstOrDefault();
            netTriggerContainer = new ClientAnimatorTriggerContainer();
            netTriggerContainer.characterDirection = direction.gameObject;
            netTriggerContainer.animName = "beginPassive";
            netBoolContainer = new ClientAnimatorBoolContainer();
            netBoolContainer.characterDirection = direction.gameObject;
            netBoolContainer.animName = "isPassive";
            baseMovementSpeed = body.baseMoveSpeed;

            stealthCanvas = UnityEngine.Object.Instantiate(Assets.StealthCanvas);
            // This takes the first Image whose name contains "Vignette"; FixedUpdate skips the
            // fade when none was found.
            this.stealthOverlayImage = stealthCanvas.GetComponentsInChildren<Image>().Where(x => x.name.Contains("Vignette")).FirstOrDefault();
            stealthOverlayColor = this.stealthOverlayImage.color;
            // The overlay keeps its RGB and fades toward an alpha of 0.5 while stealth is on.
            stealthOverlayEndColor = new Color(stealthOverlayColor.r, stealthOverlayColor.g, stealthOverlayColor.b, stealthOverlayOpacity);
        }

        // The overlay is not under the body, so it goes with the handler.
        private void OnDestroy()
        {
            Destroy(stealthCanvas);
        }

        /// <summary>
        /// Does nothing while a circle exists, including one still fading out, or while the passive
        /// is active. Otherwise it places the circle, fades it in, plays the spin effect and starts
        /// the spawn boost.
        /// </summary>
        public void AttemptSpawnPassive(Vector3 spawnPos)
        {
            if (PassiveCircle != null) return;
            if (IsInPassive) return;
            PassiveCircle = Instantiate(Assets.PassiveCircle, spawnPos, Quaternion.identity);
            UpdateRotation();

            CircleSpawnTime = Time.time;
            IsDestroying = false;

            foreach (var renderer in PassiveCircle.GetComponentsInChildren<SpriteRenderer>())
            {
                var initColor = renderer.color;
                var endColor = new Color(initColor.r, initColor.g, initColor.b, 0);
                // The transparent color is passed as the start, so each sprite fades in from alpha
                // 0 to its own color.
                StartCoroutine(CrossFadeColor(renderer, endColor, initColor, CircleFadeTime));
            }

            CreateCircleSpinFx(PassiveCircle.transform.position);

            DecayingSpeedBuff(spawnPassiveMoveSpeedBuff, pickupPassiveSpeedBuffDuration);
        }

        /// <summary>
        /// The order matters: the circle is positioned, then expired, then tested for leaving, and
        /// only then is the passive flag sent.
        /// </summary>
        private void Update()
        {
            UpdateRotation();

            //Passive Scythe Spawn Circle Checks
            if (Time.time > (CircleSpawnTime + CircleDuration))
            {
                if (PassiveCircle != null && !IsDestroying)
                {
                    DestroyCircle();
                }
            }

            if (PassiveCircle != null && !IsDestroying)
            {
                if (!IsInPassive)
                {
                    if (Vector3.Distance(transform.position, PassiveCircle.transform.position) > CircleLeaveRadius)
                    {
                        // DestroyCircle sets IsDestroying, so this branch runs at most once per
                        // circle.
                        IsInPassive = true;
                        netTriggerContainer.animName = "beginPassive";
                        Akali.NetServerRequestAnimTrigger.Invoke(netTriggerContainer, thisUser);
                        direction.modelAnimator.SetTrigger("beginPassive");
                        DestroyCircle();
                        IsInPassiveStartTime = Time.time; //Make sure to set this
                        // PassiveCircle is still usable here because DestroyCircle only schedules
                        // its destruction.
                        CreateCircleSpinFx(PassiveCircle.transform.position);


                        //Trail
                        var trail = UnityEngine.Object.Instantiate(Assets.NoiseTrail);
                        // Hook_Short and TrailSpawnPoint are matched by name, ignoring case; if
                        // either is missing, the trail is not moved.
                        var shortHook = direction.modelAnimator.transform.root.GetComponentsInChildren<Transform>().Where(x => x.name.Equals("Hook_Short", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                        var initPos = PassiveCircle.GetComponentsInChildren<Transform>().Where(x => x.name.Equals("TrailSpawnPoint", StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                        if (trail && shortHook && initPos)
                        {
                            // The trail flies from the circle to the hook over 0.2 s and follows
                            // the hook as it moves. Emission stops on arrival, and the object is
                            // removed 5.2 s after it is created.
                            StartCoroutine(MoveToPos(trail.transform, initPos.position, shortHook.transform, trailTravelDuration));
                            var particles = trail.GetComponent<ParticleSystem>();
                            if (particles) StartCoroutine(DisableEmission(particles, trailTravelDuration));
                            UnityEngine.Object.Destroy(trail, trailTravelDuration + 5);
                        }

                        //SFX              
                        AkSoundEngine.PostEvent(Sounds.AkaliPassivePickup, base.gameObject);

                        // The 1.6x pickup boost replaces any spawn boost still running.
                        DecayingSpeedBuff(pickupPassiveMoveSpeedBuff, pickupPassiveSpeedBuffDuration);
                    }
                }
            }

            if (IsInPassive)
            {
                if (Time.time > (IsInPassiveStartTime + IsInPassiveDuration))
                {
                    IsInPassive = false;
                }
            }

            // The flag is sent through NetServerRequestAnimBool every frame, not only when it
            // changes, and is also set on the local animator.
            netBoolContainer.animName = "isPassive";
            netBoolContainer.animBool = IsInPassive;
            Akali.NetServerRequestAnimBool.Invoke(netBoolContainer, thisUser);
            direction.modelAnimator.SetBool("isPassive", IsInPassive);
        }

        /// <summary>
        /// Ends the passive at once. Back-dating the start by the full duration makes the timer
        /// read as already expired, and the next Update sends false.
        /// </summary>
        public void TurnOffPassiveState()
        {
            IsInPassive = false;
            IsInPassiveStartTime = Time.time - IsInPassiveDuration;
            direction.modelAnimator.SetBool("isPassive", false);
        }

        /// <summary>
        /// Turns the circle to face the character along a direction with no vertical part, then
        /// moves the circle to the character's height.
        /// </summary>
        private void UpdateRotation()
        {
            if (PassiveCircle != null)
            {
                var direction = transform.position - PassiveCircle.transform.position;
                direction.Normalize();
                direction.y = 0;
                PassiveCircle.transform.rotation = Util.QuaternionSafeLookRotation(direction);

                var circlePos = PassiveCircle.transform.position;
                circlePos.y = transform.position.y;
                PassiveCircle.transform.position = circlePos;
            }
        }

        /// <summary>
        /// Lerps in fixed-update steps: with a 0.02 s step and a 0.25 s duration, count rises by
        /// 0.08 per step, so the fade takes about 13 steps. It stops early if the renderer is
        /// destroyed, as happens when a circle is destroyed mid-fade.
        /// </summary>
        public IEnumerator CrossFadeColor(SpriteRenderer renderer, Color initColor, Color endColor, float duration)
        {
            //To ensure no weirdness
            renderer.color = initColor;

            var count = 0f;
            while (count < 1f)
            {
                if (renderer == null) yield break;
                renderer.color = Color.Lerp(initColor, endColor, count);
                count += Time.fixedDeltaTime / duration;
                yield return new WaitForFixedUpdate();
            }

            renderer.color = endColor;
        }

        /// <summary>
        /// Fades each sprite from its current color to transparent over 0.25 s, then destroys the
        /// circle 0.05 s after that. PassiveCircle must be non-null when this is called.
        /// </summary>
        private void DestroyCircle()
        {
            foreach (var renderer in PassiveCircle.GetComponentsInChildren<SpriteRenderer>())
            {
                var initColor = renderer.color;
                var endColor = new Color(initColor.r, initColor.g, initColor.b, 0);
                StartCoroutine(CrossFadeColor(renderer, initColor, endColor, CircleFadeTime));
            }

            UnityEngine.Object.Destroy(PassiveCircle.gameObject, CircleFadeTime + 0.05f);
            IsDestroying = true;
        }

        private void CreateCircleSpinFx(Vector3 pos)
        {
            var go = UnityEngine.Object.Instantiate(Assets.PassiveSpinRingAnim, pos, Quaternion.identity);
            // The spin effect removes itself after 2 s.
            UnityEngine.Object.Destroy(go, 2);
        }

        /// <summary>
        /// Reads destination.position on every step, so the object tracks a moving target and then
        /// snaps onto it at the end.
        /// </summary>
        private IEnumerator MoveToPos(Transform obj, Vector3 initPoint, Transform destination, float duration)
        {
            var count = 0f;
            while (count < 1f)
            {
                if (obj == null) yield break;
                if (destination == null) yield break;
                obj.position = Vector3.Lerp(initPoint, destination.position, count);
                count += Time.fixedDeltaTime / duration;
                yield return new WaitForFixedUpdate();
            }
            obj.position = destination.position;
        }

        private IEnumerator DisableEmission(ParticleSystem system, float delay)
        {
            yield return new WaitForSeconds(delay);
            // Stopping the system ends new emission, but particles already emitted stay.
            if (system) system.Stop();
        }

        #endregion

        public AttackCount GetCurrentAttackCount()
        {
            return this.currentAttack;
        }

        /// <summary>
        /// Cycles attack1, attack2, attack1 and so on.
        /// </summary>
        public void IncrementAttackCount()
        {
            if (this.currentAttack != AttackCount.attack2)
                this.currentAttack = this.currentAttack + 1; //If not attack2, increment up by 1
            else
                this.currentAttack = AttackCount.attack1; //else, if its attack2, return to attack1
        }

        private void FixedUpdate()
        {
            if (this.stealthOverlayImage != null)
            {
                // The overlay eases toward full stealth tint while stealthEnabled is true and back
                // toward its original color when it is false.
                if (stealthEnabled)
                    stealthCurrentTimer += Time.fixedDeltaTime / stealthFadeDuration;
                else
                    stealthCurrentTimer -= Time.fixedDeltaTime / stealthFadeDuration;

                stealthCurrentTimer = Mathf.Clamp(stealthCurrentTimer, 0f, 1f);

                this.stealthOverlayImage.color = Color.Lerp(this.stealthOverlayColor, this.stealthOverlayEndColor, this.stealthCurrentTimer);
            }
        }

        /// <summary>
        /// The coroutine runs on the body, so it is started and stopped through body.
        /// </summary>
        public void DecayingSpeedBuff(float multi, float duration)
        {
            if (speedBuffCoroutine != null) body.StopCoroutine(speedBuffCoroutine);
            speedBuffCoroutine = body.StartCoroutine(DecayingSpeedCoroutine(multi, duration));
        }

        private IEnumerator DecayingSpeedCoroutine(float multiplier, float duration)
        {
            // For example, with a base of 7 and a multiplier of 1.6, speed starts at 11.2 and
            // lerps down to 7. Stats are recalculated on each step so each change takes effect,
            // and the speed ends exactly at the base.
            var boostedMoveSpeed = baseMovementSpeed * multiplier;
            var count = 0f;
            while (count < 1f)
            {
                this.body.baseMoveSpeed = Mathf.Lerp(boostedMoveSpeed, baseMovementSpeed, count);
                this.body.RecalculateStats();
                count += Time.fixedDeltaTime / duration;
                yield return new WaitForFixedUpdate();
            }

            this.body.baseMoveSpeed = baseMovementSpeed;
            this.body.RecalculateStats();
        }
    }
}
