/*
 * Relays account-UI requests through static events and runs the send-code button cooldown. Callers
 * raise an event with the On* methods or AddLocalize, and whichever view code has subscribed does
 * the work; with no subscriber, the `?.Invoke` makes the call do nothing. ShowIntervalBtnText
 * starts a MEC coroutine that locks the button and counts down once per second on an optional
 * label. When the count ends, it restores the button's sprite and interactivity.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils
{
	public static class CloudSaveUiUtil
	{
		public static event Action<string> AddAccountViewAction;

		public static event Action<Action> OpenBindPhoneViewAction;

		public static event Action HideBindPhoneViewAction;

		public static event Action<string> SetRegisteViewAccountAction;

		public static event Action OpenLoginViewAction;

		public static event Action PasswordDiffAction;

        public static event Action<Text, string> AddLocalizeAction;

		

		public static void OnAddAccountViewAction(string account)
		{
			AddAccountViewAction?.Invoke(account);
		}

		public static void OnOpenBindPhoneViewAction(Action callback)
		{
			OpenBindPhoneViewAction?.Invoke(callback);
		}

		public static void OnSetRegisteViewAccountAction(string account)
		{
			SetRegisteViewAccountAction?.Invoke(account);
		}

		public static void OnOpenLoginViewAction()
		{
			OpenLoginViewAction?.Invoke();
		}

		public static void OnPasswordDiffAction()
		{
			PasswordDiffAction?.Invoke();
		}

		/// <summary>
		/// Show the Interval button text.
		/// </summary>
		/// <param name="seconds"></param>
		/// <param name="SendSMSCodeBtn"></param>
		/// <param name="showIntervalText"></param>
		/// <param name="HideSendSmsSprite"></param>
		public static void ShowIntervalBtnText(float seconds, Button SendSMSCodeBtn, Text showIntervalText = null, Sprite ShowSendSmsSprite = null, Sprite HideSendSmsSprite = null)
        {
            // Timing.RunCoroutine hands the countdown to MEC's scheduler, so this method returns
            // at once while the cooldown plays out over the following seconds.
            Timing.RunCoroutine(IntervalBtnText(seconds, SendSMSCodeBtn, showIntervalText, ShowSendSmsSprite, HideSendSmsSprite));
		}

        /// <summary>
        /// SendSMSCodeBtn must not be null. Both sprite parameters fall back to Resources prefabs
        /// when they are left null.
        /// </summary>
        private static IEnumerator<float> IntervalBtnText(float seconds, Button SendSMSCodeBtn, Text showIntervalText = null, Sprite ShowSendSmsSprite = null, Sprite HideSendSmsSprite = null)
        {
            SendSMSCodeBtn.interactable = false;

            if (ShowSendSmsSprite == null)
            {
                // If this load also finds nothing, the button shows a null sprite for the whole
                // cooldown.
                ShowSendSmsSprite = Resources.Load<Sprite>("AccountSdkPrefabs/Normal_cover");
            }
            SendSMSCodeBtn.image.sprite = ShowSendSmsSprite;

            var hasIntervalText = showIntervalText != null;
            if (hasIntervalText)
            {
                showIntervalText.gameObject.SetActive(true);
            }

            var remainSeconds = seconds;
            // Counts down in whole-second steps from the original value and shows the remainder
            // rounded up. For 2.5 seconds the label reads 3s, 2s, 1s, and the button unlocks after
            // three one-second waits. Zero or negative seconds skip the loop entirely.
            while (remainSeconds > 0)
            {
                if (hasIntervalText)
                {
                    showIntervalText.text = Mathf.CeilToInt(remainSeconds) + "s";
                }
                yield return Timing.WaitForSeconds(1f);
                remainSeconds -= 1f;
            }

            if (hasIntervalText)
            {
                showIntervalText.gameObject.SetActive(false);
            }

            if (HideSendSmsSprite == null)
            {
                HideSendSmsSprite = Resources.Load<Sprite>("AccountSdkPrefabs/Btn_Send_enable");
            }

            // Only a supplied or successfully loaded sprite replaces the cooldown sprite;
            // otherwise the cooldown image stays while the button is re-enabled.
            if (HideSendSmsSprite != null)
            {
                // Change the Send code to normal.
                SendSMSCodeBtn.image.sprite = HideSendSmsSprite;
            }
            SendSMSCodeBtn.interactable = true;
        }

        /// <summary>
        /// Add the localize to text.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="term"></param>
        public static void AddLocalize(Text text, string term)
		{
			// Localization is left to the AddLocalizeAction subscriber; without one the Text keeps
			// whatever it already shows.
			AddLocalizeAction?.Invoke(text, term);
		}
    }

}
