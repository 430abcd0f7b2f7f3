// Stand-in for Unity's UnityEvent (UnityEngine.Events): persistent calls (the editor's wiring: a target and a method
// name, copied by Instantiate and pointed at the copy) then runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentListener(Object target, string methodName) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        // The method gets the event's argument when it takes one.
        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
                if (call.target != null && !Engine.Send(call.target, call.methodName, args) && args.Length > 0) Engine.Send(call.target, call.methodName);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        /// <summary>
        /// Removes only the first copy of a listener that was added twice; Unity's RemoveListener
        /// removes every copy.
        /// </summary>
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var listener in _listeners.ToArray()) listener(arg0);
        }
    }
}
