using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Object = UnityEngine.Object;

namespace CoreKit.Config
{
    /// <summary>
    /// 在游戏开始时，执行相关的操作
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class ActivateAttribute : Attribute
    {
    }
}
