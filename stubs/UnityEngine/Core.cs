// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour,
// Transform, RectTransform): a plain scene graph. Awake runs when an object first becomes active,
// Instantiate copies a prefab with its children and re-points fields into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_name;
        internal bool destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public static Object Instantiate(Object original)
        {
            // Only GameObjects can be copied here: a component passed in fails the cast, where
            // Unity copies its GameObject and returns the matching component.
            return Scene.Clone((GameObject)original);
        }

        /// <summary>
        /// The rotation is ignored, as transforms here have none; Unity applies it to the copy.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject go = Scene.Clone((GameObject)original);
            go.transform.position = position;
            return go;
        }

        /// <summary>
        /// Destruction happens at once, so the object compares equal to null straight after; Unity
        /// delays it to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
                Scene.Destroy(go);
            else
                obj.destroyed = true; // a texture or sprite: freed at once
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Scene.Live().Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || ((a is null || a.destroyed) && (b is null || b.destroyed));
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_active = true;
        internal bool isAsset; // a prefab, or a copy under construction: never active
        public string tag = "Untagged";

        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(RectTransform));
            Scene.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_active; } }

        public bool activeInHierarchy
        {
            get { return m_active && !isAsset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_active = value;
            Scene.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Scene.behaviours.Add(mb);
                // Only Awake is called here; Unity also calls OnEnable on an enabled behaviour of
                // an active object.
                if (activeInHierarchy)
                    Scene.Awake(mb);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default(T);
            T c = GetComponent<T>();
            if (c != null)
                return c;
            return transform.children.Select(t => t.gameObject.GetComponentInChildren<T>()).FirstOrDefault(x => x != null);
        }

        public static GameObject Find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            return Scene.Live().FirstOrDefault(go =>
            {
                Transform t = go.transform;
                for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                    if (t == null || t.name != parts[i])
                        return false;
                return true;
            });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: changing it calls no OnEnable or OnDisable, unlike Unity's property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Run(routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Scene.Method(GetType(), methodName);
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Run((IEnumerator)m.Invoke(this, args), methodName);
        }

        Coroutine Run(IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine(routine, methodName);
            routines.Add(c);
            c.Resume();
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in routines.Where(c => c.methodName == methodName))
                c.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in routines.Where(c => c.routine == routine))
                c.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in routines)
                c.done = true;
        }
    }

    public class Transform : Component
    {
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return m_parent; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set
            {
                localPosition = m_parent == null ? value : Vector3.Scale(value - m_parent.position, Vector3.Inverse(m_parent.lossyScale));
            }
        }

        /// <summary>
        /// No rotation exists here, so a point is only scaled and offset; Unity also rotates it.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            return position + Vector3.Scale(lossyScale, point);
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            if (m_parent != null)
                m_parent.children.Remove(this);
            m_parent = p;
            if (p != null)
                p.children.Add(this);
            if (worldPositionStays)
                position = world;
            Scene.ActiveChanged(gameObject, was);
        }

        // Finds a child by path, inactive ones included.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public Transform FindChild(string path) { return Find(path); }
    }

    /// <summary>A transform with a size; its pivot is the centre.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
        /// <summary>
        /// Here this is just localPosition; in Unity it is measured from the anchor point rather
        /// than the parent's pivot.
        /// </summary>
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    /// <summary>
    /// Ignored here: AddComponent adds no required component, where Unity adds it when it is
    /// missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>Unity's script execution order: lower runs earlier.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
}
