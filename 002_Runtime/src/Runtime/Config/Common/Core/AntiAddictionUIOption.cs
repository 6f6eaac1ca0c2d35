using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 防沉迷UI配置
    /// </summary>
    [Serializable]
    [Preserve]
    public class AntiAddictionUIOption
    {

        /// <summary>
        /// 是否显示退出按钮
        /// </summary>
        [Preserve]
        [JsonProperty("isShowExitButton")]
        [ConfigLabelText("显示退出游戏按钮")]
        public bool isShowExitButton;

        /// <summary>
        /// 是否显示登出按钮
        /// </summary>
        [Preserve]
        [ConfigLabelText("显示登出按钮")]
        [JsonProperty("isShowLogoutButton")]
        public bool isShowLogoutButton;

    }
}
