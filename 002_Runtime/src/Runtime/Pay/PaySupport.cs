/*
 * Pay-side helpers: a prefab opener from Resources and the device's local order list, which asks
 * CloudOrderChecker to poll again for unpaid orders. It also holds the purchase's two completion
 * sources with a Release that replaces them, pay error types, and extensions to continue a task on
 * the caller's context and to destroy Unity objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CoreKit.Agent;
using UnityEngine;

namespace CoreKit.Module
{
    /// <summary>Opens a UI prefab (by its Resources path) under a parent.</summary>
    public static class FiveUtilityHandle
    {
        public static GameObject OpenPrefabBundle(string path, Transform parent)
        {
            var prefab = Resources.Load<GameObject>(path);
            // A wrong path throws here instead of returning null.
            if (prefab == null) throw new InvalidOperationException($"prefab not found: {path}");
            return UnityEngine.Object.Instantiate(prefab, parent);
        }
    }

    /// <summary>The orders made on this device, kept until their goods are delivered.</summary>
    public class LocalOrderModule
    {
        public static LocalOrderModule Instance { get; } = new LocalOrderModule();

        public readonly List<LocalOrderInfo> orders = new List<LocalOrderInfo>();

        /// <summary>Ask the cashier again about a pending order.</summary>
        public void CheckOrder(string orderId)
        {
            var order = orders.Find(o => o.orderId == orderId);
            // Unknown and already paid orders are ignored. Otherwise the order is marked pending
            // and a poll goes out through NextPollCallBack.OnPoll.
            if (order == null || order.isPayed) return;
            order.isPending = true;
            CloudOrderChecker.Instance.CheckOrderStatus();
        }
    }
}

namespace CoreKit.Agent
{
    public enum PayErrorCode
    {
        PayGPError = 1,
        PayGPCancelError = 2
    }

    /// <summary>The tasks of the aggregated cashier's current purchase.</summary>
    public static class SkuPayTask
    {
        public static TaskCompletionSource<PrePayResult> ChannelTask = new TaskCompletionSource<PrePayResult>();
        public static TaskCompletionSource<PayResult> ProductShopTask = new TaskCompletionSource<PayResult>();

        /// <summary>
        /// A TaskCompletionSource completes only once, so Release puts in new ones for the next
        /// purchase. Anything holding the old tasks is not signalled by Release.
        /// </summary>
        public static void Release()
        {
            ChannelTask = new TaskCompletionSource<PrePayResult>();
            ProductShopTask = new TaskCompletionSource<PayResult>();
        }
    }

    public class SkuPayTaskException : Exception
    {
        public string message;
        public string msg;
        public string data;

        public SkuPayTaskException(string message, string msg, string data) : base(message)
        {
            this.message = message;
            this.msg = msg;
            this.data = data;
        }
    }

    public class ChannelPayTaskException : Exception
    {
        public readonly PayErrorCode Code;

        /// <summary>
        /// The message starts with the code's name, as in PayGPCancelError: detail.
        /// </summary>
        public ChannelPayTaskException(PayErrorCode code, string detail) : base($"{code}: {detail}")
        {
            Code = code;
        }
    }

    /// <summary>The Vv channel as a pay way of the aggregated cashier.</summary>
    public class VvPayAgent : VvAgent
    {
    }

    public static class AgentTaskExtensions
    {
        /// <summary>Continue on the main thread (the game loop's synchronization context).</summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) =>
            task.ContinueWith(continuation, System.Threading.SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Current);

        public static void Destroy(this Component component) => UnityEngine.Object.Destroy(component);

        public static void Destroy(this GameObject gameObject) => UnityEngine.Object.Destroy(gameObject);
    }
}
