// Stand-in for the Unity engine: the player loop (lifecycle, Invoke, triggers, Destroy), stepped by the Host and tests
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 0.02f;

        public static event Action OnReset;

        // Raised at the end of each frame, for the stand-ins that keep their own timing.
        internal static event Action OnFrameEnd;

        private sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float at;
        }

        private static readonly List<GameObject> live = new List<GameObject>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        private static readonly List<GameObject> kept = new List<GameObject>();

        public static void Step(float seconds)
        {
            // Time moves in fixed 0.02-second frames, unlike Unity's variable frame time, and Step
            // runs at least one frame: Step(0) runs one frame and Step(0.1f) runs five.
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.Advance(FrameTime);
            CheckTriggers();
            GameObject[] objects = live.ToArray();
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (Runs(c) && !c.started)
                    {
                        c.started = true;
                        CallLifecycle(c, "Start");
                    }
                }
            }
            ForEachRunning(objects, "Update");
            RunInvokes();
            Coroutines.Run();
            ForEachRunning(objects, "LateUpdate");
            OnFrameEnd?.Invoke();
            RunDestroys();
        }

        // Marks a hierarchy that lives for the whole process (the loader's object): Reset leaves it alone.
        public static void Keep(GameObject go)
        {
            kept.Add(go);
        }

        public static void Reset()
        {
            foreach (GameObject go in live)
            {
                if (kept.Contains(go.transform.root.gameObject))
                {
                    continue;
                }
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            live.RemoveAll(go => go.destroyed);
            invokes.Clear();
            destroys.Clear();
            touching.Clear();
            Coroutines.Clear();
            Time.Reset();
            SceneManagement.SceneManager.LastLoaded = null;
            OnReset?.Invoke();
        }

        public static GameObject MakeAsset(GameObject go)
        {
            foreach (GameObject g in Hierarchy(go))
            {
                g.isAsset = true;
                live.Remove(g);
            }
            return go;
        }

        // A GameObject outside the scene: its components get no lifecycle (bundle and prefab building).
        internal static GameObject NewAsset(string name)
        {
            return new GameObject(name, true);
        }

        // Puts a hierarchy built outside the scene into it, waking what is active.
        internal static void MakeLive(GameObject root)
        {
            List<GameObject> all = Hierarchy(root);
            foreach (GameObject g in all)
            {
                g.isAsset = false;
                Register(g);
            }
            foreach (GameObject g in all)
            {
                if (g.activeInHierarchy)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        AwakeComponent(c);
                    }
                }
            }
        }

        internal static List<GameObject> Hierarchy(GameObject root)
        {
            var result = new List<GameObject> { root };
            for (int i = 0; i < result.Count; i++)
            {
                foreach (Transform child in result[i].transform.children)
                {
                    result.Add(child.gameObject);
                }
            }
            return result;
        }

        internal static void Register(GameObject go)
        {
            if (!live.Contains(go))
            {
                live.Add(go);
            }
        }

        internal static List<GameObject> LiveObjects()
        {
            return live;
        }

        // Lifecycle

        private static bool Runs(Component c)
        {
            return c.awoken && !c.destroyed && (!(c is Behaviour b) || b.enabledValue) && c.gameObject.activeInHierarchy && !c.gameObject.isAsset;
        }

        private static void ForEachRunning(GameObject[] objects, string method)
        {
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.started && Runs(c))
                    {
                        CallLifecycle(c, method);
                    }
                }
            }
        }

        internal static void AwakeComponent(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                CallLifecycle(c, "Awake");
            }
            if (c is Behaviour b && b.enabledValue && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                CallLifecycle(c, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            var stack = new Stack<GameObject>();
            stack.Push(go);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();
                if (!g.activeSelfValue || g.destroyed)
                {
                    continue;
                }
                foreach (Component c in g.components.ToArray())
                {
                    if (nowActive)
                    {
                        AwakeComponent(c);
                    }
                    else
                    {
                        if (c.awoken && c is Behaviour b && b.enabledValue)
                        {
                            CallLifecycle(c, "OnDisable");
                        }
                        if (c is MonoBehaviour mb)
                        {
                            Coroutines.Stop(mb, null, null);
                        }
                    }
                }
                foreach (Transform child in g.transform.children)
                {
                    stack.Push(child.gameObject);
                }
            }
        }

        // Finds a method by name on the type and its base types, any access, taking `args` arguments.
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == args)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[key] = found;
            return found;
        }

        internal static void CallLifecycle(Component c, string name)
        {
            MethodInfo m = FindMethod(c.GetType(), name, 0);
            if (m != null)
            {
                Call(m, c, null);
            }
        }

        // Calls a method by name as Invoke and StartCoroutine(string) do; returns its result.
        internal static object CallByName(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return Call(m, target, null);
        }

        internal static object Call(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // Invoke

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new PendingInvoke { target = target, method = method, at = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
        }


        private static void RunInvokes()
        {
            foreach (PendingInvoke i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.at > Time.time + 1e-4f)
                {
                    continue;
                }
                if (!i.target)
                {
                    invokes.Remove(i);
                    continue;
                }
                invokes.Remove(i);
                if (i.target.gameObject.activeInHierarchy)
                {
                    CallByName(i.target, i.method);
                }
            }
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(owner, routine);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Coroutine routine, System.Collections.IEnumerator enumerator)
        {
            Coroutines.Stop(owner, routine, enumerator);
        }

        // Triggers

        private static void CheckTriggers()
        {
            var colliders = new List<Collider>();
            foreach (GameObject go in live)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !col.destroyed)
                    {
                        colliders.Add(col);
                    }
                }
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider a = colliders[i];
                Bounds ab = a.bounds;
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider b = colliders[j];
                    // Here a pair needs only one trigger and overlapping bounds, while Unity also
                    // requires a Rigidbody on one of the two; colliders on the same GameObject, or
                    // sharing one attached Rigidbody, never pair.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || SameBody(a, b) || !ab.Intersects(b.bounds))
                    {
                        continue;
                    }
                    now.Add((a, b));
                }
            }
            HashSet<(Collider, Collider)> before = touching;
            touching = now;
            foreach ((Collider a, Collider b) in now)
            {
                if (!before.Contains((a, b)))
                {
                    SendTrigger(a, b);
                    SendTrigger(b, a);
                }
            }
        }

        private static bool SameBody(Collider a, Collider b)
        {
            Rigidbody ra = a.attachedRigidbody;
            return ra != null && ra == b.attachedRigidbody;
        }

        private static void SendTrigger(Collider self, Collider other)
        {
            if (!self || !other || !self.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in self.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    MethodInfo m = FindMethod(c.GetType(), "OnTriggerEnter", 1);
                    if (m != null)
                    {
                        Call(m, c, new object[] { other });
                    }
                }
            }
        }

        // Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            foreach (var pair in destroys.ToArray())
            {
                if (pair.Value <= Time.time + 1e-4f)
                {
                    destroys.Remove(pair);
                    if (pair.Key)
                    {
                        DestroyNow(pair.Key);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                List<GameObject> all = Hierarchy(go);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        EndComponent(c);
                    }
                }
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    live.Remove(g);
                }
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
            }
            else if (obj is Component c)
            {
                EndComponent(c);
                c.gameObject.RemoveComponent(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void EndComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            bool wasRunning = c.awoken && !c.gameObject.isAsset;
            if (wasRunning && c is Behaviour b && b.enabledValue && c.gameObject.activeInHierarchy)
            {
                CallLifecycle(c, "OnDisable");
            }
            if (wasRunning)
            {
                CallLifecycle(c, "OnDestroy");
            }
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutines.Stop(mb, null, null);
                CancelInvoke(mb, null);
            }
        }
    }
}
