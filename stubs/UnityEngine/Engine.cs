// Stand-in for the Unity player loop, which host/ and the tests drive in Unity's place: the
// messages (Awake, OnEnable, Start, Update, ...), coroutines, Invoke, deferred Destroy, trigger
// contacts between colliders and scene loads, a fixed time step (FixedUpdate) for each FrameStep of
// scaled game time, so none while timeScale is 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each frame lasts exactly this long, and so does each fixed step, so FixedUpdate runs
        /// once per frame at timeScale 1. In Unity, frame length varies and the default fixed step
        /// is 0.02 seconds.
        /// </summary>
        public const float FrameStep = 1f / 30f;

        /// <summary>What a scene load builds in place of the scene file, by scene name (none: nothing).</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object target, float at)> destroys = new List<(Object, float)>();
        static readonly List<(AsyncOperation op, string scene, bool additive)> loads = new List<(AsyncOperation, string, bool)>();
        static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static int FrameCount { get; private set; }

        /// <summary>Scaled game time not yet taken by a fixed time step.</summary>
        static float fixedAhead;

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed && !o.transform.root.gameObject.asset).ToArray(); }

        /// <summary>A prefab: an object outside the scene (no messages, not found) that Instantiate copies into it.</summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name) { asset = true };
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return methods[(type, name)] = found;
        }

        static void Send(Component c, string message, object arg = null)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                // Unity logs an exception thrown from a message and carries on with the frame.
                // This stub logs it and then rethrows it out of Step, which cuts the rest of the
                // frame short.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        static IEnumerable<Behaviour> Behaviours(GameObject root)
        {
            return root.GetComponentsInChildren<Behaviour>(true);
        }

        internal static void Activate(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.onEnabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Deactivate(Behaviour b)
        {
            if (!b.onEnabledCalled) return;
            b.onEnabledCalled = false;
            Send(b, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Behaviour b in Behaviours(go))
            {
                if (nowActive && b.gameObject.activeInHierarchy) Activate(b);
                else if (!nowActive)
                {
                    Deactivate(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.owner == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else Deactivate(b);
        }

        static bool Live(Behaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Step()
        {
            FrameCount++;
            Time.Advance(FrameStep);
            LoadScenes();
            Social.Update();
            Behaviour[] all = AllObjects().Where(o => o.transform.parent == null)
                .SelectMany(Behaviours).ToArray();
            foreach (Behaviour b in all)
                if (Live(b) && !b.started) { b.started = true; Send(b, "Start"); }
            // As in Unity, fixed steps follow scaled game time: one a frame at timeScale 1, none while paused.
            for (fixedAhead += Time.deltaTime; fixedAhead >= FrameStep; fixedAhead -= FrameStep)
                foreach (Behaviour b in all) if (Live(b) && b.started) Send(b, "FixedUpdate");
            Triggers();
            foreach (Behaviour b in all) if (Live(b) && b.started) Send(b, "Update");
            RunInvokes();
            RunCoroutines();
            foreach (Behaviour b in all) if (Live(b) && b.started) Send(b, "LateUpdate");
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given seconds of real time.</summary>
        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += FrameStep) Step();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within the seconds given.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 60f)
        {
            for (float t = 0; t < seconds; t += FrameStep)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Ends the application: OnApplicationQuit on every behaviour.</summary>
        public static void Quit()
        {
            foreach (GameObject go in AllObjects())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour) Send(c, "OnApplicationQuit");
        }

        /// <summary>Drops every object and returns time, input and screen to their start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToArray())
            {
                try { DestroyNow(go); }
                catch (Exception) { }
            }
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); loads.Clear(); contacts.Clear();
            Scenes.Clear();
            FrameCount = 0;
            fixedAhead = 0;
            Time.Reset();
            Input.Reset();
            Screen.width = 1024; Screen.height = 768;
        }

        // ---- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = owner };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because " + owner.name + " is inactive");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingFor)
            {
                case null: return true;
                case int frame: return FrameCount >= frame;
                case WaitForSeconds w: return Time.time >= w.until;
                case Coroutine inner: return inner.done;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                default: return true;
            }
        }

        static void Resume(Coroutine c)
        {
            while (!c.done)
            {
                if (!Ready(c)) return;
                c.waitingFor = null;
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    Debug.LogException(e);
                    // The exception also leaves Step here. Unity instead logs an exception from a
                    // coroutine, ends only that coroutine and goes on with the frame.
                    throw;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; coroutines.Remove(c); }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null: c.waitingFor = FrameCount + 1; return;
                    case IEnumerator nested: c.stack.Push(nested); break;
                    case WaitForSeconds w: w.until = Time.time + w.seconds; c.waitingFor = w; break;
                    default: c.waitingFor = y; break;
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
                Resume(c);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add((owner, method, Time.time + delay));
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => Time.time >= i.at).ToArray())
            {
                invokes.Remove(i);
                if (Live(i.owner)) Send(i.owner, i.method);
            }
        }

        // ---- Destroy

        internal static void ScheduleDestroy(Object target, float delay)
        {
            destroys.Add((target, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.Where(d => Time.time >= d.at).ToArray())
            {
                destroys.Remove(d);
                DestroyNow(d.target);
            }
        }

        static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                foreach (Behaviour b in Behaviours(go)) Deactivate(b);
                foreach (Component c in go.GetComponentsInChildren<Component>(true))
                {
                    if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                    c.destroyed = true;
                    if (c is MonoBehaviour mb) StopCoroutines(mb);
                }
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.destroyed = true;
                go.transform.parent = null;
                objects.RemoveAll(o => o.destroyed);
            }
            else if (target is Component c)
            {
                if (c is Behaviour b)
                {
                    Deactivate(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    if (b is MonoBehaviour mb) StopCoroutines(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else target.destroyed = true;
        }

        // ---- scenes

        internal static AsyncOperation LoadLevel(string scene, bool additive)
        {
            var op = new AsyncOperation();
            loads.Add((op, scene, additive));
            return op;
        }

        static void LoadScenes()
        {
            foreach (var l in loads.ToArray())
            {
                loads.Remove(l);
                if (!l.additive)
                    foreach (GameObject go in AllObjects().Where(o => o.transform.parent == null && !o.keepOnLoad))
                        DestroyNow(go);
                if (Scenes.TryGetValue(l.scene, out Action build)) build();
                l.op.isDone = true;
            }
        }

        // ---- triggers

        /// <summary>The objects told of a collider's contacts: its own and its rigidbody's.</summary>
        static GameObject[] Receivers(Collider c)
        {
            Rigidbody body = c.attachedRigidbody;
            return body == null || body.gameObject == c.gameObject ? new[] { c.gameObject } : new[] { c.gameObject, body.gameObject };
        }

        static bool Listens(Collider c)
        {
            return Receivers(c).Any(go => go.components.Any(m => m is MonoBehaviour && FindMethod(m.GetType(), "OnTriggerEnter") != null));
        }

        static void Enter(Collider c, Collider other)
        {
            // Disabled scripts get no OnTriggerEnter here. Unity sends trigger messages to
            // disabled MonoBehaviours too.
            foreach (GameObject go in Receivers(c))
                foreach (Component m in go.components.ToArray()) if (m is MonoBehaviour mb && Live(mb)) Send(mb, "OnTriggerEnter", other);
        }

        /// <summary>OnTriggerEnter, on both objects (and their rigidbodies' objects), for each new overlap
        /// of a trigger's bounds with another collider's, where a script listens for it.</summary>
        static void Triggers()
        {
            // Contacts are tested once a frame by overlap of axis-aligned bounds, not by collider
            // shapes in the physics step as in Unity. Neither collider needs a rigidbody, which
            // Unity requires of at least one. Only OnTriggerEnter is ever sent, never
            // OnTriggerStay or OnTriggerExit.
            var all = AllObjects().Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed)
                .Select(c => (collider: c, listens: Listens(c))).ToArray();
            var bounds = new Dictionary<Collider, Bounds>();
            Bounds BoundsOf(Collider c) { if (!bounds.TryGetValue(c, out Bounds b)) bounds[c] = b = c.bounds; return b; }
            var now = new HashSet<(Collider, Collider)>();
            foreach (var l in all.Where(a => a.listens))
                foreach (var o in all)
                {
                    Collider a = l.collider, b = o.collider;
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger)) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    if (now.Contains(pair) || !BoundsOf(a).Intersects(BoundsOf(b))) continue;
                    now.Add(pair);
                    if (contacts.Contains(pair)) continue;
                    Enter(pair.Item1, pair.Item2);
                    Enter(pair.Item2, pair.Item1);
                }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        // ---- Instantiate

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.parent = null;
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            foreach (Object o in map.Values.ToArray())
                if (o is Component c && !(c is Transform)) Remap(c, map);
            if (copy.activeInHierarchy)
                foreach (Behaviour b in Behaviours(copy))
                    if (b.gameObject.activeInHierarchy) Activate(b);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = c.CloneComponent();
                cc.owner = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.SetParentLocal(go.transform);
            }
            return go;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
                    else if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                    {
                        var na = (Array)a.Clone();
                        for (int i = 0; i < na.Length; i++)
                            if (na.GetValue(i) is Object e && map.TryGetValue(e, out Object me)) na.SetValue(me, i);
                        f.SetValue(c, na);
                    }
                }
        }
    }
}
