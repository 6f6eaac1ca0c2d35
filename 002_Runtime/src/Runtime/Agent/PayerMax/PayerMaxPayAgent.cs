/*
 * Pay agent that forwards pay and confirm calls to inherited actions and parses the SDK's JSON
 * result into ParamPay. On the SDK's init callback it sends back a product list built from
 * AgentUtil.ProductConfig, with prices in hundredths. Regaining focus cancels a running inherited
 * _timer.
 */
using System.Collections.Generic;
using System;
using BraroNia.Common;
using CoreKit.Config;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    [Preserve]
    public class PayerMaxPayAgent : BasePayAgent
    {
        private const string LogTag = "[中台] PayerMax";

        public override void Init()
        {
            Logger.Log($"{LogTag} Init");
        }

        public override void callPay(string orderId, string productId, string productName, int price, string extra)
        {
            // With no payAction set, the call does nothing.
            if (payAction != null)
            {
                payAction(orderId, productId, productName, price, extra);
            }
        }

        public override void callConfirmPaySuccess(string thirdPartyOrderId)
        {
            if (confirmPaySuccessStrAction != null)
            {
                confirmPaySuccessStrAction(thirdPartyOrderId);
            }
        }

        public override ParamPay ConvertArgToPurchaseInfo(string arg)
        {
            Logger.Log($"{LogTag} GetPayInfo 用户购买产品返回 {arg}");
            // Needs the keys orderId, productId and thirOrderNo exactly as written. purchaseToken
            // stays null, and a missing key throws KeyNotFoundException.
            Dictionary<string, string> args = JsonConvert.DeserializeObject<Dictionary<string, string>>(arg);
            var p = new ParamPay();
            p.orderId = args["orderId"];
            p.productId = args["productId"];
            p.channelOrderId = args["thirOrderNo"];
            return p;
        }

        public override void recvInitProductInfos(string arg)
        {
            Logger.Log($"{LogTag} 收到初始化成功： {arg}");
            var temp = new Result<List<MetaProductInfo>>()
            {
                IsOk = true,
                ErrorCode = "-",
                ErrorInfo = new List<MetaProductInfo>()
            };
            
            foreach (var info in AgentUtil.ProductConfig.unityItems)
            {
                Logger.Log($"{LogTag} 加载价格 {info}");
                
                // Float and double prices are scaled by 100 and rounded with midpoints away from
                // zero, ints are multiplied by 100, and any other boxed type leaves 0. For
                // example, 2.5 gives 250 and 3 gives 300.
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

                // Uses decimal's default text in the current culture: 250 shows "2.5" and 300
                // shows "3", followed by a space and the currency unit. A configured PriceDisplay
                // overrides it.
                string priceDisplay = (price / 100m) + " " + AgentUtil.CurrencyUnit;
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
            
            // The SDK receives the bare product list as JSON, without the Result wrapper.
            agent.Call<long>("notifyProductsPrepared", JsonConvert.SerializeObject(temp.ErrorInfo));
        }

        /// <summary>
        /// Losing focus only logs. Regaining it cancels the inherited _timer if one exists.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            Logger.Log($"{LogTag} Application state {hasFocus}");
            if (hasFocus && _timer != null)
            {
                _timer.Cancel();
            }
        }
    }
}
