// Stand-in for the game's entity states (namespace EntityStates) and state machines (RoR2). Not the
// game: a machine enters its main state on Start; a next state takes over on the machine's next
// fixed step, after the old state's OnExit.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        private string _typeName;

        public SerializableEntityStateType(Type stateType) => _typeName = stateType?.AssemblyQualifiedName;

        public Type stateType => _typeName == null ? null : Type.GetType(_typeName);
    }

    public static class EntityStateCatalog
    {
        public static EntityState InstantiateState(SerializableEntityStateType type) => (EntityState)Activator.CreateInstance(type.stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        protected bool isAuthority => GetComponent<NetworkIdentity>()?.hasAuthority ?? false;
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected TeamComponent teamComponent => GetComponent<TeamComponent>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();

        // Null once the body is gone, so a late coroutine of a state finds nothing.
        protected T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        protected bool RollCrit() => Util.CheckRoll(critStat);
        protected Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);
        protected bool HasBuff(BuffIndex buffType) => characterBody.HasBuff(buffType);

        // Turns the body to the aim, flattened.
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            var aim = inputBank.aimDirection;
            aim.y = 0f;
            if (aim.sqrMagnitude > 1e-6f) characterDirection.forward = aim.normalized;
        }
    }

    public class Idle : EntityState { }

    // Moves by the move input at the body's move speed and runs the skills whose buttons are down.
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            var move = inputBank.moveVector * characterBody.moveSpeed;
            characterMotor.velocity = new Vector3(move.x, characterMotor.velocity.y, move.z);
            if (inputBank.skill1) skillLocator.primary.ExecuteIfReady();
            if (inputBank.skill2) skillLocator.secondary.ExecuteIfReady();
            if (inputBank.skill3) skillLocator.utility.ExecuteIfReady();
            if (inputBank.skill4) skillLocator.special.ExecuteIfReady();
        }
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        private EntityState nextState;

        private void Start() => SetState(EntityStateCatalog.InstantiateState(mainStateType));

        private void SetState(EntityState newState)
        {
            nextState = null;
            state?.OnExit();
            state = newState;
            state.outer = this;
            state.OnEnter();
        }

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            var current = nextState ?? state;
            return current == null || interruptPriority >= current.GetMinimumInterruptPriority();
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update() => state?.Update();
    }
}
