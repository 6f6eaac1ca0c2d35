/*
 * Purchase record passed between pay agents and callbacks. Its ToString prints every field except
 * purchaseToken.
 */
using System;

namespace CoreKit.Agent
{
    [Serializable]
    public class ParamPay
    {
        public string orderId;
        public string productId;
        public string purchaseToken;
        public string channelOrderId;
        /// <summary>
        /// Free-form slot. Several pay agents overwrite it with the order's position in a history
        /// list.
        /// </summary>
        public string extra;
        public DateTimeOffset dateTimeOffset;

        public override string ToString()
        {
            return $"{{orderId:{orderId}, productId:{productId}, channelOrderId:{channelOrderId}, extra:{extra}, dateTimeOffset:{dateTimeOffset}}}";
        }
    }
}
