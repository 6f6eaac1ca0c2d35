/*
 * A serializable record of one iOS release area: an EiOSArea value, config and title names, and an
 * index.
 */
using System;
using Newtonsoft.Json;

namespace CoreKit.Config
{
    /// <summary>
    /// iOS 发布地区配置
    /// </summary>
    [Serializable]
    public class iOSConfigData
    {
        [JsonProperty] public EiOSArea Local;

        public string ConfigName;

        public string TitleName;

        public int index;
    }
}
