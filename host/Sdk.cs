using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraroNia.Services.Accounts.Sdk.UI;
using BraroNia.Services.Accounts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The entrance's notice board and version dialog and the SDK's own views, as the SDK's Resources and the scenes hold them.
/// Scenes.cs calls these hooks while it builds the start's assets, the managers' prefabs and the scenes.
/// </summary>
public static class SdkViews
{
    /// <summary>Prefabs and ScriptableObjects registered at the start, at the paths the code loads them by.</summary>
    public static void Register()
    {
        // The account SDK's canvas (kept across scenes) with its account button, shown once signed in, that opens
        // the account information view; the real-name button beside it; the privacy view.
        var canvas = Engine.Prefab("AccountSdkCanvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.AddComponent<GraphicRaycaster>();
        var accountButton = Ui(canvas, "AccountButton", typeof(Image), typeof(Button));
        accountButton.SetActive(false);
        Ui(canvas, "RealNameButton", typeof(Image), typeof(Button)).SetActive(false);
        canvas.AddComponent<BraroNia.Privacy.PrivacyView>(); // opens the agreement page

        Engine.RegisterAsset("Assets/Resources/AccountSdkPrefabs/AccountSdkCanvas.prefab", canvas);

        // The account views (AccountSdkController loads them by name) and the SDK's dialog.
        var login = View<AccountLoginView>("AccountLoginView");
        var loginWay = Ui(login, "LoginWayContent");
        Ui(loginWay, "select_phone_frame", typeof(Button));
        Ui(loginWay, "select_email_frame", typeof(Button));
        Ui(login.GetComponent<AccountLoginView>().content.gameObject, "AccountDropdown", typeof(Dropdown));
        var view = login.GetComponent<AccountLoginView>();
        SetFields(view, ("LoginWayContent", loginWay.transform), ("AccountContent", Ui(login, "AccountContent").transform),
            ("EmailContent", Ui(login, "EmailContent").transform), ("PasswordContent", Ui(login, "PasswordContent").transform),
            ("phoneAccountDropdown", Dropdown(login, view.PhoneAccountInputField)), ("emailAccountDropdown", Dropdown(login, view.EmailInputField)));
        view.PhoneAccountInputField.gameObject.AddComponent<DropdownComponent>();
        view.EmailInputField.gameObject.AddComponent<DropdownComponent>();
        View<AccountInformationView>("AccountInformationView");
        View<CloudSaveInfoView>("CloudSaveInfoView");
        View<AccountChangePasswordView>(nameof(AccountViewName.ChangePasswordView)).AddComponent<PhoneCodeSelectorComponent>(); // a typed phone's code
        View<ChangeEmailView>(nameof(AccountViewName.ChangeEmailView));
        var dialog = View<UIWindowDialog>("UIWindowDialog").GetComponent<UIWindowDialog>();
        foreach (var (button, term) in new[] { (dialog.AgreeBtn, "Common/Confirm"), (dialog.DisAgreeBtn, "Common/Cancel") })
            Ui(button.gameObject, "Text", typeof(Text)).AddComponent<I2.Loc.Localize>().Term = term; // its label, unless the caller names one
        View<CommonPhoneVerifyView>("BindView");

        // The privacy library's first-run pop-up (Resources/Prefabs/PrivacyPopWindow): its buttons and texts by path.
        var pop = Engine.Prefab("PrivacyPopWindow");
        pop.AddComponent<RectTransform>();
        pop.AddComponent<Canvas>();
        pop.AddComponent<GraphicRaycaster>();
        var root = Ui(pop, "Root");
        foreach (var name in new[] { "ButtonRefuse", "ButtonAgree" }) Ui(root, name, typeof(Image), typeof(Button));
        var top = Ui(root, "TopBar");
        foreach (var name in new[] { "ButtonCancel", "ButtonReset" }) Ui(top, name, typeof(Image), typeof(Button));
        Ui(Ui(Ui(root, "TextBG"), "TextTitle"), "Text", typeof(Text));
        Ui(root, "TextContent", typeof(TMPro.TextMeshProUGUI));
        Ui(root, "TextContent_PC", typeof(TMPro.TextMeshProUGUI));
        pop.AddComponent(typeof(BraroNia.Privacy.PrivacyView).Assembly.GetType("BraroNia.Privacy.PrivacyPopWindow"));
        Engine.RegisterAsset("Assets/Resources/Prefabs/PrivacyPopWindow.prefab", pop);

        // The payment library's order history (Resources/Prefabs/OrderHistoryPanel): the list with its item
        // template (order id, date, state, product, check button), the empty-list tip and the close button.
        var history = Engine.Prefab("OrderHistoryPanel");
        history.AddComponent<RectTransform>();
        var content = Ui(Ui(history, "ScrollRect", typeof(ScrollRect)), "Content", typeof(VerticalLayoutGroup));
        var item = Ui(content, "OrderItemProto");
        foreach (var (group, field) in new[] { ("OrderInfo", "OrderId"), ("OrderInfo", "Date"), ("OrderInfo", "State"), ("Product", "Name") })
            Ui(Ui(item.transform.Find(group)?.gameObject ?? Ui(item, group), field), "Value", typeof(Text));
        Ui(item, "CheckButton", typeof(Image), typeof(Button));
        item.AddComponent<CoreKit.Module.OrderItem>();
        Ui(content, "Tips", typeof(Text));
        var panel = history.AddComponent<CoreKit.Module.OrderHistoryPanel>();
        UnityEditor.Events.UnityEventTools.AddPersistentListener(Ui(history, "CloseBtn", typeof(Image), typeof(Button)).GetComponent<Button>().onClick, panel.OnClick_Close);
        Engine.RegisterAsset("Assets/Resources/Prefabs/OrderHistoryPanel.prefab", history);

        // The aggregated cashier's pay-way panel (Resources/Prefabs/GlobalAggregationPayWayPanel): cancel, one group a
        // pay way with its button (shown for the pay ways the device has) and the "no pay way" tip.
        var payWay = Engine.Prefab("GlobalAggregationPayWayPanel");
        payWay.AddComponent<RectTransform>();
        payWay.AddComponent<Canvas>();
        payWay.AddComponent<GraphicRaycaster>();
        var center = Ui(Ui(payWay, "PayPanel"), "Center");
        Ui(center, "CancelBtn", typeof(Image), typeof(Button));
        var ways = Ui(center, "content");
        foreach (var way in new[] { "GooglePayPs", "VvPays", "PayerMaxPays" })
            Ui(Ui(ways, way), "btn", typeof(Image), typeof(Button)).transform.parent.gameObject.SetActive(false);
        Ui(ways, "NonePayWays", typeof(Text)).SetActive(false);
        payWay.AddComponent<CoreKit.Module.GlobalAggregationPayWayPanel>();
        Engine.RegisterAsset("Assets/Resources/Prefabs/GlobalAggregationPayWayPanel.prefab", payWay);
    }

    /// <summary>
    /// A view prefab as the SDK package holds it under Resources/AccountSdkPrefabs: the view and one child per UI
    /// field, named as the field (a button with its image, a send-code button with its count-down; art blank).
    /// </summary>
    static GameObject View<T>(string name) where T : Component
    {
        var root = Engine.Prefab(name);
        root.AddComponent<RectTransform>();
        var view = root.AddComponent<T>();
        foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var type = field.FieldType;
            if (type == typeof(Sprite)) field.SetValue(view, Engine.Placeholder(typeof(Sprite), field.Name));
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)) continue;
            var child = Ui(root, field.Name);
            if (type == typeof(LongTouch)) child.AddComponent<Button>();
            var value = type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : (object)child.AddComponent(type);
            if (value is Button button)
            {
                button.image = child.AddComponent<Image>();
                if (field.Name.StartsWith("Send")) child.AddComponent<SmsIntervalText>();
            }
            field.SetValue(view, value);
        }
        Engine.RegisterAsset($"Assets/Resources/AccountSdkPrefabs/{name}.prefab", root);
        return root;
    }

    /// <summary>The cached-accounts drop-down of an account input (an AccountDropdown over a Dropdown).</summary>
    static AccountDropdown Dropdown(GameObject view, InputField target)
    {
        var go = Ui(view, target.name + "Dropdown", typeof(Dropdown));
        var dropdown = go.AddComponent<AccountDropdown>();
        dropdown.TargetInputField = target;
        SetFields(dropdown, ("accountsDropdown", go.GetComponent<Dropdown>()));
        return dropdown;
    }

    static void SetFields(object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    /// <summary>What the persistent managers' prefabs hold (template(name) is the prefab of that manager).</summary>
    public static void Managers(Func<string, GameObject> template) { }

    /// <summary>
    /// What the title scene (loaded once, at the start) holds for the SDK: the privacy consent line, a root object that
    /// keeps itself across scenes (its hyperlinked text and the "I agree" toggle), and under it, kept with it, the SDK's
    /// privacy manager (the consent line's agreement links come from its Resources "privacy").
    /// </summary>
    public static void Title()
    {
        var consent = new GameObject("StealthConsent", typeof(RectTransform));
        Scenes.Add(Ui(consent, "PrivacyViewManager"), "BraroNia.Privacy.PrivacyViewManager");
        Scenes.Add(consent, "StealthConsent", ("ContentText", Scenes.Add(Ui(consent, "Content"), "BraroNiaHyperlinkText")),
            ("Toggle", Ui(consent, "ConsentToggle", typeof(Toggle)).GetComponent<Toggle>()));
    }

    /// <summary>What the entrance scene holds besides the common set (canvas is its EntranceCanvas).</summary>
    public static void Entrance(GameObject canvas)
    {
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
        // The account button's listener (the SDK canvas lives across scenes, so an earlier entrance's listener is removed first).
        var accountButton = BraroNia.Services.Accounts.AccountSdkUIFacade.GetCloudSaveCanvas().transform.Find("AccountButton").GetComponent<Button>();
        accountButton.onClick.RemoveAllListeners();
        accountButton.onClick.AddListener(() => SdkManager.accountSdk.ShowAccountData());
    }

    /// <summary>A child of parent named name with the given components.</summary>
    static GameObject Ui(GameObject parent, string name, params Type[] types)
    {
        var go = new GameObject(name, typeof(RectTransform));
        foreach (var type in types) go.AddComponent(type);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// The entrance's notice board (hidden until announcements come): a window panel with the tab list (its first
    /// child the tab template: button, selected and unselected looks with their titles), the content text, the
    /// hide button and the "don't show again today" toggle.
    /// </summary>
    public static Component NoticePanel(GameObject panel)
    {
        panel.SetActive(false);
        var vertical = Ui(panel, "Tabs", typeof(VerticalLayoutGroup));
        var tab = Ui(vertical, "Tab", typeof(Button));
        var select = Ui(tab, "select");
        Ui(select, "selectText", typeof(Text));
        var unSelect = Ui(tab, "unSelect");
        Ui(unSelect, "unSelectText", typeof(Text));
        Scenes.Add(tab, "SwitchTabItem", ("selectNode", select.transform), ("unSelectNode", unSelect.transform));
        tab.SetActive(false);
        return Scenes.Add(panel, "UINoticePanel", ("bWindowUI", true), ("vertical", vertical.GetComponent<VerticalLayoutGroup>()),
            ("contentText", Scenes.Add(Ui(panel, "NoticeContent"), "BraroNia.Utils.TMPExtension.HyperLinkTMP")),
            ("hideBtn", Ui(panel, "NoticeHideBtn", typeof(Button)).GetComponent<Button>()),
            ("toggle", Ui(panel, "NoticeTodayToggle", typeof(Toggle)).GetComponent<Toggle>()));
    }

    /// <summary>What the camp scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Camp(GameObject window) { }

    /// <summary>What the battle scene holds besides the common set (window is its UIWindowCanvas).</summary>
    public static void Battle(GameObject window) { }
}
