using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The mail building's panel: its list scrolls with reused cells; a mail is read, then deleted; the
/// building's red dot shows while mails are unread and clears once all are read; then an attachment is claimed.
/// </summary>
[Collection("Game 2 camp")]
public class MailPanelTests
{
    readonly Game _game;
    public MailPanelTests(Game game) => _game = game;

    [Fact]
    public void MailsAreListedScrolledReadAndDeleted()
    {
        _game.ToCamp();
        var account = _game.Server.AccountOf(SdkManager.userState.User.Id);
        for (var i = 0; i < 12; i++) account.Mails.Add(new BraroNiaServer.Mail { Title = "News " + i, Content = "Hello " + i });
        CampPanels.Tap(_game.Find("CampMail"));
        _game.Step(60);
        var panel = _game.Find("UIMailPanel").GetComponent<UIMailPanel>();
        var redDot = _game.Find("CampMail").GetComponentInChildren<NpcTitle>(true).redDot;
        var table = panel.contentEmailsMailTableView;
        Assert.True(_game.Until(() => table.GetComponentsInChildren<MailCell>().FirstOrDefault()?.bgTitleTxt.text == "News 11"), "the mails listed"); // on the server's answer
        Assert.True(redDot.gameObject.activeSelf);
        var cells = table.GetComponentsInChildren<MailCell>();
        Assert.InRange(cells.Length, 1, 11); // only the cells in view are loaded

        var end = table.content.sizeDelta.y - table.scrollRect.viewport.rect.height;
        table.content.anchoredPosition = new Vector2(0, end); // a drag to the end
        _game.Step(2);
        var scrolled = table.GetComponentsInChildren<MailCell>();
        Assert.Equal("News 0", scrolled.Last().bgTitleTxt.text);
        Assert.Subset(cells.ToHashSet(), scrolled.ToHashSet()); // the same cells, reused
        table.content.anchoredPosition = Vector2.zero;
        _game.Step(2);

        var mail = table.GetComponentsInChildren<MailCell>().First();
        Assert.True(CampPanels.Press(mail.bgBtn));
        _game.Step(30);
        Assert.Equal("News 11", panel.showTitleTxt.text);
        Assert.True(_game.Until(() => account.Mails.Single(m => m.Title == "News 11").Read));
        Assert.True(CampPanels.Press(panel.showDeleteBtn));
        Assert.True(_game.Press("ConfirmBtn"));
        Assert.True(_game.Until(() => table.GetComponentsInChildren<MailCell>() is { Length: > 0 } listed && listed.All(c => c.bgTitleTxt.text != "News 11")), "the list reloaded without it");
        Assert.True(account.Mails.Single(m => m.Title == "News 11").Deleted);
        Assert.True(CampPanels.Press(panel.bgReadBtn)); // read all
        Assert.True(_game.Until(() => account.Mails.All(m => m.Read || m.Deleted)));
        _game.Step(30);
        Assert.True(CampPanels.Press(panel.transform.Find("backBtn").GetComponent<UnityEngine.UI.Button>()));
        Assert.True(_game.Until(() => !redDot.gameObject.activeSelf));

        // then a mail's attachment (an item id as the client reads it, tid_key) claimed into the player's items
        var diamond = EnumDataTable.GetServerItem(EPropId.misc_diamond);
        _game.Server.AddMail(SdkManager.userState.User.Id, "Gift", ($"{diamond.Tid}_{diamond.Key}", 7));
        var diamonds = EnumDataTable.GetCntProperty(EPropId.misc_diamond).Value;
        CampPanels.Tap(_game.Find("CampMail"));
        Assert.True(_game.Until(() => table.GetComponentsInChildren<MailCell>().Any(c => c.bgTitleTxt.text == "Gift")));
        Assert.True(CampPanels.Press(table.GetComponentsInChildren<MailCell>().First(c => c.bgTitleTxt.text == "Gift").bgBtn));
        _game.Step(30);
        Assert.Single(panel.showRewardLayout.GetComponentsInChildren<ObjectItem>()); // the attachment shown
        Assert.Equal("Claim", panel.showClaimBtn.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.True(CampPanels.Press(panel.showClaimBtn));
        Assert.True(_game.Until(() => EnumDataTable.GetCntProperty(EPropId.misc_diamond).Value == diamonds + 7));
        Assert.True(_game.Until(() => UIManager.Instance.UIItemDisplayPanel.bActive)); // shown as a reward
        Assert.True(CampPanels.Press(UIManager.Instance.UIItemDisplayPanel.GetComponent<UnityEngine.UI.Button>()));
        _game.Step(60); // the list reloads half a second after the claim
        Assert.True(CampPanels.Press(panel.transform.Find("backBtn").GetComponent<UnityEngine.UI.Button>()));
        _game.Step(30);
        _game.NoNewErrors();
    }
}
