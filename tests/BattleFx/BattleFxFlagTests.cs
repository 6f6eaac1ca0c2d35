using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The rally flag through the host's battle: the archers' and the commanders' barracks taken from the card giver and
// built side by side (Commander.UpdateBarrackInRange: the archers' barracks follows the flag, BuildManager gives the
// flag's skill); the skill's button dragged onto the land places the flag (PlayerSkillPlaceItem), and dragged again
// once cooled down moves it.
[Collection("Game 5 battle skills")]
public class BattleFxFlagTests
{
    readonly Game _game;
    public BattleFxFlagTests(Game game) => _game = game;

    // The archers walk to the flag where it is placed, and follow it where it is moved.
    [Fact]
    public void ACommandersNeighbourRalliesToTheFlagItsSkillPlacesAndFollowsItMoved()
    {
        _game.ToBattle();
        var errors = _game.Errors.Count;
        var mode = GameManager.Instance.placingMode.Value;
        GameManager.Instance.placingMode.Value = 1;                      // the settings' "drag to place"
        try
        {
            BattleFxPlay.NextWave(_game);
            Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && Object.FindObjectOfType<CardGiving>(), 600));
            var land = LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0);
            var cells = Enumerable.Range(0, 25).Select(i => land.CenterPos + new Vector3(i % 5 - 2, i / 5 - 2)).ToList();
            var archers = Build(EPropId.pi_assemblyArcher_i, cells);
            Build(EPropId.pi_assemblyCommander_i, new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down }.Select(d => archers.transform.position + d + Vector3.up * 0.5f).ToList());
            _game.Step(5);
            var barracks = archers.GetComponent<CraftBarrack>();
            Assert.Equal(EPropId.pi_rallyFlag, barracks.followFlagId);
            var skill = Assert.IsType<PlayerSkillPlaceItem>(SkillManager.Instance.SkillList.Single(s => s.id == ESkillId.ps_setRallyFlag));

            var giver = Object.FindObjectOfType<CardGiving>().transform.position;
            var spots = cells.Where(c => LandManager.Instance.IsAvailWalkPos(c) && Vector3.Distance(c, archers.transform.position) > 2.5f && Vector3.Distance(c, giver) > 1).ToList();
            Drag(skill, spots[0]);
            var flag = BuildManager.Instance.RallyFlagDict[EPropId.pi_rallyFlag];
            Assert.True(flag.bEstablished && skill.bCooldown);
            Assert.True(_game.Until(() => Near(barracks, flag), 60 * 10));

            Assert.True(_game.Until(() => !BattleFxPlay.PickCurse(_game) && !skill.bCooldown, 60 * 30));
            var to = spots.Last(s => Vector3.Distance(s, flag.transform.position) > 2);
            Drag(skill, to);
            Assert.Single(BuildManager.Instance.PlacedBuildingsList, b => b.id == EPropId.pi_rallyFlag);
            Assert.True(flag.bEstablished && Vector3.Distance(flag.transform.position + Vector3.up * 0.5f, to) < 1);
            Assert.True(_game.Until(() => Near(barracks, flag), 60 * 10));
            var fresh = _game.Errors.Skip(errors).Where(e => !e.Contains("HomeBaseController.OnTriggerStay2D")).ToList(); // a leak's heart flash: the HUD's
            Assert.True(fresh.Count == 0, string.Join("\n", fresh));
        }
        finally
        {
            GameManager.Instance.placingMode.Value = mode;
            _game.ToCamp();
        }
    }

    static bool Near(CraftBarrack barracks, Building flag) =>
        barracks.containServants.All(s => Vector3.Distance(s.transform.position, flag.transform.position) < 2);

    /// <summary>The card taken from the card giver and built on the first of the cells that takes it.</summary>
    Building Build(EPropId card, System.Collections.Generic.List<Vector3> cells)
    {
        var giver = Object.FindObjectOfType<CardGiving>();
        var window = UIManager.Instance.UIInteractiveWindowPanel;
        Assert.True(_game.Until(() => giver.canInteract, 300));
        BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchStart, giver.transform.position);
        _game.Step(2);
        BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchUp, giver.transform.position);
        Assert.True(_game.Until(() => window.bActive, 60));
        window.transform.GetChild(2).GetChild(giver.availCardList.IndexOf(card)).GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.True(_game.Until(() => !window.bActive, 300));
        var built = cells.Where(c => Vector3.Distance(c, giver.transform.position) > 0.5f).Select(c => BattleFxPlay.Build(_game, card, c)).FirstOrDefault(b => b);
        Assert.True(built, $"{card} built");
        return built;
    }

    /// <summary>Drags the skill's button out along the land to world point at and lifts the finger there.</summary>
    void Drag(PlayerSkill skill, Vector3 at)
    {
        var btn = UIManager.Instance.UISkillPanel.transform.GetChild(SkillManager.Instance.SkillList.IndexOf(skill)).GetComponentInChildren<SkillBtn>();
        btn.OnDrag(new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(at) });
        for (var f = 0; f <= 20; f++) { BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchDown, Vector3.Lerp(Vector3.zero, at, f / 20f)); _game.Step(); }
        _game.Step(20);
        BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchUp, at);
        _game.Step(10);
    }
}
