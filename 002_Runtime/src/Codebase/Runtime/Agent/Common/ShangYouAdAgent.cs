/*
 * Ad agent that looks ads up by name in AgentUtil.AdConfig.ads and drives the Java agent's show,
 * cacheAd and isCacheReady calls. callShowAd freezes time for any non-banner ad and subscribes
 * one-shot handlers to SdkCallback's ad-complete and ad-close events. It then shows the ad if it
 * is cached and starts a per-second status coroutine. The close handler unsubscribes both handlers
 * and restores time. Every readiness check also sends a tracking event. Personalisation, scenario
 * entry and load-all do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreKit.Config;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Agent
{
    [Preserve]
    public class ShangYouAdAgent : BaseAdAgent
    {
        /// <summary>
        /// Set in LinkAgent from the Android package name and used only in log text.
        /// </summary>
        private string ChannelName;
        private AdConfig adConfig;

        public override void LinkAgent(AndroidJavaObject androidAgent)
        {
            base.LinkAgent(androidAgent);
            this.ChannelName = GetChannelName();
        }

        public override void callSetAdPersonalized(string type)
        {
        }

        public override void callEntryAdScenario(string adName)
        {
            return;
        }

        public override void callLoadAllAd()
        {
        }

        public override void callShowAd(string adName, Action onAdComplete, Action onAdFail, Action onAdClose)
        {
            Debug.Log("[中台] " + ChannelName + " 调用AD SDK show....");
            // adName must match a configured ad. Find returns null otherwise, and the later
            // ad.adName access throws.
            AdConfig ad = AgentUtil.AdConfig.ads.Find(a => a.adName == adName);
            bool isFullScreenAd = IsFullScreenAd(ad);
            if (isFullScreenAd)
            {
                // Keeps this audio source playing while the AudioListener is paused, and stops
                // game time for the ad.
                audioSrc.ignoreListenerPause = true;
                Time.timeScale = 0;
            }

            // Captured once, so the close handler unsubscribes from the same SdkCallback it
            // subscribed to.
            SdkCallback callback = this.callback;

            // 播放完毕回调
            Action<string, SdkAgent> onFinishComplete = (s, arg2) => { onAdComplete(); };
            Action<string, SdkAgent> onFinishClose = null;

            Action lastOnAdClose = onAdClose;
            // Declared before it is assigned so that the lambda can remove itself from onAdClose.
            onFinishClose = (s, arg2) =>
            {
                lastOnAdClose?.Invoke();
                callback.onAdComplete -= onFinishComplete;
                callback.onAdClose -= onFinishClose;

                // Time scale goes back to 1, not to its value before the ad. The listener-pause
                // bypass stays on when Caches.IsSaveBgm is true.
                if (isFullScreenAd)
                {
                    Time.timeScale = 1;
                    if (Caches.IsSaveBgm == false)
                        audioSrc.ignoreListenerPause = false;
                }
            };

            // Subscribing before AdAction runs means events raised during the show call reach
            // these handlers.
            callback.onAdComplete += onFinishComplete;
            callback.onAdClose += onFinishClose;

            // Kept in the inherited AdAction field in addition to running below when the ad is
            // ready.
            AdAction = () => { this.agent.Call("show", ad.adId, ad.sceneId); };

            // When the ad is not cached, nothing is shown and onAdComplete is not called. The
            // handlers stay subscribed until a close event arrives.
            if (callIsAdReady(ad.adName))
            {
                AdAction();
                /* 有些渠道会出现显示出后不调用COMPLETE,但调了READY的情况，需要执行READY */
                onAdComplete();
            }

            LifeCoroutineStarter.Start(UpdateAdStatusPerSec(ad.adName));
        }

        public override void callLoadAd(string adName)
        {
            AdConfig ad = AgentUtil.AdConfig.ads.Find(a => a.adName == adName);
            this.agent.Call("cacheAd", ad.adId);
        }

        /// <summary>
        /// The tracking payload gets an event_type only for the three listed names.
        /// InterstitialScreen and unknown names are tracked without one.
        /// </summary>
        public override bool callIsAdReady(string adName)
        {
            var adData = new Dictionary<string, string>();
            adData.Add("event_param_name", "广告行为");
            adData.Add("event_param_value", "读取" + adName);
            switch (adName)
            {
                case "RewardInterstitialVideo":
                    adData.Add("event_type", "reward_interstital_video");
                    break;
                case "InterstitialScreen":
                    break;
                case "InterstitialCodeVideo":
                    adData.Add("event_type", "code_interstitial_video");
                    break;
                case "BubbleScreen":
                    adData.Add("event_type", "bubble_screen");
                    break;
            }

            SdkCommonEvent.TrackLog(adData);

            AdConfig ad = AgentUtil.AdConfig.ads.Find(a => a.adName == adName);
            return this.agent.Call<bool>("isCacheReady", ad.adId);
        }

        public string callGetChannelId()
        {
            string gameChannelId = agent.Call<string>("getChannelId");
            Debug.Log("[中台] 收到ShangYou对应的gameChannelId信息：" + gameChannelId);
            return gameChannelId;
        }

        private string GetChannelName() => AgentUtil.MapPackageNameToChannel(AgentUtil.AndroidPackageName);

        private bool IsCodeAd(AdConfig ad)
        {
            string[] codeAdNameList = {
                "InterstitialCodeVideo",
                "BubbleScreen",
            };
            // True only for configured ads named InterstitialCodeVideo or BubbleScreen.
            return AgentUtil.AdConfig.ads.Contains(ad) && codeAdNameList.Contains(ad.adName);
        }

        private bool IsFullScreenAd(AdConfig ad)
        {
            // Banner ads never freeze time, and a null or unconfigured ad counts as not
            // full-screen.
            return ad != null && AgentUtil.AdConfig.ads.Contains(ad) && ad.adType != AdType.Banner;
        }
    }
}
