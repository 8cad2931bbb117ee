// Stand-in for the Unity engine: UnityEvent (listeners added in code, and the persistent ones a bundle prefab holds)
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    // A listener saved with the object (target and method name); Instantiate points it at the clone.
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        internal void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        // The method gets the event's argument if it takes one.
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (!call.target)
                {
                    continue;
                }
                MethodInfo m = Engine.FindMethod(call.target.GetType(), call.methodName, args.Length) ?? Engine.FindMethod(call.target.GetType(), call.methodName, 0);
                if (m == null)
                {
                    Debug.LogError("UnityEvent: " + call.target.GetType().Name + " has no method " + call.methodName);
                    continue;
                }
                Engine.Call(m, call.target, m.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
