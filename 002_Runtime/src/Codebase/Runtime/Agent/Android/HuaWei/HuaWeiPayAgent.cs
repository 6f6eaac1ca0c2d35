/*
 * Bridges history-order queries between the Android SDK and Unity's main thread for this pay
 * agent. callGetHistoryOrders starts the native purchase query on a worker thread. It then blocks
 * that thread, polling every 100 ms, until resultOrderList is non-null, and posts a copy of the
 * list to onGetHistoryOrders on the captured context. recvHistoryOrders takes the SDK's JSON
 * answer: if people holds a pending getPurchaseListResult it completes that directly; otherwise it
 * converts the JSON on a pool thread, posts the result to onGetHistoryOrders and appends it to
 * resultOrderList when that list exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace CoreKit.Agent
{
    public class HuaWeiPayAgent : AndroidPayAgent
    {
        public Task<List<ParamPay>> recvHistoryOrderTask;
        private Action<List<ParamPay>> onGetHistoryOrders;

        private List<ParamPay> resultOrderList;

        public override Task<List<ParamPay>> callGetHistoryOrders(string extra)
        {
            // Captured on the calling thread so the worker can post back to it, so this must be
            // called from a thread that has a SynchronizationContext, such as Unity's main thread.
            var context = SynchronizationContext.Current;

            return Task.Run(() =>
            {
                Debug.Log($"[HUALog][HuaWeiPayAgent] 查询历史订单记录");
                // The pool thread has to be attached to the JVM before queryPurchasesAction calls
                // into Java.
                AndroidJNI.AttachCurrentThread();
                // 耗时操作
                queryPurchasesAction?.Invoke(null);

                // The worker stays here until some other code assigns resultOrderList. The
                // returned task completes only after that.
                while (resultOrderList == null)
                {
                    Debug.Log($"[HUALog][HuaWeiPayAgent] 查询历史订单记录, 但是resultOrderList未空");
                    // 防止函数过快返回，导致后续一直等待 索引到listOrder为null的情况
                    System.Threading.Thread.Sleep(100);
                }

                // 转回主线程
                context.Post(_ => { onGetHistoryOrders?.Invoke(resultOrderList.ToList()); }, null);
                Debug.Log($"[HUALog][HuaWeiPayAgent] 查询历史订单记录2");
                return resultOrderList;
            });

        }

        /// <summary>
        /// Both branches number the orders the same way. Only the delivery target differs: people's
        /// pending task, or the onGetHistoryOrders callback.
        /// </summary>
        public override void recvHistoryOrders(string orderList)
        {
            Debug.Log($"[HUALog][HuaWeiPayAgent] 收到历史订单信息 {orderList}");
            if (people != null && people.getPurchaseListResult != null)
            {
                Debug.Log($"[HUALog][HuaWeiPayAgent] 收到历史订单信息 From people");
                var result = ConvertToHistoryOrders(orderList)?.ToList() ?? new List<ParamPay>();

                for (var i = 0; i < result.Count; i++)
                {
                    // The order's extra is overwritten with its index in the list, so three orders
                    // get "0", "1" and "2".
                    result[i].extra =  $"{i}";
                }
                people.getPurchaseListResult.TrySetResult(result);
            }
            else
            {
                Debug.Log($"[HUALog][HuaWeiPayAgent] 收到历史订单信息 From onGetHistoryOrders");
                // is doing purchase. waiting purchase result.
                var context = SynchronizationContext.Current;
                // Conversion runs on a pool thread and the result comes back through the captured
                // context, which must therefore be non-null here as well.
                Task.Run(async () =>
                {
                    var result = ConvertToHistoryOrders(orderList)?.ToList() ?? new List<ParamPay>();
                    for (var i = 0; i < result.Count; i++)
                    {
                        result[i].extra =  $"{i}";
                    }
                    context.Post((_) =>
                    {
                        onGetHistoryOrders?.Invoke(result.ToList());
                        if (this.resultOrderList != null) this.resultOrderList?.AddRange(result);
                    }, null);
                });
            }
        }
    }
}
