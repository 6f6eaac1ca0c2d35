/*
 * Controls a dialog prefab with a title, a content text and agree and cancel buttons. ShowDialog
 * instantiates the prefab under a parent, fills in the content and stores the callbacks; the Set*
 * methods return the dialog so calls can be chained. A button click runs its callback, logs any
 * exception it throws, then destroys the dialog immediately, so the dialog closes even when the
 * callback fails.
 */
using BraroNia.Services.Accounts.Utils;
using System;
using BraroNia.Common.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Utils.UI
{
    public class UIWindowDialog : MonoBehaviour
    {
		public Image			titleImage;
        public Text				titleText;
        public Text				contentText;

        public Action			onConfirm;
        public Action			onCancel;

        public Button AgreeBtn;
        public Button DisAgreeBtn;
        
        public Image Background;
        public Sprite ErrSprite;
        public Sprite NormalSprite;

        void Awake()
        {
            AgreeBtn.onClick.AddListener(OnClickConfirm);
            DisAgreeBtn.onClick.AddListener(OnClickCancel);
        }

        void OnClickConfirm()
        {
            try
            {
                onConfirm?.Invoke();
            }
            catch (Exception e)
            {
                Debuger.LogException(e);
            }

            GameObject.DestroyImmediate(gameObject);
        }

        void OnClickCancel()
        {
            try
            {
                onCancel?.Invoke();

            }
            catch (Exception e)
            {
                Debuger.LogException(e);
            }

            GameObject.DestroyImmediate(gameObject);
        }

		public UIWindowDialog SetTitleImage(Sprite sprite, bool imageActive)
		{
			// The object is toggled only when activeInHierarchy differs from the request, and that
			// value also reflects inactive parents.
			if (titleImage && titleImage.gameObject.activeInHierarchy != imageActive)
				titleImage.gameObject.SetActive(imageActive);

			if (titleImage && titleImage.sprite != sprite)
				titleImage.sprite = sprite;
			return this;
		}

		public UIWindowDialog SetBackground(Sprite sprite)
        {
            if(Background != null)
            {
                Background.sprite = sprite;
            }
            return this;
        }

		public UIWindowDialog SetTitleActive(bool imageActive)
		{
			if (titleImage && titleImage.gameObject.activeInHierarchy != imageActive)
				titleImage.gameObject.SetActive(imageActive);
			return this;
		}

		public UIWindowDialog SetTitleText(string text, float lineSpace = 1)
		{
			if (titleText && text != titleText.text)
			{
                titleText.text = text.PassTerm();
			}
			return this;
		}

		public UIWindowDialog SetContentText(string text, float lineSpace = 1)
		{
			if (contentText != null)
			{
                // With more than three non-empty lines, the result is PassLn of the whole text, a
                // newline, then the first three lines with ... after the third. Five lines a to e
                // give PassLn(text) + "\na\nb\nc...". Texts with three lines or fewer show
                // PassLn(text) alone.
                if (text.Contains(Environment.NewLine))
                {
                    //取前三行，剩余多少行用...
                    string[] textContent = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    int contentLineCnt = textContent.Length;

                    string errDesc = LocalizeManager.PassLn(text);

                    string parsedText = errDesc;
                    if (contentLineCnt > 3)
					{
						parsedText = parsedText + '\n';
						for (int i = 0; i < 2; i++)
						{
							parsedText += textContent[i] + "\n";
						}
						parsedText += (textContent[2] + "...");
					}

					contentText.text = parsedText;
                }
                else
                {
                    contentText.text = text.PassTerm();
                }
				contentText.lineSpacing = lineSpace;
			}
			return this;
		}

		public UIWindowDialog SetContentAnchor(TextAnchor anchor)
		{
			if (contentText)
				contentText.alignment = anchor;
			return this;
		}

        public UIWindowDialog SetBgWidth(float width = 800)
        {
            var size = Background.transform.GetComponent<RectTransform>().sizeDelta;
            // Only ever widens: with a current width of 600 and the default of 800 the background
            // becomes 800, while a width of 900 stays 900. Background must be assigned.
            if (size.x < width)
            {
                size.x = width;
                Background.transform.GetComponent<RectTransform>().sizeDelta = size;
            }
            return this;
        }

		public static UIWindowDialog ShowDialog(Transform parent, string title, string content, Action onConfirm, Action onCancel, CommonUiUtil.DialogOption hideConfirmOrCancel = CommonUiUtil.DialogOption.Both)
        {
            // Passing false for worldPositionStays keeps the prefab's local layout under the
            // parent.
            var gameObject = GameObject.Instantiate(Resources.Load<GameObject>("AccountSdkPrefabs/UIWindowDialog"), parent, false);
            gameObject.name = "UIWindowDialog";
            var window = gameObject.GetComponent<UIWindowDialog>();
            return window.SetContentText(content).Apply((x) => {
				x.onConfirm = onConfirm;
				x.onCancel = onCancel;
                // Each button is hidden only by its own option. Both, the default, keeps both
                // buttons; HideConfirm hides the agree button and HideCancel hides the disagree
                // button.
                x.AgreeBtn.gameObject.SetActive(hideConfirmOrCancel != CommonUiUtil.DialogOption.HideConfirm);
                x.DisAgreeBtn.gameObject.SetActive(hideConfirmOrCancel != CommonUiUtil.DialogOption.HideCancel);
			});
        }
    }
}
