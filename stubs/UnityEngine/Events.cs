// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent, UnityAction): written from the callers in this
// repository. Listeners added in code are called in order by Invoke; there are no inspector (persistent) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public abstract class UnityEventBase<TAction> : UnityEventBase where TAction : Delegate
    {
        private readonly List<TAction> _listeners = new List<TAction>();

        public void AddListener(TAction call) { if (call != null) _listeners.Add(call); }
        public void RemoveListener(TAction call) => _listeners.Remove(call);
        public override void RemoveAllListeners() => _listeners.Clear();

        protected void Each(Action<TAction> call)
        {
            foreach (var l in _listeners.ToArray()) call(l);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() => Each(l => l());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) => Each(l => l(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1) => Each(l => l(arg0, arg1));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Each(l => l(arg0, arg1, arg2));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Each(l => l(arg0, arg1, arg2, arg3));
    }
}
