/*
 * Half a second after Start, requests gift-code attachments from SdkManager with argument 1 and
 * ignores any reported error.
 */
using System;
using UnityEngine;
using UniRx;
using TEngine;

public class GiftCode : Interactable
{
    private const string kTag = "GiftCode";

    private void Start()
    {
        UpdateEx.DelayRun(0.5f, SendClaimAttachment);
    }

    private void SendClaimAttachment()
    {
        SdkManager
        .ClaimGiftCodeAttachments(1) // default to 1
        .Subscribe(null, error =>
        {
        });
    }
}
