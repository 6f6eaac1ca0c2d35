/*
 * Declares the integer ids used to raise and listen for game events. Each static field turns an
 * event name into an int through TEngine's RuntimeId.ToRuntimeId, once, when the class is first
 * used. Senders and listeners have to use the same field so that both sides get the same id.
 */
using TEngine;

/// <summary>
/// The string passed to ToRuntimeId, not the field name, is the input for each id. Adding an event
/// means adding one field with its own name string.
/// </summary>
public class EventIds
{
    public static int event_itemChange = RuntimeId.ToRuntimeId("event_itemChange");
    public static int event_chestChange = RuntimeId.ToRuntimeId("event_chestChange");
    
    public static int event_inputEscape = RuntimeId.ToRuntimeId("event_inputEscape");
    public static int event_inputHome  = RuntimeId.ToRuntimeId("event_inputHome");
    
    public static int event_changeLanguage = RuntimeId.ToRuntimeId("event_changeLanguage");
    public static int event_loginOut = RuntimeId.ToRuntimeId("event_loginOut");
    
    public static int event_announce_start = RuntimeId.ToRuntimeId("event_announce_start");
    public static int event_announce_end = RuntimeId.ToRuntimeId("event_announce_end");
    public static int event_ItemDisplayPanelShow = RuntimeId.ToRuntimeId("event_ItemDisplayPanelShow");
    public static int event_ItemDisplayPanelHide = RuntimeId.ToRuntimeId("event_ItemDisplayPanelHide");

    public static int event_preGetDeadlyDamage = RuntimeId.ToRuntimeId("event_preGetDeadlyDamage");

    public static int event_selectEnemyEnd = RuntimeId.ToRuntimeId("event_selectEnemyEnd");
    public static int event_enemyDead = RuntimeId.ToRuntimeId("event_enemyDead");
    public static int event_announce_check = RuntimeId.ToRuntimeId("event_announce_check");
    
    public static int event_uiPanel_hide = RuntimeId.ToRuntimeId("event_uiPanel_hide");
    
    public static int event_tokenShopBuyItem = RuntimeId.ToRuntimeId("event_tokenShopBuyItem");
    
    // 上传存档到服务器成功
    public static int event_UploadSaveToServerSuccess = RuntimeId.ToRuntimeId("");
    //本地存档损坏,进入云档流程
    public static int event_LocalBroken = RuntimeId.ToRuntimeId("event_LocalBroken");
    
    public static int event_loadAllInteractable = RuntimeId.ToRuntimeId("event_loadAllInteractable");
    public static int event_hotfixVersionError = RuntimeId.ToRuntimeId("event_hotfixVersionError");
}
