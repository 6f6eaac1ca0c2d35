/*
 * Pay agent that passes pre-pay requests to the base Android agent only when
 * AndroidPayAgent.needPrePay is set, and otherwise answers at once with a failed result. It also
 * reads the channel id from the Java agent.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    [Preserve]
    public class KuaiShouPayAgent : AndroidPayAgent
    {
        public override Task<PrePayResult> callPrePayInfo(PrePayExtraInfo extra)
        {
            if (AndroidPayAgent.needPrePay)
            {
                return base.callPrePayInfo(extra);
            }
            else
            {
                // The task is already completed, so awaiting callers continue immediately with
                // IsOk false and the no-pre-pay error code.
                var taskCompletionSource = new TaskCompletionSource<PrePayResult>();
                taskCompletionSource.TrySetResult(new PrePayResult()
                {
                    IsOk = false,
                    ErrorCode = ERROR_NO_NEED_PRE_PAY_CALL.ToString()
                });
                return taskCompletionSource.Task;
            }
        }

        public string callGetChannelId()
        {
            string channelId = agent.Call<string>("getChannelId");
            Debug.Log("[中台] 收到KuaiShou对应的channelId信息：" + channelId);
            return channelId;
        }
    }
}
