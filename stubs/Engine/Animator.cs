// Stand-in for the Unity engine: Animator bools and triggers, speed, and the clip events that a trigger's entry plays
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    // One clip event of a trigger's entry: `method` is called `time` seconds (clip time) after the trigger.
    [Serializable]
    internal class AnimatorEvent
    {
        public string trigger;
        public float time;
        public string method;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;

        // The clip events, from the bundle data.
        internal AnimatorEvent[] events = new AnimatorEvent[0];

        [NonSerialized] private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        [NonSerialized] private readonly List<AnimatorEvent> pending = new List<AnimatorEvent>();
        [NonSerialized] private float clipTime;

        private static readonly List<Animator> playing = new List<Animator>();

        static Animator()
        {
            Engine.OnFrameEnd += Tick;
            Engine.OnReset += playing.Clear;
        }

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            pending.Clear();
            clipTime = 0f;
            foreach (AnimatorEvent e in events)
            {
                if (e.trigger == name)
                {
                    pending.Add(e);
                }
            }
            pending.Sort((a, b) => a.time.CompareTo(b.time));
            if (pending.Count > 0 && !playing.Contains(this))
            {
                playing.Add(this);
            }
        }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            return parameters.TryGetValue(name, out bool value) && value;
        }

        // Advances the clip of each triggered animator by its speed and fires the events it passes.
        private static void Tick()
        {
            foreach (Animator a in playing.ToArray())
            {
                if (!a || a.pending.Count == 0)
                {
                    playing.Remove(a);
                    continue;
                }
                if (!a.isActiveAndEnabled)
                {
                    continue;
                }
                a.clipTime += Time.deltaTime * a.speed;
                while (a.pending.Count > 0 && a.pending[0].time <= a.clipTime + 1e-4f)
                {
                    AnimatorEvent e = a.pending[0];
                    a.pending.RemoveAt(0);
                    a.Fire(e.method);
                }
            }
        }

        // As Unity does, the event goes to every component of the animator's object that has the method.
        private void Fire(string method)
        {
            bool found = false;
            foreach (Component c in gameObject.GetComponents<Component>())
            {
                MethodInfo m = Engine.FindMethod(c.GetType(), method, 0);
                if (m != null)
                {
                    found = true;
                    Engine.Call(m, c, null);
                }
            }
            if (!found)
            {
                Debug.LogError("'" + name + "' AnimationEvent '" + method + "' has no receiver! Are you missing a component?");
            }
        }
    }
}
