#pragma warning disable

namespace BraroNia.Payment.V1
{
    using System = global::System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class ClaimReply
    {
        
        private Order pt;
        
        [Newtonsoft.Json.JsonPropertyAttribute("order", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public Order Order
        {
            get
            {
                return this.pt;
            }
            set
            {
                this.pt = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class ClaimRequest
    {
        
        private long pu;
        
        private string pv;
        
        [Newtonsoft.Json.JsonPropertyAttribute("order_id", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public long Order_id
        {
            get
            {
                return this.pu;
            }
            set
            {
                this.pu = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("claim_extra", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Claim_extra
        {
            get
            {
                return this.pv;
            }
            set
            {
                this.pv = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class ListOrderReply
    {
        
        private System.Collections.Generic.ICollection<Order> pw;
        
        [Newtonsoft.Json.JsonPropertyAttribute("orders", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public System.Collections.Generic.ICollection<Order> Orders
        {
            get
            {
                return this.pw;
            }
            set
            {
                this.pw = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class ListSKUReply
    {
        
        private System.Collections.Generic.ICollection<SKU> px;
        
        [Newtonsoft.Json.JsonPropertyAttribute("skus", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public System.Collections.Generic.ICollection<SKU> Skus
        {
            get
            {
                return this.px;
            }
            set
            {
                this.px = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class Order
    {
        
        private long py;
        
        private System.DateTimeOffset pz;
        
        private System.Guid qa;
        
        private string qb;
        
        private SKUType qc;
        
        private long qd;
        
        private string qe;
        
        private int qf;
        
        private OrderStatus qg;
        
        private string qh;
        
        private string qi;
        
        private string qj;
        
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public long Id
        {
            get
            {
                return this.py;
            }
            set
            {
                this.py = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("created_at", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public System.DateTimeOffset Created_at
        {
            get
            {
                return this.pz;
            }
            set
            {
                this.pz = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sku_id", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public System.Guid Sku_id
        {
            get
            {
                return this.qa;
            }
            set
            {
                this.qa = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sku_name", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Sku_name
        {
            get
            {
                return this.qb;
            }
            set
            {
                this.qb = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sku_type", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public SKUType Sku_type
        {
            get
            {
                return this.qc;
            }
            set
            {
                this.qc = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("player_id", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public long Player_id
        {
            get
            {
                return this.qd;
            }
            set
            {
                this.qd = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("currency", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Currency
        {
            get
            {
                return this.qe;
            }
            set
            {
                this.qe = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("charged", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public int Charged
        {
            get
            {
                return this.qf;
            }
            set
            {
                this.qf = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("status", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public OrderStatus Status
        {
            get
            {
                return this.qg;
            }
            set
            {
                this.qg = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("extra", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Extra
        {
            get
            {
                return this.qh;
            }
            set
            {
                this.qh = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("payload", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Payload
        {
            get
            {
                return this.qi;
            }
            set
            {
                this.qi = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("third_party_order_id", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Third_party_order_id
        {
            get
            {
                return this.qj;
            }
            set
            {
                this.qj = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum PayType
    {
        
        PingXX = 1,
        
        HuluXia = 2,
        
        Steam = 3,
        
        _4399 = 4,
        
        ShangYou = 5,
        
        GooglePlay = 6,
        
        AppleIAP = 7,
        
        BiliBili = 8,
        
        _233 = 9,
        
        XiaoMi = 10,
        
        MoMoYu = 11,
        
        HeZi4399 = 12,
        
        UC = 13,
        
        _7723 = 14,
        
        ByteDance = 15,
        
        KuaiShou = 16,
        
        BaiDu = 17,
        
        PayerMax = 18,
        
        Vv = 19,
        
        MuMu = 20,
        
        HuaWei = 21,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class PurchaseReply
    {
        
        private Order qk;
        
        [Newtonsoft.Json.JsonPropertyAttribute("order", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public Order Order
        {
            get
            {
                return this.qk;
            }
            set
            {
                this.qk = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class PurchaseRequest
    {
        
        private System.Guid ql;
        
        private int qm;
        
        private string qn;
        
        [Newtonsoft.Json.JsonPropertyAttribute("sku_id", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public System.Guid Sku_id
        {
            get
            {
                return this.ql;
            }
            set
            {
                this.ql = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("qty", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public int Qty
        {
            get
            {
                return this.qm;
            }
            set
            {
                this.qm = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("extra", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Extra
        {
            get
            {
                return this.qn;
            }
            set
            {
                this.qn = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class QueryOrderReply
    {
        
        private Order qo;
        
        [Newtonsoft.Json.JsonPropertyAttribute("order", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public Order Order
        {
            get
            {
                return this.qo;
            }
            set
            {
                this.qo = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    [UnityEngine.Scripting.PreserveAttribute()]
    public partial class SKU
    {
        
        private System.Guid qq;
        
        private SKUType qr;
        
        private string qs;
        
        private string qt;
        
        private int qu;
        
        private string qv;
        
        private string qw;
        
        private PayType qx;
        
        [Newtonsoft.Json.JsonPropertyAttribute("id", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public System.Guid Id
        {
            get
            {
                return this.qq;
            }
            set
            {
                this.qq = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("type", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public SKUType Type
        {
            get
            {
                return this.qr;
            }
            set
            {
                this.qr = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("name", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Name
        {
            get
            {
                return this.qs;
            }
            set
            {
                this.qs = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("desc", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Desc
        {
            get
            {
                return this.qt;
            }
            set
            {
                this.qt = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("price", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public int Price
        {
            get
            {
                return this.qu;
            }
            set
            {
                this.qu = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("loc_price", Required=Newtonsoft.Json.Required.Always)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Loc_price
        {
            get
            {
                return this.qv;
            }
            set
            {
                this.qv = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("item_config", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public string Item_config
        {
            get
            {
                return this.qw;
            }
            set
            {
                this.qw = value;
            }
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("pay_type", Required=Newtonsoft.Json.Required.DisallowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        [UnityEngine.Scripting.PreserveAttribute()]
        public PayType Pay_type
        {
            get
            {
                return this.qx;
            }
            set
            {
                this.qx = value;
            }
        }
    }
}

#pragma warning restore
