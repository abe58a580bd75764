// Stand-in for the Unity player loop, coroutines, Time, Input and Screen. The host (the example or a
// test) sets the input and calls PlayerLoop.Frame once a frame: Start before a behaviour's first
// Update, then Update in execution order, coroutines, OnGUI, and end-of-frame coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>Runs one frame of deltaTime seconds of game time.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            List<MonoBehaviour> list = Scene.behaviours.Where(Scene.Running).OrderBy(Scene.Order).ToList();
            foreach (MonoBehaviour mb in list.Where(mb => !mb.started && Scene.Running(mb)))
            {
                mb.started = true;
                Scene.Call(mb, "Start");
            }
            // Only Start, Update and OnGUI are called here; FixedUpdate and LateUpdate, which
            // Unity also calls, never run.
            foreach (MonoBehaviour mb in list.Where(Scene.Running))
                Scene.Call(mb, "Update");
            Scene.ResumeCoroutines(false);
            GUI.labels.Clear();
            // OnGUI runs once a frame here; Unity calls it once for each GUI event, at least a
            // layout and a repaint pass.
            foreach (MonoBehaviour mb in list.Where(Scene.Running))
                Scene.Call(mb, "OnGUI");
            Scene.ResumeCoroutines(true);
            Input.EndFrame();
        }

        /// <summary>The objects at the scene's root, for a host that shows the screen.</summary>
        public static List<GameObject> Roots()
        {
            return Scene.objects.Where(go => go.transform.parent == null && !go.isAsset).ToList();
        }

        /// <summary>Ends the running program's scene and state, so that a new one can start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Scene.objects.ToList())
                Scene.Destroy(go);
            Scene.objects.Clear();
            Resources.assets.Clear();
            PlayerPrefs.Unload();
            Input.touches = new Touch[0];
            Input.SetMouseButton(false);
            Input.keys.Clear();
            Input.EndFrame();
            Application.quitRequested = false;
            Application.openedURL = null;
        }
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal static List<GameObject> Live()
        {
            return objects.Where(go => go.activeInHierarchy).ToList();
        }

        internal static bool Running(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        internal static int Order(MonoBehaviour mb)
        {
            DefaultExecutionOrder a = mb.GetType().GetCustomAttribute<DefaultExecutionOrder>();
            return a == null ? 0 : a.order;
        }

        internal static MethodInfo Method(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == name);
                methods[key] = m;
            }
            return m;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Method(mb.GetType(), name);
            if (m == null)
                return;
            try
            {
                m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Call(mb, "Awake");
        }

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            return new[] { go }.Concat(go.transform.children.ToList().SelectMany(t => Tree(t.gameObject)));
        }

        /// <summary>
        /// Only Awake and the stopping of coroutines follow a change here; Unity also calls
        /// OnEnable and OnDisable.
        /// </summary>
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (!wasActive && now)
            {
                foreach (GameObject g in Tree(go).ToList())
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (!mb.awoken && g.activeInHierarchy)
                            Awake(mb);
            }
            else if (wasActive && !now)
            {
                // Coroutines end when their object is deactivated.
                foreach (MonoBehaviour mb in Tree(go).SelectMany(g => g.components.OfType<MonoBehaviour>()))
                    mb.StopAllCoroutines();
            }
        }

        internal static void Destroy(GameObject go)
        {
            if (go == null)
                return;
            go.transform.SetParent(null, false);
            foreach (GameObject g in Tree(go).ToList())
            {
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>())
                {
                    mb.StopAllCoroutines();
                    if (mb.awoken)
                        Call(mb, "OnDestroy");
                    mb.destroyed = true;
                    behaviours.Remove(mb);
                }
                g.destroyed = true;
                objects.Remove(g);
            }
        }

        internal static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (MonoBehaviour mb in behaviours.Where(mb => mb.gameObject.activeInHierarchy).ToList())
            {
                foreach (Coroutine c in mb.routines.ToList())
                    if (!c.done && c.Ready(endOfFrame))
                        c.Resume();
                mb.routines.RemoveAll(c => c.done);
            }
        }

        /// <summary>Instantiate: copies the tree, then the serialized fields, then wakes the copy.</summary>
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, null, map);
            // Fields are copied only for MonoBehaviours: components such as Camera or LineRenderer
            // keep their defaults in the copy, where Unity copies their settings.
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is MonoBehaviour))
                CopyFields(pair.Key, pair.Value, map);
            copy.isAsset = false;
            ActiveChanged(copy, false);
            return copy;
        }

        static GameObject CopyTree(GameObject src, GameObject parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name) { isAsset = parent == null, m_active = src.m_active, tag = src.tag };
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            RectTransform from = (RectTransform)src.transform, to = (RectTransform)go.transform;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.sizeDelta = from.sizeDelta;
            map[src] = go;
            map[from] = to;
            foreach (Component c in src.components.Where(c => !(c is Transform)))
                map[c] = go.AddComponent(c.GetType());
            foreach (Transform child in src.transform.children)
                CopyTree(child.gameObject, go, map);
            return go;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    Type ft = f.FieldType;
                    object v = f.GetValue(from);
                    if (v is Object o)
                        f.SetValue(to, map.TryGetValue(o, out Object m) ? m : o);
                    else if (v is IList list && typeof(Object).IsAssignableFrom(ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments().FirstOrDefault()))
                    {
                        IList copy = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), list.Count) : (IList)Activator.CreateInstance(ft);
                        for (int i = 0; i < list.Count; i++)
                        {
                            Object e = (Object)list[i];
                            object mapped = e != null && map.TryGetValue(e, out Object me) ? me : e;
                            if (ft.IsArray) copy[i] = mapped; else copy.Add(mapped);
                        }
                        f.SetValue(to, copy);
                    }
                    else if (ft.IsValueType || ft == typeof(string))
                        f.SetValue(to, v);
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;
        object waitFor;
        int frame;
        float resumeAt;

        internal Coroutine(IEnumerator routine, string methodName)
        {
            this.routine = routine;
            this.methodName = methodName;
        }

        internal void Resume()
        {
            try
            {
                if (!routine.MoveNext())
                {
                    done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            waitFor = routine.Current;
            frame = Time.frameCount;
            if (waitFor is WaitForSeconds w)
                resumeAt = Time.time + w.seconds;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (waitFor is WaitForEndOfFrame)
                return endOfFrame;
            if (endOfFrame)
                return false;
            if (waitFor is WaitForSeconds)
                return Time.time >= resumeAt;
            if (waitFor is Coroutine c)
                return c.done;
            if (waitFor is CustomYieldInstruction y)
                return !y.keepWaiting;
            // A yielded IEnumerator that is not a CustomYieldInstruction only waits one frame and
            // is never run; Unity runs it as a nested coroutine and waits for it.
            return Time.frameCount > frame;
        }
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts when the Time class is initialized, which can be later than the
        /// program's start that Unity counts from.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    public enum KeyCode { Escape }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>Input as the host passes it on: the mouse (or first finger), touches and keys.</summary>
    public static class Input
    {
        static bool held, wasHeld;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static Touch[] touches = new Touch[0];

        /// <summary>
        /// The button argument is ignored: every button reads the one mouse state the host sets.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return held && !wasHeld; }
        public static bool GetMouseButton(int button) { return held; }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }

        public static void SetMouseButton(bool down) { held = down; }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) keys.Add(key); else keys.Remove(key);
        }

        internal static void EndFrame()
        {
            wasHeld = held;
            lastKeys.Clear();
            lastKeys.UnionWith(keys);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 800 by 1280 screen whatever the host shows; Unity reports the actual window
        /// size.
        /// </summary>
        public static int width { get { return 800; } }
        public static int height { get { return 1280; } }
    }
}
