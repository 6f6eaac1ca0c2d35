/*
 * Adds client-side aliases and extra JSON fields to the generated payment models. The alias
 * properties are marked JsonIgnore, so they wrap the generated fields without being serialized
 * twice. The added JsonProperty fields are written into the payload.
 */
using Newtonsoft.Json;

namespace BraroNia.Payment.V1
{
    /// <summary>
    /// 订单在客户端使用的字段(服务端字段的别名，及本地补单时填写的字段)
    /// </summary>
    public partial class Order
    {
        private string skuId;

        [JsonIgnore]
        public long OrderId
        {
            get => Id;
            set => Id = value;
        }

        [JsonIgnore]
        public string SkuId
        {
            // Until a value is set, SkuId falls back to the generated Sku_id as a string; setting
            // null restores that fallback.
            get => skuId ?? Sku_id.ToString();
            set => skuId = value;
        }

        [JsonIgnore]
        public string ThirdpartyOrderId
        {
            get => Third_party_order_id;
            set => Third_party_order_id = value;
        }

        [JsonProperty("client_system", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientSystem { get; set; }

        [JsonProperty("payment_channel", NullValueHandling = NullValueHandling.Ignore)]
        public string PaymentChannel { get; set; }

        /// <summary>
        /// Written even when unset, as 0, whereas ClientSystem and PaymentChannel are left out when
        /// null.
        /// </summary>
        [JsonProperty("payment_time")]
        public long PaymentTime { get; set; }

        [JsonProperty("submit_time")]
        public long SubmitTime { get; set; }
    }

    public partial class SKU
    {
        private string skuId;

        [JsonIgnore]
        public string SkuId
        {
            get => skuId ?? Id.ToString();
            // The string is always kept for the getter, and Id is updated only when the value
            // parses as a Guid, so a non-Guid value leaves Id unchanged.
            set { skuId = value; if (System.Guid.TryParse(value, out var id)) Id = id; }
        }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }
    }

    public partial class ClaimReply
    {
        [JsonProperty("status")]
        public ClaimStatus Status { get; set; }

        [JsonIgnore]
        public Order OrderData
        {
            get => Order;
            set => Order = value;
        }
    }

}
