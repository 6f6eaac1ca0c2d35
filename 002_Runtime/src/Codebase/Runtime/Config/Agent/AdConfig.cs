/*
 * One ad slot: its type, the name agents look it up by, and the SDK ad id and scene id passed to
 * show.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace CoreKit.Config
{
    [Serializable]
    public class AdConfig
    {
        /// <summary>
        /// Written to JSON as the enum name, such as "Banner", rather than its number.
        /// </summary>
        [ConfigLabelText("广告类型")] [JsonConverter(typeof(StringEnumConverter))] 
        public AdType adType;

        [ConfigLabelText("广告位名称")] 
        public string adName;

        [ConfigLabelText("广告/广告位ID")] 
        public string adId;

        [ConfigLabelText("广告场景ID")] 
        public string sceneId;
        
    }
    
    public enum AdType
    {
        RewardVideo,
        Interstitial,
        Banner,
        Splash
    }
}
