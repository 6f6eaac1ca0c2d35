using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine.EventSystems;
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
        PickCurse(game);
    }

    /// <summary>Picks the first curse when the level offers its curses (the game waits paused); true when it did.</summary>
    public static bool PickCurse(Game game)
    {
        var curses = UIManager.Instance.UICurseSelectPanel;
        if (!curses.bActive) return false;
        curses.selectionContainer.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke();
        game.Step(10);
        return true;
    }

    /// <summary>Drags the card of id out of the hand onto world point at and lifts the finger there: the building placed, or null.</summary>
    public static Building Build(Game game, EPropId id, Vector3 at)
    {
        var card = Object.FindObjectsOfType<BuildBtn>().First(b => b.id == id && b.gameObject.activeInHierarchy);
        var drag = new PointerEventData(EventSystem.current) { position = new Vector2(0, 100000) };   // out of the card bar
        card.OnBeginDrag(drag);
        card.OnDrag(drag);
        for (var f = 0; f <= 20; f++) { Touch(EasyTouch.EvtType.On_TouchDown, Vector3.Lerp(Vector3.zero, at, f / 20f)); game.Step(); }
        game.Step(20);
        Touch(EasyTouch.EvtType.On_TouchUp, at);
        card.OnEndDrag(drag);
        game.Step(10);
        return BuildManager.Instance.PlacedBuildingsList.Select(t => t.GetComponent<Building>()).FirstOrDefault(b => b.id == id);
    }

    public static void Touch(EasyTouch.EvtType evt, Vector3 world) =>
        EasyTouch.Raise(evt, new Gesture { fingerIndex = 0, position = Camera.main.WorldToScreenPoint(world) });

    /// <summary>A fresh battle whose first wave has walked into the home base: its reward set shows on the reward bar.</summary>
    public static int FirstWaveRewards(Game game)
    {
        game.ToBattle();
        var errors = game.Errors.Count;
        NextWave(game);
        Assert.True(game.Until(() => UIManager.Instance.UIRewardPanel.AllActiveReward.Count >= 7, 60 * 40));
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
        for (var i = 0; i < 7 && Object.FindObjectsOfType<UIInteractivePanel>().FirstOrDefault(p => p.bActive) is { } open; i++)
        {
            var first = open switch
            {
                UISkillUgPanel ug => ug.cards.GetChild(((InfntSkillShelf)UIManager.Instance.UIRewardPanel.rewardPool.First(r => r.reward.propId == EPropId.itr_infntSkillShop).rewardShops[0]).pickList
                    .FindIndex(p => SkillManager.Instance.SkillList[0].pssblUpgrades[p.upgradeIndex] is RangeUpgrade)).GetComponent<SkillUgInfo>().btn,
                UIEnchantPanel enchant => enchant.cards.GetChild(0).GetComponent<EnchantCardInfo>().btn,
                UIMajorShopPanel => open.transform.GetChild(2).GetChild(0).GetChild(8).GetComponent<Button>(),
                UICardRemoverPanel => open.transform.GetChild(1).GetComponent<Button>(), // gives up (keeps the deck)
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
