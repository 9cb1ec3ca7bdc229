// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and transforms.
// Not the engine: only what the plug-in calls. Prefabs never run; Instantiate makes a live copy whose
// references into the copied hierarchy point at the copy, and a destroyed object compares equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        /// <summary>
        /// Compares references only, so a destroyed object's Equals(null) is false here, whereas
        /// Unity's Equals, like ==, treats a destroyed object as null.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives just the name, whereas Unity appends the type in brackets, as in "Box
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)(Object)GameObject.Copy(ToGameObject(original), original.name + "(Clone)", true, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)(Object)GameObject.Copy(ToGameObject(original), original.name + "(Clone)", true, (position, rotation));

        /// <summary>
        /// An original that is not a GameObject, such as a component, fails this cast with
        /// InvalidCastException, whereas Unity copies the component's whole GameObject and returns
        /// the matching component.
        /// </summary>
        private static GameObject ToGameObject(Object original) =>
            IsNull(original) ? throw new ArgumentException("The Object you want to instantiate is null.") : (GameObject)original;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj) PlayerLoop.due.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            // A component removed this way gets no OnDestroy here, whereas Unity sends OnDestroy
            // to an awoken MonoBehaviour it destroys.
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            var go = (GameObject)obj;
            go.transform.SetParent(null);
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().Where(b => b.awoken)) PlayerLoop.Send(b, "OnDestroy");
                t.gameObject.destroyed = true;
                t.gameObject.components.ForEach(x => x.destroyed = true);
                PlayerLoop.live.Remove(t.gameObject);
            }
        }

        internal Object CloneRaw() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool live;
        private bool active = true;
        public readonly Transform transform;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            if (live) GoLive();
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            if (value && live) Wake();
        }

        internal GameObject AddChild(string childName)
        {
            var child = new GameObject(childName, false);
            child.transform.SetParent(transform);
            return child;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (live) Wake();
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this);
            return found.ToArray();

            void Collect(GameObject go)
            {
                if (!includeInactive && !go.activeSelf) return;
                found.AddRange(go.components.OfType<T>());
                foreach (var child in go.transform.children) Collect(child.gameObject);
            }
        }

        private void GoLive()
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.live = true;
                PlayerLoop.live.Add(t.gameObject);
            }
            Wake();
        }

        // Awake, as the engine calls it: once per component of an active live object.
        private void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                PlayerLoop.Send(behaviour, "Awake");
            }
        }

        // Copies the hierarchy under original: references inside it point at the copies, lists and
        // dictionaries are copied, assets stay shared. A live copy goes into the scene and wakes.
        internal static GameObject Copy(GameObject original, string name, bool live, (Vector3 position, Quaternion rotation)? place)
        {
            var map = new Dictionary<Object, Object>();
            foreach (var t in original.GetComponentsInChildren<Transform>(true))
            {
                map[t.gameObject] = t.gameObject.CloneRaw();
                foreach (var c in t.gameObject.components) map[c] = c.CloneRaw();
            }
            foreach (var copy in map.Values) Remap(copy, map);
            var root = (GameObject)map[original];
            root.name = name;
            root.transform.parentTransform = null;
            if (place != null)
            {
                root.transform.position = place.Value.position;
                root.transform.rotation = place.Value.rotation;
            }
            if (live) root.GoLive();
            return root;
        }

        private static void Remap(Object copy, Dictionary<Object, Object> map)
        {
            copy.destroyed = false;
            if (copy is GameObject go) go.live = false;
            if (copy is MonoBehaviour b) b.awoken = b.started = false;
            // Every instance field is copied, private and unserialized ones too, dictionaries
            // included, whereas Unity's Instantiate copies only serialized fields and leaves the
            // rest at their initial values.
            for (var type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (!field.FieldType.IsValueType && field.FieldType != typeof(string))
                        field.SetValue(copy, RemapValue(field.GetValue(copy), map));
        }

        private static object RemapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++) newArray.SetValue(RemapValue(array.GetValue(i), map), i);
                    return newArray;
                case IDictionary dictionary:
                    var newDictionary = (IDictionary)Activator.CreateInstance(dictionary.GetType());
                    foreach (DictionaryEntry e in dictionary) newDictionary[RemapValue(e.Key, map)] = RemapValue(e.Value, map);
                    return newDictionary;
                case IList list when list.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var e in list) newList.Add(RemapValue(e, map));
                    return newList;
                default:
                    return value;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it sends no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (coroutine.Advance()) PlayerLoop.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => PlayerLoop.coroutines.Remove(routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs here, whereas Unity's CreateInstance also calls Awake and
        /// OnEnable on the new object.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public void SetParent(Transform newParent)
        {
            var (worldPosition, worldRotation) = (position, rotation);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }
    }
}
