/*
 * Shows dialogs and popups from one prefab, keeping one view and one set of callbacks per
 * DialogType. ShowDialog records the callbacks for that type. SetUI then fetches or spawns the
 * view, fills its texts, sizes and toggles its buttons, and activates it. Each type's view is
 * spawned once under that type's canvas and moved to last sibling on every show. Each callback is
 * cleared when its button fires, and a later ShowDialog of the same type replaces callbacks that
 * are still pending.
 */
using Builtin.Common.Framework;
using Framework.Factory;
using Framework.Language;
using UnityEngine;
using System;
using System.Collections.Generic;
using Builtin.Common.UI;
using Framework.Resource;
using Extensions;

public class DialogController : SingletonClass<DialogController>, ISingleton
{
    private Reference<DialogView> dialogViewPrefab = new()
    {
        path = new() { path = "Assets/Prefabs/UI/Component/DialogView.prefab" },
    };

    /// <summary>
    /// Created on the first ShowDialog. GetDialogView and the button handlers index it directly, so
    /// they rely on ShowDialog having added the entry.
    /// </summary>
    private Dictionary<DialogType, DialogInfo> _dialogInfos;

    public void OnCreate(object createParam)
    {
    }

    public void OnUpdate()
    {
    }

    public void OnDestroy()
    {
    }


    public static void ShowLostConnectRetryDialog(Action confirmAction = null)
    {
        // Without an action this is a dismissable notice. With one, close and cancel are hidden
        // and the background does nothing, so the retry button that runs confirmAction is the only
        // way out.
        if (confirmAction == null)
        {
            instance.ShowDialog(Lang.T("Common/OperateError", $"操作失败"), Lang.T("Common/OperateErrorDesc", $"信号丢失，请稍后重试"), Lang.T("Common/Confirm", $"确认"), hideCancelButton: true);
        }
        else
        {
            instance.ShowDialog(Lang.T("Common/NetworkError", $"信号丢失"), Lang.T("Common/NetworkErrorDesc", $"连接营地失败，请重试"), Lang.T("Common/Retry", $"重试"), hideCloseButton: true, hideCancelButton: true, confirmAction: confirmAction);
        }
    }
    
    public static void ShowRetryDialog(string content, Action confirmAction)
    {
        // Same locked layout as the retry branch above, with content supplied by the caller.
        instance.ShowDialog(Lang.T("Common/NetworkError", $"信号丢失"), content, Lang.T("Common/Retry", $"重试"), hideCloseButton: true, hideCancelButton: true, confirmAction: confirmAction);
    }

    public void ShowDialog(string title = "", string info = "",
        string confirmText = "", string cancelText = "",
        bool hideCloseButton = false, bool hideCancelButton = false, bool hideConfirmButton = false,
        Action confirmAction = null, Action cancelAction = null, Action closeAction = null,
        DialogType dialogType =DialogType.Dialog, float width = 100f)
    {
        if (instance == null)
        {
            return;
        }
        
        _dialogInfos ??= new();
        
        if (!_dialogInfos.TryGetValue(dialogType, out var dialogInfo))
        {
            dialogInfo = new();
            _dialogInfos.Add(dialogType, dialogInfo);
        }

        
        // Overwrites callbacks from an earlier unanswered show of the same type. Of the visibility
        // flags only hideCloseButton is stored, because OnClose checks it when the background is
        // tapped.
        _dialogInfos[dialogType].confirmCallback = confirmAction;
        _dialogInfos[dialogType].cancelCallback = cancelAction;
        _dialogInfos[dialogType].closeCallback = closeAction;
        _dialogInfos[dialogType].hideCloseButton = hideCloseButton;

        SetUI(title, info, confirmText, cancelText,
            hideCloseButton, hideCancelButton, hideConfirmButton, width, dialogType);
    }


    public void ShowPopup(string title = "", string info = "",
        string confirmText = "", string cancelText = "",
        bool hideCloseButton = false, bool hideCancelButton = false, bool hideConfirmButton = false,
        Action confirmAction = null, Action cancelAction = null, Action closeAction = null)
    {
        // width is not passed, so popup buttons use the default of 100.
        ShowDialog(title, info, confirmText, cancelText,
            hideCloseButton, hideCancelButton, hideConfirmButton,
            confirmAction, cancelAction, closeAction, DialogType.Popup);
    }


    private void SetUI(string title, string info,
        string confirmText, string cancelText,
        bool hideCloseButton, bool hideCancelButton, bool hideConfirmButton, float width = 100f,
        DialogType dialogType = DialogType.Dialog)
    {
        var dialogView = GetDialogView(dialogType);

        if (dialogView == null) return;

        dialogView.topTitleTxt.text = title;
        dialogView.bottomInfoTxt.text = info;
        dialogView.confirmText.text = confirmText;
        dialogView.cancelText.text = cancelText;

        // The same width value is written into both buttons' sizeDelta.
        Vector2 confirmBtnSize = dialogView.layoutConfirmBtn.transform.rectTransform().sizeDelta.SetX(width);
        Vector2 cancelBtnSzie = dialogView.layoutCancelBtn.transform.rectTransform().sizeDelta.SetX(width);
        
        dialogView.layoutConfirmBtn.transform.rectTransform().sizeDelta = confirmBtnSize;
        dialogView.layoutCancelBtn.transform.rectTransform().sizeDelta = cancelBtnSzie;

        dialogView.titleCloseBtn.gameObject.SetActive(!hideCloseButton);
        dialogView.layoutCancelBtn.gameObject.SetActive(!hideCancelButton);
        dialogView.layoutConfirmBtn.gameObject.SetActive(!hideConfirmButton);
        // An empty or null title hides the title text.
        dialogView.topTitleTxt.gameObject.SetActive(!string.IsNullOrEmpty(title));

        dialogView.SetActive(true);
    }

    private DialogView GetDialogView(DialogType dialogType = DialogType.Dialog)
    {
        // Spawned and wired once per type. The lambdas capture dialogType, so one set of handlers
        // serves every later show.
        if (_dialogInfos[dialogType].dialogView == null)
        {
            var parentTransform = GetCanvas(dialogType).transform;
            var dialog = SpawnFactory.Spawn(dialogViewPrefab.Get(), parentTransform);

            dialog.titleCloseBtn.onClick.AddListener(() => { OnClose(dialogType); });

            dialog.bgBtn.onClick.AddListener(() => { OnClose(dialogType); });
            dialog.layoutConfirmBtn.onClick.AddListener(() => { OnConfirm(dialogType); });
            dialog.layoutCancelBtn.onClick.AddListener(() => { OnCancel(dialogType); });

            _dialogInfos[dialogType].dialogView = dialog;
        }
        
        // Runs on every show so a reused view draws above siblings added after it was spawned.
        _dialogInfos[dialogType].dialogView.transform.SetAsLastSibling();

        return _dialogInfos[dialogType].dialogView;
    }

    private Canvas GetCanvas(DialogType dialogType = DialogType.Dialog)
    {
        return dialogType switch
        {
            DialogType.Popup => SingletonCanvas.Get(SingletonCanvas.CanvasType.CanvasPopup),
            DialogType.Dialog => SingletonCanvas.Get(SingletonCanvas.CanvasType.CanvasDialog),
            _ => null,
        };
    }

    private void OnCancel(DialogType dialogType)
    {
        // Order here is invoke, then clear, then hide, which is the reverse of OnConfirm.
        _dialogInfos[dialogType].cancelCallback?.Invoke();
        _dialogInfos[dialogType].cancelCallback = null;
        _dialogInfos[dialogType].dialogView.SetActive(false);
    }

    private void OnConfirm(DialogType dialogType)
    {
        // The callback is copied and cleared before the view is hidden and the callback invoked.
        // This lets the callback open a new dialog of the same type without that dialog being
        // hidden or its new confirm callback wiped.
        var confirmCallback = _dialogInfos[dialogType].confirmCallback;
        _dialogInfos[dialogType].confirmCallback = null;
        _dialogInfos[dialogType].dialogView.SetActive(false);
        confirmCallback?.Invoke();
    }

    private void OnClose(DialogType dialogType)
    {
        // The background button also lands here, so hiding the close button also blocks dismissal
        // by tapping the background.
        if (_dialogInfos[dialogType].hideCloseButton) return;
        
        _dialogInfos[dialogType].closeCallback?.Invoke();
        _dialogInfos[dialogType].closeCallback = null;
        _dialogInfos[dialogType].dialogView.SetActive(false);
    }

    /// <summary>
    /// Per-type state: the lazily spawned view plus the callbacks of the current show.
    /// </summary>
    private class DialogInfo
    {
        public DialogView dialogView;
        public Action confirmCallback;
        public Action cancelCallback;
        public Action closeCallback;
        public bool hideCloseButton;
    }
}
