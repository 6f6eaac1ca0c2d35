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

    // The skill shelf's panel offers the team skill's three SU options (the game paused); the card picked (the
    // range's) upgrades the skill with its option (3×3 -> 4×4 the first time), and the panel closes.
    [Fact]
    public void TheSkillShelfOffersTheSkillsUpgradesAndTheOnePickedUpgradesIt()
    {
        FirstWaveRewards();
        var shelf = (InfntSkillShelf)TapReward(EPropId.itr_infntSkillShop);
        var panel = UIManager.Instance.UISkillUgPanel;
        Assert.True(panel.bActive);
        Assert.Equal(0f, Time.timeScale);
        var skill = Assert.IsType<PlayerSkillPlaceSkill>(SkillManager.Instance.SkillList.Single());
        Assert.Equal(3, panel.cards.Cast<Transform>().Count(c => c.gameObject.activeSelf));
        Assert.Equal(new[] { 0, 1, 2 }, shelf.pickList.Select(p => p.upgradeIndex).OrderBy(i => i));
        // the range option (the skill keeps its upgrades into later battles; the thunder test counts its damage)
        var card = shelf.pickList.FindIndex(p => skill.pssblUpgrades[p.upgradeIndex] is RangeUpgrade);
        var chosen = shelf.pickList[card].upgradeIndex;
        var count = skill.pssblUpgrades[chosen].currentCount;
        var range = skill.range;

        panel.cards.GetChild(card).GetComponent<SkillUgInfo>().btn.onClick.Invoke();
        Assert.True(_game.Until(() => !panel.bActive, 300));
        Assert.Equal(count + 1, skill.pssblUpgrades[chosen].currentCount);
        Assert.Equal(count + 1, SkillManager.Instance.SkillIdWithUpgradeNumDict[skill.id][chosen]);
        Assert.Equal(range + Vector2.one, skill.range);
        Done();
    }

    // The skill keeps its upgrades into the next battle, as the manager's skill (SkillManager.SkillDict) holds them:
    // the range taken in one battle is the skill's range in the next.
    [Fact]
    public void ASkillKeepsItsUpgradesIntoTheNextBattle()
    {
        FirstWaveRewards();
        var shelf = (InfntSkillShelf)TapReward(EPropId.itr_infntSkillShop);
        var skill = Assert.IsType<PlayerSkillPlaceSkill>(SkillManager.Instance.SkillList.Single());
        var card = shelf.pickList.FindIndex(p => skill.pssblUpgrades[p.upgradeIndex] is RangeUpgrade);
        var option = skill.pssblUpgrades[shelf.pickList[card].upgradeIndex];
        UIManager.Instance.UISkillUgPanel.cards.GetChild(card).GetComponent<SkillUgInfo>().btn.onClick.Invoke();
        Assert.True(_game.Until(() => !UIManager.Instance.UISkillUgPanel.bActive, 300));
        var (range, count) = (skill.range, option.currentCount);
        Done();

        _game.ToBattle();
        Assert.Same(skill, SkillManager.Instance.SkillList.Single());
        Assert.Equal(range, skill.range);
        Assert.Equal(count, option.currentCount);
        _game.ToCamp();
    }

    // The repair shop's window offers its repair (free); a tap gives the leaked hearts back (4), the shop's one use
    // is spent and the window closes; the next reward's panel opens.
    [Fact]
    public void TheRepairShopsWindowGivesHeartsBack()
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

    // Between waves the treasure supply's panel offers three treasures; the one taken is owned (BuffManager's
    // treasure buffs), the others go, and the panel closes.
    [Fact]
    public void ATreasureIsTakenBetweenWavesFromTheTreasureSupply()
    {
        FirstWaveRewards();
        var shop = (TreasureBuffShop)TapReward(EPropId.itr_treasureSupply_infinite);
        var panel = UIManager.Instance.UITechBuffPanel;
        Assert.True(panel.bActive);
        var rows = panel.transform.GetChild(2);
        Assert.Equal(3, rows.Cast<Transform>().Count(r => r.gameObject.activeSelf));
        var picked = shop.pickList[1];
        Assert.Equal(BuffManager.Instance.GetBuffById(picked).GetTranslatedName(), rows.GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text);
        Assert.NotEqual(picked.ToString(), rows.GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text);    // its name, not its id

        rows.GetChild(1).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !panel.bActive, 300));
        Assert.Equal(picked, Assert.Single(BuffManager.Instance.OwnedTreasureBuff).id);   // a new battle starts with none
        Done();
    }

    // The curse shop given after the first wave offers two curses (UICurseSelectPanel); the one picked is added as
    // the second wave begins (CurseShop.AddRemoveCursePreNextWaveBegin) and acts on its crabs.
    [Fact]
    public void TheCurseShopsPickedCurseActsOnTheNextWave()
    {
        FirstWaveRewards();
        var shop = (CurseShop)TapReward(EPropId.itr_curseShop);
        var panel = UIManager.Instance.UICurseSelectPanel;
        Assert.True(panel.bActive);
        var picked = shop.pickList[0][0];
        panel.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !panel.bActive, 300));
        Assert.DoesNotContain(picked, CurseManager.Instance.currentCurses);   // not before the next wave
        BattleFxPlay.CloseRewards(_game);

        BattleFxPlay.NextWave(_game);                                     // the level's own curse offer taken too:
        Assert.Contains(picked, CurseManager.Instance.currentCurses);
        Assert.Equal(2, CurseManager.Instance.currentCurses.Count);       // its curse added beside the shop's
        Assert.True(_game.Until(() => WaveManager.Instance.WaveEnemyDict.TryGetValue(2, out var l) && l.Count > 0, 900));
        var crab = WaveManager.Instance.WaveEnemyDict[2][0];
        if (picked.curseMods[0] is EnemySpdMod) Assert.True(crab.GetComponent<AIController>().MoveSpeedMod >= 1.499f);
        else Assert.True(crab.GetComponent<HPComponent>().ModedMaxHP >= crab.GetComponent<HPComponent>().MaxHP * 1.499f);
        Done();
    }

    // The enchant shop's panel offers three enchants of the team's cards (the game paused); the one picked is added
    // to its card (the card's enchants, BuildManager's card type info), the shop's one use is spent and the panel closes.
    [Fact]
    public void TheEnchantShopsPickedEnchantGoesOnItsCard()
    {
        FirstWaveRewards();
        var shop = (EnchantShop)TapReward(EPropId.itr_enchantShop_infinite);
        var panel = UIManager.Instance.UIEnchantPanel;
        Assert.True(panel.bActive);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(3, panel.cards.Cast<Transform>().Count(c => c.gameObject.activeSelf));
        var picked = shop.pickList[1];
        var card = panel.cards.GetChild(1).GetComponent<EnchantCardInfo>();
        Assert.Equal(BuffManager.GetBuffByInfo(picked.buffInfo).GetTranslatedName(), card.nameTxt.text);
        Assert.NotEqual(picked.buffInfo.id.ToString(), card.nameTxt.text);                // its name, not its id
        var enchants = BuildManager.Instance.GetCardTypeInfo(picked.cardInfo.id).buffInfos;
        var count = enchants.Count;

        card.btn.onClick.Invoke();
        Assert.True(_game.Until(() => !panel.bActive, 300));
        Assert.Equal(count + 1, enchants.Count);
        Assert.Same(picked.buffInfo, enchants.Last());
        Assert.False(shop.gameObject.activeSelf);
        Done();
    }

    // The card shop's panel offers the team's three cards (the game paused); the one picked goes into the deck (as
    // many copies as a deck holds), the shop's one use is spent and the panel closes.
    [Fact]
    public void TheCardShopsPickedCardGoesIntoTheDeck()
    {
        FirstWaveRewards();
        var shop = (MajorShop)TapReward(EPropId.itr_majorBdShop_infinite);
        var panel = UIManager.Instance.UIMajorShopPanel;
        Assert.True(panel.bActive);
        Assert.Equal(0f, Time.timeScale);
        var cards = panel.transform.GetChild(2);
        Assert.Equal(3, cards.Cast<Transform>().Count(c => c.gameObject.activeSelf));
        var picked = shop.pickList[2];
        Assert.Equal(PropManager.GetProp(picked.id).GetTranslatedName(), cards.GetChild(2).GetChild(0).GetComponent<Text>().text);
        Assert.NotEqual(picked.id.ToString(), cards.GetChild(2).GetChild(0).GetComponent<Text>().text);   // its name, not its id
        var count = BuildManager.Instance.GetCardTypeInfo(picked.id).getCount;

        cards.GetChild(2).GetChild(8).GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !panel.bActive, 300));
        Assert.Equal(count + picked.GetMaxNum(), BuildManager.Instance.GetCardTypeInfo(picked.id).getCount);
        Assert.False(shop.gameObject.activeSelf);
        Done();
    }

    // The card remover's panel lists the deck's cards; a card tapped shows in the detail, and the remove button takes
    // all its copies out of the deck (hand, pile and discards, by the prop table's baseId) and the card out of the deck's list.
    [Fact]
    public void TheCardRemoverTakesTheCardsCopiesOutOfTheDeck()
    {
        FirstWaveRewards();
        var shop = (MajorMinorRemover)TapReward(EPropId.itr_majorMinorRemover);
        var panel = UIManager.Instance.UICardRemoverPanel;
        Assert.True(panel.bActive);
        Assert.Equal(BuildManager.Instance.AllCardTypeInfo.Count, panel.cardContainer.Cast<Transform>().Count(c => c.gameObject.activeSelf));
        var index = shop.pickList.FindIndex(c => c.id == BattleLevel.Barracks); // the towers keep their enchants for the enchant shop
        var card = shop.pickList[index];
        var copies = BuildManager.Instance.InHandCards.Concat(BuildManager.Instance.InPileCards).Concat(BuildManager.Instance.DiscardCards);
        Assert.Equal(card.GetMaxNum(), copies.Count(c => c.id == card.id));

        panel.cardContainer.GetChild(index).GetComponent<BuildPrepBtn>().onClick.Invoke();
        Assert.Equal(card.id, panel.cardDetail.GetComponent<CardDetail>().inCardTypeInfo.id);
        Assert.Equal("Kills", panel.killTxt.transform.parent.Find("label").GetComponent<Text>().text); // a row's label reads its term
        panel.cardDetail.Find("btn").GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !BuildManager.Instance.AllCardTypeInfo.ContainsKey(card.id), 300));
        Assert.DoesNotContain(copies, c => c.id == card.id);
        Assert.DoesNotContain(shop.pickList, c => c.id == card.id);
        Done();
    }

    int _errors;
    void FirstWaveRewards() => _errors = BattleFxPlay.FirstWaveRewards(_game);
    Interactable TapReward(EPropId id) => BattleFxPlay.TapReward(_game, id);
    void Done() => BattleFxPlay.Done(_game, _errors);
}
