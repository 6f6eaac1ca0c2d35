/*
 * Pay way codes with explicit, non-contiguous values 1, 2 and 8.
 */
namespace CoreKit.Module
{
    public enum PingXXPayWay
    {
        wxpay = 1,
        alipay = 2,
        wx_pub_qr = 8,
    }
}
