using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 实名配置 common部分
    /// </summary>
    [Serializable]
    [Preserve]
    public class RealNameUIOption
    {

        /// <summary>
        /// 是否显示退出按钮 宏定义退出游戏按钮的是否显示 
        /// </summary>
        [Preserve]
        [ConfigLabelText("显示退出游戏按钮")]
        [JsonProperty("isShowExitButton")]
        public bool isShowExitButton;

        /// <summary>
        /// 是否显示登出按钮  登出按钮的显示是否开启
        /// </summary>
        [Preserve]
        [ConfigLabelText("显示登出按钮")]
        [JsonProperty("isShowLogoutButton")]
        public bool isShowLogoutButton;

}
}
