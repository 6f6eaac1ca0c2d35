/*
 * Pay agent that builds the pre-pay JSON from AgentUtil's current product item and SecondExtra,
 * and sends it to the base pre-pay call in the ProductId slot.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraroNia.Common;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    [Preserve]
    public class UCPayAgent : AndroidPayAgent
    {
        public override Task<PrePayResult> callPrePayInfo(PrePayExtraInfo extra)
        {
            var mExtraInfo = new Dictionary<string, object>();
            // AgentUtil.productItem must be set before this call, since every field below is read
            // from it and the incoming extra is not read.
            mExtraInfo["productId"] = AgentUtil.productItem.Sku;
            mExtraInfo["subject"] = AgentUtil.productItem.Name;
            mExtraInfo["price"] = AgentUtil.productItem.PccSkuCost;
            mExtraInfo["product_desc"] = AgentUtil.SecondExtra;
            mExtraInfo["product_info"] = GamePayInfo.GetAppPayInfo(AgentUtil.SecondExtra);
            var extraArgs = JsonConvert.SerializeObject(mExtraInfo);
            return base.callPrePayInfo(new PrePayExtraInfo() {ProductId = extraArgs});
        }
    }
}
