// Stand-in for the Unity engine's player loop, time and coroutines (UnityEngine). Not the engine:
// the host drives it in fixed steps; each step starts new behaviours, runs FixedUpdate, the physics
// step, WaitForFixedUpdate coroutines, Update, the other coroutines, then destroys what is due.
// An exception in a message or a resumed coroutine is kept in Exceptions, as the engine logs it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float fixedDeltaTime => 0.02f;
        public static float deltaTime => fixedDeltaTime;
        public static float time { get; internal set; }
    }

    public class YieldInstruction { }

    public class WaitForFixedUpdate : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    // Realtime runs on the loop's clock here: the host's time is the only time there is.
    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal int yieldedAtStep;

        // Runs the body up to its next yield; false once it is done.
        internal bool Advance()
        {
            if (!routine.MoveNext()) return false;
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time;
            yieldedAtStep = PlayerLoop.step;
            return true;
        }
    }

    internal interface IPhysicsStep
    {
        void PhysicsStep();
    }

    public static class PlayerLoop
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> due = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int step;

        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static IEnumerable<GameObject> LiveObjects => live.ToArray();

        public static void Run(float seconds)
        {
            for (var n = (int)Math.Round(seconds / Time.fixedDeltaTime); n > 0; n--) Step();
        }

        public static void Step()
        {
            step++;
            Time.time = step * Time.fixedDeltaTime;
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in Behaviours()) Send(b, "FixedUpdate");
            foreach (var body in Behaviours().OfType<IPhysicsStep>()) Guard(body.PhysicsStep);
            Resume(c => c.routine.Current is WaitForFixedUpdate);
            foreach (var b in Behaviours()) Send(b, "Update");
            Resume(c => !(c.routine.Current is WaitForFixedUpdate) && c.yieldedAtStep < step && Time.time >= c.resumeAt - 1e-4f);
            foreach (var (obj, _) in due.Where(d => d.at <= Time.time + 1e-4f).ToArray())
            {
                due.RemoveAll(d => ReferenceEquals(d.obj, obj));
                Object.DestroyImmediate(obj);
            }
        }

        private static MonoBehaviour[] Behaviours() =>
            live.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToArray();

        private static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (!coroutines.Contains(c)) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if (ready(c)) Guard(() => { if (!c.Advance()) coroutines.Remove(c); }, () => coroutines.Remove(c));
            }
        }

        // Calls a message such as Awake or Update, public or private, as the engine finds it.
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method != null) Guard(() => method.Invoke(behaviour, null));
        }

        private static void Guard(Action action, Action onError = null)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exceptions.Add(e is TargetInvocationException t ? t.InnerException : e);
                onError?.Invoke();
            }
        }
    }
}
