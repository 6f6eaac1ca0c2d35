/*
 * Declares the field-level attributes used mainly on members of the channel, account, pay, ad and
 * SDK enums. They state what a choice needs: SDK bundles, Android agents, special, pay, ad or
 * account agents, SDK or app parameter keys, manifest keys and enabled platforms. These attributes
 * hold data only; apart from their constructors, their one behavior is GetDeclareCode on those
 * implementing IGetDeclareCode, which renders the attribute back as C# source text.
 */
using System;
using System.Collections.Generic;
using CoreKit.Agent;
using CoreKit.Extension;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace CoreKit.Config
{
    /// <summary>
    /// 在gradle submodule中调用 ManifestPlaceholders 属性设置, 这个属性有随机性
    /// 格式: 
    /// 例: "fb_app_id" 最终被设置为 manifestPlaceholders += ["fb_app_id" : "@string/fb_app_id"]
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class ManifestPlaceholders : Attribute
    {
        public string[] keys;
        /// <summary>
        /// Stores the params array itself; a call with no arguments gives an empty array, not null.
        /// </summary>
        public ManifestPlaceholders(params string[] keys)
        {
            this.keys = keys;
        }
    }

    /// <summary>
    /// 在gradle submodule中调用 ManifestPlaceholders 属性设置, 这个属性是固定
    /// 格式: "参数名:参数值"
    /// 例: "fb_app_id:" + (pc.CHANNEL_FACEBOOK_APPID as string) + "" 最终被设置为 manifestPlaceholders += ["fb_app_id" : "fb_app_id"]
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class ManifestValue : Attribute
    {
        public string[] keys;
        public ManifestValue(params string[] keys)
        {
            this.keys = keys;
        }
    }

    /// <summary>
    /// 渠道包内声明需要的SDK(对应新后台的SDK管理模块)
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequireUnitySdkAttribute : Attribute, IGetDeclareCode
    {
        /// <summary>
        /// 所有的渠道Sdk配置都继承于UnitySdkConfig基类，在代码中声明，如此处需要UnitySdkType.TradPlusGooglePlay就需要继承TradPlusGooglePlayConfig。
        /// 具体可查看Assets/Scripts/Gradle/SdkConfigs里你想要的SDK配置模板进行学习。
        /// 具体使用例子(以TapTap与GooglePlay SDK为例)查看TapTapSpecialAgentConfig与GooglePlaySpecialAgentConfig。
        /// </summary>
        public List<UnitySdkType> agents;
        /// <summary>
        /// Copies the params array into a new list, so later changes to agents do not touch the
        /// caller's array; with no arguments the list is empty. AttributeUsage omits Inherited
        /// here, so the default of true applies.
        /// </summary>
        public RequireUnitySdkAttribute(params UnitySdkType[] agents)
        {
            this.agents = new List<UnitySdkType>();
            this.agents.AddRange(agents);
        }

        /// <summary>
        /// Rebuilds the C# declaration text using the short attribute name, with the list formatted
        /// by the ToCode extension, so generated code can declare the same requirement again.
        /// </summary>
        public string GetDeclareCode()
        {
            return $"[RequireUnitySdk({this.agents.ToCode()})]";
        }
    }

    /// <summary>
    /// 请求Android.ID宿主参数，需渠道包内声明 
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequireAndroidAttribute : Attribute, IGetDeclareCode
    {
        public List<AndroidAgentType> agents;

        /// <summary>
        /// Built the same way as RequireUnitySdkAttribute. The enums apply it with
        /// AndroidAgentType.None on many members and with several agent types on channel members.
        /// </summary>
        public RequireAndroidAttribute(params AndroidAgentType[] agents)
        {
            this.agents = new List<AndroidAgentType>();
            this.agents.AddRange(agents);
        }

        public string GetDeclareCode()
        {
            return $"[RequireAndroid({agents.ToCode()})]";
        }
    }

    /// <summary>
    /// 请求账号接口对应的Special接口(例如:GooglePlay成就接口, Guest游戏内二次确认弹窗等) 需渠道包内声明, 对应新后台SDK管理里创建的特殊接口(Special)
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RequireSpecialAttribute : Attribute
    {
        /// <summary>
        /// RequireSpecial, RequirePay, RequireAd and RequireAccount do not implement
        /// IGetDeclareCode, so none of them can be rendered back as declaration text.
        /// </summary>
        public List<UnitySpecialAgent> agents;
        public RequireSpecialAttribute(params UnitySpecialAgent[] agents)
        {
            this.agents = new List<UnitySpecialAgent>();
            this.agents.AddRange(agents);
        }
    }

    /// <summary>
    /// 请求账号接口对应参数(服务器为客户端分配的AppID和AppKey), 需渠道包内声明, 对应新后台管理平台的账号账套管理
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequireSdkParamAttribute : Attribute
    {
        /// <summary>
        /// Keys name SDK parameters such as "app_id" or "client_id" in UnityAccountAgent; they are
        /// stored without any check.
        /// </summary>
        public string[] keys;
        public RequireSdkParamAttribute(params string[] keys)
        {
            this.keys = keys;
        }
    }

    /// <summary>
    /// 请求支付接口对应参数(具体字段取决于渠道接口), 需渠道包内声明, 对应新后台管理平台的支付账套管理
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequirePayAttribute : Attribute
    {
        /// <summary>
        /// The field is capitalised Agents here and in the ad and account attributes, but lowercase
        /// agents in the others, so code that reads it by name must match the exact spelling.
        /// </summary>
        public List<UnityPayAgent> Agents;
        public RequirePayAttribute(params UnityPayAgent[] agents)
        {
            this.Agents = new List<UnityPayAgent>();
            this.Agents.AddRange(agents);
        }
    }

    /// <summary>
    /// 请求广告接口对应参数(具体字段取决于渠道接口), 需渠道包内声明, 对应新后台管理平台的广告账套管理
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequireAdAttribute : Attribute
    {
        public List<UnityAdAgent> Agents;
        public RequireAdAttribute(params UnityAdAgent[] agents)
        {
            this.Agents = new List<UnityAdAgent>();
            this.Agents.AddRange(agents);
        }
    }

    /// <summary>
    /// 请求账号参数接口对应参数(具体字段取决于渠道接口), 需渠道包内声明, 对应新后台管理平台的账号账套管理
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequireAccountAttribute : Attribute
    {
        public List<UnityAccountAgent> Agents;
        public RequireAccountAttribute(params UnityAccountAgent[] agents)
        {
            this.Agents = new List<UnityAccountAgent>();
            this.Agents.AddRange(agents);
        }
    }

    /// <summary>
    /// < 请求应用内参数app.json, 切记不要混淆与sdk参数的区别
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequireAppParam : Attribute
    {
        /// <summary>
        /// App parameter keys, for example "bugly_appid" on UnitySdkType.Bugly; these are separate
        /// from the RequireSdkParamAttribute keys.
        /// </summary>
        public string[] keys;
        public RequireAppParam(params string[] keys)
        {
            this.keys = keys;
        }
    }

    /// <summary>
    /// 请求应用内参数res.xml, 如果工程子包内没有相同的配置则会去拷贝(目前暂时没使用)
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequireAppParamResXML : Attribute
    {
        /// <summary>
        /// Applied to UnitySdkType.FirebaseAnalytics with six resource keys, which are stored as
        /// given.
        /// </summary>
        public string[] keys;
        public RequireAppParamResXML(params string[] keys)
        {
            this.keys = keys;
        }
    }

    /// <summary>
    /// sdk接口bundle切换, 在我们使用第三方sdk时, 针对已有配置我们需要切换到我们特定的接口适配
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ToggleDefaultAppParamAttribute : Attribute, IGetDeclareCode
    {
        public string[] keys;
        public ToggleDefaultAppParamAttribute(params string[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Like the other declare-code methods, emits the short attribute name, here with the key
        /// array passed through ToCode.
        /// </summary>
        public string GetDeclareCode()
        {
            return $"[ToggleDefaultAppParam({keys.ToCode()})]";
        }
    }

    /// <summary>
    /// 复写渠道sdk接口内的方法，需渠道包内声明
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class RequireOverrideMethod : Attribute
    {
        /// <summary>
        /// Holds one method name, not a list, and AllowMultiple is false, so a field can request
        /// only one override through this attribute.
        /// </summary>
        public string MethodName;
        public RequireOverrideMethod(string methodName)
        {
            this.MethodName = methodName;
        }
    }

    /// <summary>
    /// 渠道包内声明为Android可用, 需渠道包内声明
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class EnableAndroidAttribute : Attribute, IGetDeclareCode
    {
        /// <summary>
        /// A marker with no data; its declaration text is the constant "[EnableAndroid]".
        /// </summary>
        public string GetDeclareCode()
        {
            return $"[EnableAndroid]";
        }
    }

    /// <summary>
    /// 渠道包内声明为IOS可用, 不要写iOS，不要写iOS，不要写iOS. 需渠道包内声明
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false,
        Inherited = false)]
    public class EnableiOSAttribute : Attribute, IGetDeclareCode
    {
        /// <summary>
        /// The same pattern for iOS; the text keeps the exact casing "EnableiOS", which is the
        /// class name without its Attribute suffix.
        /// </summary>
        public string GetDeclareCode()
        {
            return $"[EnableiOS]";
        }
    }

    /// <summary>
    /// 渠道包内声明哪些框架参数可用，服务器可配置，需渠道包内声明
    /// 详细用法: 查看SdkChannelSettings
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class SdkParamAttribute : Attribute
    {
        public SdkParamAttribute() { }
    }

    /// <summary>
    /// 声明this.unitySdkInfos需暴露出GUI，替代this.unitySdk
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class UnitySdkInfosGUIAttribute : Attribute
    {
        public UnitySdkInfosGUIAttribute() { }
    }

    /// <summary>
    /// Unlike most attributes here, Inherited is true. SdkConfigBuild marks its icon-name string
    /// fields with typeof(Texture2D) to show that each string names a texture resource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ResourceFieldAttribute : Attribute
    {
        /// <summary>
        /// Holds the type given to the constructor and can also be set later.
        /// </summary>
        public Type resType
        {
            get;
            set;
        }

        public ResourceFieldAttribute(Type type)
        {
            this.resType = type;
        }
    }
}
