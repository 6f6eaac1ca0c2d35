/*
 * Forwards calls to Java methods on the current Android activity to get the locale identifier and
 * privacy JSON and to open the native privacy window. Awake stores the most recent instance in the
 * static Instance field.
 */
using UnityEngine;

namespace BraroNia.Privacy
{
    class PrivacyNativeBridge : MonoBehaviour
    {
        AndroidJavaObject _unityActivity;

        public static PrivacyNativeBridge Instance;
    
        public AndroidJavaObject unityActivity
        {
            get
            {
                // The activity is looked up from UnityPlayer.currentActivity once and then cached,
                // so a later change of the current activity is not seen.
                if (_unityActivity == null)
                {
                    var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    _unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }

                return _unityActivity;
            }
        }
    
        private void Awake()
        {
            Instance = this;
        }
        
        
        public string GetLocaleIdentifier()
        {
            // The activity must define a Java method with this exact name, or AndroidJavaObject
            // throws.
            var locale = unityActivity.Call<string>("GetLocaleIdentifier");
            return locale;
        }
    
        public string GetPrivacyJson()
        {
            var json = unityActivity.Call<string>("GetPrivacyJson");
            return json;    
        }

        public void ShowAndroidPrivacyWindow()
        {
            unityActivity.Call("ShowPrivacyWindow");
        }
        
        protected virtual void OnDestroy()
        {
        }
    }
}
