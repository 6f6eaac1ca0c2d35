using System;
using UnityEngine;

namespace BraroNia.Common.UI
{
    /// <summary>The SDK's common system windows.</summary>
    public static class CommonUIUtils
    {
        /// <summary>
        /// Show a notice with one button. This host has no SDK canvas, so the notice goes to the log and its
        /// button is never pressed.
        /// </summary>
        public static void ShowWindowOneButton(string title, string message, string button, Action onConfirm)
        {
            Debug.LogWarning($"[SDK] {title}: {message} [{button}]");
        }
    }
}
