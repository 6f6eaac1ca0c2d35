using System;
using System.Collections.Generic;
using BraroNia.Announcement.V1;
using BraroNia.Utils.TMPExtension;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// M13 notice board: the title's announcements become tabs, the first one is shown, a link announcement opens its
// address, "hide for today" is kept and closing runs the title's callback.
[Collection("Engine")]
public class MetaJobs2NoticeTests
{
    static GameObject Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    static UINoticePanel Board()
    {
        var root = new GameObject("UINoticePanel", typeof(RectTransform));
        root.SetActive(false);
        var vertical = Ui("tabs", root.transform).AddComponent<VerticalLayoutGroup>();
        var tab = Ui("tab", vertical.transform);
        tab.SetActive(false);
        tab.AddComponent<Button>();
        var item = tab.AddComponent<SwitchTabItem>();
        item.selectNode = Ui("select", tab.transform).transform;
        item.unSelectNode = Ui("unSelect", tab.transform).transform;
        Ui("selectText", item.selectNode).AddComponent<Text>();
        Ui("unSelectText", item.unSelectNode).AddComponent<Text>();
        tab.SetActive(true);
        var panel = root.AddComponent<UINoticePanel>();
        panel.bWindowUI = true;
        panel.vertical = vertical;
        panel.contentText = Ui("content", root.transform).AddComponent<HyperLinkTMP>();
        panel.hideBtn = Ui("hide", root.transform).AddComponent<Button>();
        panel.toggle = Ui("hideToday", root.transform).AddComponent<Toggle>();
        return panel;
    }

    [Fact]
    public void AnnouncementsBecomeTabsTheFirstIsShownAndALinkTabOpensItsAddress()
    {
        MetaJobs2Fixture.Managers();
        RedNoteMgr.instance.StartUp();
        NoticeRedNoteHandle.instance.Startup();
        UINoticePanel.isOn = false;
        var list = new List<AnnouncementOpenAPIModel>
        {
            new AnnouncementOpenAPIModel { Id = Guid.NewGuid(), Title = "Maintenance", Payload = "down at 3",
                AnnouncementMultiLangKind = AnnouncementMultiLangKind.PlainTextWithoutButton },
            new AnnouncementOpenAPIModel { Id = Guid.NewGuid(), Title = "Event", Payload = "http://127.0.0.1/event",
                AnnouncementMultiLangKind = AnnouncementMultiLangKind.LinkUrlWithButton },
        };
        var panel = Board();
        var closed = 0;
        panel.AddCloseCallBack(() => closed++);

        panel.SetActive(true, list);
        var tabs = panel.vertical.GetComponentsInChildren<SwitchTabItem>();
        Assert.Equal(new[] { "Maintenance", "Event" }, Array.ConvertAll(tabs, t => t.title));
        Assert.Equal("down at 3", panel.contentText.text);
        Assert.True(tabs[0].selectNode.gameObject.activeSelf);
        Assert.False(tabs[1].selectNode.gameObject.activeSelf);

        tabs[1].button.onClick.Invoke();
        Assert.Contains("http://127.0.0.1/event", Engine.OpenedUrls);
        Assert.False(tabs[0].selectNode.gameObject.activeSelf);
        Assert.True(tabs[1].selectNode.gameObject.activeSelf);

        panel.toggle.isOn = true; // "don't show again today"
        Assert.True(UINoticePanel.isOn);
        panel.hideBtn.onClick.Invoke();
        Assert.False(panel.bActive);
        Assert.Equal(1, closed);
        UINoticePanel.isOn = false; // the title of later tests shows its notices again
    }
}
