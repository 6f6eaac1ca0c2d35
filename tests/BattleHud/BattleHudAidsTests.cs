using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The battle HUD's aids in the host's battle: a tower card dragged shows the tower's reach round it and grows the
// cancel-drop zone; placed, the reach goes and a tap on the tower shows it again; a card let go over the cancel zone is
// not built and costs nothing. A freeze cast on a crab shows its icon over the crab until the spell ends.
[Collection("Game 6 battle HUD")]
public class BattleHudAidsTests : BattleHudTest
{
    public BattleHudAidsTests(Game game) : base(game) { }

    [Fact]
    public void ADraggedOrTappedTowerShowsItsReachAndACardDroppedOnTheCancelZoneIsNotBuilt()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        var bm = BuildManager.Instance;
        var cancel = UIManager.Instance.UICancelBuildBtn;
        RangeIndicator Reach() => Object.FindObjectsOfType<RangeIndicator>().SingleOrDefault();
        void Shows(Transform tower)
        {
            Assert.Equal(tower, Reach().prop.transform);
            Assert.True(Reach().atkRange.gameObject.activeSelf);
            Assert.Equal((Vector2)tower.GetComponent<AIController>().GetSearchBound().size, (Vector2)Reach().atkRange.localScale);
        }
        Assert.Equal(Vector3.zero, cancel.localScale);
        DragCard(EPropId.bd_arrowTower_i, BuildLand(), during: () => { Shows(bm.newBuilding); Assert.Equal(Vector3.one, cancel.localScale); });
        var tower = Assert.Single(bm.PlacedBuildingsList).transform;
        Assert.Null(Reach());
        Assert.Equal(Vector3.zero, cancel.localScale);
        _game.Step(30);
        Touch(EasyTouch.EvtType.On_TouchStart, OnScreen(tower.position));
        _game.Step(3);
        Touch(EasyTouch.EvtType.On_TouchUp, OnScreen(tower.position));
        _game.Step(5);
        Shows(tower);

        _game.Step(30);
        var coins = PlayerController.Instance.Coin.Value;
        DragCard(EPropId.bd_artillery_i, BuildLand() + Vector3.right, cancel.gameObject);
        Assert.Single(bm.PlacedBuildingsList);
        Assert.Equal(coins, PlayerController.Instance.Coin.Value);
        _game.NoNewErrors();
        _game.ToCamp();
    }

    [Fact]
    public void AFrozenCrabShowsTheFreezeIconUntilTheSpellEnds()
    {
        _game.ToBattle();
        _game.NoNewErrors();
        NextWave();
        var wm = WaveManager.Instance;
        Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && wm.WaveEnemyDict.TryGetValue(1, out var l) && l.Count > 0, 600));
        var crab = wm.WaveEnemyDict[1][0];
        Assert.True(_game.Until(() => Mathf.Abs(crab.position.x) < 6.5f && Mathf.Abs(crab.position.y) < 3.5f, 900)); // in view
        Assert.Equal("AddSkill done", Proxima.ProximaConsole.Run("AddSkill " + ESkillId.crs_plsFreeze));
        _game.Step(30);
        var buffs = crab.GetComponent<BuffComponent>();
        bool Shown() => buffs.buffIndicator.transform.Cast<Transform>()
            .Any(i => i.gameObject.activeSelf && i.GetComponent<Image>().sprite == BuffManager.Instance.BuffDict[EBuffId.skdbf_freeze].icon);
        Assert.False(Shown());
        var screen = OnScreen(crab.position); // the freeze's button dragged onto the crab and let go
        UIManager.Instance.UISkillPanel.transform.GetChild(1).GetComponentInChildren<SkillBtn>().OnDrag(new PointerEventData(EventSystem.current) { position = screen });
        Touch(EasyTouch.EvtType.On_TouchDown, screen);
        _game.Step(3);
        Touch(EasyTouch.EvtType.On_TouchUp, screen);
        _game.Step(5);
        Assert.True(Shown());
        Assert.True(_game.Until(() => !buffs.InBuff.Exists(b => b.id == EBuffId.skdbf_freeze), 300));
        Assert.True(crab.GetComponent<HPComponent>().IsAlive());
        Assert.False(Shown());
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
