/*
 * Drives the character's locomotion animation while it is in its main state. On the authority
 * instance, OnEnter creates five parameter containers, each bound to the character-direction
 * object and one animator parameter name, and finds the NetworkUser whose current body is this
 * one. Update then reads velocity, grounded and sprint state from the motor and body every frame.
 * It writes each value straight to the local model animator and passes the same value, in its
 * container, to NetServerRequestAnimBool or NetServerRequestAnimFloat with that user.
 * Non-authority instances skip both steps, so their containers are never built.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using static Akali.Akali;

namespace EntityStates.Akali
{
    public class Akali : GenericCharacterMain
    {

        /// <summary>
        /// Containers are reused across frames. The null checks in OnEnter build each one only once
        /// per state instance, and Update relies on them being non-null.
        /// </summary>
        private ClientAnimatorBoolContainer isMovingContainer = null;
        private ClientAnimatorBoolContainer isGroundedContainer = null;
        private ClientAnimatorBoolContainer isSprintingContainer = null;
        private ClientAnimatorFloatContainer moveSpeedScaleContainer = null;
        private ClientAnimatorFloatContainer yVelocityContainer = null;

        private float speedScale = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Returning here leaves every container null on non-authority instances. Update
            // returns at the same check, so they are never read there.
            if (!isAuthority)
                return;


            // Setup animator containers
            if (isMovingContainer == null)
            {
                isMovingContainer = new ClientAnimatorBoolContainer() 
                {
                    characterDirection = characterDirection.gameObject,
                    animName = "isWalking"
                };
            }
            if (isGroundedContainer == null)
            {
                isGroundedContainer = new ClientAnimatorBoolContainer() 
                {
                    characterDirection = characterDirection.gameObject,
                    animName = "isGrounded"
                };
            }
            if (yVelocityContainer == null)
            {
                yVelocityContainer = new ClientAnimatorFloatContainer() 
                {
                    characterDirection = characterDirection.gameObject,
                    animName = "yVelocity"
                };
            }
            if (moveSpeedScaleContainer == null)
            {
                moveSpeedScaleContainer = new ClientAnimatorFloatContainer()
                {
                    characterDirection = characterDirection.gameObject,
                    animName = "speedScaler"
                };
            }
            if (isSprintingContainer == null)
            {
                isSprintingContainer = new ClientAnimatorBoolContainer()
                {
                    characterDirection = characterDirection.gameObject,
                    animName = "isSprinting"
                };
            }

            // Setup user
            // Finds the NetworkUser who plays this body. If none does, thisUser is null and that
            // null is passed to every request below.
            thisUser = NetworkUser.readOnlyInstancesList.Where(x => x.GetCurrentBody() == characterBody).FirstOrDefault();
        }

        private NetworkUser thisUser;

        public override void Update()
        {
            base.Update();
            if (!isAuthority)
                return;

            // Walking
            Vector3 vel = characterMotor.velocity;
            // Only horizontal speed counts as walking. Zeroing y keeps jumping or falling in place
            // from setting isWalking, and the 0.01 threshold ignores tiny drift.
            vel.y = 0f;
            if (characterMotor.isGrounded && vel.magnitude > 0.01f)
            {
                isMovingContainer.animBool = true;
                // The request is sent every frame, whether or not the value changed.
                NetServerRequestAnimBool.Invoke(isMovingContainer, thisUser);

                characterDirection.modelAnimator.SetBool("isWalking", true);
            }
            else
            {
                isMovingContainer.animBool = false;
                NetServerRequestAnimBool.Invoke(isMovingContainer, thisUser);

                characterDirection.modelAnimator.SetBool("isWalking", false);
            }

            // Y velocity
            characterDirection.modelAnimator.SetFloat("yVelocity", characterMotor.velocity.y);
            yVelocityContainer.animFloat = characterMotor.velocity.y;
            NetServerRequestAnimFloat.Invoke(yVelocityContainer, thisUser);

            // Grounded
            characterDirection.modelAnimator.SetBool("isGrounded", characterMotor.isGrounded);
            isGroundedContainer.animBool = characterMotor.isGrounded;
            NetServerRequestAnimBool.Invoke(isGroundedContainer, thisUser);

            // Sprinting
            characterDirection.modelAnimator.SetBool("isSprinting", characterBody.isSprinting);
            isSprintingContainer.animBool = characterBody.isSprinting;
            NetServerRequestAnimBool.Invoke(isSprintingContainer, thisUser);

            // Move speed scaler
            speedScale = characterBody.moveSpeed / characterBody.baseMoveSpeed;
            // Only half of any speed change reaches the animation. moveSpeed 14 over baseMoveSpeed
            // 7 gives 2, which becomes (2 - 1) * 0.5 + 1 = 1.5; a slowdown to 0.6 becomes 0.8.
            speedScale = (speedScale - 1) * 0.5f + 1;
            characterDirection.modelAnimator.SetFloat("speedScaler", speedScale);
            moveSpeedScaleContainer.animFloat = speedScale;
            NetServerRequestAnimFloat.Invoke(moveSpeedScaleContainer, thisUser);


        }


        public override void OnExit()
        {
            base.OnExit();
        }


    }
}
