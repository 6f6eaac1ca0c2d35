/*
 * Pay agent that forwards pay and confirm requests to inherited actions and parses the SDK's JSON
 * purchase result into ParamPay. On the SDK's init callback it sends back a product list built
 * from AgentUtil.ProductConfig. Prices are converted to hundredths and paired with a display
 * string before going to the Java agent through notifyProductsPrepared. Regaining application
 * focus cancels a running inherited _timer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BraroNia.Common;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    /// <summary>
    /// VV 渠道接入
    /// </summary>
    [Preserve]
    public class VvAgent : BasePayAgent
    {
        private const string LogTag = "[中台] VVPay";

        public override void Init()
        {
            Debug.Log($"{LogTag} Init");
        }

        public override void callPay(string orderId, string productId, string productName, int price, string extra)
        {
            Debug.Log($"{LogTag} Pay {orderId}  {productId}  {productName}");
            // With no payAction set, the call does nothing beyond the log line.
            if (payAction != null)
            {
                payAction(orderId, productId, productName, price, extra);
            }
        }

        public override void callConfirmPaySuccess(string thirdPartyOrderId)
        {
            if (confirmPaySuccessStrAction != null)
                confirmPaySuccessStrAction.Invoke(thirdPartyOrderId);
        }

        public override ParamPay ConvertArgToPurchaseInfo(string arg)
        {
            // The JSON must be a flat string map with the keys orderId, productId, order and
            // orderToken. A missing key makes the indexer throw KeyNotFoundException.
            Dictionary<string, string> args = JsonConvert.DeserializeObject<Dictionary<string, string>>(arg);
            Debug.Log($"{LogTag} GetPayInfo 用户购买产品返回 {arg}");
            
            var p = new ParamPay();
            p.orderId = args["orderId"];
            p.productId = args["productId"];
            p.channelOrderId = args["order"];
            p.purchaseToken = args["orderToken"];
            
            return p;
        }

        public override void recvInitProductInfos(string arg)
        {
            Debug.Log($"{LogTag} 收到初始化成功： {arg}");
            var temp = new Result<List<MetaProductInfo>>()
            {
                IsOk = true,
                ErrorCode = "-",
                ErrorInfo = new List<MetaProductInfo>()
            };
            
            foreach (var info in AgentUtil.ProductConfig.unityItems)
            {
                Debug.Log($"{LogTag} 加载价格 {info}");
                
                // Price may be boxed as float, double or int, and any other type leaves 0. 1.99
                // becomes 199, int 5 becomes 500, and midpoints round away from zero.
                int price = 0;
                if (info.Price != null)
                {
                    if (info.Price is float price1)
                        price  = (int)Math.Round(price1 * 100, MidpointRounding.AwayFromZero);
                    else if (info.Price is double price2)
                        price = (int)Math.Round(price2 * 100, MidpointRounding.AwayFromZero);
                    else if (info.Price is int price3)
                        price = price3 * 100;
                }

                // Trailing zeros are dropped: 199 shows "1.99", 150 shows "1.5" and 500 shows "5",
                // in the current culture's format, then a space and the currency unit. A
                // configured PriceDisplay replaces the whole string.
                string priceDisplay = (price / 100m).ToString("0.##") + " " + AgentUtil.CurrencyUnit;
                if (info.PriceDisplay != null)
                    priceDisplay = info.PriceDisplay;
                
                temp.ErrorInfo.Add(new MetaProductInfo()
                {
                    id = info.Sku,
                    name = info.Name,
                    singleCost = price,
                    description = "",
                    priceDisplay = priceDisplay
                });
            }
            
            // Only ErrorInfo is serialized, so the SDK gets the bare product list without IsOk or
            // ErrorCode.
            agent.Call<long>("notifyProductsPrepared", JsonConvert.SerializeObject(temp.ErrorInfo));
        }

        /// <summary>
        /// Losing focus only logs. Regaining it cancels the inherited _timer if one exists.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            Debug.Log($"{LogTag} Application state {hasFocus}");
            if (hasFocus && _timer != null)
            {
                _timer.Cancel();
            }
        }
    }
}
