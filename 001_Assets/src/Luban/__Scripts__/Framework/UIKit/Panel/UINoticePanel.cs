/*
 * Announcement panel. OnActivate receives a list of announcements, registers them with the
 * red-note handler and builds one tab per entry, with the first tab selected. Clicking a tab shows
 * its payload according to its kind and clears that tab's red note. A toggle stores in
 * PlayerPrefs, under a key built from the UTC date, whether notices are hidden for that day. Close
 * hides the panel and then invokes any callbacks added through AddCloseCallBack.
 */
using System;
using System.Collections.Generic;
using BraroNia.Announcement.V1;
using BraroNia.Utils.TMPExtension;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Builtin.Common.Framework;
using Color = UnityEngine.Color;
using Framework.Factory;
using Newtonsoft.Json.Linq;
using Debug = UnityEngine.Debug;
using TMPro;
using DG.Tweening;
using TEngine;

public class UINoticePanel : UIInteractivePanel
{
    public VerticalLayoutGroup vertical;
    public HyperLinkTMP contentText;
    public Button hideBtn;
    public Toggle toggle;

    private Action _closeCallBack;

    /// <summary>
    /// Built once on first access, so the key keeps the date from that moment for the rest of the
    /// run.
    /// </summary>
    private static string _key = string.Empty;
    public static string key
    {
        get
        {
            if(string.IsNullOrEmpty(_key))
            {
                // ToShortDateString follows the current culture, so the key's date format depends
                // on the device locale.
                _key = $"{NtpEx.UtcNow.ToShortDateString()}_NoticeHide";
            }
            return _key;
        }
    }
    public static bool isOn
    {
        get
        {
            // GetInt returns 0 for a missing key, so on a new day this reads false until the
            // toggle is changed.
            return PlayerPrefs.GetInt(key) != 0;
        }
        set
        {
            PlayerPrefs.SetInt(key, value ? 1:0);
        }
    }

    private List<AnnouncementOpenAPIModel> _announcementsList = null;


    public void AddCloseCallBack(Action cb)
    {
        _closeCallBack += cb;
    }

    public void RemoveCloseCallBack(Action cb)
    {
        _closeCallBack -= cb;
    }
    
    protected List<AnnouncementOpenAPIModel> announcementsList
    {
        get
        {
            return _announcementsList;
        }
        // Assigning the list is what drives the panel: it registers the red notes and rebuilds
        // every tab.
        set
        {
            _announcementsList = value;
            SingletonClass<NoticeRedNoteHandle>.instance.RegisterAllAnnouncement(value);
            RefreshTabItem();
        }
    }

    private void RefreshTabItem()
    {
        vertical.transform.DeactivateAllChild();
        var allSubject = announcementsList.Count;
        // Every tab shares this group id, which ties them together as one selectable set.
        _tabGroupId = RuntimeId.ToRuntimeId("UIMarketTabGroupId");
        for (int id = 0; id < allSubject; id++)
        {
            var item = SpawnFactory.EasyGet<SwitchTabItem>(id, vertical.transform);
            if (item)
            {
                var post = announcementsList[id];
                if (post != null)
                {
                    item.gameObject.SetActive(true);
                    item.BindClickEvent(OnTabItemClick, _tabGroupId, id);
                    //还是要默认选中第一个
                    if (id == 0)
                    {
                        item.Execute();
                    }
                    else
                    {
                        item.SetState(false);
                    }
                    item.title = post.Title;
                }

                var notiRedNoteData = SingletonClass<NoticeRedNoteHandle>.instance.GetGuidData(post.Id);
                // Each tab's red note is bound to the uid that the handler keeps for that
                // announcement's Id.
                item.redNoteBehaviour?.SetNotifyType(RedNoteNotify.NoticeMain, notiRedNoteData.uid);
            }
        }
    }


    public void OnTabItemClick(SwitchTabItem item)
    {
        if (item)
        {
            var id = item.id;
            // Ignores tab ids beyond the current list, for example a tab left over from a longer
            // list.
            if (id < announcementsList.Count)
            {
                var data = announcementsList[id];
                RefreshContent(data);

                if (item.redNoteBehaviour)
                {
                    var notiRedNoteData = SingletonClass<NoticeRedNoteHandle>.instance.GetGuidData(data.Id);
                    // Marks this announcement's red note as read once its content has been opened.
                    SingletonClass<RedNoteMgr>.instance.SetNotifyKeyValue(notiRedNoteData.key, false);
                    
                }
            }
        }
    }

    public void RefreshContent(AnnouncementOpenAPIModel data)
    {
        switch (data.AnnouncementMultiLangKind)
        {
            case AnnouncementMultiLangKind.PlainTextWithoutButton:
            {
                    ShowContentWithText(data.Payload);
            }
                break;
            case AnnouncementMultiLangKind.LinkUrlWithButton:
                {
                    // Link payloads open the URL outside the game and leave the content text
                    // unchanged.
                    ShowContentWithLink(data.Payload);
                }
                break;
            case AnnouncementMultiLangKind.HtmlWithoutButton:
                {
                    ShowContentWithHtml(data.Payload);
                }
                break;
            default:
                {
                    Debug.Log("Unknown announcement type.");
                }
                break;
        }
    }

    private void ShowContentWithHtml(string content)
    {
        Debug.Log(("Show content with rich text html: " + content));
        try
        {
            // The payload is JSON whose "meshPro" field holds the TMP rich text. A parse error is
            // logged and the previous content stays.
            var jobj = JObject.Parse(content);
            var text = jobj.Value<string>("meshPro");

            contentText.text = text;
            contentText.AddHyperLinkClickListener(OnHyperLinkClick);

            contentText.gameObject.SetActive(true);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void OnHyperLinkClick(HyperLinkTMP.HyperlinkInfoTMP info)
    {
        // Links inside the rich text open through Application.OpenURL.
        Application.OpenURL(info.linkUrl);
    }

    private void ShowContentWithLink(string announcementPayload)
    {
        Application.OpenURL(announcementPayload);
    }

    private void ShowContentWithText(string content)
    {
        Debug.Log("Show content with text: " + content);
        contentText.text = content;
        contentText.gameObject.SetActive(true);
    }

    private int _tabGroupId = -1;


    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        // Without arguments the previous list and tabs are kept.
        if(objs.Length > 0)
        {
            announcementsList = (List<AnnouncementOpenAPIModel>)objs[0];
        }

        // Listeners are removed before being added so that repeated activations do not stack
        // handlers.
        hideBtn.onClick.RemoveAllListeners();
        hideBtn.onClick.AddListener(Close);

        // The toggle is set to the stored value each time, so it reflects the choice saved for the
        // current key.
        toggle.isOn = isOn;
        toggle.onValueChanged.RemoveListener(OnToggleChange);
        toggle.onValueChanged.AddListener(OnToggleChange);
    }

    /// <summary>
    /// Left empty so that the base refresh does not run for this panel.
    /// </summary>
    public override void RefreshPanel(params object[] objs)
    {
    }

    public void OnToggleChange(bool value)
    {
        isOn = value;
    }

    public override void Close()
    {
        SetActive(false);

        // Callbacks stay registered across activations until RemoveCloseCallBack takes them off.
        _closeCallBack?.Invoke();
    }
}
