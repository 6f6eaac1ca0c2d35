using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The strange team, brought by a gift code, carries its road blocks into the battle: dragged onto a land cell the road
// block is refused; dragged onto a barrier cell (the ring of wall one cell out from a land) it stands there, closing
// its cell to the path.
[Collection("Game")]
public class RoadBlockTests
{
    readonly Game _game;
    public RoadBlockTests(Game game) => _game = game;

    [Fact]
    public void TheStrangeTeamsRoadBlocksStandOnTheBarrierCellsBesideTheLands()
    {
        var errors = _game.Errors.Count;
        var team = ETeamId.strangeTeam;
        TeamsTests.Gift(_game, "STRANGE", new[] { team });
        try
        {
            CampPanels.ChooseMission(1, team);
            BattleTests.TakeDeal(_game);
            var skill = (PlayerSkillPlaceRoadBlocks)SkillManager.Instance.SkillList.Single();
            var button = UIManager.Instance.UISkillPanel.GetComponentInChildren<SkillBtn>();
            var barrier = Barrier();
            var land = LandManager.Instance.posLandDict.Values.First(l => l.id == 0).CenterPos;
            Drag(button, land + Vector3.right);                                                    // a land cell: refused
            Assert.DoesNotContain(BuildManager.Instance.PlacedBuildingsList, b => b.id == EPropId.pi_roadBlock_i && b.gameObject.activeSelf);
            Drag(button, barrier[0]);
            var block = BuildManager.Instance.PlacedBuildingsList.SingleOrDefault(b => b.id == EPropId.pi_roadBlock_i && b.gameObject.activeSelf);
            Assert.True(block && block.bEstablished, "the road block stands on the barrier cell");
            Assert.False(AstarPath.active.GetNearest(block.GetComponent<Collider2D>().bounds.center).node.Walkable, "its cell closed to the path");
            Assert.True(skill.bCooldown && SkillManager.Instance.skillUseCount[skill.id] == 1, "cast");
        }
        finally { _game.ToCamp(); }
        Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
    }

    /// <summary>Drags the skill's button out and a finger from the home land's middle onto world point at, lifted there.</summary>
    void Drag(SkillBtn button, Vector3 at)
    {
        button.OnDrag(new PointerEventData(EventSystem.current) { position = Camera.main.WorldToScreenPoint(Vector3.zero) });
        for (var f = 0; f <= 20; f++) { BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchDown, Vector3.Lerp(Vector3.zero, at, f / 20f)); _game.Step(); }
        _game.Step(10);
        BattleFxPlay.Touch(EasyTouch.EvtType.On_TouchUp, at);
        _game.Step(10);
    }

    /// <summary>The barrier cells (as a building stands on them) around the lands, nearest the home land first.</summary>
    internal static System.Collections.Generic.List<Vector3> Barrier() => LandManager.Instance.posLandDict.Values.Distinct()
        .SelectMany(l => Enumerable.Range(0, 81).Select(i => l.CenterPos + new Vector3(i % 9 - 4, i / 9 - 4))).Distinct()
        .Where(c => LandManager.Instance.GetCellTag(c) == (int)ETilemapTag.barrier).OrderBy(c => c.magnitude).ToList();
}
