/*
 * Lists the pay types an agent supports, as SkuPayType values.
 */
using System.Collections.Generic;

namespace CoreKit.Agent
{
    [System.Serializable]
    public class PayAgentExtra
    {
        public List<SkuPayType> supportedPayTypes;
    }
}
