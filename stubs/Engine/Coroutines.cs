// Stand-in for the Unity engine: coroutines and their yield instructions
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal Coroutine waitFor;
        internal bool done;
        internal int frame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.owner == owner && (routine == null || co == routine) && (enumerator == null || co.root == enumerator))
                {
                    co.done = true;
                    running.Remove(co);
                }
            }
        }

        internal static void Clear()
        {
            running.Clear();
        }

        // Resumes every coroutine whose wait is over, once a frame.
        internal static void Run()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done || co.frame == Time.frameCount)
                {
                    continue;
                }
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    running.Remove(co);
                    continue;
                }
                if (co.resumeAt > Time.time + 1e-4f || co.waitFor != null && !co.waitFor.done)
                {
                    continue;
                }
                Advance(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            co.frame = Time.frameCount;
            co.waitFor = null;
            co.resumeAt = 0f;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    co.stack.Clear();
                }
                if (!moved)
                {
                    if (co.stack.Count > 0)
                    {
                        co.stack.Pop();
                    }
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        running.Remove(co);
                    }
                    continue;
                }
                object current = top.Current;
                if (current is WaitForSeconds w)
                {
                    co.resumeAt = Time.time + w.seconds;
                    return;
                }
                if (current is Coroutine other)
                {
                    if (other.done)
                    {
                        continue;
                    }
                    co.waitFor = other;
                    return;
                }
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // Null and any other yielded value resume the coroutine on the next frame that Run
                // reaches it, whereas Unity gives instructions such as waiting for the end of a
                // frame or for a physics step their own timing.
                return;
            }
        }
    }
}
