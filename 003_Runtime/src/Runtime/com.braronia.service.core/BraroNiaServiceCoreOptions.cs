using UnityEngine;

namespace BraroNia.Services.Core
{
    public class BraroNiaServiceCoreOptions
    {
        private bool _EnableCustomDNSResolver = false;

        public bool EnableCustomDNSResolver
        {
            get => _EnableCustomDNSResolver;
            set
            {
#if UNITY_ANDROID
                AndroidJavaClass jc = new AndroidJavaClass("com.braronia.plugin.syncrpc.CommUtils");
                jc.CallStatic("EnableCustomDNSResolver", value);
#endif
                _EnableCustomDNSResolver = value;
            }
        }
    }
}
