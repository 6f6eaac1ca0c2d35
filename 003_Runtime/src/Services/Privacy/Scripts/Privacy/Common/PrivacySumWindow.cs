/*
 * Shows a summary window of agreements and records whether the player accepted them. Show copies
 * the asset JSON from PrivacyManager, stores the close callback, sizes the background against the
 * launcher window and calls InitWithData. InitWithData reads the title, subtitle and agreement
 * list from the value of the first JSON property and builds one card per agreement. The agree
 * button collects agreements not marked as authorised and compares their count with the total,
 * then either reports the summary state to PrivacyManager and closes or builds the cards again. A
 * card's check button fetches the first property's url and shows the page's og:description, or
 * else offers an external link.
 */
using BraroNia.Common.Utils;
using BraroNia.GFX.UnityExtension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Privacy
{
    public class PrivacySumWindow : MonoBehaviour
    {
        // 窗体背景
        public Image bg;
        // 所有协议背景
        public Image unitBg;
        // 所有协议按钮
        private Button unitBtn;
        // 关闭按钮
        private Button closeBtn;
        // 关闭窗体回调
        private Action closeCallback;
        // 关闭的图片资源
        public Image closeBtnImage;
        // 预制体路径
        private const string PREFAB_PATH = "Prefabs/PrivacySumWindow";
        // 单例
        private static PrivacySumWindow m_instance;
        // 预制体缓存
        private static GameObject prefabCache;
        /// <summary>
        /// Root JSON from PrivacyManager. The value of its first property supplies title, subTitle,
        /// url and agreements.
        /// </summary>
        private JObject assetJObject;
        private JToken agreementsList;
        /// <summary>
        /// HandleData fills it with every agreement entry, and HandleNeedAuth builds one card per
        /// entry.
        /// </summary>
        private List<JToken> isAuthorizedList = new();
        /// <summary>
        /// HandleNoAuth appends to it on each call, and this class never clears it.
        /// </summary>
        private List<JToken> noAuthorizedList = new();
        private Canvas m_Canvas;
        public static PrivacySumWindow Instance
        {
            get { return m_instance; }
        }

        void Awake()
        {
            // 初始化 Canvas
            m_Canvas = transform.GetComponent<Canvas>();
            prefabCache = null;
        }

        // 初始化UI
        void Start()
        {
            unitBtn = transform.Find("Root/ButtonAgree").GetComponent<Button>();
            unitBtn.onClick.AddListener(()=>
            {
                
                // 判断是否同意
                var noAuthorizedCount = noAuthorizedList.Count;
                // The count is read before HandleNoAuth runs, so it reflects earlier clicks only.
                // On the first click the list is empty and this all-agreed branch runs.
                if (noAuthorizedCount == 0)
                { // 都同意
                    GConsole.LogWarning("1   "+noAuthorizedCount);

                    PrivacyManager.Instance.UpdateSummaryAgreementState(true);
                    closeCallback?.Invoke();
                    closeCallback = null;
                    gameObject.SetActive(false);
                }
                else 
                { // 部分不同意
                    GConsole.LogWarning("2   "+noAuthorizedCount);
                    // If the unagreed count equals the total, false is reported and the window
                    // closes. Otherwise HandleNeedAuth instantiates a new set of cards, shifted
                    // down by the unagreed count.
                    HandleNoAuth();
                    if (noAuthorizedCount != isAuthorizedList.Count)
                    {
                        HandleNeedAuth();
                        GConsole.LogWarning("3   "+noAuthorizedCount);

                    }
                    else
                    {
                        GConsole.LogWarning("4   "+noAuthorizedCount);
                        PrivacyManager.Instance.UpdateSummaryAgreementState(false);
                        closeCallback?.Invoke();
                        closeCallback = null;
                        gameObject.SetActive(false);
                    }
                }
            });
            
            closeBtn = transform.Find("Root/ButtonClose").GetComponent<Button>();
            // Closing only hides the window. closeCallback is neither invoked nor cleared, and
            // PrivacyManager is not updated.
            closeBtn.onClick.AddListener(() => {
                gameObject.SetActive(false);
            });

            // Content is built here only when Show has already supplied assetJObject.
            if (assetJObject != null)
                InitWithData();
        }
        
        private void InitWithData()
        {
            HandleData();
            HandleNeedAuth();
        }

        private void HandleNoAuth()
        {
            if (agreementsList != null)
            {
                foreach(JToken item in agreementsList)
                {
                    GConsole.Log($"{item["isAuthorized"]}");
                    // A missing isAuthorized counts as unagreed. A present value is compared
                    // through ToString, so a JSON false renders as "False" and matches, while true
                    // does not.
                    if (item["isAuthorized"] == null ||(item["isAuthorized"] != null && item["isAuthorized"].ToString() == "False"))
                    {
                        noAuthorizedList.Add(item);
                    }
                }
            }
        }
        
        /// <summary>
        /// Callers cannot await an async void method, so every exception is caught here and turned
        /// into the link fallback. If the page loads but has no og:description line, nothing is
        /// shown.
        /// </summary>
        private async void OnItemClick(JToken config)
        {
            try
            {
                // The page url comes from the JSON root, not from the clicked card. The card's
                // config is used only in the fallback branches.
                var html =await GetHTMLString(assetJObject.First.First["url"].ToString());
                if (!String.IsNullOrEmpty(html))
                {
                    var strList = html.Split("\n".ToCharArray());
                    foreach (var str in strList)
                    {
                        if (str.StartsWith("<meta property=\"og:description\" content=\""))
                        {
                            // For a line of the form <meta property="og:description"
                            // content="Hello" />, the prefix is 41 characters and endIndex is 46,
                            // so the substring is 5 characters long: "Hello".
                            var endIndex = str.IndexOf("\" />");
                            var subStr = str.Substring("<meta property=\"og:description\" content=\"".Length,
                                endIndex - "<meta property=\"og:description\" content=\"".Length);
                            GeneratedMsgBox.MsgBoxController.Show(subStr,null, assetJObject["title"].ToString(),null,false);
                            return;
                        }

                    }
                }
                else
                {
                    // An empty page means the fetch failed, so the card's tips text is shown and
                    // its url opens on confirm.
                    string linkUrl = ProcessLink(config["url"].ToString());
                    GeneratedMsgBox.MsgBoxController.Show(config["tips"].ToString(),()=>{
                        Application.OpenURL(linkUrl);
                    },"链接前往外部网页展示协议",null,false);
                }
            }
            catch(Exception e)
            {
                Debug.LogError($"点击协议卡片出错警告：{e.Message}");
                string linkUrl = ProcessLink(config["url"].ToString());
                GeneratedMsgBox.MsgBoxController.Show(config["tips"].ToString(),()=>{
                    Application.OpenURL(linkUrl);
                },"链接前往外部网页展示协议",null,false);
            }

           
        }
        
        /// <summary>
        /// Returns the response body, or "" after any request error, non-success status or read
        /// error. The await in OnItemClick has no ConfigureAwait(false), so it resumes in its
        /// captured context.
        /// </summary>
        private async Task<string> GetHTMLString(string url)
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
            // Each "{url}" in the card's url is replaced with the first property's url.
            return linkStr.Replace("{url}", assetJObject.First.First["url"].ToString());
        }
        
        /// <summary>
        /// Each card is placed 64 units apart, offset by the unagreed count. With none unagreed,
        /// i=0 gives -50 and i=1 gives -64. With two unagreed, i=0 gives index 2 and -128.
        /// </summary>
        private void HandleNeedAuth()
        {
            if(isAuthorizedList.Count > 0)
            {
                for (int i = 0; i < isAuthorizedList.Count; i++)
                {
                    var subItem = isAuthorizedList[i];
                    var unitPre = Instantiate(unitBg, transform.Find("Root/Content/GrayBG"));
                    var sy = -50;
                    var index = i + ((noAuthorizedList.Count > 0) ? noAuthorizedList.Count : 0);
                    if (index > 0)
                        sy = -64 * index;
                    unitPre.rectTransform.anchoredPosition = new Vector2(0, sy);
                    unitPre.gameObject.SetActive(true);

                    var titleText = unitPre.transform.Find("TextTitle").GetComponent<Text>();


                    var contentText = unitPre.transform.Find("TextContent").GetComponent<Text>();
        
                    var checkBtn = unitPre.transform.Find("ImageBox/ImageSelected").GetComponent<Button>();

                
                    titleText.text = $"{subItem["name"]}";
                    contentText.text =$"{subItem["content"]}";

                    // The checkbox stays visible only when no unagreed entry has the same name as
                    // this card.
                    var jtoken = noAuthorizedList.Find(it => ((string)it["name"]).Equals((string)subItem["name"]));
                    checkBtn.gameObject.SetActive(jtoken == null);
                    // Each card is a new instance, so each listener is bound to its own subItem.
                    checkBtn.onClick.AddListener(() =>
                    {
                        OnItemClick(subItem);
                    });
                }
            }
        }
        
        /// <summary>
        /// Throws if the root JSON has no properties or the first value is not an object.
        /// </summary>
        private void HandleData()
        {
            // 第一个是 title 的内容数据
            JProperty first = assetJObject.First as JProperty;

            // 标题
            var titleText = transform.Find("Root/Title/TextTitle").GetComponent<Text>();
            titleText.text = (first.Value as JObject)["title"].ToString();

            var subText = transform.Find("Root/Title/TextSubTitle").GetComponent<Text>();
            subText.text = (first.Value as JObject)["subTitle"].ToString();

            // 协议信息
            agreementsList = (first.Value as JObject)["agreements"];
            // The list is cleared before it is refilled, so repeated calls do not duplicate cards.
            // noAuthorizedList is left untouched.
            isAuthorizedList.Clear();
            if (agreementsList != null)
                isAuthorizedList.AddRange(agreementsList);
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// 显示
        /// </summary>
        public void Show(Transform parent = null, int sortingOrder = 32767, Action cb = null)
        {
            gameObject.SetActive(true);
            // The JSON is copied on every Show, so each showing uses PrivacyManager's current
            // data.
            assetJObject = PrivacyManager.Instance.m_assetJObject;
            if (cb != null)
                closeCallback = cb;
            // 必须先加入 Parent，要不然会被 Layout
            if (parent != null)
                transform.SetParent(parent);
            
            if (bg == null)
            {
                bg = GetComponent<Image>();
            }

            StubLauncherWindow stubLauncherWindow = StubLauncherWindow.instance;
            if (stubLauncherWindow != null)
            {
                RectTransform rectTransform = (RectTransform)stubLauncherWindow.transform;
                // For a 1080x2400 screen, scale is about 2.22, so width is multiplied by about
                // 1.25 (capped at 1.34) and height by 1. For 1920x1080, scale is 0.5625, so width
                // is multiplied by 1 and height by 0.864.
                var scale = (float)Screen.height / (float)Screen.width;
                ((RectTransform)bg.transform).sizeDelta = new Vector2(rectTransform.sizeDelta.x * (scale > 1.78 ? Mathf.Min(scale/1.78f, 1.34f) : 1),
                    rectTransform.sizeDelta.y * (scale <= 1.4 ? 0.864f : (scale<1.78 ? 0.965f : 1)));
                ((RectTransform)bg.transform).anchoredPosition = rectTransform.anchoredPosition;
            }
                
            SetupCanvasCamera();
            
            InitWithData();
        }
        
        private void SetupCanvasCamera()
        {
            // On widescreen the canvas renders through the main camera. Otherwise its camera is
            // left unchanged.
            var widescreen = ScreenWH.IsWidescreen();
            if (widescreen)
            {
                GetComponent<Canvas>().worldCamera = Camera.main;
            }
        }
    }
}
