/*
 * Android SDK choice plus an optional version, combined into a package name by
 * packageNameWithVersion.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.Serialization;

namespace CoreKit.Config
{
    [System.Serializable]
    public class AndroidAgentInfo
    {
        /// <summary>
        /// Data saved under either old name loads into this field, and JSON writes the enum name.
        /// </summary>
        [FormerlySerializedAs("sdkType")]
        [JsonConverter(typeof(StringEnumConverter))]
        [FormerlySerializedAs("androidSdk")]
        public AndroidAgentType androidAgent;
        
        public string version;
        
        /// <summary>
        /// Computed, so it is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public string packageNameWithVersion
        {
            get
            {
                var ret = GetAndroidPackageName();
                // The version is appended only when it is non-blank and does not start with 0.
                // "12" gives "<pkg>.12", while "012" or "  " gives just "<pkg>". Reading the
                // property also trims and stores version.
                if (!string.IsNullOrWhiteSpace(this.version))
                {
                    version = version.Trim();
                    if (version.StartsWith("0") == false) // demand 大前提:版本号不大于65535时，批量修改为0开头
                    {
                        return $"{ret}.{this.version}";
                    }
                }

                return ret;
            }
        }

        private string GetAndroidPackageName()
        {
            return AgentUtil.MapAndroidTypeToPackageNameWithoutVersion(this.androidAgent);
            
        }
    }
}
