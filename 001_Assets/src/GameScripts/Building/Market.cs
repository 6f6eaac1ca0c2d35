/*
 * On start, reports paid items through SdkManager and subscribes with empty handlers, so both the
 * result and any error are dropped.
 */
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Market : Interactable
{
    public static UnityAction OnLuckyRoll;

    private const string kTag = "Market";

    void Start()
    {
        SendClaimAttachment();
    }

    void SendClaimAttachment()
    {
        SdkManager.NotifyPaidItems(1, 0f, false)
            .Subscribe(_ => { }, (_) => { });
    }
}
