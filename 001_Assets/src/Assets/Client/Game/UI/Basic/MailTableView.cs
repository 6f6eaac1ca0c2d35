/// 邮件列表：UIMailPanel 用 cellPrefab 创建/复用 MailCell
public class MailTableView : UIKit.UITableView
{
    public MailCell cellPrefab;
}
