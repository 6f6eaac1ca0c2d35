/*
 * Holds project-wide settings such as game id, game name, suitable age and tag list, and exposes a
 * static instance that runs ConfigSchemaHelper.LoadConfigs on every read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [Serializable]
    public class ProjectConfig
    {
        private static ProjectConfig _config;

        [Preserve]
        [ConfigLabelText("游戏ID")]
        public string gameId;

        [Preserve]
        [ConfigLabelText("游戏名（实名以该配置为准）")]
        public string gameName;

        [ConfigLabelText("游戏适龄年龄")]
        [Preserve]
        [JsonProperty("ageCADPA")]
        public int ageCADPA;


        /// <summary>
        /// 事件标签，编辑器的时候全局生效，它可以影响到很多处，比如游戏引擎日志、游戏渠道SDK功能只有TEST，DEBUG日志等
        /// 在动态热更的时候生效，可以用来控制热更时，渠道SDK的一些行为，比如上报埋点等
        /// </summary>
        [ConfigLabelText("行为标签")]
        [ChannelTagsGUI]
        [Preserve]
        public List<string> tags;

        public static ProjectConfig config
        {
            get
            {
                // The load call runs before each return, so every access goes through it and then
                // hands back whatever _config holds.
                ConfigSchemaHelper.LoadConfigs();
                return _config;
            }
        }
    }
}
