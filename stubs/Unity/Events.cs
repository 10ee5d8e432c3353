// Engine stand-in (not Unity): UnityEvent and UnityEvent<T...>. The host adds listeners as the
// Inspector would; Instantiate copies them, pointing listeners inside the copied hierarchy at the
// copies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        /// <summary>
        /// Copies every listener, including those added by AddListener, whereas Unity's Instantiate
        /// copies only persistent listeners set in the Inspector.
        /// </summary>
        internal UnityEventBase CloneRemapped(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate call in calls)
            {
                copy.calls.Add(call.Target != null && map.TryGetValue(call.Target, out var target)
                    ? Delegate.CreateDelegate(call.GetType(), target, call.Method)
                    : call);
            }
            return copy;
        }

        protected void InvokeAll(params object[] args)
        {
            foreach (Delegate call in calls.ToList())
            {
                if (call.Target is Object o && o == null) continue;
                call.DynamicInvoke(args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void Invoke() { InvokeAll(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void Invoke(T0 arg0) { InvokeAll(arg0); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { calls.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(arg0, arg1); }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { calls.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokeAll(arg0, arg1, arg2, arg3); }
    }
}
