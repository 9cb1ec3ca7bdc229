/*
 * Runs the second dash of the special, following the first dash's flow but faster and with damage
 * that grows as the target's health drops. On entry it sizes the dash from a sped-up clip, grants
 * server-side invincibility and attaches a trail object below the body. Each authoritative fixed
 * tick drives the body along the frozen aim direction and damages enemies through ColliderDamage,
 * which hits each HurtBoxGroup once. On exit it slows the body, detaches the trail to expire on
 * its own, and removes the Ultimate2Def override plus all special stocks.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using Akali;

namespace EntityStates.Akali
{
    public class Ultimate2 : BaseState
    {
        private global::Akali.Akali.ClientAnimatorTriggerContainer triggerContainer;
        private NetworkUser thisUser;
        private Vector3 aimDir;
        private KinematicCharacterMotor kineMotor;
        private AkaliPassiveHandler passiveHandler;
        /// <summary>
        /// Created on every instance, not only the authority, and destroyed 5 s after OnExit
        /// unparents it.
        /// </summary>
        private GameObject graffitiTrail;

        public override void OnEnter()
        {
            base.OnEnter();

            // GetAnimationTime divides by dash2SpeedScale, so a 1.0 s clip gives 0.5 s, then ×
            // 0.85 = 0.425 s for the dash, the invincibility and the exit time.
            hitDuration = GetAnimationTime(animDash2Name) * dash2TimeDashing;

            if (NetworkServer.active)
                characterBody.AddTimedBuff(BuffCatalog.FindBuffIndex("HiddenInvincibility"), hitDuration);

            passiveHandler = GetComponent<AkaliPassiveHandler>();

            graffitiTrail = GameObject.Instantiate(Assets.KDAGraffitiTrail);
            // Placed 0.75 units below the body and parented so it follows the dash.
            graffitiTrail.transform.position = transform.position + (Vector3.down * 0.75f);
            graffitiTrail.transform.SetParent(transform);

            // Freeze the direction.
            if (!base.isAuthority) return;

            // Frozen once; only the authority sets it, and only the authority reads it in
            // FixedUpdate.
            aimDir = GetAimRay().direction.normalized;
            kineMotor = GetComponent<KinematicCharacterMotor>();

            thisUser = NetworkUser.readOnlyInstancesList.Where(x => x.GetCurrentBody() == characterBody).FirstOrDefault();
            triggerContainer = new global::Akali.Akali.ClientAnimatorTriggerContainer()
            {
                animName = animDash2Trigger,
                characterDirection = characterDirection.gameObject
            };



            // Aim mode lasts 40% of the dash, e.g. 0.17 s of a 0.425 s dash.
            base.StartAimMode(hitDuration * 0.4f, true);
            characterDirection.modelAnimator.SetTrigger(animDash2Trigger);
            global::Akali.Akali.NetServerRequestAnimTrigger.Invoke(triggerContainer, thisUser);
            AkSoundEngine.PostEvent(Sounds.AkaliDash2, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority) return;

            // Overwritten each tick; at 50 units/s for 0.425 s the dash covers about 21 units.
            characterMotor.velocity = aimDir * dash2Speed;
            characterDirection.forward = aimDir;
            kineMotor.MustUnground = true;
            // dash2Radius 5 becomes a 2.5-unit sphere once CollectEnemies halves it.
            var colliders = CollectEnemies(transform.position, Vector3.one * dash2Radius);

            // The result is ignored here, since this dash plays no separate hit trigger.
            ColliderDamage(colliders, dash2Damage, dash2Coeff);

            if (base.fixedAge >= hitDuration)
            {
                this.outer.SetNextStateToMain();
            }

            return;
        }

        public override void OnExit()
        {
            if (kineMotor)
                kineMotor.MustUnground = false;
            if (characterMotor)
                characterMotor.velocity *= 0.05f;

            if (graffitiTrail)
            {
                // Unparented first so the trail stays where the dash ended while it lives out its
                // 5 s.
                graffitiTrail.transform.SetParent(null);
                GameObject.Destroy(graffitiTrail, 5f);
            }

            if (skillLocator != null)
            {
                // Removes the override, then empties the special slot's stocks so it cannot be
                // cast again at once.
                skillLocator.special.UnsetSkillOverride(gameObject, global::Akali.Akali.Ultimate2Def, GenericSkill.SkillOverridePriority.Contextual);
                skillLocator.special.RemoveAllStocks();
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }

        private float GetAnimationTime(string clipName)
        {
            float time = this.characterDirection.modelAnimator.runtimeAnimatorController.animationClips.Where(x => x.name.ToLower().Equals(clipName.ToLower())).First().length;

            // Dividing by dash2SpeedScale 2 halves the clip's duration, e.g. 1.0 s becomes 0.5 s.
            return time / dash2SpeedScale;
        }

        private Collider[] CollectEnemies(Vector3 position, Vector3 scale)
        {
            float radius = scale.x / 2f;

            return Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
        }

        private bool ColliderDamage(Collider[] array, float damageMulti, float coeff)
        {
            var arr = array.Where(x => x.GetComponent<HurtBox>() != null);

            Vector3 closestPoint = Vector3.zero;

            foreach (Collider collider in arr)
            {
                HurtBox hurtBox = collider.GetComponentInChildren<HurtBox>();
                if (hurtBox == null)
                {
                    continue;
                }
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
                // Added before damage so a group is hit once per dash.
                this.allReadyDamaged.Add(hurtBox.hurtBoxGroup);

                DamageInfo damageInfo = new DamageInfo();
                damageInfo.damage = this.damageStat * damageMulti;
                damageInfo.attacker = base.gameObject;
                damageInfo.procCoefficient = coeff;
                damageInfo.position = hurtBox.transform.position;
                damageInfo.crit = base.RollCrit();

                // Health fraction of the target, read before this hit lands.
                float hp = hurtBox.healthComponent.health / hurtBox.healthComponent.fullHealth;
                // Lerp from dash2MaxDamageMulti at 0 health to 1 at full health: 100% health gives
                // ×1, 50% gives ×2, 0% gives ×3; Mathf.Lerp clamps the fraction to 0..1.
                float lerp = Mathf.Lerp(dash2MaxDamageMulti, 1f, hp);
                // With damageStat 12: 12 × 5 = 60 base, 120 against a half-health target.
                damageInfo.damage *= lerp;

                global::Akali.Akali.ServerDamageContainer serverDamageContainer = new global::Akali.Akali.ServerDamageContainer(damageInfo, hurtBox.healthComponent.gameObject);

                global::Akali.Akali.NetRequestDoDamage.Invoke(serverDamageContainer, null);

                var hit = hurtBox.collider.ClosestPoint(transform.position);

                global::Akali.Akali.PlayFx(global::Akali.Assets.HitFx, hit, Quaternion.identity, 1f);

                // Vector3.zero marks no hit yet; the hit point nearest the body becomes the
                // passive spawn point.
                if (closestPoint == Vector3.zero)
                    closestPoint = hit;
                else if (Vector3.Distance(hit, transform.position) < Vector3.Distance(closestPoint, transform.position))
                    closestPoint = hit;
            }

            if (closestPoint != Vector3.zero)
            {
                if (passiveHandler != null)
                    passiveHandler.AttemptSpawnPassive(closestPoint);
            }

            // True once any group has been hit in this state, not only on this call.
            return this.allReadyDamaged != null && this.allReadyDamaged.Count > 0;
        }

        private float hitDuration = 0f;
        private float dash2Speed = 50f;
        private float dash2TimeDashing = 0.85f;
        private float dash2SpeedScale = 2f;
        private string animDash2Name = "Akali_R_Dash2";

        private string animDash2Trigger = "CastR2";

        private float dash2Radius = 5f;
        private float dash2Coeff = 1f;
        private float dash2Damage = 5f;
        /// <summary>
        /// Multiplier reached against a target at zero health.
        /// </summary>
        private float dash2MaxDamageMulti = 3f;

        private List<HurtBoxGroup> allReadyDamaged = new List<HurtBoxGroup>();
    }
}
