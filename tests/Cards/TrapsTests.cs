using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The shared cards of the "no team" preset and the trap clip, as the card giver offers them in the host's first battle
// (over two battles, the traps laid on the land cells of the next wave's way): each trap strikes the crabs that walk over
// its cells, the landmine blowing up once; the trap master's barracks built beside the clip boosts it; the 2×1 road
// block, off the way, closes its cells to the path.
[Collection("Game")]
public class TrapsTests
{
    readonly Game _game;
    public TrapsTests(Game game) => _game = game;

    [Fact]
    public void TheSharedTrapsOfTheCardGiverStrikeTheCrabsOnTheirCells()
    {
        var cards = new CardsTests(_game);
        try
        {
            foreach (var part in new[] { new[] { EPropId.pi_landmine_i, EPropId.pi_spike21_i, EPropId.pi_net21_i }, new[] { EPropId.pi_trapClip_i, EPropId.pi_fan12_RT_i } })
                cards.OverBattles(() => // in a fresh battle again when not all was seen: where the next wave's way crosses the land, and what stands there, vary
                {
                    var errors = cards.ToCardGiver();
                    var next = WaveManager.Instance.WaveCount + 1; // the next wave's crabs walk from its spawner to the home base
                    Assert.True(_game.Until(() => !CardsTests.PickCurse() && EnemySpawner.WaveSpawnerDict.ContainsKey(next), 60 * 30), "the next wave's spawner");
                    var land = BattleTests.WayHome(EnemySpawner.WaveSpawnerDict[next][0].transform.position).Select(p => new Vector3(Mathf.Floor(p.x) + 0.5f, Mathf.Floor(p.y) + 0.5f)).Distinct().Where(c => LandManager.Instance.GetCellTag(c) == (int)ELayer.Land).ToList();
                    float Off(Vector3 s) => land.Min(w => Vector3.Distance(w, s));
                    cards._spots = new Queue<Vector3>(land.Concat(land.SelectMany(c => Enumerable.Range(0, 9).Select(i => c + new Vector3(i % 3 - 1, i / 3 - 1))))
                        .Distinct().Where(c => LandManager.Instance.GetCellTag(c) == (int)ELayer.Land).OrderBy(Off));
                    var struck = new HashSet<EPropId>();
                    var traps = part.Select(id =>
                    {
                        var trap = cards.Build(id);
                        ((AIActionSpineAttack)trap.GetComponent<AIController>().GetActionOfType<AIActionSpineAttack>()).OnSpawnAtkProp += _ => struck.Add(id);
                        return trap;
                    }).ToList();
                    if (part[0] == EPropId.pi_trapClip_i)
                    {
                        var clip = traps[0];
                        cards._spots = new Queue<Vector3>(cards._spots.OrderBy(s => Vector3.Distance(s, clip.transform.position) > 1.01f).ThenByDescending(Off)); // beside it, off the way
                        cards.Build(EPropId.pi_assemblyTrapMaster_i);
                        Assert.True(_game.Until(() => clip.GetComponent<AIController>().BuffDrtnMod > 1, 120), "the trap master boosts the clip");
                        cards._spots = new Queue<Vector3>(cards._spots.OrderByDescending(Off));
                        var block = cards.Build(EPropId.pi_roadBlock21_i);
                        Assert.True(_game.Until(() => !AstarPath.active.GetNearest(block.GetComponent<Collider2D>().bounds.center).node.Walkable, 30), "the road block closes its cells to the path");
                    }
                    Assert.True(_game.Until(() => CardsTests.Play() && struck.Count == traps.Count, 60 * 120), "struck: " + string.Join(",", struck));
                    if (part[0] == EPropId.pi_landmine_i)
                        Assert.True(_game.Until(() => !BuildManager.Instance.PlacedBuildingsList.Contains(traps[0]), 60), "the landmine blew up once");
                    Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
                });
        }
        finally { _game.ToCamp(); }
    }

    // The patch land card of the giver, refused on a land cell, laid on the wall one cell out of a first wave's land (its
    // far side, off the home's area): the wall goes, its cell is land, and the team's arrow tower is built on it.
    [Fact]
    public void ThePatchLandOnTheWallBesideALandIsLandATowerStandsOn()
    {
        var cards = new CardsTests(_game);
        try
        {
            var errors = cards.ToCardGiver();
            var lm = LandManager.Instance;
            var land = lm.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0).CenterPos;
            cards.Take(cards._giver, EPropId.po_patchLand);
            bool Ready(EPropId card) => _game.Until(() => !CardsTests.PickCurse() && CardsTests.CardButton(card) is { interactable: true }, 60 * 60);
            Assert.True(Ready(EPropId.po_patchLand), "the patch land in hand");
            Assert.Null(cards.DragCard(EPropId.po_patchLand, cards._spots.Peek()));
            var wall = RoadBlockTests.Barrier().Where(c => c.magnitude > land.magnitude + 2).OrderBy(c => Vector3.Distance(c, land)).First();
            var patch = cards.DragCard(EPropId.po_patchLand, wall);
            Assert.True(patch && patch.bEstablished, $"the patch land laid on the wall {wall}");
            Assert.Equal((int)ETilemapTag.land, lm.GetCellTag(wall));
            Assert.True(Ready(EPropId.bd_arrowTower_i), "the arrow tower affordable");
            Assert.True(cards.DragCard(EPropId.bd_arrowTower_i, wall) is { bEstablished: true }, "the arrow tower built on the patch");
            Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
        }
        finally { _game.ToCamp(); }
    }
}
