/*
 * Runs the first dash of a two-part special. On entry it sizes the dash from an animation clip,
 * grants timed invincibility on the server and plays the start trigger. Each authoritative fixed
 * tick then drives the body along the frozen aim direction and damages enemies in a sphere around
 * it through ColliderDamage, whose allReadyDamaged list lets each HurtBoxGroup take one hit per
 * dash. On exit the body is slowed, and a coroutine on characterBody swaps the special slot to
 * Ultimate2Def for dash2WaitTime real seconds before unsetting it.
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
    public class Ultimate : BaseState
    {
        /// <summary>
        /// Built on the authority in OnEnter and reused for the hit trigger; it carries the trigger
        /// name and direction object handed to NetServerRequestAnimTrigger.
        /// </summary>
        private global::Akali.Akali.ClientAnimatorTriggerContainer triggerContainer;
        private NetworkUser thisUser;
        private Vector3 aimDir;
        private KinematicCharacterMotor kineMotor;
        private AkaliPassiveHandler passiveHandler;

        public override void OnEnter()
        {
            base.OnEnter();

            // Dash length is the matching clip's length scaled by dash1TimeDashing: a 1.0 s clip
            // gives 0.85 s, which is also how long invincibility lasts and when FixedUpdate leaves
            // the state.
            hitDuration = GetAnimationTime(animDash1Name) * dash1TimeDashing;

            // Only the server adds the timed buff, lasting exactly hitDuration.
            if (NetworkServer.active)
                characterBody.AddTimedBuff(BuffCatalog.FindBuffIndex("HiddenInvincibility"), hitDuration);

            passiveHandler = GetComponent<AkaliPassiveHandler>();

            // Freeze the direction.
            if (!base.isAuthority) return;

            // Read once, so turning the camera mid-dash does not steer; non-authority instances
            // return above with aimDir unset, and FixedUpdate also returns for them before using
            // it.
            aimDir = GetAimRay().direction.normalized;
            kineMotor = GetComponent<KinematicCharacterMotor>();

            // FirstOrDefault yields null when no NetworkUser currently owns this body, and that
            // null is what gets passed on with the trigger.
            thisUser = NetworkUser.readOnlyInstancesList.Where(x => x.GetCurrentBody() == characterBody).FirstOrDefault();
            triggerContainer = new global::Akali.Akali.ClientAnimatorTriggerContainer()
            {
                animName = animDash1Trigger,
                characterDirection = characterDirection.gameObject
            };



            // Aim mode lasts 40% of the dash, e.g. 0.34 s for a 0.85 s dash.
            base.StartAimMode(hitDuration * 0.4f, true);
            characterDirection.modelAnimator.SetTrigger(animDash1Trigger);
            global::Akali.Akali.NetServerRequestAnimTrigger.Invoke(triggerContainer, thisUser);
            AkSoundEngine.PostEvent(Sounds.AkaliDash1, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority) return;

            // Velocity is overwritten every tick rather than added to, so the dash covers
            // dash1Speed × hitDuration, e.g. 35 × 0.85 = 29.75 units, whatever the input.
            characterMotor.velocity = aimDir * dash1Speed;
            characterDirection.forward = aimDir;
            // Set every tick to keep the kinematic motor from snapping back to the ground; OnExit
            // clears it.
            kineMotor.MustUnground = true;
            // CollectEnemies halves scale.x, so dash1Radius 5 gives a 2.5-unit overlap sphere.
            var colliders = CollectEnemies(transform.position, Vector3.one * dash1Radius);

            // hit reports whether anything has been damaged during this state so far, not just on
            // this tick; triggeredDash1Hit makes the hit animation and sound fire once.
            bool hit = ColliderDamage(colliders, dash1Damage, dash1Coeff);
            if (hit && !triggeredDash1Hit)
            {
                triggeredDash1Hit = true;

                // Invoke the one to let the models animate.
                if (triggerContainer == null) triggerContainer = new global::Akali.Akali.ClientAnimatorTriggerContainer();
                triggerContainer.animName = animDash1HitTrigger;
                triggerContainer.characterDirection = characterDirection.gameObject;
                characterDirection.modelAnimator.SetTrigger(animDash1HitTrigger);
                global::Akali.Akali.NetServerRequestAnimTrigger.Invoke(triggerContainer, thisUser);
                AkSoundEngine.PostEvent(Sounds.AkaliDash1Hit, gameObject);
            }

            // fixedAge counts from OnEnter, so the dash ends on the first tick at or past
            // hitDuration.
            if (base.fixedAge >= hitDuration)
            {
                this.outer.SetNextStateToMain();
            }

            return;
        }

        /// <summary>
        /// Runs on characterBody rather than this state, so it keeps going after OnExit; the wait
        /// uses real time, unaffected by time scale.
        /// </summary>
        IEnumerator SwapUltimateStance()
        {
            // Contextual-priority override; Ultimate2.OnExit unsets the same def at the same
            // priority.
            skillLocator.special.SetSkillOverride(gameObject, global::Akali.Akali.Ultimate2Def, GenericSkill.SkillOverridePriority.Contextual);

            yield return new WaitForSecondsRealtime(dash2WaitTime);

            if (skillLocator != null)
            {
                skillLocator.special.UnsetSkillOverride(gameObject, global::Akali.Akali.Ultimate2Def, GenericSkill.SkillOverridePriority.Contextual);
            }
        }

        public override void OnExit()
        {
            if (kineMotor)
                kineMotor.MustUnground = false;
            // Keeps 5% of the dash velocity, e.g. 35 becomes 1.75, so the body does not carry full
            // dash speed past the end.
            if (characterMotor)
                characterMotor.velocity *= 0.05f;

            // Started on every exit, including a dash ended early by an interrupt.
            characterBody.StartCoroutine(SwapUltimateStance());

            base.OnExit();
        }

        /// <summary>
        /// Vehicle as minimum priority means only interrupts at that level or above can end the
        /// dash early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }

        private float GetAnimationTime(string clipName)
        {
            // Case-insensitive search of the controller's clips; First throws
            // InvalidOperationException when no clip has that name.
            float time = this.characterDirection.modelAnimator.runtimeAnimatorController.animationClips.Where(x => x.name.ToLower().Equals(clipName.ToLower())).First().length;

            return time;
        }

        private Collider[] CollectEnemies(Vector3 position, Vector3 scale)
        {
            // scale is treated as a diameter: only x is read and halved.
            float radius = scale.x / 2f;

            return Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
        }

        private bool ColliderDamage(Collider[] array, float damageMulti, float coeff)
        {
            // Keeps colliders carrying a HurtBox on their own object; GetComponentInChildren below
            // checks the object itself first, so it finds that same HurtBox.
            var arr = array.Where(x => x.GetComponent<HurtBox>() != null);

            Vector3 closestPoint = Vector3.zero;

            foreach (Collider collider in arr)
            {
                HurtBox hurtBox = collider.GetComponentInChildren<HurtBox>();
                if (hurtBox == null)
                {
                    continue;
                }
                // Skips the body's own hurtboxes, groups already hit in this state, and teammates,
                // in that order.
                if (hurtBox.healthComponent == base.healthComponent)
                {
                    continue;
                }
                if (this.allReadyDamaged.Where(x => x == hurtBox.hurtBoxGroup).Count() > 0)
                {
                    continue;
                }
                if (hurtBox.teamIndex == base.teamComponent.teamIndex)
                {
                    continue;
                }
                // Recorded before damage is sent, so other colliders of the same group, later in
                // this loop or on later ticks, are skipped.
                this.allReadyDamaged.Add(hurtBox.hurtBoxGroup);

                DamageInfo damageInfo = new DamageInfo();
                // Damage is damageStat × damageMulti, e.g. 12 × 5 = 60, with crit rolled per
                // target.
                damageInfo.damage = this.damageStat * damageMulti;
                damageInfo.attacker = base.gameObject;
                damageInfo.procCoefficient = coeff;
                damageInfo.position = hurtBox.transform.position;
                damageInfo.crit = base.RollCrit();

                global::Akali.Akali.ServerDamageContainer serverDamageContainer = new global::Akali.Akali.ServerDamageContainer(damageInfo, hurtBox.healthComponent.gameObject);

                global::Akali.Akali.NetRequestDoDamage.Invoke(serverDamageContainer, null);

                var hit = hurtBox.collider.ClosestPoint(transform.position);

                global::Akali.Akali.PlayFx(global::Akali.Assets.HitFx, hit, Quaternion.identity, 1f);

                // Vector3.zero stands for no hit yet; the hit point nearest the body over this
                // call wins.
                if (closestPoint == Vector3.zero)
                    closestPoint = hit;
                else if (Vector3.Distance(hit, transform.position) < Vector3.Distance(closestPoint, transform.position))
                    closestPoint = hit;
            }

            // The passive spawn is attempted at most once per call, and only when this call
            // damaged a new target.
            if (closestPoint != Vector3.zero)
            {
                if (passiveHandler != null)
                    passiveHandler.AttemptSpawnPassive(closestPoint);
            }

            // True once allReadyDamaged has any entry, so after the first hit it stays true for
            // the rest of the state.
            return this.allReadyDamaged != null && this.allReadyDamaged.Count > 0;
        }

        private float hitDuration = 0f;
        private float dash1Speed = 35f;
        private float dash1TimeDashing = 0.85f;
        private string animDash1Name = "Akali_R_Dash1";
        private string animDash1HitName = "Akali_R_Dash1Hit";
        private string animDash2Name = "Akali_R_Dash2";
        private string animDash2OutName = "Akali_R_Dash2Out";

        private string animDash1Trigger = "CastR1";
        private string animDash1HitTrigger = "CastR1Hit";
        private string animDash2Trigger = "CastR2";

        private bool triggeredDash1Hit = false;
        private float dash1Radius = 5f;
        private float dash1Coeff = 1f;
        private float dash1Damage = 5f;

        private float dash2WaitTime = 10f;

        /// <summary>
        /// Each state instance starts with an empty list, so every dash can hit each enemy group
        /// once.
        /// </summary>
        private List<HurtBoxGroup> allReadyDamaged = new List<HurtBoxGroup>();
    }
}
