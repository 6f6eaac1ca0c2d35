using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Detail pop-ups in the host's battle: a long press on the top bar's coin icon, a card or the skill button shows its
// name and info (DetailViewAssets maps the icon to its prop or skill) until the finger lifts; a short press, or one on an
// icon the assets don't map (the pause button), shows nothing. A tap on a card or the skill of the team choice (the
// mission panel's) and of the pause panel's status page shows its name and info in the detail beside it; a card of a
// team not held, also what unlocking it takes and where its cards come from, lines a held team's card doesn't show;
// the war master's row shows its picture.
[Collection("Game 6 battle HUD")]
public class BattleHudDetailTests
{
    readonly Game _game;
    public BattleHudDetailTests(Game game) => _game = game;

    internal void Press(GameObject target, int frames)
    {
        var touch = new Gesture { fingerIndex = 0, pickedUIElement = target };
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchStart, touch);
        for (var i = 0; i < frames; i++)
        {
            _game.Step();
            EasyTouch.Raise(EasyTouch.EvtType.On_TouchDown, touch);
        }
        _game.Step();
    }

    internal void Lift(GameObject target)
    {
        EasyTouch.Raise(EasyTouch.EvtType.On_TouchUp, new Gesture { fingerIndex = 0, pickedUIElement = target });
        _game.Step();
    }

    [Fact]
    public void ALongPressOnTheCoinIconShowsItsDetailUntilTheFingerLifts()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        var icon = _game.Find("coinIcon");

        Press(icon, 10); // a tap, not a long press
        Assert.False(DetailController.IsShowDetail());
        Lift(icon);

        Press(icon, 40);
        Assert.True(DetailController.IsShowDetail());
        var view = DetailController.instance.detailViews[0];
        Assert.Equal("Coin", view.layoutTitleTxt.text);                                 // the texts of the prop table's name for it
        Assert.StartsWith("Pays for the cards", view.layoutInfoTxt.text);
        Lift(icon);
        Assert.False(DetailController.IsShowDetail());

        // a card of the hand (the deck's three are dealt) and the skill button: looked up by the card's icon, the skill's
        foreach (var (target, name, info) in new[] {
            (Object.FindObjectsOfType<BuildBtn>().First(b => b.id == EPropId.bd_arrowTower_i).gameObject, "Arrow tower", "Shoots arrows"),
            (_game.Find("SkillBtn"), "Thunder strike", "Strikes and shocks") })
        {
            Press(target, 40);
            Assert.True(DetailController.IsShowDetail());
            Assert.Equal(name, view.layoutTitleTxt.text);
            Assert.StartsWith(info, view.layoutInfoTxt.text);
            Lift(target);
        }

        var pause = _game.Find("UIPauseBtn");                                           // nothing to tell of it
        Press(pause, 40);
        Assert.False(DetailController.IsShowDetail());
        Assert.True(DetailController.instance.lastDetail.nothingToShow);
        Lift(pause);
        _game.NoNewErrors();
        _game.ToCamp();
    }

    void TapShowsDetail(DetailInfo detail, Button card, Button skill)
    {
        foreach (var (button, part, name, info) in new[] { (card, detail.cardDetail, "Arrow tower", "Shoots arrows"), (skill, detail.otherDetail, "Thunder strike", "Strikes and shocks") })
        {
            Assert.True(CampPanels.Press(button));
            _game.Step(10);
            Assert.True(part.gameObject.activeInHierarchy);
            Assert.Equal(name, part.Find("name").GetComponent<Text>().text);
            Assert.StartsWith(info, part.Find("info").GetComponent<Text>().text);
            Assert.False(detail.unlockContent.gameObject.activeInHierarchy);             // a held team's: no unlock lines
        }
    }

    [Fact]
    public void ATapOnACardOrTheSkillOfTheTeamChoiceAndOfThePausePanelShowsItsDetail()
    {
        _game.ToCamp();
        var errors = _game.Errors.Count;
        CampPanels.Tap(_game.Find("MissionHub"));
        _game.Step(30);
        var panel = UIMissionPanel.instance;
        Assert.True(CampPanels.Press(panel.bottomChangeTeamBtn));
        _game.Step(10);
        MissionTeamContainer Row(ETeamId team) => panel.teamList.GetComponentsInChildren<MissionTeamContainer>().First(c => c.teamId == team);
        Assert.True(Row(ETeamId.warMaster).actualContent.btnImage.sprite);                     // its row shows the team's picture
        // a team not held (the mist shadow): its card tells what unlocking it takes and where its cards come from
        Assert.True(CampPanels.Press(Row(ETeamId.mistShadow).actualContent));
        _game.Step(10);
        Assert.True(CampPanels.Press(panel.scrollCardPanel.GetChild(0).GetComponent<Button>()));
        _game.Step(10);
        var detail = panel.detailDetailInfo;
        Assert.True(detail.unlockContent.gameObject.activeInHierarchy && detail.unlockAccess.gameObject.activeInHierarchy);
        Assert.Equal(("Unlocks at contract level 1", "This team's cards come with its contract, found in the market's chests"), (detail.unlockContent.text, detail.unlockAccess.text));
        Assert.True(CampPanels.Press(panel.scrollCardPanel.GetComponentInChildren<SkillPrepBtn>())); // its skill (the card again would close the detail)
        _game.Step(10);
        Assert.True(CampPanels.Press(Row(ETeamId.warMaster).actualContent));
        _game.Step(10);
        TapShowsDetail(panel.detailDetailInfo, panel.scrollCardPanel.GetChild(0).GetComponent<Button>(), panel.scrollCardPanel.GetComponentInChildren<SkillPrepBtn>());
        Assert.True(CampPanels.Press(panel.bottomSelectedBtn));
        _game.Step(30);
        Assert.True(CampPanels.Press(panel.backBtn));
        _game.Step(30);

        _game.ToBattle();
        Assert.True(_game.Press("UIPauseBtn"));
        _game.Step(30);
        var status = Object.FindObjectOfType<UIPauseStatus>();
        TapShowsDetail(status.detailInfo, status.cardPanel.GetComponentsInChildren<BuildPrepBtn>().First(b => b.id == EPropId.bd_arrowTower_i), status.skillPanel.GetComponentInChildren<SkillPrepBtn>());
        Assert.Empty(_game.Errors.Skip(errors));
        _game.ToCamp();
    }
}
