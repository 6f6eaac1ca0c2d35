// Stands in for UnityEngine.Events (UnityAction delegates, UnityEvent and UnityEvent<T0..T3>):
// a runtime listener list invoked in the order listeners were added. Persistent (inspector) listeners, a method of a
// UnityEngine.Object, are serialized with the event, so Instantiate points them at the clone's object; they run first.
// The editor's UnityEventTools.AddPersistentListener (and its int and bool argument forms) adds one, as the inspector
// does when a prefab is authored.
using System;
using System.Collections.Generic;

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
        private readonly List<Delegate> _listeners = new List<Delegate>();
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [Serializable]
        internal class PersistentCall
        {
            public Object target;
            public string methodName;
            public int argumentMode; // 0: the event's arguments, 1: intArgument, 2: boolArgument (set in the inspector)
            public int intArgument;
            public bool boolArgument;
            public Object argument; // the inspector's object argument, if given
        }

        internal void AddPersistentCall(Delegate call, int argumentMode = 0, int intArgument = 0, bool boolArgument = false, Object argument = null)
        {
            if (!(call.Target is Object target)) throw new ArgumentException("a persistent listener is a method of a UnityEngine.Object");
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, argumentMode = argumentMode, intArgument = intArgument, boolArgument = boolArgument, argument = argument });
        }

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        protected void InvokePersistent(params object[] args)
        {
            foreach (var c in m_PersistentCalls.ToArray())
            {
                if (!c.target) continue;
                var given = c.argument ? new object[] { c.argument } : c.argumentMode == 1 ? new object[] { c.intArgument } : c.argumentMode == 2 ? new object[] { c.boolArgument } : args;
                // The method is picked by name and parameter count only, and a parameterless
                // method also matches, unlike Unity, which also checks that the parameter types
                // suit the call's argument mode.
                var method = Array.Find(c.target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic),
                    m => m.Name == c.methodName && (m.GetParameters().Length == given.Length || m.GetParameters().Length == 0));
                try { method.Invoke(c.target, method.GetParameters().Length == 0 ? null : given); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
            }
        }

        protected void AddCall(Delegate call) { if (call != null) _listeners.Add(call); }
        protected void RemoveCall(Delegate call)
            => _listeners.RemoveAll(d => d.Equals(call));
        public void RemoveAllListeners() => _listeners.Clear();
        // a snapshot, so listeners added or removed while invoking take effect next time (as in Unity)
        protected Delegate[] Calls() => _listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { InvokePersistent(); foreach (var c in Calls()) ((UnityAction)c)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (var c in Calls()) ((UnityAction<T0>)c)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (var c in Calls()) ((UnityAction<T0, T1>)c)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(arg0, arg1, arg2); foreach (var c in Calls()) ((UnityAction<T0, T1, T2>)c)(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokePersistent(arg0, arg1, arg2, arg3); foreach (var c in Calls()) ((UnityAction<T0, T1, T2, T3>)c)(arg0, arg1, arg2, arg3); }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>The editor's tool for persistent (inspector) listeners, used by the host as it authors prefabs.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistentCall(call);
        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistentCall(call);
        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) => unityEvent.AddPersistentCall(call, 1, argument);
        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) => unityEvent.AddPersistentCall(call, 2, 0, argument);
        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : UnityEngine.Object
            => unityEvent.AddPersistentCall(call, argument: argument);
    }
}
