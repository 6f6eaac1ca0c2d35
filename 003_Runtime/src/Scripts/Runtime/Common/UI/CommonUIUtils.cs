using System;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Utils;

namespace BraroNia.Common.UI
{
    /// <summary>The SDK's common system windows.</summary>
    public static class CommonUIUtils
    {
        /// <summary>Show a notice with one button on the SDK canvas (the SDK's dialog window, cancel hidden).</summary>
        public static void ShowWindowOneButton(string title, string message, string button, Action onConfirm)
        {
            CommonUiUtil.ShowDialogWindow<object>(AccountSdkController.ShowLoadingTransformParent, title, message,
                (button, onConfirm), (null, null));
        }
    }
}
