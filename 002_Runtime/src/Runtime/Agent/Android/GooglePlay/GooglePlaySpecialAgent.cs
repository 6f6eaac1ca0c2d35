/*
 * Special agent whose review request opens the store page through jumpMarketPageAction, and does
 * nothing when that action is unset.
 */
namespace CoreKit.Agent
{
    public class GooglePlaySpecialAgent : BaseSpecialAgent
    {
        private const string TAG = "GooglePlaySpecialAgent";

        public override void callReview()
        {
            jumpMarketPageAction?.Invoke();
        }
    }
}
