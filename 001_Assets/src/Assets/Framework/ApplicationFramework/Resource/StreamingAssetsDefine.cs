/*
 * Holds one constant, the root folder name "yoo", for the resource system.
 */
using UnityEngine;

namespace Framework.Resource
{
    /// <summary>
    /// 默认的资源系统运行参数
    /// </summary>
    public class StreamingAssetsDefine
    {
        public const string RootFolderName = "yoo";
    }
}
