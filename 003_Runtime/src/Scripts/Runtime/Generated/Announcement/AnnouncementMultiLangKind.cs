namespace BraroNia.Announcement.V1
{
    /// <summary>How an announcement's payload is shown: plain text, HTML, or a link with a button.</summary>
    public enum AnnouncementMultiLangKind
    {
        PlainTextWithoutButton = 0,
        HtmlWithoutButton = 1,
        LinkUrlWithButton = 2
    }
}
