/*
 * Outcome of a payment, numbered 0 to 3, as passed to SdkCallback.onPay.
 */
namespace CoreKit.Agent
{
    public enum PayState
    {
        Success = 0,
        Fail = 1,
        Cancel = 2,
        Unknown = 3,
    }
}
