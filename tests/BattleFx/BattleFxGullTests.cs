using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The gull thieves of the infinity level (camp → mission panel → infinity mode): its pirate boat (SpawnPirateBoat on the
// level's battle manager) lies off a land as the first wave begins and sends gulls out (AIActionSpineSummon).
[Collection("Game 5 battle skills")]
public class BattleFxGullTests
{
    readonly Game _game;
    public BattleFxGullTests(Game game) => _game = game;

    /// <summary>The first wave called, with it the pirate boat.</summary>
    void FirstWave(SceneManagerInfinity scene)
    {
        Assert.True(_game.Until(() => scene.nextWaveBtn.gameObject.activeInHierarchy, 120));
        _game.Step(100); // the button takes one tap in 1.5 s
        scene.nextWaveBtn.onClick.Invoke();
        Assert.True(_game.Until(() => Object.FindObjectOfType<PirateBoat>()), "the boat came with the first wave");
    }

    // A gull flies to the home base and steals 5 coins (AIActionStealCoin), flies back to where it reached land;
    // a tower then built shoots it down and it drops the stolen coins (Gull.HpComp_OnDie). Given up back to camp.
    [Fact]
    public void APirateBoatsGullStealsCoinsAndDropsThemShotDown()
    {
        var scene = BattleTests.ToInfinityBattle(_game);
        var errors = _game.Errors.Count;
        try
        {
            FirstWave(scene);
            bool Rewards() { if (Time.timeScale > 0) return false; BattleFxPlay.CloseRewards(_game); return false; } // a cleared wave's reward windows
            Gull Thief() => Object.FindObjectsOfType<Gull>().FirstOrDefault(g => g.actualSteal > 0);
            Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && Thief(), 60 * 15), "a gull stole at the home base");
            var gull = Thief();
            Assert.Equal(5, gull.actualSteal);
            Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && gull.landingPos != default && Vector2.Distance(gull.transform.position, gull.landingPos) < 0.6f, 60 * 10), "and flew back");

            Rewards();
            var cells = from x in Enumerable.Range(-2, 5) from y in Enumerable.Range(-2, 5) where x != 0 || y != 0 orderby x * x + y * y select new Vector3(x, y);
            var tower = BuildManager.Instance.InHandCards.First(c => c.id.ToString().StartsWith("bd_")).id; // the tower dealt
            Assert.True(cells.Any(cell => BattleFxPlay.Build(_game, tower, gull.landingPos + cell)), "a tower built beside where the gull waits");
            // (the tower may shoot at the boat first)
            Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && !Rewards() && !gull.GetComponent<HPComponent>().IsAlive(), 60 * 40), $"shot down: gull {gull.gameObject.activeSelf} {gull.transform.position} hp {gull.GetComponent<HPComponent>().HP} time {Time.timeScale} hearts {HomeBaseController.Instance.Heart} over {scene.bGameOver} towers "
                + string.Join(",", BuildManager.Instance.PlacedBuildingsList.Select(t => $"{t.name} {t.transform.position} {t.GetComponent<AIController>()?.aiInfo.target?.name} {t.GetComponent<AIController>()?.currentAction?.GetType().Name}")));
            var dropped = Object.FindObjectsOfType<Item>().Count(i => i.id == EPropId.misc_coin && Vector2.Distance(i.transform.position, gull.transform.position) < 2);
            Assert.True(dropped >= 5, $"it dropped the stolen coins: {dropped}");
            _game.Step(10);
            BattleFxPlay.PickCurse(_game);
            var fresh = _game.Errors.Skip(errors).Where(e => !e.Contains("HomeBaseController.OnTriggerStay2D")).ToList();
            Assert.True(fresh.Count == 0, string.Join("\n", fresh));
        }
        finally
        {
            BattleFxPlay.CloseRewards(_game);
            BattleFxPlay.PickCurse(_game);
            BattleTests.GiveUpInfinity(_game);
        }
    }
    // A tap on the pirate boat (an Interactable on the enemies' layer) opens its window; its bribe row's price paid,
    // the boat turns to the player's side (the servants' layer, no enemy).
    [Fact]
    public void ATapOnThePirateBoatOpensItsWindowAndABribeTurnsIt()
    {
        var scene = BattleTests.ToInfinityBattle(_game);
        var errors = _game.Errors.Count;
        try
        {
            FirstWave(scene);
            var boat = Object.FindObjectOfType<PirateBoat>();
            var window = UIManager.Instance.UIInteractiveWindowPanel;
            Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && PlayerController.Instance.Coin.Value >= 20, 60 * 30), "coins for the bribe");
            Assert.True(_game.Until(() => // tapped (again once a curse offered meanwhile is taken)
            {
                if (BattleFxPlay.PickCurse(_game)) return false;
                BattleFxPlay.Touch(HedgehogTeam.EasyTouch.EasyTouch.EvtType.On_TouchStart, boat.transform.position);
                _game.Step(3);
                BattleFxPlay.Touch(HedgehogTeam.EasyTouch.EasyTouch.EvtType.On_TouchUp, boat.transform.position);
                return _game.Until(() => window.bActive, 30);
            }, 30), "its window opened");
            Assert.Equal(2, window.transform.GetChild(2).Cast<Transform>().Count(r => r.gameObject.activeSelf)); // bribe and bet
            var paid = 0;
            PlayerController.Instance.OnCostCoin += amount => paid += amount;
            window.transform.GetChild(2).GetChild(0).GetChild(4).GetComponent<Button>().onClick.Invoke();
            Assert.True(_game.Until(() => boat.bBribed, 300), "bribed");
            Assert.Equal(BattleLevel.ServantLayer, boat.gameObject.layer);
            Assert.False(boat.GetComponent<HPComponent>().isEnemy);
            Assert.Equal(20, paid);
            var fresh = _game.Errors.Skip(errors).Where(e => !e.Contains("HomeBaseController.OnTriggerStay2D")).ToList();
            Assert.True(fresh.Count == 0, string.Join("\n", fresh));
        }
        finally
        {
            BattleFxPlay.CloseRewards(_game);
            BattleFxPlay.PickCurse(_game);
            BattleTests.GiveUpInfinity(_game);
        }
    }
}
