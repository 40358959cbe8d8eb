// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Transform, RectTransform, MonoBehaviour): the members src/ calls, with Unity's behaviour for
// cloning, destruction and "destroyed equals null". Lifecycle and frames are run by Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model: destroyed objects compare equal to null, Instantiate clones a
    /// whole hierarchy and re-points references inside it, and activation, components and parenting
    /// report to Player.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, clones);
            foreach (var pair in clones.Where(p => p.Key is Component))
                CopyFields(pair.Key, pair.Value, clones);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent);
            return (T)clones[original];
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(source.name, false) { active = source.active };
            clones[source] = copy;
            foreach (var c in source.components)
                clones[c] = c is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in source.transform)
                Clone(child.gameObject, clones).transform.Link(copy.transform);
            return copy;
        }

        // Public and [SerializeField] fields are copied (all fields of the stand-in's own types),
        // references into the cloned hierarchy re-pointed; events start empty, delegates unset.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> clones)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) && t.Assembly != typeof(Object).Assembly) continue;
                    object value = f.GetValue(from);
                    if (value is Object o && clones.TryGetValue(o, out var clone)) value = clone;
                    else if (value is UnityEvent) value = new UnityEvent();
                    f.SetValue(to, value);
                }
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            // Only a GameObject is queued. Unity's Destroy of a component removes that component,
            // but here it does nothing.
            if (obj is GameObject go) Player.doomed.Add((go, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).kept = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so unlike Unity a GameObject type finds nothing.
            return Player.Live().OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true, kept;

        public Transform transform { get; }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool root)
        {
            this.name = name;
            // Every object gets a RectTransform, where Unity gives a plain Transform to objects
            // outside UI.
            transform = (Transform)Attach(new RectTransform());
            if (root) Player.roots.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy =>
            !destroyed && active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Player.Sync(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = (T)Attach(new T());
            Player.Sync(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal Component Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken, enabled, started;

        public override string name { get => owner.name; set => owner.name = value; }
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localScale = Vector3.one;
        public Vector3 localPosition;
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform newParent)
        {
            // Local position and scale are kept. Unity's SetParent by default keeps the world
            // position instead.
            Link(newParent);
            Player.Sync(gameObject);
        }

        internal void Link(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            Player.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent is null) Player.roots.Add(gameObject);
            else newParent.children.Add(this);
        }
    }

    public class RectTransform : Transform { }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Returns nothing, where Unity returns a Coroutine that can be yielded or stopped.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Player.StopCoroutines(this);
    }
}
