/*
 * Lists the orders held by LocalOrderModule, newest first. Awake finds the container, the item
 * prototype and the tips text. Start hides the prototype and runs Refresh once. Refresh clones an
 * item for each order that has no child of the same name, then reorders the children by order
 * time.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace CoreKit.Module
{
    public class OrderHistoryPanel : MonoBehaviour
    {
        private GameObject _orderItemProto;

        private Transform _itemContainer;

        private Text _tipsText;

        private void Awake()
        {
            _itemContainer  = transform.Find("ScrollRect/Content");
            _orderItemProto = _itemContainer.Find("OrderItemProto").gameObject;
            _tipsText       = transform.Find("ScrollRect/Content/Tips").GetComponent<Text>();
        }

        private void Start()
        {
            // Hidden before any cloning, so the prototype never shows itself; each clone is
            // activated explicitly.
            _orderItemProto.SetActive(false);

            Refresh();
        }

        public static OrderHistoryPanel Show(Transform root)
        {
            return FiveUtilityHandle.OpenPrefabBundle("Prefabs/OrderHistoryPanel", root).GetComponent<OrderHistoryPanel>();
        }

        private void Refresh()
        {
            var container = LocalOrderModule.Instance;

            // 增加
            var addList = new List<LocalOrderInfo>();
            // Missing items are collected before any is created, so the name match sees only
            // children that already existed.
            foreach (var info in container.orders)
            {
                var item = GetOrderItem(info.orderId);
                if (item == null)
                {
                    addList.Add(info);
                }
            }

            foreach (var info in addList)
            {
                var go = Instantiate(_orderItemProto, _itemContainer);
                // The clone is named after the order id, which is how GetOrderItem and the sort
                // step match children to orders.
                go.name = info.orderId;
                go.SetActive(true);

                var comp = go.GetComponent<OrderItem>();
                comp.Setup(info);
            }

            // 排序
            var dict = new Dictionary<OrderItem, LocalOrderInfo>();
            // Only children with an OrderItem whose name matches a current order take part; the
            // prototype, the tips text and items of vanished orders are left out.
            foreach (Transform tf in _itemContainer)
            {
                var item = tf.GetComponent<OrderItem>();
                if (item)
                {
                    var orderInfo = container.orders.Find(info => info.orderId == tf.name);
                    if (orderInfo != null)
                    {
                        dict[item] = orderInfo;
                    }
                }
            }

            // 按时间先后进行排序
            var orderItemList = new List<OrderItem>(dict.Keys);
            orderItemList.Sort((item1, item2) =>
            {
                var time1 = dict[item1].timeTick;
                var time2 = dict[item2].timeTick;

                // Sorts by timeTick in descending order: ticks 100, 300 and 200 give 300, 200,
                // 100.
                return time2.CompareTo(time1);
            });

            // 套Sort()的壳脚本按顺序进行索引设置
            for (var i = 0; i < orderItemList.Count; i++)
            {
                // The sorted items take sibling indices from 0 upward, so every other child ends
                // up after them.
                orderItemList[i].transform.SetSiblingIndex(i);
            }

            _tipsText.gameObject.SetActive(container.orders.Count == 0);
        }

        private OrderItem GetOrderItem(string orderId)
        {
            foreach (Transform tf in _itemContainer)
            {
                if (tf.name == orderId)
                {
                    var comp = tf.GetComponent<OrderItem>();

                    return comp;
                }
            }

            return null;
        }

        public void OnClick_Close()
        {
            Destroy(gameObject);
        }
    }
}
