/*
 * Starts asset loading and patching with the configured hotfix mode on Awake.
 */
using UnityEngine;

public class NoHotfixEntry : MonoBehaviour
{
    public void Awake()
    {
        Framework.Resource.AssetsLoader.InitializeThenPatch((Builtin.Common.HotfixMode)Builtin.Common.Constants.resHotfixMode);
    }
}
