// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, components).
// Unity cannot run here; this is the plain host that lets the project's code run. Messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are sent as Unity sends them,
// found by name on the class and its bases; Host runs the frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool destroyed;

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            // Destruction happens at once here. Unity defers Destroy to the end of the current
            // frame, so the object stays usable until then.
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else if (obj is not null) obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing here, since there are no scenes to load. Unity marks the object so that it
        /// survives a scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>A copy of a GameObject with its components' fields, named name+"(Clone)".</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is not GameObject source) throw new ArgumentException("Instantiate: only GameObjects are copied here");
            var copy = new GameObject(source.name + "(Clone)", source.activeSelf) { tag = source.tag };
            copy.transform.parent = parent;
            foreach (var component in source.components)
            {
                if (component is Transform) continue;
                // Only this object's own components are copied, and their fields are copied as
                // they are. Unity also clones child objects and remaps references that point
                // inside the copied hierarchy.
                var clone = (Component)Activator.CreateInstance(component.GetType());
                foreach (var field in component.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (field.DeclaringType != typeof(Component) && field.DeclaringType != typeof(Object) )
                        field.SetValue(clone, field.GetValue(component));
                copy.Attach(clone);
            }
            return copy as T;
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        private bool mActive;

        public GameObject(string name) : this(name, true) { }

        /// <summary>Stand-in only: an inactive object lets a host set fields before Awake, as a scene does.</summary>
        public GameObject(string name, bool active)
        {
            this.name = name;
            mActive = active;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf => mActive;

        public bool activeInHierarchy => mActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        public bool TryGetComponent<T>(out T component) where T : class
        {
            component = null;
            foreach (var c in components)
                if (c is T found && !c.destroyed) component = component ?? found;
            return component != null;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            // The component's name is copied once, at attach time. In Unity, Component.name is
            // always the GameObject's current name, so renaming the object renames its components
            // too.
            component.name = name;
            components.Add(component);
            if (activeInHierarchy) Host.Awaken(component);
            return component;
        }

        public void SetActive(bool value)
        {
            if (value == mActive || destroyed) return;
            bool was = activeInHierarchy;
            mActive = value;
            if (was != activeInHierarchy) HierarchyChanged(value);
        }

        /// <summary>Enables or disables the components here and in the active children, as Unity does for a hierarchy.</summary>
        private void HierarchyChanged(bool value)
        {
            foreach (var component in components.ToArray())
            {
                if (value) Host.Awaken(component);
                else if (component.awoken) Host.Send(component, "OnDisable");
            }
            foreach (var child in Host.objects.ToArray())
                if (child.transform.parent == transform && child.mActive) child.HierarchyChanged(value);
        }

        internal void RemoveComponent(Component component)
        {
            if (component.destroyed) return;
            if (component.awoken && activeInHierarchy) Host.Send(component, "OnDisable");
            if (component.awoken) Host.Send(component, "OnDestroy");
            component.destroyed = true;
            components.Remove(component);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in Host.objects.ToArray())
                if (child.transform.parent == transform) child.DestroyNow();
            foreach (var component in components.ToArray()) RemoveComponent(component);
            destroyed = true;
            Host.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool awoken;
        internal bool started;

        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }

        /// <summary>No positions are kept here, so worldPositionStays changes nothing.</summary>
        public void SetParent(Transform p, bool worldPositionStays) => parent = p;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => Host.StartCoroutine(this, routine);

    }

    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        private readonly byte[] mBytes;

        public TextAsset(byte[] bytes) { mBytes = bytes; }

        public string text => System.Text.Encoding.UTF8.GetString(mBytes);
    }

    public class Font : Object { }

    public class Material : Object { }

    public class Texture : Object { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored: AddComponent here adds no required component. Unity adds the
        /// required component when a component carrying this attribute is added.
        /// </summary>
        public RequireComponent(Type type) { }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }
}
