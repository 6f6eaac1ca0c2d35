/*
 * Keeps one static table that maps enum values to multicast Action delegates, so code can
 * subscribe to, unsubscribe from and fire events by key with zero to six typed arguments. Each
 * AddListener runs OnListenerAdding, which makes sure the key exists and the new handler's
 * delegate type matches what is stored, and then combines the handler in. Each RemoveListener
 * checks the type, subtracts the handler, and lets OnListenerRemoved drop the key once nothing is
 * left. Broadcast finds the key and checks that the stored delegate has exactly the Action shape
 * of its own type arguments. It then calls the delegate directly or hands it to loom, which must
 * be set before any broadcast with onMainThread true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BraroNia.Services.Accounts.Utils
{
    public static class EventSystem
    {
        /// <summary>
        /// Shared by every Broadcast overload, but only read when onMainThread is true; while it is
        /// null such a broadcast throws LoomException and invokes no handler.
        /// </summary>
        public static ILoom loom;

        /// <summary>
        /// Thrown by Broadcast when the stored delegate is not the Action type implied by the
        /// broadcast's generic arguments.
        /// </summary>
        public class BroadcastException : Exception
        {
            public BroadcastException(string msg)
                : base(msg)
            {
            }
        }

        /// <summary>
        /// Thrown by OnListenerAdding or OnListenerRemoving when a handler's delegate type differs
        /// from the one already registered for that key.
        /// </summary>
        public class ListenerException : Exception
        {
            public ListenerException(string msg)
                : base(msg)
            {
            }
        }

        public class LoomException : Exception
        {
            public LoomException(string msg)
                : base(msg)
            {
            }
        }

        /// <summary>
        /// Holds one combined delegate per key, so every handler for a key shares one signature.
        /// Keys are boxed enums, and Enum equality also compares the enum type, so two different
        /// enum types with the same numeric value stay separate keys.
        /// </summary>
        private static ConcurrentDictionary<Enum, Delegate> mEventTable = new ConcurrentDictionary<Enum, Delegate>();

        private static BroadcastException CreateBroadcastSignatureException(Enum eventType)
        {
            // Only the key goes into the message; the expected and actual delegate types are not
            // included.
            return new BroadcastException(string.Format("EventSystem, type <{0}>,", eventType));
        }

        /// <summary>
        /// Runs before the handler is combined into the table, so a mismatch throws and leaves the
        /// stored delegate untouched.
        /// </summary>
        private static void OnListenerAdding(Enum eventType, Delegate listenerBeingAdded)
        {
            if (!mEventTable.ContainsKey(eventType))
            {
                // Seeds the key with null so that the cast and + in AddListener start from null;
                // combining null with a handler yields just that handler.
                mEventTable.TryAdd(eventType, null);
            }

            // The check needs the exact runtime type. For example, after an Action<int> is
            // registered under a key, adding an Action<string> under the same key throws, and so
            // does a plain Action.
            if (mEventTable[eventType] != null && !(mEventTable[eventType].GetType() == listenerBeingAdded.GetType()))
            {
                throw new ListenerException(string.Format(
                    "EventSystem, type <{0}> The delegate does not match with the listener's type <{1}>, Remove error.",
                    eventType, mEventTable[eventType].GetType()));
            }
        }

        /// <summary>
        /// Compares the handler's type against the stored delegate before RemoveListener subtracts,
        /// so a handler of the wrong shape throws instead of failing in the cast.
        /// </summary>
        private static void OnListenerRemoving(Enum eventType, Delegate listenerBeingRemoved)
        {
            if (mEventTable.ContainsKey(eventType))
            {
                if (mEventTable[eventType] != null)
                {
                    if (!(mEventTable[eventType].GetType() == listenerBeingRemoved.GetType()))
                    {
                        throw new ListenerException(string.Format(
                            "EventSystem, type <{0}> The delegate does not match with the listener's type <{1}>, Remove error.",
                            eventType, mEventTable[eventType].GetType()));
                    }
                }
                else
                {
                    // Drops a key whose slot holds null, so that no empty entries stay in the
                    // table.
                    mEventTable.TryRemove(eventType, out var _);
                }
            }
        }

        /// <summary>
        /// Called after subtraction. When the last handler has been removed the delegate becomes
        /// null, and the key is deleted so that Broadcast no longer finds it.
        /// </summary>
        private static void OnListenerRemoved(Enum eventType)
        {
            if (mEventTable.ContainsKey(eventType) && mEventTable[eventType] == null)
            {
                mEventTable.TryRemove(eventType, out var _);
            }
        }

        /// <summary>
        /// Called first by every Broadcast overload; its body is empty, so it adds no checks and
        /// has no side effects.
        /// </summary>
        private static void OnBroadcasting(Enum eventType)
        {
        }

        public static void AddListener(Enum eventType, Action handler)
        {
            Enum handleType = eventType;
            OnListenerAdding(handleType, handler);
            // Delegates are immutable, so + builds a new multicast delegate, which is written back
            // in place of the old one. Two adds of Action handlers a and b produce a list that
            // calls a and then b. Adding the same handler twice makes it run twice per broadcast.
            mEventTable[handleType] = (Action)mEventTable[handleType] + handler;
        }

        public static void AddListener<T>(Enum eventType, Action<T> handler)
        {
            Enum handleType = eventType;
            OnListenerAdding(handleType, handler);
            // The cast to Action<T> succeeds because OnListenerAdding has already rejected any
            // stored delegate of another type.
            mEventTable[handleType] = (Action<T>)mEventTable[handleType] + handler;
        }

        public static void AddListener<T, U>(Enum eventType, Action<T, U> handler)
        {
            Enum handleType = eventType;
            OnListenerAdding(handleType, handler);
            mEventTable[handleType] = (Action<T, U>)mEventTable[handleType] + handler;
        }

        public static void AddListener<T, U, V>(Enum eventType, Action<T, U, V> handler)
        {
            Enum handleType = eventType;
            OnListenerAdding(handleType, handler);
            mEventTable[handleType] = (Action<T, U, V>)mEventTable[handleType] + handler;
        }

        public static void AddListener<T, U, V, X>(Enum eventType, Action<T, U, V, X> handler)
        {
            Enum handleType = eventType;
            OnListenerAdding(handleType, handler);
            mEventTable[handleType] = (Action<T, U, V, X>)mEventTable[handleType] + handler;
        }

        public static void AddListener<T, U, V, X, Y>(Enum eventType, Action<T, U, V, X, Y> handler)
        {
            Enum handleType = eventType;
            OnListenerAdding(handleType, handler);
            mEventTable[handleType] = (Action<T, U, V, X, Y>)mEventTable[handleType] + handler;
        }

        public static void AddListener<T, U, V, X, Y, Z>(Enum eventType, Action<T, U, V, X, Y, Z> handler)
        {
            Enum handleType = eventType;
            OnListenerAdding(handleType, handler);
            mEventTable[handleType] = (Action<T, U, V, X, Y, Z>)mEventTable[handleType] + handler;
        }

        /// <summary>
        /// If the key was never registered, the mEventTable indexer used in the subtraction throws
        /// KeyNotFoundException.
        /// </summary>
        public static void RemoveListener(Enum eventType, Action handler)
        {
            Enum removeType = eventType;
            OnListenerRemoving(removeType, handler);
            // Subtraction removes the last matching occurrence of the handler. If the handler was
            // never added, the delegate comes back unchanged and the key stays.
            mEventTable[removeType] = (Action)mEventTable[removeType] - handler;
            // For example, with handlers a and b, removing a leaves b and keeps the key; removing
            // b then yields null, and this call deletes the key.
            OnListenerRemoved(removeType);
        }

        public static void RemoveListener<T>(Enum eventType, Action<T> handler)
        {
            Enum removeType = eventType;
            OnListenerRemoving(removeType, handler);
            mEventTable[removeType] = (Action<T>)mEventTable[removeType] - handler;
            OnListenerRemoved(removeType);
        }

        public static void RemoveListener<T, U>(Enum eventType, Action<T, U> handler)
        {
            Enum removeType = eventType;
            OnListenerRemoving(removeType, handler);
            mEventTable[removeType] = (Action<T, U>)mEventTable[removeType] - handler;
            OnListenerRemoved(removeType);
        }

        public static void RemoveListener<T, U, V>(Enum eventType, Action<T, U, V> handler)
        {
            Enum removeType = eventType;
            OnListenerRemoving(removeType, handler);
            mEventTable[removeType] = (Action<T, U, V>)mEventTable[removeType] - handler;
            OnListenerRemoved(removeType);
        }

        public static void RemoveListener<T, U, V, X>(Enum eventType, Action<T, U, V, X> handler)
        {
            Enum removeType = eventType;
            OnListenerRemoving(removeType, handler);
            mEventTable[removeType] = (Action<T, U, V, X>)mEventTable[removeType] - handler;
            OnListenerRemoved(removeType);
        }

        public static void RemoveListener<T, U, V, X, Y>(Enum eventType, Action<T, U, V, X, Y> handler)
        {
            Enum removeType = eventType;
            OnListenerRemoving(removeType, handler);
            mEventTable[removeType] = (Action<T, U, V, X, Y>)mEventTable[removeType] - handler;
            OnListenerRemoved(removeType);
        }

        public static void RemoveListener<T, U, V, X, Y, Z>(Enum eventType, Action<T, U, V, X, Y, Z> handler)
        {
            Enum removeType = eventType;
            OnListenerRemoving(removeType, handler);
            mEventTable[removeType] = (Action<T, U, V, X, Y, Z>)mEventTable[removeType] - handler;
            OnListenerRemoved(removeType);
        }

        /// <summary>
        /// When no key is registered, the method returns quietly and nothing is invoked, so
        /// broadcasting an event nobody listens to is not an error.
        /// </summary>
        public static void Broadcast(Enum eventType, bool onMainThread = false)
        {
            Enum handleType = eventType;
            OnBroadcasting(handleType);
            Delegate d;
            // TryGetValue reads one snapshot of the delegate. Listeners added or removed while
            // handlers run do not change the list being invoked by this call.
            if (mEventTable.TryGetValue(handleType, out d))
            {
                // The pattern needs the stored delegate to be a plain Action. A key registered
                // with Action<int>, or a null value, fails it and reaches the throw below.
                if (d is Action callback)
                {
                    if (onMainThread)
                    {
                        // Checked only on this branch, so a missing loom does no harm to
                        // broadcasts that run in place.
                        if (loom == null)
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }

                        // The closure captures callback and not the table entry. Handlers removed
                        // after this call but before loom runs the closure are still invoked.
                        loom.RunOnMainThread(delegate { callback(); }, 0);
                    }
                    else
                    {
                        // Handlers run on the calling thread in the order they were added. An
                        // exception from one handler stops the rest and leaves through Broadcast.
                        callback();
                    }
                }
                else
                {
                    // A mismatch between the broadcast's arguments and the registered signature
                    // throws here instead of being skipped.
                    throw CreateBroadcastSignatureException(handleType);
                }
            }
        }

        public static void Broadcast<T>(Enum eventType, T arg1, bool onMainThread = false)
        {
            Enum handleType = eventType;
            OnBroadcasting(handleType);
            Delegate d;
            if (mEventTable.TryGetValue(handleType, out d))
            {
                // T must match the listener's type argument exactly. Broadcast<object> does not
                // reach a listener registered as Action<string>, because the two delegate types
                // differ.
                if (d is Action<T> callback)
                {
                    if (onMainThread)
                    {
                        if (loom == null)
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }

                        // arg1 is captured when the closure is created, so the handlers receive
                        // the value passed to this call even if they run later.
                        loom.RunOnMainThread(delegate { callback(arg1); }, 0);
                    }
                    else
                    {
                        callback(arg1);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(handleType);
                }
            }
        }

        public static void Broadcast<T, U>(Enum eventType, T arg1, U arg2, bool onMainThread = false)
        {
            Enum handleType = eventType;
            OnBroadcasting(handleType);
            Delegate d;
            if (mEventTable.TryGetValue(handleType, out d))
            {
                // Both type arguments must match in order: Action<int, string> and Action<string,
                // int> count as different signatures under the same key.
                if (d is Action<T, U> callback)
                {
                    if (onMainThread)
                    {
                        if (loom == null)
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }

                        loom.RunOnMainThread(delegate { callback(arg1, arg2); }, 0);
                    }
                    else
                    {
                        callback(arg1, arg2);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(handleType);
                }
            }
        }

        public static void Broadcast<T, U, V>(Enum eventType, T arg1, U arg2, V arg3, bool onMainThread = false)
        {
            Enum handleType = eventType;
            OnBroadcasting(handleType);
            Delegate d;
            if (mEventTable.TryGetValue(handleType, out d))
            {
                // This three-argument overload follows the same lookup, type test and dispatch as
                // the single-argument one.
                if (d is Action<T, U, V> callback)
                {
                    if (onMainThread)
                    {
                        if (loom == null)
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }

                        loom.RunOnMainThread(delegate { callback(arg1, arg2, arg3); }, 0);
                    }
                    else
                    {
                        callback(arg1, arg2, arg3);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(handleType);
                }
            }
        }

        public static void Broadcast<T, U, V, X>(Enum eventType, T arg1, U arg2, V arg3, X arg4,
            bool onMainThread = false)
        {
            Enum handleType = eventType;
            OnBroadcasting(handleType);
            Delegate d;
            if (mEventTable.TryGetValue(handleType, out d))
            {
                // onMainThread comes after the four arguments and defaults to false, so callers
                // who leave it out invoke the handlers in place.
                if (d is Action<T, U, V, X> callback)
                {
                    if (onMainThread)
                    {
                        if (loom == null)
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }

                        loom.RunOnMainThread(delegate { callback(arg1, arg2, arg3, arg4); }, 0);
                    }
                    else
                    {
                        callback(arg1, arg2, arg3, arg4);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(handleType);
                }
            }
        }

        public static void Broadcast<T, U, V, X, Y>(Enum eventType, T arg1, U arg2, V arg3, X arg4, Y arg5,
            bool onMainThread = false)
        {
            Enum handleType = eventType;
            OnBroadcasting(handleType);
            Delegate d;
            if (mEventTable.TryGetValue(handleType, out d))
            {
                // A key registered with fewer arguments also fails this test; the argument count
                // is part of the delegate type.
                if (d is Action<T, U, V, X, Y> callback)
                {
                    if (onMainThread)
                    {
                        if (loom == null)
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }

                        loom.RunOnMainThread(delegate { callback(arg1, arg2, arg3, arg4, arg5); }, 0);
                    }
                    else
                    {
                        callback(arg1, arg2, arg3, arg4, arg5);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(handleType);
                }
            }
        }

        public static void Broadcast<T, U, V, X, Y, Z>(Enum eventType, T arg1, U arg2, V arg3, X arg4, Y arg5, Z arg6,
            bool onMainThread = false)
        {
            Enum handleType = eventType;
            OnBroadcasting(handleType);
            Delegate d;
            if (mEventTable.TryGetValue(handleType, out d))
            {
                // Six type arguments is the largest shape supported, matching the largest
                // AddListener and RemoveListener overloads.
                if (d is Action<T, U, V, X, Y, Z> callback)
                {
                    if (onMainThread)
                    {
                        if (loom == null)
                        {
                            throw new LoomException("Loom is null,please set loom .");
                        }

                        // All six arguments are captured together in one closure, handed to loom
                        // as a single unit of work.
                        loom.RunOnMainThread(delegate { callback(arg1, arg2, arg3, arg4, arg5, arg6); }, 0);
                    }
                    else
                    {
                        callback(arg1, arg2, arg3, arg4, arg5, arg6);
                    }
                }
                else
                {
                    throw CreateBroadcastSignatureException(handleType);
                }
            }
        }
    }
}
