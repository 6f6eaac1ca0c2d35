// Stands in for Unity's Android bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJNI):
// no Android device or JVM is here. Calls do nothing and
// return default values; static fields read as default; nothing throws.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }
        protected AndroidJavaObject() { }
        internal string ClassName { get; set; }

        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => default;
        public FieldType GetStatic<FieldType>(string fieldName) => default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { ClassName = className; }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() => 0;
    }
}

// imported by PrivacyViewManager; nothing from it is used
namespace UnityEngine.Android { }
