// Stand-in for the Unity engine: Animator bools and triggers, speed, and the clip events that a trigger's entry plays and a bool's looping clip plays each loop
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    // One clip event of a trigger's entry or of a bool's looping clip: `method` is called `time` seconds
    // (clip time) after the trigger, or into each loop.
    [Serializable]
    internal class AnimatorEvent
    {
        public string parameter;
        public float time;
        public string method;
    }

    // The looping clip that plays while a bool holds, `length` seconds (clip time) a loop; its events are the bool's.
    [Serializable]
    internal class AnimatorLoop
    {
        public string parameter;
        public float length;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;

        // The clip events and the bools' looping clips, from the bundle data.
        internal AnimatorEvent[] events = new AnimatorEvent[0];
        internal AnimatorLoop[] loops = new AnimatorLoop[0];

        [NonSerialized] private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        [NonSerialized] private readonly List<AnimatorEvent> pending = new List<AnimatorEvent>();
        [NonSerialized] private float clipTime;
        [NonSerialized] private AnimatorLoop loop;
        [NonSerialized] private float loopTime;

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
                if (e.parameter == name)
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
            AnimatorLoop entered = Array.Find(loops, l => l.parameter == name);
            if (value && entered != null && !GetBool(name))
            {
                loop = entered;
                loopTime = 0f;
                if (!playing.Contains(this))
                {
                    playing.Add(this);
                }
            }
            parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            return parameters.TryGetValue(name, out bool value) && value;
        }

        private bool Looping => loop != null && GetBool(loop.parameter);

        // Advances the clip of each triggered or looping animator by its speed and fires the events it passes.
        private static void Tick()
        {
            foreach (Animator a in playing.ToArray())
            {
                if (!a || (a.pending.Count == 0 && !a.Looping))
                {
                    playing.Remove(a);
                    continue;
                }
                if (!a.isActiveAndEnabled)
                {
                    continue;
                }
                float step = Time.deltaTime * a.speed;
                a.clipTime += step;
                while (a.pending.Count > 0 && a.pending[0].time <= a.clipTime + 1e-4f)
                {
                    AnimatorEvent e = a.pending[0];
                    a.pending.RemoveAt(0);
                    a.Fire(e.method);
                }
                if (a.Looping)
                {
                    a.PlayLoop(step);
                }
            }
        }

        // Fires the looping clip's events that this step passes, in this loop or at the start of the next.
        private void PlayLoop(float step)
        {
            float from = loopTime;
            loopTime = (from + step) % loop.length;
            foreach (AnimatorEvent e in events)
            {
                if (e.parameter == loop.parameter && (e.time > from ? e.time : e.time + loop.length) <= from + step)
                {
                    Fire(e.method);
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
