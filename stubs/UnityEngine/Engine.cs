// Stand-in for the Unity engine's player loop. A program or a test drives it: Engine.Frame() runs
// one frame (Start, Update, coroutines, animators, LateUpdate, destroys, OnGUI, end of frame);
// RunFrames and RunUntil run several. MonoBehaviour messages are found by reflection and called in
// Unity's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        internal static readonly List<Action> frameActions = new List<Action>();
        internal static readonly CoroutineRunner Coroutines = new CoroutineRunner();

        /// <summary>Raised once a frame after LateUpdate, where the host prints or a test watches.</summary>
        public static event Action OnFrame;

        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(o => !o.destroyed).ToList(); }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = type.FullName + "::" + name;
            if (methodCache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        /// <summary>Calls a message on a behaviour if it declares it; an IEnumerator result runs as its coroutine.</summary>
        internal static void Message(MonoBehaviour mb, string name, object arg)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            var pars = m.GetParameters();
            try
            {
                var result = m.Invoke(mb, pars.Length == 0 ? null : new[] { arg });
                if (result is System.Collections.IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            RegisterBehaviour(mb);
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static void RegisterBehaviour(MonoBehaviour mb) { behaviours.Add(mb); }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Message(mb, "Awake", null);
            }
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.enabledCalled)
            {
                mb.enabledCalled = true;
                Message(mb, "OnEnable", null);
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            Message(mb, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || b.gameObject.isAsset) return;
            if (!b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(mb);
            else Sleep(mb);
        }

        /// <summary>Runs Awake/OnEnable or OnDisable over a subtree whose active state in the hierarchy changed.</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset) return;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (nowActive) Wake(mb);
                else Sleep(mb);
            }
            if (!nowActive) Coroutines.StopAll(go);
            foreach (Transform c in go.transform)
                if (c.gameObject.activeSelf) ActivationChanged(c.gameObject, nowActive);
        }

        /// <summary>Runs the messages an object tree gets when it enters the scene (after Instantiate or a prefab load).</summary>
        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var mb in go.GetComponents<MonoBehaviour>()) Wake(mb);
            foreach (Transform c in go.transform)
                Awaken(c.gameObject);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform c in go.transform) DestroyNow(c.gameObject);
                var active = go.activeInHierarchy;
                foreach (var comp in go.components.ToList())
                {
                    if (comp is MonoBehaviour mb)
                    {
                        if (active) Sleep(mb);
                        Coroutines.StopAll(mb);
                        if (mb.awoken) Message(mb, "OnDestroy", null);
                    }
                    comp.destroyed = true;
                }
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.Children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Transform tr)
            {
                // Destroying a Transform destroys its whole GameObject here. Unity refuses to
                // destroy a Transform and logs an error instead.
                DestroyNow(tr.gameObject);
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (comp.gameObject.activeInHierarchy) Sleep(mb);
                    Coroutines.StopAll(mb);
                    if (mb.awoken) Message(mb, "OnDestroy", null);
                }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        /// <summary>Destroys every object of the scenes that are unloaded (all but DontDestroyOnLoad).</summary>
        internal static void UnloadScene()
        {
            foreach (var go in objects.Where(o => o.transform.parent == null && o.scene != SceneManager.DontDestroyOnLoadScene).ToList())
                DestroyNow(go);
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            // A frame lasts one frame of Application.targetFrameRate (60 when unset).
            var dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.Advance(dt);
            Input.BeginFrame();

            behaviours.RemoveAll(b => b.destroyed);
            var snapshot = behaviours.ToList();
            foreach (var mb in snapshot)
            {
                if (mb.started || !Live(mb)) continue;
                mb.started = true;
                Message(mb, "Start", null);
            }
            // No FixedUpdate is ever sent, unlike Unity, which calls it on its fixed timestep
            // ahead of Update.
            foreach (var mb in snapshot)
                if (mb.started && Live(mb)) Message(mb, "Update", null);

            var actions = frameActions.ToList();
            frameActions.Clear();
            foreach (var a in actions) a();

            Coroutines.Step(CoroutineRunner.Phase.Update);
            foreach (var anim in Object.FindObjectsOfType<Animator>()) anim.Tick();
            foreach (var mb in snapshot)
                if (mb.started && Live(mb)) Message(mb, "LateUpdate", null);
            var due = pendingDestroy.Where(p => p.Value <= Time.time).ToList();
            foreach (var p in due)
            {
                pendingDestroy.Remove(p);
                DestroyNow(p.Key);
            }
            foreach (var mb in snapshot)
                if (mb.started && Live(mb)) Message(mb, "OnGUI", null);
            Coroutines.Step(CoroutineRunner.Phase.EndOfFrame);
            OnFrame?.Invoke();
        }

        static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        public static void RunFrames(int n)
        {
            for (var i = 0; i < n; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds; false if it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void RunSeconds(float seconds)
        {
            var end = Time.time + seconds;
            while (Time.time < end) Frame();
        }

        /// <summary>Destroys every object, scene and coroutine, so a test starts from an empty player.</summary>
        public static void Reset()
        {
            // OnDestroy handlers may create objects (a timer host); those go too.
            while (objects.Any(o => !o.destroyed && o.transform.parent == null))
                foreach (var go in objects.Where(o => !o.destroyed && o.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            frameActions.Clear();
            Coroutines.Clear();
            Input.Reset();
            SceneManager.Reset();
        }
    }
}
