/*
 * Holds one in-app product's id, channel, name, count, consume type and price, with the price
 * stored as an integer count of hundredths. Alias properties expose the same fields under other
 * names, and Price converts between that integer and a decimal amount. Objects are built through
 * the constructors or by chaining the Set methods, each of which returns the same instance.
 */
using System;
using CoreKit.Agent;

namespace CoreKit.Config
{
    [Serializable]
    public class ProductInfoIAP
    {
        // 商品ID
        public string id;

        //渠道类型
        public string channelId;

        //商品名称
        public string displayName;

        //商品数量
        //_count 如果是自由数量，可以传0
        public int count;

        //商品类型
        public BasePayAgent.ConsumeType consumeType;

        //商品价格
        public int price;

        //ios支付的金额
        public string localizedPrice;

        //iso货币类型代码，如：USD美元，CNY人民币
        public string isoCurrencyCode;

        // names the store agents use for the same fields
        public string productId { get => id; set => id = value; }
        public string ProductId { get => id; set => id = value; }
        public string ChannelID { get => channelId; set => channelId = value; }
        public string ProductName { get => displayName; set => displayName = value; }
        public string ProductDesc;
        /// <summary>
        /// The getter divides by 100 and the setter rounds: setting 6.99f stores 699 even if the
        /// float product lands just below, and reading gives back 6.99.
        /// </summary>
        public float Price { get => price / 100f; set => price = (int)Math.Round(value * 100); }
        public string PriceLocaleStr { get => localizedPrice; set => localizedPrice = value; }
        public string IsoCurrencyCode { get => isoCurrencyCode; set => isoCurrencyCode = value; }
        public bool isInvalid;

        public bool Consumable
        {
            get { return (consumeType == BasePayAgent.ConsumeType.Consumable); }
        }

        public bool IsValid
        {
            // Needs a non-empty id plus a name or a count; a null displayName is not "" and
            // passes, so only "" with count 0 fails.
            get { return (id != null) && (id != "" && (displayName != "" || count != 0)); }
        }

        //美分，洲际的ios支付定义为美分
        public string PriceText
        {
            // Always formats dollars from the stored hundredths and ignores isoCurrencyCode: price
            // 199 gives "$1.99".
            get { return "$" + ((float) price / 100); }
        }

        public ProductInfoIAP()
        {
        }

        /// <summary>
        /// ProductInfoIAP:操作设定的价格
        /// </summary>
        /// <param name="id">商品ID</param>
        /// <param name="displayName">商品名称</param>
        /// <param name="isoCurrencyCode">ios支付货币类型代码，如：USD美元，CNY人民币</param>
        public ProductInfoIAP(string id, string displayName, string isoCurrencyCode = "")
        {
            // Price, count and consumeType keep their defaults; isoCurrencyCode is "" when
            // omitted.
            this.id = id;
            this.displayName = displayName;
            this.isoCurrencyCode = isoCurrencyCode;
        }

        /// <summary>
        /// ProductInfoIAP:操作设定的数量
        /// </summary>
        /// <param name="id">商品ID</param>
        /// <param name="count">商品数量:如果是自由数量，可以传0</param>
        public ProductInfoIAP(string id, int count)
        {
            // displayName stays null, which IsValid still accepts with a non-empty id even when
            // count is 0.
            this.id = id;
            this.count = count;
        }

        /// <summary>
        /// ProductInfoIAP：商品名称不带货币类型
        /// </summary>
        /// <param name="id">商品ID</param>
        /// <param name="displayName">商品名称</param>
        /// <param name="price"></param>
        public ProductInfoIAP(string id, string displayName, int price)
        {
            this.id = id;
            this.displayName = displayName;
            // price is raw hundredths, the field's own unit, not the decimal amount the Price
            // property takes.
            this.price = price;
        }

        /// <summary>
        /// ProductInfoIAP:商品名称可以直接带货币类型
        /// </summary>
        /// <param name="id">商品ID</param>
        /// <param name="displayName">商品名称</param>
        /// <param name="price"></param>
        /// <param name="consumeType"></param>
        public ProductInfoIAP(string id, string displayName, int price, BasePayAgent.ConsumeType consumeType)
        {
            this.id = id;
            this.displayName = displayName;
            this.price = price;
            this.consumeType = consumeType;
        }

        #region set 方法

        //建造者模式
        public ProductInfoIAP SetId(string id)
        {
            // Setters return this, so new ProductInfoIAP().SetId("a").SetPrice(199) gives id "a"
            // and price 199.
            this.id = id;
            return this;
        }

        public ProductInfoIAP SetCount(int count)
        {
            this.count = count;
            return this;
        }

        public ProductInfoIAP SetDisplayName(string displayName)
        {
            this.displayName = displayName;
            return this;
        }

        public ProductInfoIAP SetConsumable(BasePayAgent.ConsumeType consumeType)
        {
            // Sets any consume type, not only Consumable.
            this.consumeType = consumeType;
            return this;
        }

        public ProductInfoIAP SetPrice(int price)
        {
            // Takes hundredths, unlike the Price setter, which takes a decimal amount.
            this.price = price;
            return this;
        }

        public ProductInfoIAP SetChannelId(string channelId)
        {
            this.channelId = channelId;
            return this;
        }

        #endregion
    }
}
