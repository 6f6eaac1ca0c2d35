/*
 * Drives a feedback form: its open, submit, close and submitting-end events pause and resume the
 * game, load a screenshot thumbnail and attach compressed save data. It also listens to
 * GameManager frame, network and scene-loading reports and to two GameEvent errors. Each of these
 * auto-submits a titled report with roughly a 1-in-1000 chance, outside the editor, and only while
 * the feedback button is active. The user id text is filled on login and cleared on logout, and it
 * feeds report titles and hasId. The button's active state doubles as a guard: the form and
 * auto-reports hide it, and OnSubmittingEnd shows it again.
 */
using TEngine;
using UnityEngine;
using EasyFeedback;
using Sirenix.OdinInspector;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using UnityEngine.UI;
using Builtin.Common;
using Builtin.Interface;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class FeedbackFormController : MonoBehaviour
{
    public GameObject feedbackBtn;
    public GameObject form;
    public Text userId;
    public Image thumbnailImage;
    public Text versionIdText;
    public InputField inputField;
    /// <summary>
    /// True while the thumbnail is enlarged; ClickThumbnail flips it on each click.
    /// </summary>
    private bool thumbnailExtent;
    /// <summary>
    /// Yields text like "name(code)" from the builtin version name and the hotfix script version
    /// code.
    /// </summary>
    private string versionID => $"{Constants.builtinVersionName}({Constants.hotfixScriptVersionCode})";

    void Awake()
    {
        SdkEvents.LoginResultAction += LoginResult;
        SdkEvents.LogoutAction += LogoutResult;
        // The argument is ignored, so passing null just fills the uid and version text from
        // current SDK state, covering a login that happened before the subscription.
        LoginResult(null);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Without a GameManager instance no performance hooks are attached, and only the two
        // GameEvent errors can auto-submit.
        if (GameManager.Instance)
        {
            GameManager.Instance.OnLowFrameReport += LowFrameReport;
            GameManager.Instance.OnNetworkLoadingReport += NetworkReport;
            GameManager.Instance.OnSceneLoadingReport += LoadingReport;

            if (GameManager.Instance.SceneManager_CMP)
            {
                // Leaving camp or TD hides the button, which also blocks the auto-reports until
                // something reactivates it.
                GameManager.Instance.SceneManager_CMP.OnExitCamp += () =>
                {
                    feedbackBtn.SetActive(false);
                };
            }

            if (GameManager.Instance.SceneManager_TD)
            {
                GameManager.Instance.SceneManager_TD.OnExitTd += () =>
                {
                    feedbackBtn.SetActive(false);
                };
            }
        }

        GameEvent.AddEventListener(EventIds.event_hotfixVersionError, HotfixVersionErrorReport);
        GameEvent.AddEventListener(EventIds.event_LocalBroken, KVSaveErrorReport);

        thumbnailImage.GetComponentInChildren<Button>().onClick.AddListener(ClickThumbnail);
        // Needs a FeedbackForm component on the same GameObject.
        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        feedbackForm.OnFormOpened.AddListener(OnOpenForm);
        feedbackForm.OnFormSubmitted.AddListener(OnSubmited);
        feedbackForm.OnFormClosed.AddListener(OnCloseForm);
        feedbackForm.OnSubittingEnd.AddListener(OnSubmittingEnd);
    }

    void OnDestroy()
    {
        SdkEvents.LoginResultAction -= LoginResult;
        SdkEvents.LogoutAction -= LogoutResult;
        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        feedbackForm.OnFormOpened.RemoveListener(OnOpenForm);
        feedbackForm.OnFormSubmitted.RemoveListener(OnSubmited);
        feedbackForm.OnFormClosed.RemoveListener(OnCloseForm);
        feedbackForm.OnSubittingEnd.RemoveListener(OnSubmittingEnd);

        if (GameManager.Instance)
        {
            GameManager.Instance.OnLowFrameReport -= LowFrameReport;
            GameManager.Instance.OnNetworkLoadingReport -= NetworkReport;
            GameManager.Instance.OnSceneLoadingReport -= LoadingReport;
        }

        GameEvent.RemoveEventListener(EventIds.event_hotfixVersionError, HotfixVersionErrorReport);
        GameEvent.RemoveEventListener(EventIds.event_LocalBroken, KVSaveErrorReport);
    }

    /// <summary>
    /// The bool argument is unused; logout simply blanks the uid.
    /// </summary>
    void LogoutResult(bool b)
    {
        userId.text = string.Empty;
    }

    void LoginResult(IResult<AccountSuccessResult, Failure<AccountFailResult>> result)
    {
        // Every link is checked before PlayerId is read; if any is missing, the previous uid text
        // stays.
        if (SdkManager.service != null && SdkManager.accountSdk != null && SdkManager.accountSdk.GetUserInfo() != null)
        {
            userId.text = SdkManager.accountSdk.GetUserInfo().PlayerId.ToString();
        }
        versionIdText.text = string.IsNullOrEmpty(versionID) ? string.Empty : versionID;
    }

    /// <summary>
    /// Appends the uid only when both the uid and the input are non-empty; for example, "crash"
    /// with uid 42 becomes "crash&gt;&gt;&gt;BY 42". Each call appends again, and listeners are
    /// notified either way.
    /// </summary>
    public void AttachUidToTitle()
    {
        if (string.IsNullOrEmpty(userId.text))
        {
            return;
        }

        if (!string.IsNullOrEmpty(inputField.text))
        {
            inputField.text += ">>>BY " + userId.text;
        }
        inputField.onValueChanged?.Invoke(inputField.text);
    }

    void LowFrameReport()
    {
        // Random.value lies in [0,1], so only about 0.1% of calls pass. Requiring an active button
        // keeps a report from starting while the form is open or another auto-report is pending.
        if (!feedbackBtn.activeSelf || Random.value > 0.001f || Application.isEditor)
        {
            return;
        }

        // Hiding the button first makes later triggers return early until OnSubmittingEnd shows it
        // again.
        feedbackBtn.SetActive(false);

        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        feedbackForm.CurrentReport.Title = "Low frame by uid: " + userId.text;
        // Runs as a coroutine on this component, so destroying it stops the submission.
        StartCoroutine(feedbackForm.AutoSubmitAsync());
    }

    void NetworkReport(float loadingTime)
    {
        if (!feedbackBtn.activeSelf || Random.value > 0.001f || Application.isEditor)
        {
            return;
        }

        feedbackBtn.SetActive(false);

        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        // Rounds to one decimal place: 3.456 becomes 34.56, then 35, then 3.5.
        loadingTime = Mathf.Round(loadingTime * 10) / 10;
        feedbackForm.CurrentReport.Title = $"Net: {loadingTime} by uid: {userId.text}";
        StartCoroutine(feedbackForm.AutoSubmitAsync());
    }

    void LoadingReport(float loadingTime)
    {
        if (!feedbackBtn.activeSelf || Application.isEditor || Random.value > 0.001f)
        {
            return;
        }

        feedbackBtn.SetActive(false);

        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        loadingTime = Mathf.Round(loadingTime * 10) / 10;
        feedbackForm.CurrentReport.Title = $"Loading: {loadingTime} by uid: {userId.text}";
        StartCoroutine(feedbackForm.AutoSubmitAsync());
    }

    void HotfixVersionErrorReport()
    {
        if (!feedbackBtn.activeSelf || Application.isEditor || Random.value > 0.001f)
        {
            return;
        }

        feedbackBtn.SetActive(false);

        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        feedbackForm.CurrentReport.Title = "HotfixVersionError";
        StartCoroutine(feedbackForm.AutoSubmitAsync());
    }

    void KVSaveErrorReport()
    {
        if (!feedbackBtn.activeSelf || Application.isEditor || Random.value > 0.001f)
        {
            return;
        }

        feedbackBtn.SetActive(false);

        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        // The uid is prefixed here, unlike the other titles.
        feedbackForm.CurrentReport.Title = userId.text + ":KVSaveErrorReport";
        StartCoroutine(feedbackForm.AutoSubmitAsync());
    }

    // 表单开启时
    void OnOpenForm()
    {
        // Pauses the game while the form is open; OnCloseForm resumes it.
        GameManager.Instance?.GamePause();

        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        // A uid of empty or "0" counts as having no id.
        feedbackForm.hasId = !string.IsNullOrEmpty(userId.text) && userId.text!="0";
        // The screenshot must already exist at ScreenshotPath; otherwise only an error is logged
        // and the thumbnail keeps its old sprite.
        GetScreenShot(feedbackForm.ScreenshotPath);

        feedbackBtn.SetActive(false);
    }

    // 表单关闭时
    void OnCloseForm()
    {
        GameManager.Instance?.GameResume();
    }

    void OnSubmittingEnd()
    {
        feedbackBtn.SetActive(true);
    }

    public void OnSubmited()
    {
        FeedbackForm feedbackForm = GetComponent<FeedbackForm>();
        // The main save (null key) is read outside any try, so an exception here skips both
        // optional attachments below.
        byte[] bytes = SaveEx.LoadRawBytes(null);
        bytes = SaveEx.CompressBytes(bytes);
        feedbackForm.CurrentReport.AttachFile("SaveFile.es3.gz", bytes);

        // Each optional file has its own try, so one failing does not block the other.
        try
        {
            bytes = SaveEx.LoadRawBytes("ApiPlayerData");
            bytes = SaveEx.CompressBytes(bytes);
            feedbackForm.CurrentReport.AttachFile("ApiPlayerData.es3.gz", bytes);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }

        try
        {
            bytes = SaveEx.LoadRawBytes("RequestQueue");
            bytes = SaveEx.CompressBytes(bytes);
            feedbackForm.CurrentReport.AttachFile("RequestQueue.es3.gz", bytes);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    void GetScreenShot(string imagePath)
    {
        if (File.Exists(imagePath))
        {
            // 读取图片文件
            byte[] fileData = File.ReadAllBytes(imagePath);

            // 创建 Texture2D
            Texture2D texture = new Texture2D(2, 2);
            // LoadImage replaces the 2x2 placeholder size with the image's real dimensions.
            texture.LoadImage(fileData);

            // 创建 Sprite
            Rect rect = new Rect(0, 0, texture.width, texture.height);
            // Bottom-left pivot.
            Vector2 pivot = new Vector2(0f, 0f);
            Sprite sprite = Sprite.Create(texture, rect, pivot);

            // 将 Sprite 赋值给 UI Image 的 sprite 属性
            thumbnailImage.sprite = sprite;
        }
        else
        {
            Debug.LogError("Image file not found: " + imagePath);
        }
    }

    /// <summary>
    /// Toggles between scale 1 and 2, moving up 100 units when enlarging and back down when
    /// shrinking, so two clicks restore the original position.
    /// </summary>
    void ClickThumbnail()
    {
        if (thumbnailExtent)
        {
            thumbnailImage.rectTransform.localScale = Vector3.one;
            thumbnailImage.rectTransform.anchoredPosition += Vector2.down * 100;
            thumbnailExtent = false;
        }
        else
        {
            thumbnailImage.rectTransform.localScale = Vector3.one * 2;
            thumbnailImage.rectTransform.anchoredPosition += Vector2.up * 100;
            thumbnailExtent = true;
        }
    }
}
