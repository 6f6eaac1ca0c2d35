/*
 * Holds one game's id, name, version and distribution channel, and turns the channel's login and
 * payment entries into UniversalSdkType keys. Each key comes from looking up the entry's concrete
 * class in ConfigSchemaHelper.RuleNameConverter.TypeMap. Trim fills a missing or empty login or
 * payment list with a single native entry, which keeps the default-key methods away from their
 * NoAccount and NoPay fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 游戏设置
    /// </summary>
    [Serializable]
    [Preserve]
    public class GameConfig
    {
        /// <summary>
        /// 游戏唯一标识
        /// </summary>
        [Preserve]
        [JsonProperty("id")]
        [ConfigLabelText("游戏ID")]
        public string Id;

        /// <summary>
        /// 游戏名称
        /// </summary>
        [Preserve]
        [JsonProperty("name")]
        [ConfigLabelText("游戏名称")]
        public string Name;

        /// <summary>
        /// 游戏版本
        /// </summary>
        [LimitChangeText]
        [Preserve]
        [JsonProperty("version")]
        [ConfigLabelText("游戏版本")]
        public string Version;
      

        /// <summary>
        /// 发行通道组
        /// </summary>
        [Preserve]
        [JsonProperty("distro")]
        [ConfigLabelText("发行通道")]
        public DistroInfo Distro;

        /// <summary>
        /// 获取发行通道默认授权登录类型
        /// </summary>
        /// <returns></returns>
        public UniversalSdkType GetDefaultGrantTypeKey()
        {
            // Distro and Distro.GrantTypes must be non-null here; only an empty list falls back to
            // NoAccount. After Trim the first entry is at least the native one.
            if (Distro.GrantTypes.Count > 0)
            {
                return GetSdkTypeFromGrantType(Distro.GrantTypes.First());
            }
            else
            {
                return UniversalSdkType.NoAccount;
            }
        }

        /// <summary>
        /// 获取发行通道默认引擎支付类型
        /// </summary>
        /// <returns></returns>
        public UniversalSdkType GetDefaultPayTypeKey()
        {
            // Same rule for payments: Distro.PayTypes must be non-null, and an empty list gives
            // NoPay.
            if (Distro.PayTypes.Count > 0)
            {
                return GetSdkTypeFromPayType(Distro.PayTypes.First());
            }
            else
            {
                return UniversalSdkType.NoPay;
            }
        }

        /// <summary>
        /// 获取发行通道所有引擎授权登录 Key
        /// </summary>
        /// <returns></returns>
        public List<UniversalSdkType> GetAllGrantTypeKey()
        {
            // Returns null, not an empty list, when the channel or its login list is missing; the
            // result keeps the configured order.
            if (Distro == null || Distro.GrantTypes == null)
                return null;
            List<UniversalSdkType> list = new List<UniversalSdkType>();
            foreach (var grantType in Distro.GrantTypes)
            {
                list.Add(GetSdkTypeFromGrantType(grantType));
            }

            return list;
        }

        /// <summary>
        /// 无效配置去除
        /// </summary>
        public void Trim()
        {
            // Each list is replaced rather than appended to, so after Trim both hold at least one
            // entry.
            if (Distro.GrantTypes == null || Distro.GrantTypes.Count == 0)
            {
                Distro.GrantTypes = new List<IGrantType> { new Config.NativeAuthGrantType() };
            }

            if (Distro.PayTypes == null || Distro.PayTypes.Count == 0)
            {
                Distro.PayTypes = new List<IPayType> { new Config.NativePaymentType() };
            }
        }

        private UniversalSdkType GetSdkTypeFromGrantType(IGrantType grantType)
        {
            Type type = grantType.GetType();
            // A class missing from TypeMap leaves the out value at the enum's default zero member
            // instead of throwing.
            ConfigSchemaHelper.RuleNameConverter.TypeMap.TryGetValue(type, out var universalSdkType);
            return universalSdkType;
        }

        private UniversalSdkType GetSdkTypeFromPayType(IPayType payType)
        {
            Type type = payType.GetType();
            ConfigSchemaHelper.RuleNameConverter.TypeMap.TryGetValue(type, out var universalSdkType);
            return universalSdkType;
        }
    }
}
