/*
 * Contract for agents that can replay purchases not yet consumed, either all at once or one order
 * at a time.
 */
using UnityEngine;

namespace CoreKit.Agent
{
    public interface ISdkRestore : ISdkAgent
    {
        /// <summary>
        /// 恢复所有可购买商品
        /// </summary>
        void callRestoreAllUnConsumeProducts(string extra);

        void callRestoreOrder(ParamPay paramPay);
    }
}
