/*
 * Holds a static, read-only list of assembly file names next to an empty instance method; nothing
 * in the class reads the list itself, so any use of it happens elsewhere.
 */
using System.Collections.Generic;

using UnityEngine;

public class AOTGenericReferences : MonoBehaviour
{
    public void RefMethods()
    {
    }
    /// <summary>
    /// Entries keep their .dll extension and run in ordinal order, so lowercase-initial names come
    /// after every uppercase-initial one.
    /// </summary>
    public static readonly IReadOnlyList<string> PatchedAOTAssemblyList = new List<string>
    {
        "Assembly-CSharp-firstpass.dll",
        "Builtin.Common.dll",
        "Cinemachine.dll",
        "DOTween.dll",
        "Luban.Runtime.dll",
        "Newtonsoft.Json.dll",
        "Proxima.dll",
        "Sirenix.Serialization.dll",
        "System.Core.dll",
        "System.dll",
        "UniRx.dll",
        "UniTask.dll",
        "UnityEngine.AndroidJNIModule.dll",
        "UnityEngine.CoreModule.dll",
        "UnityEngine.UI.dll",
        "YooAsset.dll",
        "com.braronia.service.core.Runtime.dll",
        "com.braronia.services.accounts.Runtime.dll",
        "mscorlib.dll",
        "spine-unity.dll",
    };
}
