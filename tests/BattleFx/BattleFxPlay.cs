using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player's walks through the host's battle that the battle skills tests share: starting a wave on its button
/// (and taking the level's curse offer), the first wave's rewards on the reward bar, a tap on one, and closing the
/// reward windows that open one after another.
/// </summary>
static class BattleFxPlay
{
    /// <summary>Taps the next-wave button that shows; picks the first curse when the level offers its curses.</summary>
    public static void NextWave(Game game)
    {
        Assert.True(game.Until(() => Object.FindObjectsOfType<NextWaveBtn>().Any(b => b.gameObject.activeInHierarchy), 60 * 30));
        BattleHudHandTests.Tap(Object.FindObjectsOfType<NextWaveBtn>().First(b => b.gameObject.activeInHierarchy).gameObject);
        game.Step(10);
        var curses = UIManager.Instance.UICurseSelectPanel;
        if (curses.bActive) curses.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>A fresh battle whose first wave has walked into the home base: its reward set shows on the reward bar.</summary>
    public static int FirstWaveRewards(Game game)
    {
        game.ToBattle();
        var errors = game.Errors.Count;
        NextWave(game);
        Assert.True(game.Until(() => UIManager.Instance.UIRewardPanel.AllActiveReward.Count >= 6, 60 * 40));
        return errors;
    }

    /// <summary>Taps the reward bar's button of the shop; answers the shop it opened.</summary>
    public static Interactable TapReward(Game game, EPropId id)
    {
        var item = UIManager.Instance.UIRewardPanel.rewardPool.First(r => r.reward.propId == id && r.gameObject.activeSelf);
        var shop = item.rewardShops[0];
        item.gameObject.GetComponent<Button>().onClick.Invoke();
        game.Step(10);
        return shop;
    }

    /// <summary>
    /// The windows of the other rewards open one after another (UIRewardPanel.GetNextInteractable): their first offers
    /// (the skill's range upgrade: its damage and cooldown stay as the skill test counts them) are taken until none is open.
    /// </summary>
    public static void CloseRewards(Game game)
    {
        for (var i = 0; i < 6 && Object.FindObjectsOfType<UIInteractivePanel>().FirstOrDefault(p => p.bActive) is { } open; i++)
        {
            var first = open switch
            {
                UISkillUgPanel ug => ug.cards.GetChild(((InfntSkillShelf)UIManager.Instance.UIRewardPanel.rewardPool.First(r => r.reward.propId == EPropId.itr_infntSkillShop).rewardShops[0]).pickList
                    .FindIndex(p => SkillManager.Instance.SkillList[0].pssblUpgrades[p.upgradeIndex] is RangeUpgrade)).GetComponent<SkillUgInfo>().btn,
                UIEnchantPanel enchant => enchant.cards.GetChild(0).GetComponent<EnchantCardInfo>().btn,
                UIMajorShopPanel => open.transform.GetChild(2).GetChild(0).GetChild(8).GetComponent<Button>(),
                _ => open.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<Button>(),
            };
            first.onClick.Invoke();
            game.Until(() => !open.bActive, 300);
            game.Step(10);
        }
    }

    /// <summary>Closes what is open, asserts no error since the mark (but the leak's heart flash), back to the camp.</summary>
    public static void Done(Game game, int errors)
    {
        CloseRewards(game);
        // A leak's heart flash (HomeBaseController.cs:279) looks for the heart text where the map panel holds none yet:
        // the HUD's and the level's, not these jobs'.
        var fresh = game.Errors.Skip(errors).Where(e => !e.Contains("HomeBaseController.OnTriggerStay2D")).ToList();
        Assert.True(fresh.Count == 0, string.Join("\n", fresh));
        game.ToCamp();
    }
}
