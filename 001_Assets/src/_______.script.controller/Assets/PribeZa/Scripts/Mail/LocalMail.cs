/*
 * Pairs a server mail record with locally cached read, accepted and deleted flags, and formats
 * either this local view or a raw server mail as a one-line log string.
 */
using System;

public class LocalMail
{
    //【必填】线上邮件数据
    public BraroNia.MailService.V1.ApiMailResponse onlineMail;
    //本地缓存的邮件阅读状态
    public bool isRead;
    //本地缓存的邮件接收状态
    public bool isAccepted;
    //本地缓存的邮件删除状态
    public bool isDeleted;
    //是否有附件
    public bool hasAttachment
    {
        // onlineMail and its MailBox must be set before this property, MailBoxId or ToString is
        // used, since each one reads through them.
        get { return onlineMail.MailBox.Attachments.Count > 0; }
    }

    public Guid MailBoxId => onlineMail.MailBox.MailBoxId;
        
    public override string ToString()
    {
        // The accepted status is shown only when the mail has attachments.
        return onlineMail.MailBox.Attachments.Count != 0 ? 
            $"本地：MailBoxId: {MailBoxId}, 已读: {isRead}, 已删除: {isDeleted}，已接收: {isAccepted}, 附件数量: {onlineMail.MailBox.Attachments.Count}" : 
            $"本地：MailBoxId: {MailBoxId}, 已读: {isRead}, 已删除: {isDeleted}, 无附件";
    }
    
    public static string ToStringByOnlineMail(BraroNia.MailService.V1.ApiMailResponse onlineMail)
    {
        return onlineMail.MailBox.Attachments.Count != 0 ? 
            $"线上：MailBoxId: {onlineMail.MailBox.MailBoxId}, 已读: {onlineMail.IsRead}，已接收: {onlineMail.IsAccepted}, 附件数量: {onlineMail.MailBox.Attachments.Count}" : 
            $"线上：MailBoxId: {onlineMail.MailBox.MailBoxId}, 已读: {onlineMail.IsRead}, 无附件";
    }
}
