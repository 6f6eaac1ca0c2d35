/*
 * Drives a confirm dialog whose agree button can stay locked behind a countdown. ShowDelayConfirm
 * fills the texts, wraps the agree and disagree callbacks so the dialog also hides itself, and
 * stores the delay and labels in the public fields. OnEnable reads those fields, writes the
 * countdown label and starts ReadTimeReducing, which ticks once per second and unlocks the button
 * at zero. OnDisable stops the tick, so every re-enable restarts the count from DelayTime.
 */
using System;
using System.Collections;
using BraroNia.Common.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BraroNia.Services.Accounts.Utils.UI
{
    /// <summary>
    /// Shows Delay Confirm UI
    /// </summary>
    public class DelayConfirm : MonoBehaviour
    {
        public bool NeedDealyTime;
        public int DelayTime;
        public string DefaultAgreeBtnString;
        public string DefaultDisAgreeBtnString;
        public Text ContentText;
        public Text ConfirmText;
        public Button AgreeButton;
        public Button DisagreeButton;
        public UnityEvent afterAgreeClick;
        public UnityEvent afterDisagreeClick;

        private int _checkTime;
        private Coroutine coroutine;
        /// <summary>
        /// Holds the runtime listeners added by the last ShowDelayConfirm call, so the next call
        /// can remove them.
        /// </summary>
        private UnityAction _agreeListener;
        private UnityAction _disagreeListener;

        void Start()
        { }

        void OnEnable()
        {
            ConfirmText.text = DefaultAgreeBtnString;
            if (NeedDealyTime)
            {
                var passText = DefaultAgreeBtnString + " {0}s";
                // With an agree text of OK and DelayTime 5, PassTerm receives "OK {0}s" and its
                // result is formatted with 5 before RebuildArgs.
                var contentText = string.Format(passText.PassTerm(), DelayTime);
                ConfirmText.text = LocalizeManager.RebuildArgs(contentText, DelayTime);
                _checkTime = DelayTime;
                AgreeButton.interactable = false;
                UpdateTimeText();
            }
            // The countdown starts even when NeedDealyTime is off; it then only decrements
            // _checkTime and leaves the label and the button alone.
            coroutine = StartCoroutine(ReadTimeReducing());
        }

        void OnDisable()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }

        public void OnClickAgree()
        {
            // The UnityEvent runs both Inspector listeners and the wrapped callback from
            // ShowDelayConfirm. That callback already hides the object, so hiding it again here
            // changes nothing.
            afterAgreeClick?.Invoke();
            this.gameObject.SetActive(false);
        }

        public void OnClickDisagree()
        {
            afterDisagreeClick?.Invoke();
            this.gameObject.SetActive(false);
        }

        IEnumerator ReadTimeReducing()
        {
            while (true)
            {
                // A countdown of zero or less ends at once, without touching the label or the
                // button.
                if (_checkTime <= 0)
                {
                    yield break;
                }

                // With DelayTime 3 the label reads 3s on enable, 2s after one second and 1s after
                // two. After three seconds it returns to the plain agree text and the button
                // unlocks.
                yield return new WaitForSeconds(1);
                _checkTime--;
                if (_checkTime == 0)
                {
                    if (NeedDealyTime)
                    {
                        ConfirmText.text = DefaultAgreeBtnString;
                        AgreeButton.interactable = true;
                    }
                    yield break;
                }

                if (this.gameObject.activeSelf)
                {
                    UpdateTimeText();
                }
            }
        }

        private void UpdateTimeText()
        {
            if (NeedDealyTime)
            {
                var passText = DefaultAgreeBtnString + " {0}s";
                var contentText = string.Format(passText.PassTerm(), _checkTime);
                ConfirmText.text = LocalizeManager.RebuildArgs(contentText, _checkTime);
            }
        }

        public void ShowDelayConfirm(string desc, string confirmContent, Action agreeAction, Action disagreeAction,
            int delaySeconds, string agreeBtnString, string disagreeBtnString)
        {
            //Set Default parameter
            if (string.IsNullOrEmpty(agreeBtnString))
            {
                agreeBtnString = DefaultAgreeBtnString;
            }

            if (string.IsNullOrEmpty(disagreeBtnString))
            {
                disagreeBtnString = DefaultDisAgreeBtnString;
            }

            if (ContentText != null)
            {
                ContentText.text = desc.PassTerm();
            }

            Action disagreeAct = null;
            Action agreeAct = null;

            // Set the agree Action;
            if (agreeAction == null)
            {
                agreeAct = () => { gameObject.SetActive(false); };
            }
            else
            {
                agreeAct = () =>
                {
                    agreeAction();
                    gameObject.SetActive(false);
                };
            }

            //Set the disAgree Action;
            if (disagreeAction == null)
            {
                disagreeAct = () => { gameObject.SetActive(false); };
            }
            else
            {
                disagreeAct = () =>
                {
                    disagreeAction();
                    gameObject.SetActive(false);
                };
            }

            if (string.IsNullOrEmpty(confirmContent) == true)
            {
                confirmContent = string.Empty;
                // With no confirmContent the dialog offers only the agree button.
                UnityEx.SetActive(DisagreeButton, false);
            }
            else
            {
                UnityEx.SetActive(DisagreeButton, true);
            }
            // Removing the previous pair first stops repeated calls from stacking callbacks, so
            // one click runs only the latest agree or disagree action.
            if (_agreeListener != null) afterAgreeClick.RemoveListener(_agreeListener);
            if (_disagreeListener != null) afterDisagreeClick.RemoveListener(_disagreeListener);
            _agreeListener = () => agreeAct();
            _disagreeListener = () => disagreeAct();
            afterAgreeClick.AddListener(_agreeListener);
            afterDisagreeClick.AddListener(_disagreeListener);

            // The next OnEnable counts from DelayTime. Setting _checkTime as well shortens or
            // extends a countdown that is already running.
            DelayTime = delaySeconds;
            _checkTime = delaySeconds;

            // Storing the labels as the defaults makes OnEnable and UpdateTimeText build the
            // countdown text from them.
            DefaultAgreeBtnString = agreeBtnString;
            DefaultDisAgreeBtnString = disagreeBtnString;

            if (agreeBtnString != String.Empty)
            {
                var localizeString = LocalizeManager.PassTerm(agreeBtnString);
                var localizeArg = LocalizeManager.RebuildArgs(localizeString, agreeBtnString);
                // If the object is enabled after this call with NeedDealyTime set, OnEnable
                // replaces this label with the countdown form.
                ConfirmText.text = localizeArg;
            }

            if (disagreeBtnString != String.Empty)
            {
                var localizeString = LocalizeManager.PassTerm(disagreeBtnString);
                var localizeArg = LocalizeManager.RebuildArgs(localizeString, disagreeBtnString);
                // The disagree button needs a child named Text that carries a Text component;
                // otherwise this lookup throws NullReferenceException.
                Text DisAgreeBtnText = DisagreeButton.transform.Find("Text").GetComponent<Text>();
                DisAgreeBtnText.text = localizeArg;
            }
        }
    }
}
