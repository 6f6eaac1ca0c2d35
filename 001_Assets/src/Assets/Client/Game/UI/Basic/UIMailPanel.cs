/*
 * Runs a mailbox panel. It keeps showMails, a copy of the SDK's mail list sorted newest first with
 * deleted mails removed, and serves it to a table view as both data source and delegate. It also
 * shows the selected mail's title, sender, time, content and attachment icons. The read, delete
 * and claim buttons send requests through SdkManager. Each successful reply sets flags on the
 * matching LocalMail through RefreshMailModel, then RefreshAllMailModels trims deleted mails,
 * clears the selected cell and reloads the table half a second later. Every visibility and button
 * state is worked out again in RefreshUI from showMails, selectedMail and selectedCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin;
using Log = Builtin.Log;
using Builtin.Common.Framework;
using BraroNia.MailService.V1;
using BraroNia.Services.Core;
using BraroNia.Utils.TMPExtension;
using DG.Tweening;
using Extensions;
using Framework.Factory;
using Framework.Language;
using Generated;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Random = UnityEngine.Random;

public class UIMailPanel : UIInteractivePanel, UIKit.IUITableViewDataSource, UIKit.IUITableViewDelegate
{
    public Image bg;

    public SkeletonGraphic postmanBgSg;
    public Image centerImg;
    public Image centerContentImg;

    public MailTableView contentEmailsMailTableView;
    public Text bgEmptyTxt;

    public RectTransform emailsList;
    public Image listFoucsImg;
    public SkeletonGraphic contentPostmanMailsSg;
    public Image contentTalkImg;
    public Text talkText;

    public Button bgReadBtn;
    public Text readText;
    public Button bgDeleteBtn;
    public Text deleteText0;

    public RectTransform contentShow;
    public Image showBg;
    public Text showTitleTxt;
    public Text showSenderTxt;
    public Text showTimeTxt;
    public Image showLineImg;
    public ScrollableText showContentTxt;
    public ScrollRect layoutScrollViewScrollRect;
    public HyperLinkTMP viewportContentTextHyperLinkTMP;
    public RectTransform layoutReward;
    public Text showRewardInfoTxt;
    public RectTransform showRewardLayout;
    public ObjectItem rewardLayoutObjectItem;
    public Button showClaimBtn;

    public Text claimText;
    public Button showDeleteBtn;

    public Text deleteText;
    public Text showEmptyTxt;

    /// <summary>
    /// A live view of the SDK cache. It can be null before the first fetch, which ReloadData
    /// checks.
    /// </summary>
    public List<LocalMail> localMails => SdkManager.localMails;

    /// <summary>
    /// Can be null while selectedMail is still set, for example after the cell scrolls out.
    /// CellAtIndexInTableViewWillAppear sets it again when that mail's cell comes back.
    /// </summary>
    public MailCell selectedCell;
    public LocalMail selectedMail;

    /// <summary>
    /// Null until ReloadData first runs with a non-null localMails. After that it holds localMails
    /// sorted by SendTime descending, without deleted mails.
    /// </summary>
    public List<LocalMail> showMails;

    private void Awake()
    {
        this.showClaimBtn.onClick.AddListener(ClaimSelectMail);
        this.showDeleteBtn.onClick.AddListener(DeleteSelectMail);
        this.bgReadBtn.onClick.AddListener(ReadAllMails);
        this.bgDeleteBtn.onClick.AddListener(DeleteAllMails);
        this.viewportContentTextHyperLinkTMP.AddHyperLinkClickListener(OnHyperLinkClick, UICamera.thisCamera);

        this.contentEmailsMailTableView.dataSource = this;
        this.contentEmailsMailTableView.@delegate = this;

        // Added here and removed in OnDestroy, so the handler stays attached while the panel is
        // disabled.
        Generated.BraroNiaServiceExtension.onMailboxClaimAttachmentsCallback +=
            OnMailboxClaimAttachmentsCallback;

        // The field initializer already creates the group; this only replaces a null.
        _eventGroup ??= new EventGroup();

        RefreshUI();
    }

    private IDisposable _waitNotificationTimeout;

    /// <summary>
    /// Set to true by OnMailboxClaimAttachmentsCallback each time the claim-attachments
    /// notification fires.
    /// </summary>
    private ReactiveProperty<bool> _waitNotificationFlag = new(false);

    private EventGroup _eventGroup = new EventGroup();

    private void OnEnable()
    {
        // SendGetMailsRequest also calls ReloadData, so the second call compares against the list
        // the first one built.
        SendGetMailsRequest();
        ReloadData();


        // Runs on each enable. OnGetMail ignores events that arrive while the GameObject is
        // inactive.
        _eventGroup.AddListener<Events.GetMails>(OnGetMail);
        _eventGroup.AddTo(this);
    }


    public override void Close()
    {
        base.Close();

        // Broadcasts the close only after the base panel has closed.
        EventMessage<Events.CloseUIMailPanel>.Send(null);
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();


        Generated.BraroNiaServiceExtension.onMailboxClaimAttachmentsCallback -=
            OnMailboxClaimAttachmentsCallback;
    }

    private void Update()
    {
        // The table scrolls and moves its cells, so the focus image is moved onto the selected
        // cell every frame.
        if (this.selectedCell != null)
        {
            listFoucsImg.transform.position = this.selectedCell.transform.position;
        }
    }

    #region 刷新配表信息

    private void RefreshUI()
    {
        // The empty-mailbox text shows when the list is missing, empty, or made up only of deleted
        // mails.
        this.bgEmptyTxt.EasyVisible(showMails == null || showMails.Count == 0 || showMails.All(t => t.isDeleted));
        this.showTitleTxt.EasyVisible(selectedMail != null);
        this.showSenderTxt.EasyVisible(selectedMail != null);
        this.showTimeTxt.EasyVisible(selectedMail != null);
        this.showContentTxt.EasyVisible(selectedMail != null);
        // The "select a mail" hint shows only when the list has entries and nothing is selected.
        this.showEmptyTxt.EasyVisible(selectedMail == null && showMails != null && showMails.Count != 0);


        // Uses the same two conditions ReadAllMails acts on: a mail is unread, or its attachment
        // has not been accepted.
        SetButtonEnable(bgReadBtn, showMails != null && showMails.Any(t => !t.isRead || (t.hasAttachment && !t.isAccepted)));
        // Mirrors the DeleteAllMails filter: a read mail qualifies only if it has no attachment or
        // its attachment is accepted.
        SetButtonEnable(bgDeleteBtn, showMails != null && showMails.Any(t => t.isRead && !t.isDeleted && (!t.hasAttachment || (t.hasAttachment && t.isAccepted))));
        SetButtonEnable(showDeleteBtn, selectedMail != null);


        // Each label comes from Lang.T, with the second argument as the fallback text.
        this.bgEmptyTxt.text = Lang.T("UI/Mail/EmptyMail", "暂无邮件");
        this.showEmptyTxt.text = Lang.T("UI/Mail/EmptyContent", "请选中邮件进行查阅");
        this.showDeleteBtn.GetComponentInChildren<Text>(true).text = Lang.T("UI/Mail/Delete", "删除");
        this.showClaimBtn.GetComponentInChildren<Text>(true).text = Lang.T("UI/Mail/Claim", "领取");

        showDeleteBtn.EasyVisible(selectedMail != null);
        showClaimBtn.EasyVisible(selectedMail != null);


        this.bgDeleteBtn.GetComponentInChildren<Text>(true).text = Lang.T("UI/Mail/DeleteAll", "全部删除");
        this.bgReadBtn.GetComponentInChildren<Text>(true).text = Lang.T("UI/Mail/ClaimAll", "一键领取");


        if (selectedMail == null)
        {
            this.showRewardInfoTxt.EasyVisible(false);
            this.layoutReward.EasyVisible(false);
            SetButtonEnable(showClaimBtn, false);
        }
        else
        {
            // Uses the attachment count rather than the hasAttachment flag. For example, 2
            // attachments with isAccepted false enables the claim button.
            bool hasReward = selectedMail.onlineMail.MailBox.Attachments.Count > 0;
            SetButtonEnable(showClaimBtn, hasReward && !selectedMail.isAccepted);
            this.showTitleTxt.text = selectedMail.onlineMail.MailBox.Title;
            this.showSenderTxt.text = selectedMail.onlineMail.MailBox.Sender;
            this.showTimeTxt.text = selectedMail.onlineMail.MailBox.SendTime.ToDateTimeString();
            this.viewportContentTextHyperLinkTMP.text = selectedMail.onlineMail.MailBox.Content;
            this.layoutScrollViewScrollRect.ScrollToTop();
            this.layoutReward.EasyVisible(hasReward);
            this.showRewardInfoTxt.EasyVisible(hasReward);
        }

        // Runs in both branches; with no selection it only clears the reward layout.
        ShowRewardInfo();


        if (showMails != null)
        {
            if (selectedMail != null)
            {
                SetCharacterAnimation(this.contentPostmanMailsSg, PostmanAnimation.NewMail);
            }
            else
            {
                var haveUnReadMails = showMails.Any(t => t.isRead == false);
                SetCharacterAnimation(this.contentPostmanMailsSg, PostmanAnimation.NewMail);
            }
        }
    }

    /// <summary>
    /// The button always stays active. "Disabled" means grayed out and not interactable, never
    /// hidden.
    /// </summary>
    private static void SetButtonEnable(Button button, bool enable)
    {
        button.EasyGrayAll(!enable);
        button.interactable = enable;
        button.gameObject.SetActive(true);
    }

    private void SetCharacterAnimation(SkeletonGraphic ske, PostmanAnimation animation)
    {
        // The content postman plays at once; any other skeleton starts after a random delay of 0
        // to 0.5 seconds.
        if (ske == contentPostmanMailsSg)
        {
            ske.SetAnimation(animation);
        }
        else
        {
            UpdateEx.DelayRun(Random.Range(0f, 0.5f), () => { ske.SetAnimation(animation); });
        }
    }

    private void ShowRewardInfo()
    {
        // Children are deactivated first. Then one item per attachment is fetched by index from
        // SpawnFactory under the layout.
        showRewardLayout.DeactivateAllChild();
        if (selectedMail == null) return;

        var hasReceive = selectedMail.isAccepted;
        var index = 0;
        for (var i = 0; i < selectedMail.onlineMail.MailBox.Attachments.Count; i++)
        {
            var rewardItemJObject = selectedMail.onlineMail.MailBox.Attachments[i];
            var serverItem = rewardItemJObject.Id.ToServerItem();
            var item = SpawnFactory.EasyGet<ObjectItem>(index, showRewardLayout);
            // Clicking a reward icon also calls ClaimSelectMail, which returns early when there is
            // nothing left to claim.
            item.SetData(serverItem, (int)rewardItemJObject.Count)
                .SetAction(ClaimSelectMail);
            // Icons are grayed once the mail's attachments are accepted.
            item.EasyGrayAll(hasReceive);
            index++;
        }
    }

    #endregion

    #region Cell的操作

    /// <summary>
    /// RefreshUI runs before selectedMail is taken from the cell, so it reads whatever selectedMail
    /// was. The text fields are written again below for the new cell. With a null cell it only
    /// refreshes and leaves selectedMail unchanged.
    /// </summary>
    private void SelectCell(MailCell cell)
    {
        selectedCell = cell;
        RefreshUI();
        if (selectedCell == null) return;

        selectedMail = selectedCell.localMail;
        // Sends a read request only when the mail is still unread.
        ReadSelectedCell();

        this.showTitleTxt.text = cell.localMail.onlineMail.MailBox.Title;
        this.showSenderTxt.text = cell.localMail.onlineMail.MailBox.Sender;
        this.showTimeTxt.text = cell.localMail.onlineMail.MailBox.SendTime.ToDateTimeString();
        this.viewportContentTextHyperLinkTMP.text = cell.localMail.onlineMail.MailBox.Content;
        this.layoutScrollViewScrollRect.ScrollToTop();


        // Places the focus image at once; Update keeps it there afterward.
        listFoucsImg.transform.position = cell.transform.position;
    }

    /// <summary>
    /// Sets selectedMail before SelectCell so that the RefreshUI call inside it shows this mail's
    /// buttons and rewards.
    /// </summary>
    private void OnCellSelect(MailCell cell)
    {
        listFoucsImg.SetVisible();
        listFoucsImg.transform.EasyPunch();

        selectedMail = cell.localMail;
        SelectCell(cell);


        SetCharacterAnimation(contentPostmanMailsSg, PostmanAnimation.ReadMail);


        // The tip is cleared, then typed out by DOText over 0.6 seconds when an attachment is
        // pending, otherwise over 0.5 seconds.
        talkText.text = "";
        if (selectedMail.hasAttachment && !selectedMail.isAccepted)
        {
            talkText.DOText(Lang.T("UI/Mail/HaveAttachmentTips", "这是你的邮件和包裹, \n请查收！"), 0.6f);
        }
        else
        {
            talkText.DOText(Lang.T("UI/Mail/NoAttachmentTips", "这是你的邮件。"), 0.5f);
        }
    }

    private void ReadSelectedCell()
    {
        if (selectedMail.isRead) return;

        SendReadMailsRequest(new() { selectedMail.MailBoxId });
    }

    #endregion

    #region 刷新本地Mail模型

    /// <summary>
    ///  该方法是出于减少依赖考虑的 用来方便客户端更新状态
    ///  如果不需要减少和后端的依赖 可以给Local 等加get 以及刷新的方法  每次需要的时候刷新返回
    /// </summary>
    private void RefreshMailModel(Guid mailGuid, MailRequestType requestType)
    {
        // The same mail id can appear in localMails, showMails and selectedMail, so each place is
        // updated in turn.
        var localMail = localMails.Find(t => t.MailBoxId == mailGuid);
        if (localMail != null)
        {
            RefreshRefMailModel(ref localMail, requestType, "Local");
        }

        var showMail = showMails?.Find(t => t.MailBoxId == mailGuid);
        if (showMail != null)
        {
            RefreshRefMailModel(ref showMail, requestType, "Show");
        }

        if (selectedMail != null && selectedMail.MailBoxId == mailGuid)
        {
            RefreshRefMailModel(ref selectedMail, requestType, "Select");
            // A delete also clears the selection. SelectCell(null) then only clears selectedCell
            // and refreshes the panel.
            if (requestType != MailRequestType.Delete) return;

            selectedMail = null;
            SelectCell(null);
        }
    }

    /// <summary>
    /// Maps a request type to flags. Read sets isRead; Accept and Claimed set isAccepted and
    /// isRead; Delete sets all three. Any other value throws ArgumentOutOfRangeException.
    /// </summary>
    private static void RefreshRefMailModel(ref LocalMail mail, MailRequestType requestType, string tag)
    {
        switch (requestType)
        {
            case MailRequestType.Read:
                mail.isRead = true;
                // A mail with no attachments counts as accepted once read. The delete-all filter
                // then includes it even though it never had anything to claim.
                if (mail.onlineMail.MailBox.Attachments.Count == 0)
                {
                    mail.isAccepted = true;
                    break;
                }

                break;
            case MailRequestType.Accept:
                mail.isAccepted = true;
                mail.isRead = true;

                break;
            case MailRequestType.Delete:
                mail.isDeleted = true;
                mail.isAccepted = true;
                mail.isRead = true;

                break;
            case MailRequestType.Claimed:
                mail.isAccepted = true;
                mail.isRead = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
        }
    }
#endregion

    #region 请求实现

    /// <summary>
    /// Rebuilds from the current cache first, then asks the SDK to fetch. The newer data comes back
    /// later through the GetMails event, OnGetMail and ReloadData.
    /// </summary>
    private void SendGetMailsRequest()
    {
        ReloadData();
        SdkManager.SendGetMailsRequest();
    }

    private void ReloadData()
    {
        // Does nothing until the SDK holds a list.
        if (localMails == null) return;


        var newDataSource = new List<LocalMail>(localMails.OrderByDescending(t => t.onlineMail.MailBox.SendTime)
            .ToList());
        newDataSource.RemoveAll(t => t.isDeleted);

        // The list is rebuilt on first load, when the count changes, when an id differs at any
        // position, or when any read, accepted or deleted flag differs. Otherwise the current
        // showMails stays and nothing is redrawn.
        if (showMails == null)
        {
            showMails = newDataSource;
            RefreshAllMailModels();
            return;
        }

        if (newDataSource.Count != showMails.Count)
        {
            showMails = newDataSource;
            RefreshAllMailModels();
            return;
        }

        // With both lists empty the loop below would find no difference, so this path still
        // refreshes the panel.
        if (newDataSource.Count == 0)
        {
            RefreshAllMailModels();
            return;
        }

        for (int i = 0; i < newDataSource.Count; i++)
        {
            var newMail = newDataSource[i];
            var localModel = showMails[i];
            if (newMail.MailBoxId != localModel.MailBoxId)
            {
                showMails = newDataSource;
                RefreshAllMailModels();
                return;
            }

            // Example: the same 3 mails in the same order, but the second is now read. The flags
            // differ at index 1, so the list is rebuilt.
            if (newMail.isRead != localModel.isRead || newMail.isAccepted != localModel.isAccepted
                                                    || newMail.isDeleted != localModel.isDeleted)
            {
                showMails = newDataSource;
                RefreshAllMailModels();
                return;
            }
        }
    }

    /// <summary>
    /// Keeps selectedMail only if its id is still in showMails. It then refreshes, clears
    /// selectedCell, hides the focus image and reloads the table after 0.5 seconds.
    /// </summary>
    private void RefreshAllMailModels()
    {
        showMails?.RemoveAll(t => t.isDeleted);
        if (showMails != null)
        {
            selectedMail = selectedMail != null && showMails.All(t => t.MailBoxId != selectedMail.MailBoxId)
                ? null
                : selectedMail;
        }
        else
        {
            selectedMail = null;
        }

        RefreshUI();

        // selectedMail survives this call, so after the table reload
        // CellAtIndexInTableViewWillAppear can match that mail and select its cell again.
        SelectCell(null);
        listFoucsImg.SetVisible(false);

        UpdateEx.DelayRun(0.5f, () => { this.contentEmailsMailTableView.ReloadData(); });
    }

    /// <summary>
    /// Returns false only for Failed. Ok, PartialOk and any other code return true, so for a
    /// partial success the callers skip the ids in FailedMailBoxIds.
    /// </summary>
    private static bool LogErrorCode(MailErrCode errCode, string message)
    {
        switch (errCode)
        {
            case MailErrCode.Ok:
                Log.Debugger.Info(message + " 成功");
                break;
            case MailErrCode.PartialOk:
                Log.Debugger.Warning(message + " 仅部分成功");
                break;
            case MailErrCode.Failed:
                Log.Debugger.Error(message + " 失败");
                return false;
        }

        return true;
    }

    private void SendReadMailsRequest(List<Guid> mailBoxIds)
    {
        SdkManager.ReadMails(mailBoxIds)
            .Subscribe(result =>
            {
                // If the transport call itself failed, no flags change and nothing is refreshed.
                if (!result.IsOk())
                {
                    return;
                }


                var resp = result.Unwrap();
                if (!LogErrorCode(resp.ErrCode, "标记已读邮件")) return;


                // Each requested id that the server did not list as failed is marked read, then
                // the list is rebuilt once.
                foreach (var sendMailId in mailBoxIds)
                {
                    if (resp.FailedMailBoxIds.Contains(sendMailId)) continue;

                    RefreshMailModel(sendMailId, MailRequestType.Read);
                }

                RefreshAllMailModels();
            });
    }

    private void SendDeleteMailsRequest(List<Guid> mailBoxIds)
    {
        SdkManager.DeleteMails(mailBoxIds)
            .Subscribe(result =>
            {
                if (!result.IsOk()) return;

                var resp = result.Unwrap();
                if (!LogErrorCode(resp.ErrCode, "删除邮件")) return;


                // Each requested id that the server did not list as failed is marked deleted, then
                // the list is rebuilt once.
                foreach (var sendMailId in mailBoxIds)
                {
                    if (resp.FailedMailBoxIds.Contains(sendMailId)) continue;


                    RefreshMailModel(sendMailId, MailRequestType.Delete);
                }

                RefreshAllMailModels();
            });
    }

    private void SendAcceptAttachmentsRequest(List<Guid> mailBoxIds)
    {
        // The first two lambdas let AdvancedRequest attach and detach its own listener on the
        // claim-attachments notification; the number of requested ids is passed with them.
        new AdvancedRequest(
                listener => { BraroNiaServiceExtension.onMailboxClaimAttachmentsCallback += listener; },
                listener => { BraroNiaServiceExtension.onMailboxClaimAttachmentsCallback -= listener; },
                mailBoxIds.Count)
            .SendRequest(SdkManager.AcceptAttachments(mailBoxIds), result =>
                {
                    // The check lambda turns the AcceptAttachments reply into a CheckType. A
                    // transport failure or a Failed code gives FailedThenTryClaim; any code
                    // LogErrorCode accepts gives WaitClaimNotify.
                    if (!result.IsOk())
                    {
                        return AdvancedRequest.CheckType.FailedThenTryClaim;
                    }

                    var errCode = result.Unwrap().ErrCode;
                    return LogErrorCode(errCode, "告知服务器客户端接收附件准备完成")
                        ? AdvancedRequest.CheckType.WaitClaimNotify
                        : AdvancedRequest.CheckType.FailedThenTryClaim;
                },
                SdkManager.ClaimMailAttachments(),
                result =>
                {
                    // Marks the ids carried by the claim result, not the requested list.
                    foreach (var mailBoxId in result.mailBoxIds)
                    {
                        RefreshMailModel(mailBoxId, MailRequestType.Claimed);
                    }

                    RefreshAllMailModels();
                },
                () => SingletonClass<DialogController>.instance
                    .ShowDialog(Lang.T("Common/OperateError", "操作失败"),
                        Lang.T("Common/MailClaimError", "领取附件失败，请稍后重试"),
                        Lang.T("Common/Yes", "好的")))
            .AddTo(this);
    }

    /// <summary>
    /// Ignores both arguments and only raises the flag.
    /// </summary>
    private void OnMailboxClaimAttachmentsCallback(string message, string mime)
    {
        _waitNotificationFlag.Value = true;
    }

    #endregion

    #region 交互监听

    private void OnHyperLinkClick(HyperLinkTMP.HyperlinkInfoTMP info)
    {
        // Opens the URL of a link clicked in the mail body.
        Application.OpenURL(info.linkUrl);
    }

    private void OnGetMail(Events.GetMails getMails)
    {
        if (!this.gameObject.activeSelf) return;

        ReloadData();
    }


    private void DeleteAllMails()
    {
        // Ids are collected only once the user confirms: every mail in localMails that is read and
        // has no attachment or an accepted one.
        SingletonClass<DialogController>.instance.ShowDialog("", Lang.T("Common/Mail/DeleteAllInfo", "确认删除所有已读邮件吗？"),
            Lang.T("Common/Confirm", "确认"), Lang.T("Common/Cancel", "取消"), true,
            false, false, () =>
            {
                var mailBoxIds = localMails
                    .FindAll(t => t.isRead && (!t.hasAttachment || (t.hasAttachment && t.isAccepted)))
                    .Select(t => t.MailBoxId)
                    .ToList();

                SendDeleteMailsRequest(mailBoxIds);
            });
    }

    private void ReadAllMails()
    {
        // 附件邮件必须先接受附件,才能标记为已读
        var haveAttachmentMailsBoxIds = localMails
            .FindAll(t => t.hasAttachment && !t.isAccepted)
            .Select(t => t.MailBoxId)
            .ToList();

        if (haveAttachmentMailsBoxIds.Count > 0) // with none, its claim would wait on (and take) another claim's notice
            SendAcceptAttachmentsRequest(haveAttachmentMailsBoxIds);


        var noReadMailBoxIds = localMails
            .FindAll(t => !t.isRead)
            .Select(t => t.MailBoxId)
            .ToList();

        // Mails in the claim batch are dropped from the read batch, because a successful claim
        // marks them read too. Example: A is unread with an unclaimed attachment and B is unread
        // with no attachment, so A is claimed and B is marked read.
        noReadMailBoxIds.RemoveAll(haveAttachmentMailsBoxIds.Contains);

        // The notice appears only when there is nothing to claim and nothing to mark read.
        if (noReadMailBoxIds.Count == 0 && haveAttachmentMailsBoxIds.Count == 0)
        {
            UIManager.Instance.ShowInfo(Lang.T("UI/Mail/NoMailCanRead", "无邮件奖励可以领取"));
            return;
        }


        SendReadMailsRequest(noReadMailBoxIds);
    }

    private void DeleteSelectMail()
    {
        if (selectedMail == null) return;

        // A mail with an unclaimed attachment cannot be deleted; a one-button notice is shown
        // instead.
        if (selectedMail.hasAttachment && !selectedMail.isAccepted)
        {
            SingletonClass<DialogController>.instance.ShowDialog("", Lang.T("Common/Mail/UnClaimAttachment", "有未领取附件"),
                Lang.T("Common/Confirm", "确认"), "", true,
                true);
            return;
        }

        SingletonClass<DialogController>.instance.ShowDialog("", Lang.T("Common/Mail/DeleteSelectInfo", "确认删除邮件吗？"),
            Lang.T("Common/Confirm", "确认"), Lang.T("Common/Cancel", "取消"), true,
            false, false, () =>
            {
                // Checked again because the selection may have been cleared while the dialog was
                // open.
                if (selectedMail == null) return;


                var mailBoxIds = new List<Guid>() { selectedMail.MailBoxId };

                SendDeleteMailsRequest(mailBoxIds);
            });
    }

    private void ClaimSelectMail()
    {
        if (selectedMail == null) return;
        // Only a selected mail with an unclaimed attachment sends a claim.
        if (!selectedMail.hasAttachment || selectedMail.isAccepted) return;


        var mailBoxIds = new List<Guid>() { selectedMail.MailBoxId };

        SendAcceptAttachmentsRequest(mailBoxIds);
    }

    #endregion

    #region UIKit.IUITableViewDataSource

    public UIKit.UITableViewCell CellAtIndexInTableView(UIKit.UITableView tableView, int index)
    {
        // Cells are only created or reused here. CellAtIndexInTableViewWillAppear fills in their
        // content.
        return tableView.ReuseOrCreateCell<MailCell>(this.contentEmailsMailTableView.cellPrefab, UIKit.UITableViewCellLifeCycle.RecycleWhenDisappeared);
    }

    public int NumberOfCellsInTableView(UIKit.UITableView tableView)
    {
        return this.showMails.Count;
    }

    #endregion

    #region UIKit.IUITableViewDelegate

    public float LengthForCellInTableView(UIKit.UITableView tableView, int index)
    {
        // Every row has the same fixed length of 48.
        return 48;
    }

    public void CellAtIndexInTableViewWillAppear(UIKit.UITableView tableView, int index)
    {
        var cell = tableView.GetLoadedCell<MailCell>(index);
        // Each bound cell reports its selection to OnCellSelect.
        cell.selectAction = OnCellSelect;
        var mail = showMails[index];
        cell.SetMail(mail);
        // Selects the cell again only when no cell is selected and this cell holds selectedMail.
        // This restores the focus after a reload or after scrolling back.
        if (selectedMail != null && this.selectedCell == null && mail.MailBoxId == selectedMail.MailBoxId)
        {
            listFoucsImg.SetVisible();
            SelectCell(cell);
        }
    }

    public void CellAtIndexInTableViewDidDisappear(UIKit.UITableView tableView, int index)
    {
        // showMails may have been replaced by a shorter list since this cell appeared, so indexes
        // past the end are skipped.
        if (index >= showMails.Count) return;
        var mail = showMails[index];
        // When the selected mail's cell leaves the view, only selectedCell is cleared.
        // selectedMail stays, so the cell can be selected again when it reappears.
        if (selectedMail != null && mail.MailBoxId == selectedMail.MailBoxId)
        {
            listFoucsImg.SetVisible(false);
            SelectCell(null);
        }
    }

    #endregion
}
