/*
 * Shows a scrollable cloud-save explanation with an exit button. InitView enlarges the detail text
 * to size 30 for Chinese, and ShowView scrolls back to the top.
 */
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class CloudSaveInfoView : BaseUIView
    {
        public Button ExitBtn;
        public Button CloudSaveInfoBtn;
        public Text DetailText;
        public ScrollRect scrollRect;
        public static string CloudSaveWebUrl = "https://cloudsave.example/";


        public override void InitView()
        {
            ExitBtn.onClick.AddListener(ClickExitBtn);
            CloudSaveInfoBtn.onClick.AddListener(ClickCloudSaveInfoBtn);
            SolveCnText();
        }

        void SolveCnText()
        {
            if (CommonUtils.IsLanguageCN())
            {
                DetailText.fontSize = 30;
            }
        }

        public override void ShowView(params object[] objects)
        {
            base.ShowView();
            // In Unity's ScrollRect a vertical normalized position of 1 is the top, so each show
            // starts at the first line.
            scrollRect.verticalNormalizedPosition = 1;
            T3Logo.SetNativeSize();
        }

        public void OnDestroy()
        {
            // Releases the images loaded under this view's lock key when the object is destroyed.
            ResourcesLoader.ReleaseImagesByLock(ResourcesLoader.CloudSaveInfoView);
        }
        void ClickExitBtn()
        {
            HideView();
        }

        void ClickCloudSaveInfoBtn()
        {
        }
    }
}
