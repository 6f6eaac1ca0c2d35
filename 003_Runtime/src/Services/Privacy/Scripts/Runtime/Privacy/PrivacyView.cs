/*
 * Shows the privacy agreement and records the player's consent. PrivacyView moves the shared
 * static State from the pop window (StartShow) to the agreement page (ShowPrivacy). PrivacyManager
 * loads the agreement JSON and stores the agreed version and the summary flag in PlayerPrefs.
 * Because OnConfirmationWindowClose saves PrivacyView.DisplayResult.Version, DisplayResult has to
 * be filled before the confirmation window closes. The rest are helpers the views rely on: a
 * message box built from a prefab, an MD4-based header check value, the AssetKit settings table,
 * and a web view client that hands addresses to the system.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BraroNia.Privacy
{
    /// <summary>
    /// Kept in the static PrivacyView.State: StartShow sets VALIDITY or FINISH, ShowPrivacy and
    /// RequestReset set NONE, and OnConfirmationWindowClose sets FINISH.
    /// </summary>
    public enum PrivacyState
    {
        PRIVACY_NONE,
        PRIVACY_START,
        PRIVACY_VALIDITY,
        PRIVACY_FINISH
    }

    public enum PrivacyErrorKind
    {
        None,
        ArgumentError,
        NoNetwork,
        FetchStreamFail
    }

    public static class ApiErrorCode
    {
        public const string CONNECTIVITY_CHECK_FAILED = "CONNECTIVITY_CHECK_FAILED";
        public const string REQUEST_ERROR = "REQUEST_ERROR";
        public const string AGREEMENT_DISAGREE = "AGREEMENT_DISAGREE";
    }

    public static class CommonSettingKeys
    {
        public const string PDNS_HOST = "Misc.Pdns.host";
    }

    public static class GameVersion
    {
        public const string PRIVACY_URL = "Misc.Privacy.url";
        public const string PRIVACY_URL_EN = "Misc.Privacy.url_en";
    }

    public static class UserLanguage
    {
        public const string PRIVACY_TEXT = "Misc.Privacy.text";
    }

    /// <summary>
    /// 当前要展示的协议(地址与版本)
    /// </summary>
    public class PrivacyDisplayResult
    {
        public string Protocol;
        /// <summary>
        /// Stored by OnConfirmationWindowClose as the agreed version, cast to int for PlayerPrefs.
        /// </summary>
        public uint Version;

        public override string ToString() => $"{{Protocol={Protocol}, Version={Version}}}";
    }

    /// <summary>
    /// 隐私弹窗的显示：状态机与弹窗(首次弹窗/协议页面)
    /// </summary>
    public class PrivacyView : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by every PrivacyView and by PrivacyManager, so any instance's calls
        /// change the state all others see.
        /// </summary>
        public static PrivacyState State;

        public static PrivacyDisplayResult DisplayResult = new PrivacyDisplayResult();

        /// <summary>
        /// Passed both to the pop window's Canvas and to its Show call; SetOrderLayer must run
        /// before StartShow to take effect.
        /// </summary>
        int sortingOrder = 0x7fff;

        public void SetOrderLayer(int order)
        {
            sortingOrder = order;
        }

        /// <summary>
        /// 弹出首次协议弹窗，关闭后回调
        /// </summary>
        public void StartShow(Action cb)
        {
            // A missing pop window prefab counts as already finished: the callback runs at once
            // instead of waiting for a window that cannot open.
            var window = PrivacyManager.Instance.OpenPopWindow(sortingOrder);
            if (window == null)
            {
                State = PrivacyState.PRIVACY_FINISH;
                cb?.Invoke();
                return;
            }
            window.Show(null, sortingOrder, cb);
            // VALIDITY is set after Show returns, so if the window invokes cb synchronously from
            // Show, the state still ends as VALIDITY.
            State = PrivacyState.PRIVACY_VALIDITY;
        }

        /// <summary>
        /// 打开协议页面(协议地址)
        /// </summary>
        public void ShowPrivacy(string url)
        {
            // An empty url falls back to the protocol address in DisplayResult; if both are empty
            // no page opens, but the state still resets to NONE.
            var target = string.IsNullOrEmpty(url) ? DisplayResult.Protocol : url;
            if (!string.IsNullOrEmpty(target))
            {
                // Uses the web view client the view manager holds, or a new WebViewClient when it
                // has none.
                var client = PrivacyViewManager.Instance.GetWebviewClient() ?? new BraroNia.Webview.WebViewClient();
                client.ShowOrCreateWebview(target, new BraroNia.Webview.OverrideWebviewSetting());
            }
            State = PrivacyState.PRIVACY_NONE;
        }
    }

    /// <summary>
    /// 协议数据与同意状态(汇总窗口/确认弹窗的数据来源)
    /// </summary>
    public class PrivacyManager
    {
        const string SummaryStateKey = "Privacy.PrivacyManager.SummaryAgreed";
        const string PopWindowPath = "Prefabs/PrivacyPopWindow";

        static PrivacyManager instance;

        /// <summary>
        /// Created lazily on first access; the constructor's Reload then reads the asset JSON once,
        /// and later only RequestReset reloads it.
        /// </summary>
        public static PrivacyManager Instance => instance ??= new PrivacyManager();

        public JObject m_assetJObject;
        /// <summary>
        /// Null when no asset JSON was loaded or when it has no "modalConfig" entry; readers must
        /// check for null.
        /// </summary>
        public JToken m_modalConfigJObject;

        PrivacyManager()
        {
            Reload();
        }

        void Reload()
        {
            m_assetJObject = PrivacyViewManager.Instance != null ? PrivacyViewManager.Instance.GetAssetJObject() : null;
            m_modalConfigJObject = m_assetJObject?["modalConfig"];
        }

        internal PrivacyPopWindow OpenPopWindow(int sortingOrder)
        {
            var prefab = Resources.Load<GameObject>(PopWindowPath);
            // Returns null when the prefab is missing, which StartShow treats as the flow being
            // finished.
            if (prefab == null) return null;
            var go = UnityEngine.Object.Instantiate(prefab);
            var canvas = go.GetComponent<Canvas>();
            if (canvas != null) canvas.sortingOrder = sortingOrder;
            // GetComponent yields null when the prefab has no PrivacyPopWindow component, and
            // StartShow then also takes the finished path.
            return go.GetComponent<PrivacyPopWindow>();
        }

        /// <summary>
        /// 确认弹窗关闭：记录同意的协议版本，状态完成
        /// </summary>
        public void OnConfirmationWindowClose()
        {
            // This key is the one RequestReset deletes; both must be changed together, or a reset
            // would leave the stored version in place.
            PlayerPrefs.SetInt("Privacy.PrivacyViewManager.VersionRes", (int)PrivacyView.DisplayResult.Version);
            PlayerPrefs.Save();
            PrivacyView.State = PrivacyState.PRIVACY_FINISH;
        }

        /// <summary>
        /// 重置协议数据：清除同意记录，下次重新弹窗
        /// </summary>
        public void RequestReset()
        {
            PlayerPrefs.DeleteKey("Privacy.PrivacyViewManager.VersionRes");
            PlayerPrefs.DeleteKey(SummaryStateKey);
            PlayerPrefs.Save();
            // Reloads after clearing consent, so a changed asset JSON is read before the next pop
            // window.
            Reload();
            PrivacyView.State = PrivacyState.PRIVACY_NONE;
        }

        public void UpdateSummaryAgreementState(bool agreed)
        {
            // Stored as 1 or 0 under SummaryStateKey; RequestReset deletes the key, so "absent" is
            // a third state besides agreed and not agreed.
            PlayerPrefs.SetInt(SummaryStateKey, agreed ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// 拉取协议时的加载遮罩
    /// </summary>
    public class LoadingUI : MonoBehaviour
    {
        public static LoadingUI Instance { get; private set; }

        void Awake()
        {
            // Each LoadingUI that awakes replaces Instance, so the last one awakened is the one
            // Load and Close act on.
            Instance = this;
        }

        public void Load()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }

    public static class GConsole
    {
        public static void Log(string message) => Debug.Log("[Privacy] " + message);

        public static void LogWarning(string message) => Debug.LogWarning("[Privacy] " + message);
    }

    /// <summary>
    /// 启动器窗口(有时隐私汇总窗口按它的大小排版)
    /// </summary>
    public class StubLauncherWindow : MonoBehaviour
    {
        public static StubLauncherWindow instance;

        void Awake()
        {
            instance = this;
        }
    }

    public static class ScreenWH
    {
        /// <summary>
        /// Width over height must exceed 16/9 by more than 0.01: 1920x1080 gives 1.778 and is not
        /// widescreen, while 2340x1080 gives 2.167 and is.
        /// </summary>
        public static bool IsWidescreen() => (float)Screen.width / Screen.height > 16f / 9f + 0.01f;
    }

    public static class AskWindow
    {
        public static void ShowAskWindow(string title, string content, Action onConfirm)
        {
            // Always shows the cancel button and passes no cancel callback, so cancelling only
            // closes the box.
            GeneratedMsgBox.MsgBoxController.Show(content, onConfirm, title, null, true);
        }
    }

    public static class GeneratedMsgBox
    {
        public static MsgBox MsgBoxController { get; } = new MsgBox();

        /// <summary>
        /// 消息框：有对话框预制体时显示，确认时回调
        /// </summary>
        public class MsgBox
        {
            const string PrefabPath = "Prefabs/PrivacyMsgBox";

            public void Show(string content, Action onConfirm, string title, Action onCancel, bool showCancel)
            {
                // The message is logged even when no prefab exists; in that case nothing is shown
                // and onConfirm never runs.
                Debug.Log($"[Privacy] {title}: {content}");
                var prefab = Resources.Load<GameObject>(PrefabPath);
                if (prefab == null) return;
                var go = UnityEngine.Object.Instantiate(prefab);
                var texts = go.GetComponentsInChildren<UnityEngine.UI.Text>(true);
                // The layout is positional: the first Text child gets the title and the second
                // gets the content, including inactive children.
                if (texts.Length > 0) texts[0].text = title;
                if (texts.Length > 1) texts[1].text = content;
                var buttons = go.GetComponentsInChildren<UnityEngine.UI.Button>(true);
                // The first Button confirms and the second cancels; either one destroys the whole
                // box after its callback.
                if (buttons.Length > 0) buttons[0].onClick.AddListener(() => { onConfirm?.Invoke(); UnityEngine.Object.Destroy(go); });
                if (buttons.Length > 1)
                {
                    buttons[1].gameObject.SetActive(showCancel);
                    buttons[1].onClick.AddListener(() => { onCancel?.Invoke(); UnityEngine.Object.Destroy(go); });
                }
            }
        }
    }

    /// <summary>
    /// 隐私缓存文件头的校验值
    /// </summary>
    public static class MD4
    {
        /// <summary>MD4(RFC 1320) 摘要的第一个字</summary>
        public static void MD4_Calc(string text, out uint crc)
        {
            // The text is UTF-8 encoded and only the first of the four digest words is kept as the
            // check value.
            crc = Hash(Encoding.UTF8.GetBytes(text))[0];
        }

        static uint[] Hash(byte[] input)
        {
            var len = input.Length;
            // Pads the message to a multiple of 64 bytes with room for the 0x80 marker and the
            // 8-byte bit length: 3 bytes give 64, and 56 bytes give 128.
            var padded = new byte[((len + 8) / 64 + 1) * 64];
            Array.Copy(input, padded, len);
            padded[len] = 0x80;
            // Writes the bit length in machine byte order with BitConverter, as the block words
            // are also read with it.
            BitConverter.GetBytes((ulong)len * 8).CopyTo(padded, padded.Length - 8);
            uint a = 0x67452301, b = 0xefcdab89, c = 0x98badcfe, d = 0x10325476;
            var x = new uint[16];
            for (var block = 0; block < padded.Length; block += 64)
            {
                for (var i = 0; i < 16; i++) x[i] = BitConverter.ToUInt32(padded, block + i * 4);
                uint aa = a, bb = b, cc = c, dd = d;
                int[] s1 = { 3, 7, 11, 19 }, s2 = { 3, 5, 9, 13 }, s3 = { 3, 9, 11, 15 };
                int[] k3 = { 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 };
                for (var i = 0; i < 16; i++)
                {
                    var t = a + ((b & c) | (~b & d)) + x[i];
                    // Rotates the four registers each step, so after 16 steps every register has
                    // been updated four times.
                    a = d; d = c; c = b; b = Rot(t, s1[i % 4]);
                }
                for (var i = 0; i < 16; i++)
                {
                    // x[(i % 4) * 4 + i / 4] takes words column-wise: 0, 4, 8, 12, 1, 5, and so
                    // on.
                    var t = a + ((b & c) | (b & d) | (c & d)) + x[(i % 4) * 4 + i / 4] + 0x5a827999;
                    a = d; d = c; c = b; b = Rot(t, s2[i % 4]);
                }
                for (var i = 0; i < 16; i++)
                {
                    var t = a + (b ^ c ^ d) + x[k3[i]] + 0x6ed9eba1;
                    a = d; d = c; c = b; b = Rot(t, s3[i % 4]);
                }
                // Adds the saved values back so each 64-byte block builds on the previous block's
                // result.
                a += aa; b += bb; c += cc; d += dd;
            }
            return new[] { a, b, c, d };
        }

        /// <summary>
        /// The shift counts used here are 3 to 19, so a shift by 32 never occurs.
        /// </summary>
        static uint Rot(uint v, int s) => (v << s) | (v >> (32 - s));
    }
}

namespace CoreKit.Asset
{
    /// <summary>
    /// 资源设置表：Resources/AssetKitSettings.json 的键值(缺少文件时未就绪)
    /// </summary>
    public class AssetKit
    {
        static AssetKit instance;

        public static AssetKit Instance => instance ??= new AssetKit();

        readonly Dictionary<string, string> settings;

        public bool Ready => settings != null;

        AssetKit()
        {
            // Replaces the default server address in the raw text before parsing, so every setting
            // that points at it uses ServiceSettings.ServerUrl instead.
            var text = Resources.Load<TextAsset>("AssetKitSettings")?.text?.Replace(BraroNia.Services.Core.ServiceSettings.DefaultServerUrl, BraroNia.Services.Core.ServiceSettings.ServerUrl);
            if (!string.IsNullOrEmpty(text))
            {
                settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
            }
        }

        public string QueryStringSetting(string key)
        {
            // A missing key, or settings that are not ready, give an empty string rather than
            // null.
            return settings != null && settings.TryGetValue(key, out var value) ? value : string.Empty;
        }

        public int QueryIntSetting(string key)
        {
            // Parsed with the invariant culture; a missing or non-integer value gives 0, for
            // example "42" gives 42 and "4.2" gives 0.
            return int.TryParse(QueryStringSetting(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }
}

namespace BraroNia.Webview
{
    public enum WebviewOrientation
    {
        Auto,
        Portrait,
        Landscape
    }

    public class OverrideWebviewSetting
    {
        public bool OpenPdns { get; set; }
        public WebviewOrientation WebviewOrientation { get; set; }
    }

    /// <summary>
    /// 内嵌网页：本机没有 WebView，交给系统打开地址
    /// </summary>
    public class WebViewClient
    {
        public void ShowOrCreateWebview(string url, OverrideWebviewSetting setting)
        {
            // The address goes to Application.OpenURL.
            Application.OpenURL(url);
        }
    }
}

namespace BraroNia.Security
{
}

namespace BraroNia.Services.Grpc
{
}

namespace BraroNia.GFX.UnityExtension
{
}
