/*
 * Account agent that logs the raw login payload through setChannelInfo and then passes it
 * unchanged to the base Android login handling.
 */
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    [Preserve]
    public class ShangYouAccountAgent : AndroidAccountAgent
    {
        private string loginExtra;
        private string channelId;
        private string userId;
        private string channelUserId;

        /// <summary>
        /// The payload is logged before base handling, so it is recorded even if that handling
        /// fails.
        /// </summary>
        protected override void recvLogin(string arg)
        {
            setChannelInfo(arg);
            base.recvLogin(arg);
        }

        private void setChannelInfo(string arg)
        {
            Debug.Log("[中台] 收到SDK登录信息-->ShangYou:" + arg);
        }
    }
}
