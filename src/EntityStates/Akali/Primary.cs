/*
 * Runs one melee swing of the primary attack. On the authority instance, OnEnter asks the passive
 * handler whether its passive is active. If so, it switches the passive off and plays the
 * empowered swing; otherwise it plays attack 1 or attack 2 by the handler's count and advances
 * that count. Either way, the swing length comes from the clip length scaled by attack speed, and
 * a coroutine on the character body waits part of that time, then overlaps a sphere ahead of the
 * character and damages each enemy once. FixedUpdate returns to the main state once the swing
 * length has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Akali;
using static Akali.Akali;

namespace EntityStates.Akali
{
    public class Primary : BaseState
    {
		/// <summary>
		/// Fraction of the clip after which the state ends. hitboxSpawnTime / exitTime = 0.14 /
		/// 0.26, about 0.54, is the share of that shortened time before the hit lands, so a 1 s
		/// clip at attack speed 1 ends after 0.26 s and hits at 0.14 s.
		/// </summary>
		private float exitTime = 0.26f;
        private bool exitedState = false;
        private NetworkUser thisUser = null;

        private float hitOffset = 3f;
        /// <summary>
        /// Only x is read, as the sphere's diameter, giving a radius of 3.5.
        /// </summary>
        private Vector3 hitSphereScale = new Vector3(7f, 7f, 7f);
		private float hitboxSpawnTime = 0.14f;
        private float attackDamage = 4f;
        private float passiveAttackDamage = 10f;

        private float hitDuration;
        private AkaliPassiveHandler passiveHandler;
        private ClientAnimatorFloatContainer netFloatContainer;
        private ClientAnimatorTriggerContainer netTriggerContainer;

        public override void OnEnter()
		{
			base.OnEnter();


            if (base.isAuthority)
            {
                // Setup user
                thisUser = NetworkUser.readOnlyInstancesList.Where(x => x.GetCurrentBody() == characterBody).FirstOrDefault();

                // Start attack animation
                netFloatContainer = new ClientAnimatorFloatContainer();
                netFloatContainer.characterDirection = characterDirection.gameObject;
                netFloatContainer.animName = "attackSpeed";
                netFloatContainer.animFloat = 1f;

                netTriggerContainer = new ClientAnimatorTriggerContainer();
                netTriggerContainer.characterDirection = characterDirection.gameObject;

				passiveHandler = GetComponent<AkaliPassiveHandler>();
				// The passive is consumed by switching it off before the swing, and the normal
				// attack count is not advanced for this swing.
				if (passiveHandler.IsInPassive)
                {
                    passiveHandler.TurnOffPassiveState();
                    hitDuration = GetAnimationTime("Akali_Passive_Attack");

                    characterDirection.modelAnimator.SetTrigger("attack_1_passive");
                    netTriggerContainer.animName = "attack_1_passive";
                    NetServerRequestAnimTrigger.Invoke(netTriggerContainer, thisUser);

                    AkSoundEngine.PostEvent(Sounds.AkaliPassiveSwing, gameObject);
                    // The coroutine runs on the character body, not on this state, so it keeps
                    // running after the state ends; exitedState is what stops its hit in that
                    // case.
                    characterBody.StartCoroutine(SphereDamageHandler(hitDuration * hitboxSpawnTime / exitTime, passiveAttackDamage, hitOffset, hitSphereScale, 1f, Sounds.AkaliPassiveHit));
                }
                else
                {
                    switch (passiveHandler.GetCurrentAttackCount())
                    {
                        case AkaliPassiveHandler.AttackCount.attack1:
                            hitDuration = GetAnimationTime("Akali_Attack_1");
                            characterDirection.modelAnimator.SetTrigger("attack_1");
                            netTriggerContainer.animName = "attack_1";
                            NetServerRequestAnimTrigger.Invoke(netTriggerContainer, thisUser);
                            break;
                        case AkaliPassiveHandler.AttackCount.attack2:
                            hitDuration = GetAnimationTime("Akali_Attack_2");
                            characterDirection.modelAnimator.SetTrigger("attack_2");
                            netTriggerContainer.animName = "attack_2";
                            NetServerRequestAnimTrigger.Invoke(netTriggerContainer, thisUser);
                            break;
                    }
                    AkSoundEngine.PostEvent(Sounds.AkaliAttackSwing, gameObject);
                    passiveHandler.IncrementAttackCount();
                    characterBody.StartCoroutine(SphereDamageHandler(hitDuration * hitboxSpawnTime / exitTime, attackDamage, hitOffset, hitSphereScale, 1f, Sounds.AkaliAttackHit));
                }
                base.StartAimMode(hitDuration, true);
            }
        }
		
        /// <summary>
        /// Position and facing are read after the wait, so the sphere follows where the character
        /// has moved and turned during the wind-up.
        /// </summary>
        private System.Collections.IEnumerator SphereDamageHandler(float delay, float damageMulti, float offset, Vector3 scale, float damageCoef, uint attackSound)
        {
            yield return new WaitForSeconds(delay);
            // Set by OnExit, so a swing interrupted before its hit deals no damage. In an
            // uninterrupted swing the hit comes at about 54% of hitDuration, before FixedUpdate
            // ends the state.
            if (exitedState)
                yield break;
            Collider[] enemies = CollectEnemies(transform.position + characterDirection.forward * offset, scale);
            ColliderDamage(enemies, damageMulti, damageCoef, attackSound);
        }

        private Collider[] CollectEnemies(Vector3 position, Vector3 scale)
        {
            Vector3 halfScale = scale / 2;
            Collider[] enemies = Physics.OverlapSphere(position, halfScale.x, LayerIndex.entityPrecise.mask);
            return enemies;
        }

        private bool ColliderDamage(Collider[] array, float damageMulti, float coeff, uint attackSound)
        {
            var colliders = array.Where(x => x.GetComponent<HurtBox>() != null);

            List<HurtBoxGroup> uniqueColliders = new List<HurtBoxGroup>();
            HurtBox lastTarget = null;
            foreach (Collider collider in colliders)
            {
                var hurtComponent = collider.GetComponentInChildren<HurtBox>();
                if (hurtComponent == null)
                    continue;

                // Filter out our own character
                if (hurtComponent.healthComponent == healthComponent)
                {
                    continue;
                }

                // Filter to only get one unique hit per character
                if (uniqueColliders.Where(x => x == hurtComponent.hurtBoxGroup).Count() > 0)
                {
                    continue;
                }

                // Filter to only include enemies
                if (hurtComponent.teamIndex == teamComponent.teamIndex)
                    continue;
                lastTarget = hurtComponent;

                uniqueColliders.Add(hurtComponent.hurtBoxGroup);

                var damageInfo = new DamageInfo();
                // Damage scales the body's damage stat. With damageStat 12, a normal swing deals
                // 12 * 4 = 48 and a passive swing deals 12 * 10 = 120, before any crit.
                damageInfo.damage = (damageStat * damageMulti);
                damageInfo.attacker = gameObject;
                damageInfo.procCoefficient = coeff;
                damageInfo.position = hurtComponent.transform.position;
                // Crit is rolled separately for each target.
                damageInfo.crit = RollCrit();

                // Deal damage and sync damage
                var container = new ServerDamageContainer(damageInfo, hurtComponent.healthComponent.gameObject);
                // Unlike the animation requests, this passes null rather than thisUser.
                NetRequestDoDamage.Invoke(container, null);

                // The hit effect is placed at the point on the target's collider nearest the
                // character.
                var hitPosition = hurtComponent.collider.ClosestPoint(transform.position);

				PlayFx(Assets.HitFx, hitPosition, Quaternion.identity, 1f);
            }

            // Holds the last accepted target, so at most one hit sound plays per swing.
            if (lastTarget != null)
            {
                AkSoundEngine.PostEvent(attackSound, lastTarget.gameObject);
            }

            // True when at least one enemy was damaged.
            return uniqueColliders?.Count() > 0;
        }


        public override void FixedUpdate()
		{
			base.FixedUpdate();

            if (base.isAuthority)
            {
                // Sprinting is forced off on every fixed step of the swing.
                characterBody.isSprinting = false;
                if (base.fixedAge >= hitDuration)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}

		public override void OnExit()
		{
            // Set before base.OnExit so that any pending SphereDamageHandler sees it when its wait
            // ends.
            exitedState = true;
            base.OnExit();
            
		}

        /// <summary>
        /// Also pushes the current attack speed to the local animator and through the float
        /// request, so the clip plays faster as the swing shortens. The clip is matched by name
        /// ignoring case, and First throws if none matches. A 1.2 s clip at attack speed 2 gives
        /// 1.2 / 2 * 0.26 = 0.156 s.
        /// </summary>
        private float GetAnimationTime(string clipName)
        {
            float attackSpeed = characterBody.attackSpeed;
            characterDirection.modelAnimator.SetFloat("attackSpeed", attackSpeed);
            netFloatContainer.animFloat = attackSpeed;
            netFloatContainer.animName = "attackSpeed";
            NetServerRequestAnimFloat.Invoke(netFloatContainer, thisUser);
            var animClip = characterDirection.modelAnimator.runtimeAnimatorController.animationClips.Where(x => x.name.ToLower().Equals(clipName.ToLower())).First();
            float time = animClip.length;
			float fixedTime = time / attackSpeed * exitTime;

            return fixedTime;
        }
    }
}
