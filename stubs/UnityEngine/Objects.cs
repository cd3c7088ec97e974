// Stand-in for the game engine's (UnityEngine 4.x) objects and components: only what the game's
// scripts call. The scene they live in and its frame loop are in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A destroyed object compares equal to null and tests false.</summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Host.Objects.Where(g => g.active).SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && c).ToArray();
        }

        /// <summary>Copies a game object with its components to the pose given.</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)original;
            GameObject copy = new GameObject(source.name + "(Clone)") { tag = source.tag, layer = source.layer, active = source.active };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Where(x => !(x is Transform)))
                copy.Attach((Component)component.MemberwiseClone());
            return original is Component ? copy.GetComponent(original.GetType()) : copy;
        }

        public static void Destroy(Object obj, float t = 0)
        {
            if (!obj)
                return;
            if (t > 0)
            {
                Host.DestroyLater(obj, Time.time + t);
                return;
            }
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToArray())
                    Destroy(child.gameObject);
                foreach (Component component in g.components)
                    component.destroyed = true;
                Host.Objects.Remove(g);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public bool active = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Host.Objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)components[0]; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Light light { get { return GetComponent<Light>(); } }

        public void SetActive(bool value) { active = value; }

        public static GameObject Find(string name) { return Host.Objects.FirstOrDefault(g => g.active && g.name == name); }

        /// <summary>Adds the component with those that its RequireComponent attributes name.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(require.type) == null)
                    AddComponent(require.type);
            return Attach((Component)Activator.CreateInstance(type));
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            Host.Added(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
        public Renderer renderer { get { return gameObject.renderer; } }
        public Collider collider { get { return gameObject.collider; } }
        public AudioSource audio { get { return gameObject.audio; } }
        public Light light { get { return gameObject.light; } }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public Component[] GetComponentsInChildren(Type type)
        {
            var found = gameObject.components.Where(type.IsInstanceOfType).ToList();
            foreach (Transform child in transform.children)
                found.AddRange(child.GetComponentsInChildren(type));
            return found.ToArray();
        }

        /// <summary>Calls the named method, public or not, on each component of an active object.</summary>
        public void SendMessage(string methodName, object value)
        {
            if (gameObject.active)
                foreach (Component component in gameObject.components.ToArray())
                    Host.Call(component, methodName, value);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) { Host.StartCoroutine(this, routine); }

        public static void print(object message) { Console.WriteLine(message); }
    }

    /// <summary>World position, rotation and scale; parenting is for lookups only.</summary>
    public sealed class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null) _parent.children.Remove(this);
                _parent = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }
        public void Translate(Vector3 translation) { position += rotation * translation; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
