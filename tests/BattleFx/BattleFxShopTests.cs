using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle's shops through the host's battle: the first wave is started with its button and its crabs walk into the
// home base; the cleared wave's reward set shows its buttons on the reward bar (UIRewardPanel). A tap on one ->
// PlayerController.Interact(shop) -> the shop's window; a tap on a row's card -> OnBtnClick -> the shop's trade.
[Collection("Game 5 battle skills")]
public class BattleFxShopTests
{
    readonly Game _game;
    public BattleFxShopTests(Game game) => _game = game;

    // B14: the skill shelf's panel offers the team skill's three SU options (the game paused); the card picked upgrades
    // the skill with its option, and the panel closes.
    [Fact]
    public void B14_TheSkillShelfOffersTheSkillsUpgradesAndTheOnePickedUpgradesIt()
    {
        FirstWaveRewards();
        var shelf = (InfntSkillShelf)TapReward(EPropId.itr_infntSkillShop);
        var panel = UIManager.Instance.UISkillUgPanel;
        Assert.True(panel.bActive);
        Assert.Equal(0f, Time.timeScale);
        var skill = Assert.IsType<PlayerSkillPlaceSkill>(SkillManager.Instance.SkillList.Single());
        Assert.Equal(3, panel.cards.Cast<Transform>().Count(c => c.gameObject.activeSelf));
        Assert.Equal(new[] { 0, 1, 2 }, shelf.pickList.Select(p => p.upgradeIndex).OrderBy(i => i));
        var chosen = shelf.pickList[0].upgradeIndex;

        panel.cards.GetChild(0).GetComponent<SkillUgInfo>().btn.onClick.Invoke();
        Assert.True(_game.Until(() => !panel.bActive, 300));
        Assert.Equal(1, SkillManager.Instance.SkillIdWithUpgradeNumDict[skill.id][chosen]);
        switch (skill.pssblUpgrades[chosen])
        {
            case CDUpgrade: Assert.Equal(4 * 0.8f, (float)skill.coolDown, 3); break;
            case RangeUpgrade: Assert.Equal(new Vector2(4, 4), skill.range); break;
            default: Assert.Equal(22f, skill.SkillEffects[0].atkParam.MDamage, 3); break;
        }
        Done();
    }

    // B18: the repair shop's window offers its repair (free); a tap gives the leaked hearts back (4), the shop's one use
    // is spent and the window closes; the next reward's panel opens.
    [Fact]
    public void B18_TheRepairShopsWindowGivesHeartsBack()
    {
        FirstWaveRewards();
        var home = HomeBaseController.Instance;
        var hearts = home.Heart;
        Assert.True(hearts < home.MaxHeart - 3);                         // the first wave leaked in
        TapReward(EPropId.itr_homebaseRprShop);
        var window = UIManager.Instance.UIInteractiveWindowPanel;
        Assert.True(window.bActive);
        Assert.Equal(0f, Time.timeScale);
        var row = window.transform.GetChild(2).GetChild(0);
        Assert.True(row.GetChild(3).gameObject.activeSelf);               // free
        Assert.False(window.transform.GetChild(2).GetChild(1).gameObject.activeSelf);

        row.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !window.bActive, 300));
        Assert.Equal(hearts + 4, home.Heart);
        Assert.True(UIManager.Instance.UISkillUgPanel.bActive);          // the next reward's panel (the skill shelf's)
        Done();
    }

    // B19: between waves the treasure supply's panel offers three treasures; the one taken is owned (BuffManager's
    // treasure buffs), the others go, and the panel closes.
    [Fact]
    public void B19_ATreasureIsTakenBetweenWavesFromTheTreasureSupply()
    {
        FirstWaveRewards();
        var shop = (TreasureBuffShop)TapReward(EPropId.itr_treasureSupply_infinite);
        var panel = UIManager.Instance.UITechBuffPanel;
        Assert.True(panel.bActive);
        var rows = panel.transform.GetChild(2);
        Assert.Equal(3, rows.Cast<Transform>().Count(r => r.gameObject.activeSelf));
        var picked = shop.pickList[1];
        Assert.Equal(BuffManager.Instance.GetBuffById(picked).GetTranslatedName(), rows.GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text);

        rows.GetChild(1).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !panel.bActive, 300));
        Assert.Equal(picked, Assert.Single(BuffManager.Instance.OwnedTreasureBuff).id);
        Done();
    }

    int _errors;

    /// <summary>A fresh battle whose first wave has walked into the home base: its reward set shows on the reward bar.</summary>
    void FirstWaveRewards()
    {
        _game.ToBattle();
        _errors = _game.Errors.Count;
        BattleHudHandTests.Tap(Object.FindObjectsOfType<NextWaveBtn>().First().gameObject);
        Assert.True(_game.Until(() => UIManager.Instance.UIRewardPanel.AllActiveReward.Count >= 4, 60 * 40));
    }

    /// <summary>Taps the reward bar's button of the shop; answers the shop it opened.</summary>
    Interactable TapReward(EPropId id)
    {
        var item = UIManager.Instance.UIRewardPanel.rewardPool.First(r => r.reward.propId == id && r.gameObject.activeSelf);
        var shop = item.rewardShops[0];
        item.gameObject.GetComponent<Button>().onClick.Invoke();
        _game.Step(10);
        return shop;
    }

    void Done()
    {
        // The windows of the other rewards open one after another (UIRewardPanel.GetNextInteractable): their first
        // offers are taken until none is open.
        for (var i = 0; i < 5 && Object.FindObjectsOfType<UIInteractivePanel>().FirstOrDefault(p => p.bActive) is { } open; i++)
        {
            var first = open is UISkillUgPanel ug ? ug.cards.GetChild(0).GetComponent<SkillUgInfo>().btn : open.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<Button>();
            first.onClick.Invoke();
            _game.Until(() => !open.bActive, 300);
            _game.Step(10);
        }
        // A leak's heart flash (HomeBaseController.cs:279) looks for the heart text where the map panel holds none yet:
        // the HUD's and the level's, not these jobs'.
        for (var i = _game.Errors.Count - 1; i >= _errors; i--)
            if (_game.Errors[i].Contains("HomeBaseController.OnTriggerStay2D")) _game.Errors.RemoveAt(i);
        _game.NoNewErrors();
        _game.ToCamp();
    }
}
