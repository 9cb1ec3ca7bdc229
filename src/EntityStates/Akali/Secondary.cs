/*
 * Throws a fan of kunai as the secondary skill, lasting the unscaled length of the Ability_Q clip.
 * OnEnter starts a visual coroutine on every instance, which after a quarter of that time launches
 * five knife objects from the character and hides them once they have flown about 12.5 units. Only
 * the authority also plays the trigger and sound and starts a damage coroutine. That coroutine
 * captures the aim at cast time, waits, overlaps three boxes fanned around the aim, damages each
 * enemy once and calls AttemptSpawnPassive at the nearest hit. FixedUpdate ends the state after
 * the clip length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Akali;
using static Akali.Akali;

namespace EntityStates.Akali
{
    public class Secondary : BaseState
    {
        private ClientAnimatorTriggerContainer triggerContainer;
        private NetworkUser thisUser;
        private AkaliPassiveHandler passiveHandler;  

        /// <summary>
        /// Set from the clip length on every instance, since KunaiEffect's timing uses it even off
        /// the authority.
        /// </summary>
        private float hitDuration = 0f;
        private string animName = "Ability_Q";
        private string triggerName = "CastQ";
        private int numKunais = 5;
        /// <summary>
        /// Degrees between neighbouring knives, and between the centre damage box and each side
        /// box.
        /// </summary>
        private float rotationOffset = 15f;
        private float kunaiSpeed = 100f;
        private float maxDistance = 12.5f;
        /// <summary>
        /// Fractions of hitDuration. Knives appear at 0.25, and KunaiDamage sets percentDamageDelay
        /// to 0.35, so a 1 s clip shows knives at 0.25 s and deals damage at 0.35 s.
        /// </summary>
        private float kunaiEffectDelayPercent = 0.25f;
        private float kunaiDamageMulti = 3f;
        private float percentDamageDelay = 0f;
        /// <summary>
        /// Full box size. CollectEnemiesBox halves it into half extents, so each box is 5 wide, 4
        /// tall and 13.5 long.
        /// </summary>
        private Vector3 kunaiHitBox = new Vector3(5f, 4f, 13.5f);
        private float leftRightHitboxOffsetDist = 2.5f;

        public override void OnEnter()
        {
            base.OnEnter();

            hitDuration = GetAnimationTime(animName);

            characterBody.StartCoroutine(KunaiEffect());

            passiveHandler = GetComponent<AkaliPassiveHandler>();

            if (!isAuthority)
                return;
            thisUser = NetworkUser.readOnlyInstancesList.Where(x => x.GetCurrentBody() == characterBody).FirstOrDefault();

            triggerContainer = new ClientAnimatorTriggerContainer() 
            {
                animName = triggerName,
                characterDirection = characterDirection.gameObject
            };

            StartAimMode(hitDuration * 0.4f, true);

            // Animation
            characterDirection.modelAnimator.SetTrigger(triggerName);
            NetServerRequestAnimTrigger.Invoke(triggerContainer, thisUser);

            // Hitboxes
            characterBody.StartCoroutine(KunaiDamage());

            // Sound
            AkSoundEngine.PostEvent(Sounds.AkaliQ, characterBody.gameObject);
        }

        private System.Collections.IEnumerator KunaiEffect()
        {
            yield return new WaitForSeconds(hitDuration * kunaiEffectDelayPercent);
            
            // The aim is read after the delay, so the visual fan can point differently from the
            // damage boxes, which use the aim captured when KunaiDamage starts.
            Quaternion rota = Util.QuaternionSafeLookRotation(inputBank.aimDirection);
            // Starting angle is -15 * (5 - 1) / 2 = -30, giving headings of -30, -15, 0, 15 and
            // 30, centred on the aim direction like the damage boxes.
            float curRotationOffset = -rotationOffset * (numKunais - 1) / 2;

            List<GameObject> kunais = new List<GameObject>();

            for (int i = 0; i < numKunais; i++)
            {
                GameObject kunai = UnityEngine.Object.Instantiate(Assets.KnifeGO);
                kunais.Add(kunai);
                kunai.transform.position = transform.position;
                kunai.transform.rotation = rota * Quaternion.Euler(0, curRotationOffset, 0);
                curRotationOffset += rotationOffset;
            }

            Vector3 orig = kunais.FirstOrDefault().transform.position;

            // Each fixed step moves every knife by kunaiSpeed * fixedDeltaTime. The loop stops
            // once the first knife has passed maxDistance, or after 100 steps. With a 0.02 s step
            // that is 2 units per step, reaching 14 on the seventh step and ending there.
            for (int i = 0; i < 100; i++)
            {
                foreach (var knife in kunais)
                {
                    knife.transform.position += (knife.transform.forward * Time.fixedDeltaTime * kunaiSpeed);
                }

                if (Vector3.Distance(orig, kunais.First().transform.position) >= maxDistance)
                    break;

                yield return new WaitForFixedUpdate();
            }

            // Renderers are hidden at once, but the objects are destroyed only 3 s later.
            foreach (var knife in kunais)
            {
                var meshes = knife.GetComponentsInChildren<MeshRenderer>();

                foreach (var mesh in meshes)
                    mesh.enabled = false;
                UnityEngine.Object.Destroy(knife, 3f);
            }
        }

        private System.Collections.IEnumerator KunaiDamage()
        {
            // Captured before the wait, so the hit uses the aim from the moment of casting.
            var initRotation = Util.QuaternionSafeLookRotation(inputBank.aimDirection);
            
            var rightRota = initRotation * Quaternion.Euler(0, rotationOffset, 0);
            var leftRota = initRotation * Quaternion.Euler(0, -rotationOffset, 0);

            // Points to the horizontal right of the aim: for an aim along +z it is +x. Its length
            // falls as the aim tilts toward vertical, so the side boxes move toward the centre
            // one, meeting it when aiming straight up or down.
            var rightVec = -Vector3.Cross(inputBank.aimDirection.normalized, Vector3.up);

            // The centre box sits 6.25 units along the aim; with a half length of 6.75 it reaches
            // from 0.5 behind the character to 13 ahead.
            var hitboxOrigin = transform.position + (inputBank.aimDirection.normalized * (maxDistance * 0.5f));

            percentDamageDelay = kunaiEffectDelayPercent + 0.1f; // const 0.1f for time to land on first frame of damage in attack
             
            yield return new WaitForSeconds(hitDuration * percentDamageDelay);

            Collider[] enemies = CollectEnemiesBox(kunaiHitBox, hitboxOrigin, initRotation);
            Collider[] enemiesRight = CollectEnemiesBox(kunaiHitBox, hitboxOrigin + rightVec * leftRightHitboxOffsetDist, rightRota);
            Collider[] enemiesLeft = CollectEnemiesBox(kunaiHitBox, hitboxOrigin - rightVec * leftRightHitboxOffsetDist, leftRota);


            // Distinct drops colliders caught by more than one box, and ColliderDamage further
            // limits each HurtBoxGroup to one hit.
            IEnumerable<Collider> allEnemies = enemies.Concat(enemiesRight).Concat(enemiesLeft).Distinct();
            ColliderDamage(allEnemies.ToArray(), kunaiDamageMulti, 1f);
        }

        private Collider[] CollectEnemiesBox(Vector3 halfExtents, Vector3 position, Quaternion rotation)
        {
            // Receives the full box size; halving it gives OverlapBox its half extents.
            return Physics.OverlapBox(position, halfExtents * 0.5f, rotation, LayerIndex.entityPrecise.mask);
        }

        /// <summary>
        /// Filters and damages like the primary's melee hit, but also tracks the hit point nearest
        /// the character.
        /// </summary>
        private bool ColliderDamage(Collider[] array, float damageMulti, float coeff)
        {
            var colliders = array.Where(x => x.GetComponent<HurtBox>() != null);

            List<HurtBoxGroup> uniqueColliders = new List<HurtBoxGroup>();
            Vector3 closestPoint = Vector3.zero;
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

                uniqueColliders.Add(hurtComponent.hurtBoxGroup);

                var damageInfo = new DamageInfo();
                damageInfo.damage = (damageStat * damageMulti);
                damageInfo.attacker = gameObject;
                damageInfo.procCoefficient = coeff;
                damageInfo.position = hurtComponent.transform.position;
                damageInfo.crit = RollCrit();

                // Deal damage and sync damage
                var container = new ServerDamageContainer(damageInfo, hurtComponent.healthComponent.gameObject);
                NetRequestDoDamage.Invoke(container, null);

                // client effects
                var hitPosition = hurtComponent.collider.ClosestPoint(transform.position);
                PlayFx(Assets.HitFx, hitPosition, Quaternion.identity, 1f);

                // Flattening to the character's height makes the nearest-point comparison
                // horizontal and places the passive at that height.
                hitPosition.y = transform.position.y;
                // Vector3.zero stands for no point found yet.
                if (closestPoint == Vector3.zero) closestPoint = hitPosition;
                else if (Vector3.Distance(closestPoint, transform.position) > Vector3.Distance(hitPosition, transform.position)) closestPoint = hitPosition;
            }

            // AttemptSpawnPassive is called only when at least one enemy was hit.
            if (closestPoint != Vector3.zero) passiveHandler.AttemptSpawnPassive(closestPoint);

            return uniqueColliders?.Count() > 0;
        }
        
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
                return;

            if (fixedAge >= hitDuration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Returns the raw clip length, not scaled by attack speed. The name match ignores case,
        /// and First throws if no clip matches.
        /// </summary>
        private float GetAnimationTime(string clipName)
        {
            var animClip = characterDirection.modelAnimator.runtimeAnimatorController.animationClips.Where(x => x.name.ToLower().Equals(clipName.ToLower())).First();
            float time = animClip.length;

            return time;
        }
    }
}
