/*
 * State that Payment copies and replaces as a whole: a flag read by ListSku and
 * IfAlwaysGetHistoryOrder, and legacy orders cached per user id.
 */
using System.Collections.Generic;
using CoreKit.GStorage;
using BraroNia.Payment.V1;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Features
{
    public struct PaymentState
    {
        public bool DisableLoadingScreen { get; set; }

        /// <summary>
        /// 本地游客老订单缓存
        /// </summary>
        public Dictionary<long, List<Payment.LegacyOrder>> LegacyOrdersCache { get; set; }
    }
}
