/*
 * Defines SdkConfigBuild, the build-time form of SdkConfig, which adds icon resource names,
 * Android SDK levels, CPU architecture flags, an iOS team id and an activation flag. Both wrapper
 * methods derive bundle names from packageName. CreateSdkConfig turns this object back into a
 * plain SdkConfig for runtime use and leaves gameVersion empty.
 */
using System;
using System.Collections.Generic;
using CoreKit.Agent;
using CoreKit.Extension;
using UnityEngine;
using UnityEngine.Networking;

namespace CoreKit.Config
{
    /// <summary>
    /// 渠道包配置
    /// </summary>
    [Serializable]
    public class SdkConfigBuild : SdkConfig
    {
        /// <summary>
        /// 传图为712250，最终生成02250_abc
        /// </summary>
        [ResourceField(typeof(Texture2D))]
        public string legacyIcon;

        /// <summary>
        /// 传图为712250，最终生成02250_abc_round
        /// </summary>
        [ResourceField(typeof(Texture2D))]
        public string roundIcon;

        /// <summary>
        /// 传图为712250，最终生成02250_abc_adaptive_fore
        /// </summary>
        [ResourceField(typeof(Texture2D))] 
        public string adptiveForeground;

        /// <summary>
        /// 传图为712250，最终生成02250_abc_adaptive_back
        /// </summary>
        [ResourceField(typeof(Texture2D))] 
        public string adptiveBackground;

        /// <summary>
        /// 角标，传图为712250，最终生成02250_abc_corner
        /// </summary>
        [ResourceField(typeof(Texture2D))] 
        public string cornerSign;

        /// <summary>
        /// 目标sdk版本，变更后需同步修改unityLibrary/build.gradle以及gradleTemplate.properties
        /// </summary>
        public int targetSdkVersion;

        /// <summary>
        /// 根据sku的实现来决定最低版本，变更后需同步修改unityLibrary/build.gradle以及gradleTemplate.properties
        /// </summary>
        public int minSdkVersion;

        /// <summary>
        /// 指定架构
        /// </summary>
        public bool isArm64;
        /// <summary>
        /// 指定架构
        /// </summary>
        public bool isArm32;

        /// <summary>
        /// 生成base Application还是用户自定义Application
        /// true：base
        /// false：用户自定义.
        /// application需要继承父类UnityApplication类,设置manifestPlacholder base声明.
        /// </summary>
        public bool initApplication;
        
        /// <summary>
        /// IOS专属，苹果开发者账号Team ID，登陆后在苹果开发者后台对应栏目里可以查询到
        /// </summary>
        [ConfigLabelText("iOS的Team ID")]
        public string teamId;

        /// <summary>
        /// 激活码激活新小店(管理后台对应新模版中的直充部分)
        /// </summary>
        [Activate]
        public bool activated;

        /// <summary>
        /// Collects the wrapper bundles present for this package. Each of the four candidate names
        /// is probed for every entry in unitySdks, and each hit is appended in order. The bare base
        /// name is then appended whatever the probes found. Hits are not de-duplicated: with
        /// packageName "abc", two SDK entries and only "SdkWrapper_abc" present for both, the
        /// result holds that name three times.
        /// </summary>
        public List<string> GetSdkWrapperBundles()
        {
            var bundles = new List<string>();
            var sdkWrapperName = $"SdkWrapper_{this.packageName}";
            // The candidate order is the base name first, then _extra1 to _extra3, and hits keep
            // this order within each SDK entry.
            var sdkWrapperNameList = new List<string>
            {
                sdkWrapperName,
                $"{sdkWrapperName}_extra1",
                $"{sdkWrapperName}_extra2",
                $"{sdkWrapperName}_extra3"
            };

            foreach (var unitySdk in this.unitySdks)
            {
                foreach (var item in sdkWrapperNameList)
                {
                    // Existence is checked per SDK type, so the same bundle name can match under
                    // several entries.
                    if (AssetBundleAssist.Exists(unitySdk.sdkType, item))
                    {
                        bundles.Add(item);
                    }
                }
            }

            // Appended even when no entry has the base bundle or unitySdks is empty, so the
            // returned list always has at least one item.
            bundles.Add(sdkWrapperName);
            return bundles;
        }

        /// <summary>
        /// Returns the same four candidate names as GetSdkWrapperBundles, in the same order,
        /// without checking whether any bundle exists.
        /// </summary>
        internal List<string> GetSdkWrapperNames()
        {
            var sdkWrapperName = $"SdkWrapper_{this.packageName}";
            var sdkWrapperNameList = new List<string>
            {
                $"{sdkWrapperName}",
                $"{sdkWrapperName}_extra1",
                $"{sdkWrapperName}_extra2",
                $"{sdkWrapperName}_extra3"
            };
            return sdkWrapperNameList;
        }
        /// <summary>
        /// Copies the shared members into a new plain SdkConfig. The icon fields, targetSdkVersion,
        /// minSdkVersion, teamId and activated are not among the assigned members, and gameVersion
        /// is set to null instead of being copied.
        /// </summary>
        public SdkConfig CreateSdkConfig()
        {
            // Members are assigned one by one, so a member added to SdkConfig must also be added
            // here, or the runtime copy keeps that member's default.
            return new SdkConfig()
            {
                channel = this.channel,
                loginChannel = this.loginChannel,
                account = this.account,
                pay = this.pay,
                analysis = this.analysis,
                distribution = this.distribution,
                environment = this.environment,
                reportData = this.reportData,
                package = this.package,
                appId = this.appId,
                appKey = this.appKey,
                baseUrl = this.baseUrl,
                gameId = this.gameId,
                leyuAppId = this.leyuAppId,
                gameName = this.gameName,
                leyuKey = this.leyuKey,
                leyuSecretKey = this.leyuSecretKey,
                gameCode = this.gameCode,
                appleAppId = this.appleAppId,
                macAppId = this.macAppId,
                windowsAppId = this.windowsAppId,
                androidTargetSdkVersion = this.androidTargetSdkVersion,
                androidMinSdkVersion = this.androidMinSdkVersion,
                isArm64 = this.isArm64,
                isArm32 = this.isArm32,
                useGradle = this.useGradle,
                useIL2CPP = this.useIL2CPP,
                agent = this.agent,
                projectName = this.projectName,
                debug = this.debug,
                allowReadPhoneState = this.allowReadPhoneState,
                obbVersion = this.obbVersion,
                patchVersion = this.patchVersion,
                Sandbox = this.Sandbox,
                leyuSandbox = this.leyuSandbox,
                initApplication = this.initApplication,
                setting = this.setting,
                GMId = this.GMId,
                LeYuId = this.LeYuId,
                leyuVersion = this.leyuVersion,
                resVersion = this.resVersion,
                bundleMode = this.bundleMode,
                useBatch = this.useBatch,
                cp_id = this.cp_id,
                adAgent = this.adAgent,
                gameVersion = null, // 专门用来在运行时统一打SDK Info，不要用于构建
                abi = this.abi,
                amapKey = this.amapKey,
                distroInfos = this.distroInfos,
                openAgent = this.openAgent,
                unitySdks = this.unitySdks,
                sortUnitySdks = this.sortUnitySdks,
                appParam = this.appParam,
                sdkParam = this.sdkParam,
                AppVersion = this.AppVersion,
                subChannelID = this.subChannelID,
                subChannelName = this.subChannelName,
            };
        }
    }
}
