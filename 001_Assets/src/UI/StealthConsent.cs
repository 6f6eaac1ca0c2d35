/*
 * Privacy-agreement bar with a consent toggle and hyperlinked text. Awake reads whether the distro
 * config shows the privacy policy; when it does not, ReFreshView hides the bar and HasSelected
 * reports consent as given. The toggle state is persisted in PlayerPrefs as the string True or
 * False. A successful login marks it selected and hides the bar, while logout clears it and shows
 * the bar again. Link targets come from the agreements JSON, and clicking one opens it in a
 * portrait webview.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Privacy;
using BraroNia.Webview;
using CoreKit.Config;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StealthConsent : MonoBehaviour
{
    public BraroNiaHyperlinkText ContentText;
    public Toggle Toggle;

    private const string AgreementToggleKey = "AgreementToggle";
    /// <summary>
    /// Used when no agreement JSON is available; its links point to default, which
    /// OnHyperlinkTextInfo refuses to open.
    /// </summary>
    private const string FallbackText =
        "我已详细阅读并同意<a href=default>《隐私政策》</a>、<a href=default>《用户协议》</a>、<a href=default>《儿童隐私保护指引》</a>";

    private bool _selectToggle = false;

    private static StealthConsent m_instance;

    /// <summary>
    /// Lazily instantiates the StealthConsent prefab from Resources and deactivates it. Awake also
    /// assigns m_instance, so the instance that woke last is the one returned.
    /// </summary>
    public static StealthConsent Instance
    {
        get
        {
            if (m_instance == null)
            {
                // 加载Prefab实例化一个新的StealthConsent对象
                var prefab = Resources.Load<GameObject>("StealthConsent");
                m_instance = GameObject.Instantiate(prefab).GetComponent<StealthConsent>();
                m_instance.gameObject.SetActive(false);
            }

            return m_instance;
        }
    }

    private bool isEnable = false;

    void Awake()
    {
        m_instance = this;
        DontDestroyOnLoad(gameObject);
        if (CoreKit.Config.SdkConfigManager.gameConfig.Distro.AdditionalRules.ShowPrivacyPolicy == false)
        {
            isEnable = false;
        }
        else
        {
            isEnable = true;
        }
        
        // bool.ToString writes True or False, so only a stored True counts as consent, and a
        // missing key reads as not selected.
        _selectToggle = PlayerPrefs.GetString(AgreementToggleKey, "") == "True";
    }

    void Start()
    {
        BraroNia.Services.Accounts.Sdk.SdkEvents.LogoutAction += SdkEventsOnLogoutAction;
        BraroNia.Services.Accounts.Sdk.SdkEvents.LoginResultAction += SdkEventsOnLoginResultAction;
        Toggle.onValueChanged.AddListener((b) =>
        {
            this._selectToggle = b;
            PlayerPrefs.SetString(AgreementToggleKey, b.ToString());
        });
        // Removing first keeps a single registration of the link handler.
        ContentText.onHrefClick.RemoveListener(OnHyperlinkTextInfo);
        ContentText.onHrefClick.AddListener(OnHyperlinkTextInfo);
        ReFreshView();
    }

    void OnDestroy()
    {
        BraroNia.Services.Accounts.Sdk.SdkEvents.LogoutAction -= SdkEventsOnLogoutAction;
        BraroNia.Services.Accounts.Sdk.SdkEvents.LoginResultAction -= SdkEventsOnLoginResultAction;
    }

    private void SdkEventsOnLoginResultAction(BraroNia.Services.Core.IResult<BraroNia.Services.Accounts.Sdk.AccountSuccessResult, BraroNia.Services.Core.Failure<BraroNia.Services.Accounts.Sdk.AccountFailResult>> loginResult)
    {
        // Success sets the flag but does not write PlayerPrefs or the Toggle; ReFreshView later
        // copies the flag onto the Toggle.
        if (loginResult.IsOk())
        {
            _selectToggle = true;
            HideView();
        }
    }

    public void HideView()
    {
        gameObject.SetActive(false);
    }

    public void ShowView(Transform parentTransform)
    {
        transform.SetParent(parentTransform, false);
        gameObject.SetActive(true);
        ReFreshView();
    }

    private void SdkEventsOnLogoutAction(bool obj)
    {
        _selectToggle = false;
        Toggle.isOn = false;
        PlayerPrefs.SetString(AgreementToggleKey, false.ToString());
        Debug.Log("LogOut To Do ResetToggle");
        gameObject.SetActive(true);
    }

    private async void OnHyperlinkTextInfo(BraroNiaHyperlinkText.HyperlinkInfo hyperlinkInfo)
    {
        // Placeholder links, empty or default as in FallbackText, are logged and ignored.
        if (string.IsNullOrEmpty(hyperlinkInfo.linkUrl) || hyperlinkInfo.linkUrl.Equals("default"))
        {
            Debug.LogError("Error，Privacy Policy Url is null or empty");
            return;
        }

        var url = ProcessLink(hyperlinkInfo.linkUrl);
        PrivacyViewManager.Instance.GetWebviewClient().ShowOrCreateWebview(url, new OverrideWebviewSetting
        {
            OpenPdns = SdkConfigManager.gameConfig.Distro.BuildConfig.usePDns,
            WebviewOrientation = WebviewOrientation.Portrait,
        });

        Debug.Log("android url" + url);
    }

    public async Task<string> GetHTMLString(string url)
    {
        HttpResponseMessage response;
        try
        {
            // After ConfigureAwait(false) the rest of the method may resume off the Unity main
            // thread, and it touches no Unity objects from there. Any status other than 200 OK, or
            // any exception, yields null.
            response = await PrivacyViewManager.Instance.agreementClient._httpClient.GetAsync(url).ConfigureAwait(false);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string result = await response.Content.ReadAsStringAsync();
                return result;
            }

            return null;
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    private string ProcessLink(string linkStr)
    {
        if (string.IsNullOrEmpty(linkStr))
        {
            Debug.LogError("错误，链接为空");
            return linkStr;
        }

        // Strips every double quote from the link before it is opened.
        return linkStr.Replace("\"", "");
    }

    private void ReFreshData()
    {
        var assetJObject = PrivacyViewManager.Instance.GetAssetJObject();
        Debug.Log("JsonData：" + assetJObject);
        (ContentText as Text).text = ParseTextToHyperLinkText(
            "我已详细阅读并同意《隐私政策》、《用户协议》、《儿童隐私保护指引》",
            assetJObject
        );
        // Marks the text's vertices dirty so it is redrawn with the new links.
        ContentText.SetVerticesDirty();
    }

    /// <summary>
    /// Wraps each agreement name found in src in an anchor to its url, so the name 《用户协议》 with url
    /// u becomes that name inside an a tag whose href is u. Names absent from src change nothing,
    /// and null JSON returns FallbackText instead.
    /// </summary>
    private string ParseTextToHyperLinkText(string src, JToken assetJObject)
    {
        string result = src;
        if (assetJObject == null)
        {
            Debug.LogError("GetJsonData Fail Use Default Text");
            return FallbackText;
        }

        var agreementsJArray = assetJObject["agreements"].ToList();
        foreach (var protocolItemObj in agreementsJArray)
        {
            string ReplaceStr = $"<a href=\"{protocolItemObj["url"]}\">{protocolItemObj["name"].ToString()}</a>";
            result = result.Replace(protocolItemObj["name"].ToString(), ReplaceStr);
        }

        return result;
    }

    public void ReFreshView()
    {
        if (!isEnable)
        {
            Debug.Log("[中台] 当前渠道已经关闭隐私，隐私Toggle条已隐藏");
            HideView();
            return;
        }

        ReFreshData();
        // Setting isOn fires the Toggle's listener when the value changes, which writes the same
        // value back to PlayerPrefs.
        Toggle.isOn = _selectToggle;
    }

    /// <summary>
    /// Returns true whenever the bar is disabled for this distro, regardless of the toggle.
    /// </summary>
    public bool HasSelected()
    {
        if (!isEnable)
        {
            Debug.Log("[中台] 当前渠道已经关闭隐私，隐私Toggle条已隐藏");
            return true;
        }
        return _selectToggle;
    }
}
