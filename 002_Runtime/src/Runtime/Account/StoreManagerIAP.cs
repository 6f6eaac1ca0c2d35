/*
 * Keeps one process-wide list of in-app purchase products behind a lazily created singleton.
 * Callers fill the list through ReplaceProducts, look items up by product id or channel id, and
 * can flag every item invalid. AdjustProducts is an empty virtual hook.
 */
using System.Collections.Generic;
using CoreKit.Agent;
using CoreKit.Sdk;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    public class StoreManagerIAP
    {
        #region SingleTon Pattern

        private static StoreManagerIAP _instance;
        public static StoreManagerIAP Instance
        {
            get
            {

                if (_instance == null)
                {
                    _instance = new StoreManagerIAP();
                }

                return _instance;
            }
        }
        #endregion

        public List<ProductInfoIAP> products = new List<ProductInfoIAP>(); //所有商品

        /// <summary>
        /// List.Find returns the first product whose id matches, or null when none does.
        /// </summary>
        public ProductInfoIAP GetProduct(string id)
        {
            return products.Find(p => p.productId == id);
        }

        public ProductInfoIAP GetProductByChannelId(string channelId)
        {
            return products.Find(p => p.ChannelID == channelId);
        }

        /// <summary>
        /// With clearOldInfos false, the new entries are appended with no de-duplication, so
        /// passing the same array twice lists every product twice. A null array leaves the list as
        /// it is after the optional clear.
        /// </summary>
        public void ReplaceProducts(ProductInfoIAP[] productInfos, bool clearOldInfos)
        {
            if (clearOldInfos)
            {
                products.Clear();
            }

            if (productInfos != null)
            {
                products.AddRange(productInfos);
            }

            C.Log($"ReplaceProducts => replace product list: {products.Count}");
        }

        public void SetProductsInvalid()
        {
            C.Log($"SetProductsInvalid products.Count => {products.Count}");
            foreach (var productInfoIap in products)
            {
                // Sets the flag in place on each product; no method here clears it again except
                // replacing the products.
                productInfoIap.isInvalid = true;
            }
        }

        public virtual void AdjustProducts()
        {
            // 要根据业务进行分区域过滤、修改等
        }
    }
}
