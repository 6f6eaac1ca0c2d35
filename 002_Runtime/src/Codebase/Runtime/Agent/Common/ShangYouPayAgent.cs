/*
 * Pay agent that wraps the product id in a JSON object before the base pre-pay call.
 * callGetHistoryOrders returns an empty list at once. When the SDK reports history orders, they
 * complete people's pending purchase-list task.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    /// <summary>
    /// 收银台SDK接入
    /// </summary>
    [Preserve]
    public class ShangYouPayAgent : AndroidPayAgent
    {
        public override Task<PrePayResult> callPrePayInfo(PrePayExtraInfo args)
        {
            // A product id "p1" is sent as the string {"ProductId":"p1"}, so the base call
            // receives JSON in place of the bare id.
            var currentExtra = new Dictionary<string, string>
            {
                {"ProductId", args.ProductId}
            };
            var extraArgs = JsonConvert.SerializeObject(currentExtra);
            return base.callPrePayInfo(new PrePayExtraInfo() { ProductId = extraArgs });
        }

        private Action<List<ParamPay>> onGetHistoryOrders;
        public Task<List<ParamPay>> recvHistoryOrderTask;

        private List<ParamPay> resultOrderList;

        public override Task<List<ParamPay>> callGetHistoryOrders(string extra)
        {
            onGetHistoryOrders?.Invoke(new List<ParamPay>());
            return TaskUtil.GetTask(new List<ParamPay>());
        }

        public override void recvHistoryOrders(string orderList)
        {
            Debug.Log("[中台] 历史订单信息 " + orderList);
            var result = ConvertToHistoryOrders(orderList)?.ToList() ?? new List<ParamPay>();

            // extra becomes the order's index, "0" for the first one.
            for (var i = 0; i < result.Count; i++)
            {
                result[i].extra = $"{i}";
            }

            // Without a pending getPurchaseListResult, the converted list goes nowhere.
            if (people != null && people.getPurchaseListResult != null)
            {
                people.getPurchaseListResult.TrySetResult(result);
            }
        }

        public string callGetPrePayInfo()
        {
            string prePayInfo = agent.Call<string>("getPrePayInfo");
            Debug.Log("[中台] 收到ShangYou对应的prePayInfo信息：" + prePayInfo);
            return prePayInfo;
        }
    }
}
