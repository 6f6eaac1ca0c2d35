/*
 * A value type holding a pay way's display name, sprite name and pay-way string; the constructor
 * takes them in the order name, spriteName, payWay.
 */
namespace CoreKit.Module
{
    public struct PayWayConfigInfo
    {
        public string spriteName;
        public string Name;
        public string PayWay;

        public PayWayConfigInfo(string name, string spriteName, string payWay)
        {
            this.Name = name;
            this.spriteName = spriteName;
            this.PayWay = payWay;
        }
    }
}
