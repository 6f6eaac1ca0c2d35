/*
 * Special agent that forwards DLC query and purchase requests to inherited actions, and relays the
 * SDK's cancel-update and DLC results to inherited callbacks.
 */
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    public class TapTapSpecialAgent : AndroidSpecialAgent
    {
        /// <summary>Sku name mapping sent with a DLC query (none configured).</summary>
        public static string SKUReflect = string.Empty;

        public override void callQueryDLC(System.Collections.ArrayList skuList)
        {
            // The query sends null followed by the current SKUReflect string.
            queryDLCAction?.Invoke(null, TapTapSpecialAgent.SKUReflect);
        }

        public override void callPurchaseDLC(string skuId)
        {
            purchaseDLCAction?.Invoke(skuId);
        }
        
        public void recvCancelUpdate (string extra)
        {
            extra_setCancelUpdate?.Invoke(extra);
            // Both receivers get the same string, the extra setter first.
            onCancelUpdate?.Invoke(extra);
        }

        public void recvDLCQueryResult (string extra)
        {
            onDLCQueryResult(extra);
        }

        public void recvDLCPurchaseResult (string extra)
        {
            onDLCPurchaseResult(extra);
        }
    }
}
