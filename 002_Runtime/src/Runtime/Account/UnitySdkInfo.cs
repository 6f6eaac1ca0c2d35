/*
 * Identifies one Unity SDK bundle by type and version and derives its package names from them. It
 * gets gradle dependencies through UnitySdkConfig, and defines cloning and equality over type plus
 * version.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [Serializable]
    public class UnitySdkInfo : ICloneable
    {
        public UnitySdkType sdkType;
        public string version;

        public string UnityPackageName
        {
            get
            {
                return UnitySdkInfo.GetUnityPackageName(this.sdkType);
            }
        }
        
        public static string GetUnityPackageName(UnitySdkType sdkType)
        {
            return $"{sdkType}";
        }

        public string UnityPackageNameWithVersion
        {
            get
            {
                // Joins the two with no separator: PDNS with version "1.2" gives "PDNS1.2". A null
                // version interpolates as empty, giving "PDNS".
                return $"{this.UnityPackageName}{this.version}";
            }
        }

        public List<string> GetAndroidDependencies()
        {
            var config = UnitySdkConfig.GetConfig(this.sdkType);
            if (config != null)
            {
                // Returns the config's own list, so a caller that changes it changes the cached
                // config; when there is no config, a new empty list is returned.
                return config.gradleDependencies;
            }

            return new List<string>();
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public UnitySdkInfo Clone()
        {
            var clonedData = new UnitySdkInfo();
            clonedData.sdkType = this.sdkType;
            clonedData.version = this.version;
        
            return clonedData;
        }
        
        public override bool Equals(object obj)
        {
            // Both package names derive from sdkType, so equality reduces to the same type and
            // version text, and a null version equals "".
            var sameSdkType = obj is UnitySdkInfo info &&
                              sdkType == info.sdkType;
            return sameSdkType && this.UnityPackageNameWithVersion != null && ((UnitySdkInfo)obj).UnityPackageNameWithVersion != null &&
                   this.UnityPackageNameWithVersion.Equals(((UnitySdkInfo)obj).UnityPackageNameWithVersion);
        }

        public override int GetHashCode()
        {
            // Stays consistent with Equals because it hashes the same type and derived name.
            return sdkType.GetHashCode()+UnityPackageNameWithVersion.GetHashCode();
        }
    }    
}
