/*
 * A serializable record of one local order; timeTick holds seconds since the Unix epoch, which is
 * how OrderItem.GetTime reads it.
 */
using System;

namespace CoreKit.Module
{
    [Serializable]
    public class LocalOrderInfo
    {
        public string orderId;

        public string productName;

        public long timeTick;

        public bool isPayed;

        public bool isPending;
    }
}
