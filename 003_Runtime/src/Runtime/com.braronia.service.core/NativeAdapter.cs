using System;
using System.Runtime.InteropServices;
using UnityEngine;
using BraroNia.Common;

namespace BraroNia.Services.Core
{
    public class NativeAdapter
    {
        private const string DEFAULTUUID = "default_device_id";

        /// <value>
        /// Property <c>DeviceId</c> represents the UUID of the device
        /// return the id for android and ios for unique, 
        /// </value>
        public string DeviceId
        {
            get
            {
                string deviceId = DEFAULTUUID;
#if UNITY_EDITOR
                deviceId = DEFAULTUUID;

#elif UNITY_ANDROID
                deviceId = GetAndroidID();

#elif UNITY_IOS
                deviceId = GetIOS_UUID();
#endif

                if (string.IsNullOrEmpty(deviceId) || deviceId == DEFAULTUUID)
                {
                    if (SafePlayerPrefs.Instance.HasKey("BraroNia.Common.DeviceId"))
                    {
                        deviceId = SafePlayerPrefs.Instance.GetStringByFile("BraroNia.Common.DeviceId");
                    }
                    else
                    {
                        deviceId = Guid.NewGuid().ToString("N");
                        SafePlayerPrefs.Instance.SetStringToFile("BraroNia.Common.DeviceId", deviceId);
                    }
                }

                return deviceId;
            }
        }

        [DllImport("__Internal")]
        private static extern string unityGetUniqueId();

        public static string GetUniqueId()
        {
#if UNITY_EDITOR
            return "default_device_id";
#elif UNITY_IOS
                return unityGetUniqueId();
#elif UNITY_ANDROID
                using (var _ua = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (var _activity = _ua.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var _ni = new AndroidJavaClass("com.braronia.plugin.syncrpc.NativeInfo"))
                {
                    return _ni.CallStatic<String>("GetUniqueId", _activity);
                }
#else
		return "";
#endif
        }

        public bool IsNetworkReachability
        {
            get
            {
                return false;
            }
        }

        public static string GetAndroidID()
        {
            var deviceId = "";
            using (var _ua = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var _activity = _ua.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var _ni = new AndroidJavaClass("com.braronia.plugin.syncrpc.NativeInfo"))
            {
                deviceId = _ni.CallStatic<String>("GetAndroidId", _activity);
            }
            return deviceId;
        }

        public static string GetIOS_UUID()
        {
            return unityGetUniqueId();
        }
    }
}
