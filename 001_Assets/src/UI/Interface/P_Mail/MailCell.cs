/*
 * A table cell that shows one mail. SetMail stores the mail, copies its title and sender into the
 * labels, writes an expiry string unless the mail never expires, and loads an icon from a sprite
 * sheet by the sub-asset name that names maps to the mail's state. Clicking the cell background
 * passes the cell itself to selectAction.
 */
using System;
using System.Collections.Generic;
using UIKit;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.ScrollExtensions;
using Framework;
using Extensions;
using BraroNia.IApplication;
using UnityEngine.Experimental.U2D.Animation;
using Framework.Resource;    

public class MailCell : UITableViewCell
{
    public Button                   bgBtn;
    public Image                    bgIcon;
    public Text                     bgTitleTxt;
    public Text                     bgSenderTxt;
    public Text                     bgTimeTxt;

    /// <summary>
    /// Must hold the HaveAttachment, IsRead and UnRead keys; a missing key makes the dictionary
    /// indexer throw KeyNotFoundException.
    /// </summary>
    public Dictionary<MailIconType, string> names;
    public string path = "Assets/ArtFolder/AKYart/UI/MailUI_00.png";
    /// <summary>
    /// Marker value for a mail with no expiry: SetMail compares it with ExpiredAt and shows blank
    /// text when they match.
    /// </summary>
    public static DateTimeOffset kUnexpiredTime = new DateTimeOffset(2300, 1, 1, 0, 0, 0, TimeSpan.Zero);

    public LocalMail localMail;
    public Action<MailCell> selectAction;

    public enum MailIconType
    {
        HaveAttachment = 0,
        UnRead = 1,
        IsRead = 2,
        IsAccepted = 3,
    }
    

    void Awake()
    {
        bgBtn.onClick.AddListener(OnSelect);
    }

    void OnSelect()
    {
        selectAction?.Invoke(this);
    }

    public void SetMail(LocalMail newMail)
    {
        localMail           = newMail;
        bgTitleTxt.text     = localMail.onlineMail.MailBox.Title;
        bgSenderTxt.text    = localMail.onlineMail.MailBox.Sender;
        // A null ExpiredAt is not equal to the marker, so it takes this branch, and the
        // null-conditional call sets the text to null.
        if (localMail.onlineMail.MailBox.ExpiredAt != kUnexpiredTime)
        {
            bgTimeTxt.text      = localMail.onlineMail.MailBox.ExpiredAt?.ToExpiredString();
        }
        else
        {
            bgTimeTxt.text      = "";
        }
        // An attachment that has not been accepted takes priority over read state. Once it is
        // accepted, the icon falls back to read or unread. SetMail never looks up IsAccepted.
        if (localMail.hasAttachment&&!localMail.isAccepted)
        {
            bgIcon.sprite = AssetsLoader.LoadSubAssetsSync<Sprite>(path, names[MailIconType.HaveAttachment], "DefaultPackage");
        }
        else
        {
            if (localMail.isRead)
            {
                bgIcon.sprite = AssetsLoader.LoadSubAssetsSync<Sprite>(path, names[MailIconType.IsRead], "DefaultPackage");
            }
            else
            {
                bgIcon.sprite = AssetsLoader.LoadSubAssetsSync<Sprite>(path, names[MailIconType.UnRead], "DefaultPackage");
            }
        }
    }
}
