/*
 * Displays one LocalOrderInfo as a row. Awake finds the text fields and the check button, Setup
 * fills them from the order, and the button asks LocalOrderModule to check that order by id.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace CoreKit.Module
{
    public class OrderItem : MonoBehaviour
    {
        [NonSerialized]
        public LocalOrderInfo orderInfo;

        private Text orderIdText;

        private Text dateText;

        private Text stateText;

        private Text productNameText;

        private Button checkButton;

        private Button doneButton;

        private void Awake()
        {
            orderIdText    = transform.Find("OrderInfo/OrderId/Value").GetComponent<Text>();
            dateText       = transform.Find("OrderInfo/Date/Value").GetComponent<Text>();
            stateText      = transform.Find("OrderInfo/State/Value").GetComponent<Text>();
            productNameText = transform.Find("Product/Name/Value").GetComponent<Text>();
            checkButton    = transform.Find("CheckButton").GetComponent<Button>();
            checkButton.onClick.AddListener(OnClick_CheckOrder);
        }

        public OrderItem Setup(LocalOrderInfo orderInfo)
        {
            this.orderInfo              = orderInfo;
            orderIdText.text            = orderInfo.orderId;
            dateText.text               = GetTime(orderInfo.timeTick).ToString();
            // A paid order shows "Done"; any other order shows "Pending", even when isPending is
            // false.
            stateText.text              = orderInfo.isPayed ? "Done" : "Pending";
            productNameText.text        = orderInfo.productName;
            // The check button is enabled only for an order that is unpaid and still pending.
            checkButton.interactable = !orderInfo.isPayed && orderInfo.isPending;

            return this;
        }

        private void OnClick_CheckOrder()
        {
            LocalOrderModule.Instance.CheckOrder(orderInfo.orderId);
        }

        /// <summary>
        /// Treats timeStamp as seconds after the Unix epoch in UTC, then converts to local time:
        /// 86400 gives one day after the epoch, shifted to the local zone.
        /// </summary>
        public static DateTime GetTime(long timeStamp)
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var time = start.Add(TimeSpan.FromSeconds(timeStamp)).ToLocalTime();
            return time;
        }
    }
}
