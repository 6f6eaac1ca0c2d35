/*
 * Hooks the account SDK's logout event. On logout it resets the cached SDK player state and each
 * listed manager's per-login data.
 */
using BraroNia.Services.Accounts.Sdk;
using UnityEngine;

public static class LogoutManager
{
    public static void Login()
    {
        // Removing the handler before adding it keeps repeated Login calls from registering it
        // twice.
        SdkEvents.LogoutAction -= OnLogoutCallback;
        SdkEvents.LogoutAction += OnLogoutCallback;
    }

    public static void OnLogoutCallback(bool result)
    {
        SdkManager.KVSave.isFetched = false;
        SdkManager.Player.isFetched = false;
        SdkManager.userState = null;
        SaveEx.Logout();
        EnumDataTable.Logout();
        AdvanceManager.Logout();
        SceneManagerCamp.Logout();
        CutsceneManager.Logout();
        InteractEventManager.Logout();
        TaskManager.Logout();
        // The handler unsubscribes itself, so Login must be called again to react to the next
        // logout.
        SdkEvents.LogoutAction -= OnLogoutCallback;
    }
}
