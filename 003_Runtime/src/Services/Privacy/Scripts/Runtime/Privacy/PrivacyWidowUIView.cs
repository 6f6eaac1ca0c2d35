using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Privacy
{
    internal class PrivacyPopWindow : MonoBehaviour
    {
        private Button m_buttonRefuse;
        private Button m_buttonAgree;
        private Button m_buttonCancel;
        private Button m_buttonReset;
        private const string PREFAB_PATH = "Prefabs/PrivacyPopWindow";
        private static GameObject prefabCache;
        private JToken modalConfigJObject;
        private JObject assetJObject;
        private Action closeCb;
        private static PrivacyPopWindow m_instance;

        private Canvas m_Canvas;
        public static PrivacyPopWindow Instance
        {
            get { return m_instance; }
        }

        void Awake()
        {
            // 初始化 Canvas
            m_Canvas = transform.GetComponent<Canvas>();
            prefabCache = null;
        }

        void OnEnable()
        {
            m_Canvas.worldCamera = Camera.main;
        }

        void OnDisable()
        {
        }

        public async Task<string> GetHTMLString(string url)
        {
            try
            {
                // 创建 HTTP 客户端
                using var httpClient = new HttpClient();

                // 发送 GET 请求并获取数据
                using HttpResponseMessage response = await httpClient.GetAsync(url).ConfigureAwait(false);
                // 确保响应成功
                response.EnsureSuccessStatusCode();

                // 读取响应内容并转为字符串
                return await response.Content.ReadAsStringAsync();
            }
            catch(Exception e)
            {
                Debug.LogError($"展示指定区域的出错警告：{e.Message}");
            }

            return "";
        }

        private string ProcessLink(string linkStr)
        {
            return linkStr.Replace("{url}", assetJObject.First.First["url"].ToString());
        }

        private void OnResetClick()
        {
            if (modalConfigJObject != null)
            {
                AskWindow.ShowAskWindow("提示", "是否确定重置协议数据？", () =>
                {
                    PrivacyManager.Instance.RequestReset();
                });
            }
        }

        private void OnCancelClick()
        {
            gameObject.SetActive(false);
            transform.SetParent(null);
        }

        protected void Start()
        {
            m_buttonRefuse = transform.Find("Root/ButtonRefuse").GetComponent<Button>();
#if UNITY_ANDROID
            var lan = PrivacyNativeBridge.Instance.GetLocaleIdentifier();
            m_buttonRefuse.onClick.AddListener(OnRefuseBtnClick);
            m_buttonAgree = transform.Find("Root/ButtonAgree").GetComponent<Button>();
            m_buttonAgree.onClick.AddListener(OnAgreeBtnClick);
            m_buttonCancel = transform.Find("Root/TopBar/ButtonCancel").GetComponent<Button>();
            m_buttonCancel.onClick.AddListener(OnCancelClick);
            m_buttonReset = transform.Find("Root/TopBar/ButtonReset").GetComponent<Button>();
            m_buttonReset.onClick.AddListener(OnResetClick);
#endif
            if (modalConfigJObject != null)
            {
                InitViewWithData();
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void Show(Transform parent = null, int sortingOrder = 32767, Action cb = null)
        {
            modalConfigJObject = PrivacyManager.Instance.m_modalConfigJObject;
            assetJObject = PrivacyManager.Instance.m_assetJObject;
            gameObject.SetActive(true);
            if (cb != null)
                closeCb = cb;
            // 必须先加入 Parent，要不然会被 Layout
            if (parent != null)
                transform.SetParent(parent);
        }

        private void OnRefuseBtnClick()
        {
            m_buttonRefuse.onClick?.RemoveAllListeners();

            PrivacyManager.Instance.OnConfirmationWindowClose();

            if (closeCb != null)
                closeCb();
            closeCb = null;
                
            gameObject.SetActive(false);
        }

        private void OnAgreeBtnClick()
        {
            m_buttonAgree.onClick?.RemoveAllListeners();
            PrivacyManager.Instance.OnConfirmationWindowClose();
            gameObject.SetActive(false);
        }
        
        private void InitViewWithData()
        {
            var content = transform.Find("Root/TextBG/TextTitle/Text").GetComponent<Text>();
#if UNITY_ANDROID
            var textMeshProUGUI = transform.Find("Root/TextContent").GetComponent<TextMeshProUGUI>();
            content.color = Color.black;
#else
            content.text = ParseTextToHyperLinkText(content.text);
            var textMeshProUGUI = transform.Find("Root/TextContent_PC").GetComponent<TextMeshProUGUI>();
#endif
            textMeshProUGUI.text = ParseTextToHyperLinkTextOld(modalConfigJObject["Message"].ToString());
            
        }

        private string ParseTextToHyperLinkText(string src)
        {
            var startTagIndex = src.IndexOf("<a>", StringComparison.Ordinal);
            var endTagIndex = src.IndexOf("</a>", StringComparison.Ordinal);
            if (startTagIndex < 0 || endTagIndex < 0)
                return src;
            var linkStr = ProcessLink(src.Substring(startTagIndex+"<a>".Length, endTagIndex - "<a>".Length - startTagIndex));
            var newStr = $"{src.Substring(0, startTagIndex)}{linkStr}{src.Substring(endTagIndex + "</a>".Length)}";

            return newStr;
        }
        
        
        private string ParseTextToHyperLinkTextOld(string src)
        {
            var startTagIndex = src.IndexOf("<color=#");
            var endTagIndex = src.IndexOf("</a>", StringComparison.Ordinal);
            if (startTagIndex < 0 || endTagIndex < 0)
                return src;
            void CheckTrimString(int trimStart, int trimEnd)
            {
                if (src.Length < trimEnd && endTagIndex < trimEnd)
                    return;
                var startColorTag = src.IndexOf("\">");
                var linkStr = src.Substring(startColorTag+2, endTagIndex - "</a>".Length - startColorTag-2);
                var newStr = $"{src.Substring(0, startTagIndex)}{linkStr}{src.Substring(src.IndexOf('>', trimEnd - 1) + 1)}";
                src = newStr;
            }

            CheckTrimString(startTagIndex, endTagIndex + 3);
            CheckTrimString(src.IndexOf("<color=#", endTagIndex), src.IndexOf("</a>>", endTagIndex + 6) + 4);
            return src;
        }
        
    }
}
