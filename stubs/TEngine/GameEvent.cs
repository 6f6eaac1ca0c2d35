// Stand-in for TEngine's event system (ALEXTANGXIAO/TEngine): GameEvent, a synchronous bus keyed by int
// with 0..2 arguments, and RuntimeId, a stable string -> int map for event ids.
using System;
using System.Collections.Generic;

namespace TEngine
{
    public static class RuntimeId
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly object gate = new object();

        /// <summary>The same id for the same string, a new one for each new string.</summary>
        public static int ToRuntimeId(string value)
        {
            lock (gate)
            {
                if (!ids.TryGetValue(value ?? "", out var id)) ids[value ?? ""] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public static class GameEvent
    {
        static readonly Dictionary<int, List<Delegate>> listeners = new Dictionary<int, List<Delegate>>();

        static bool Add(int eventType, Delegate handler)
        {
            if (handler == null) return false;
            if (!listeners.TryGetValue(eventType, out var list)) listeners[eventType] = list = new List<Delegate>();
            if (list.Contains(handler)) return false;
            list.Add(handler);
            return true;
        }

        static void Remove(int eventType, Delegate handler)
        {
            if (handler != null && listeners.TryGetValue(eventType, out var list)) list.Remove(handler);
        }

        /// <summary>The listeners as they are now, so handlers may add or remove during dispatch.</summary>
        static Delegate[] Snapshot(int eventType) => listeners.TryGetValue(eventType, out var list) ? list.ToArray() : Array.Empty<Delegate>();

        public static bool AddEventListener(int eventType, Action handler) => Add(eventType, handler);
        public static bool AddEventListener<TArg1>(int eventType, Action<TArg1> handler) => Add(eventType, handler);
        public static bool AddEventListener<TArg1, TArg2>(int eventType, Action<TArg1, TArg2> handler) => Add(eventType, handler);

        public static void RemoveEventListener(int eventType, Action handler) => Remove(eventType, handler);
        public static void RemoveEventListener<TArg1>(int eventType, Action<TArg1> handler) => Remove(eventType, handler);
        public static void RemoveEventListener<TArg1, TArg2>(int eventType, Action<TArg1, TArg2> handler) => Remove(eventType, handler);

        public static void Send(int eventType)
        {
            foreach (var d in Snapshot(eventType))
                if (d is Action a) a();
        }

        /// <summary>Calls the listeners taking one argument the value fits.</summary>
        public static void Send<TArg1>(int eventType, TArg1 arg1)
        {
            foreach (var d in Snapshot(eventType))
            {
                if (d is Action<TArg1> a) a(arg1);
                else if (Fits(d, arg1)) d.DynamicInvoke(arg1);
            }
        }

        public static void Send<TArg1, TArg2>(int eventType, TArg1 arg1, TArg2 arg2)
        {
            foreach (var d in Snapshot(eventType))
                if (d is Action<TArg1, TArg2> a) a(arg1, arg2);
        }

        static bool Fits(Delegate d, object arg)
        {
            var ps = d.Method.GetParameters();
            return ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg));
        }
    }
}
