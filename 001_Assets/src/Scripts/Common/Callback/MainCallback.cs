/*
 * Subscribes OnLogoutCallback to SdkEvents.LogoutAction in Awake and removes it in OnDestroy;
 * overrides must call the base methods.
 */
using BraroNia.Services.Accounts.Sdk;
using UnityEngine;

public abstract class LogoutCallbackMono : BaseMonoBehaviour
{
    public abstract void OnLogoutCallback(bool result);

    protected virtual void Awake()
    {
        SdkEvents.LogoutAction += OnLogoutCallback;
    }

    protected virtual void OnDestroy()
    {
        SdkEvents.LogoutAction -= OnLogoutCallback;
    }
}
