using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The magicians' wizard barracks and the stone golem's summon, taken from the card giver of the host's first battle (CardsTests' path).
[Collection("Game")]
public class WizardsTests
{
    readonly Game _game;
    readonly CardsTests _cards;
    public WizardsTests(Game game) => (_game, _cards) = (game, new CardsTests(game));

    // Three of each wizard barracks draw their magic circle; their wizards' spells frog (biting nothing), freeze and rewind the crabs, their
    // strikes fill the circle's energy, full, the lead barracks lays its circle strike over the circle (the freezes' for four seconds).
    [Fact]
    public void TheWizardsCirclesStrikeAndTheirSpellsLand()
    {
        try
        {
            _cards.OverBattles(() =>
            {
                var errors = _cards.ToCardGiver();
                // played as a player who lets the wizards work: the next wave called once the crabs before it are gone and every wizard's energy is full
                bool Ready() => BuildManager.Instance.PlacedBuildingsList.Where(b => b.GetComponent<MagicCircleDot>()).SelectMany(b => b.GetComponent<CraftBarrack>().containServants)
                    .All(s => s.GetComponent<EnergyComponent>().Energy >= s.GetComponent<EnergyComponent>().MaxEnergy);
                _cards.Pace = () => !CardsTests.PickCurse() && (Object.FindObjectOfType<Enemy>() || !Ready() || !CardsTests.PressNextWave());
                var laid = new HashSet<EPropId>();
                foreach (var (barracks, _) in BattleCards.Wizards)
                {
                    var dots = _cards.Circle(_cards.Build(barracks));
                    Assert.True(_game.Until(() => _cards.Pace() && dots.All(d => d.activatingDot.Count == 3 && d.magicCircle), 120), "the magic circle of " + barracks);
                    foreach (var d in dots)
                        ((AIActionAttack)d.GetComponent<AIController>().GetActionById(0)).OnSpawnAtkProp += p =>
                        {
                            if (Vector3.Distance(p.transform.position, d.magicCircle.position) < 0.01f && p.transform.localScale == d.magicCircle.localScale
                                && (barracks != EPropId.pi_assemblyFreezeWizard_i || p.GetComponent<AutoDespawn>().DespawnAfterSecond == 4)) laid.Add(barracks);
                        };
                }
                var spells = new HashSet<EBuffId>();
                var shots = new Dictionary<EPropId, int>();
                foreach (var (barracks, _) in BattleCards.Wizards)
                    foreach (var sv in BuildManager.Instance.PlacedBuildingsList.Where(b => b.id == barracks).SelectMany(b => b.GetComponent<CraftBarrack>().containServants))
                        ((AIActionSpineAttack)sv.GetComponent<AIController>().GetActionById(2)).OnSpawnAtkProp += p => shots[barracks] = shots.GetValueOrDefault(barracks) + 1;
                var cast = new[] { EBuffId.dbf_beFrog, EBuffId.dbf_freeze, EBuffId.dbf_rewind };
                var unchanged = 0; // frames a frogged crab kept its bite (a frog bites nothing)
                Assert.True(_game.Until(() =>
                {
                    spells.UnionWith(Object.FindObjectsOfType<Enemy>().SelectMany(e => e.GetComponent<BuffComponent>().InBuff).Select(b => b.id).Intersect(cast));
                    unchanged += Object.FindObjectsOfType<Enemy>().Count(e => e.GetComponent<BuffComponent>().InBuff.Any(b => b.id == EBuffId.dbf_beFrog) && e.GetComponent<AIController>().HitLayers != 0);
                    return _cards.Pace() && laid.Count == 3 && shots.Count == 3 && spells.Count > 0;
                }, 60 * 120), $"laid {string.Join(",", laid)}; spells cast {string.Join(",", shots.Keys)}, seen {string.Join(",", spells)}; game over {GameManager.Instance.SceneManager_TD.bGameOver}, time scale {Time.timeScale}, dialog {(bool)Object.FindObjectOfType<DialogView>()}");
                Assert.Equal(0, unchanged);
                Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
            });
        }
        finally { _game.ToCamp(); }
    }

    // The stone golem tower built, its summon skill dragged onto the land: the golems stand there, the tower plays its summoning and waits.
    // (No next wave called while it readies: alone it keeps no crab from the home base, whose fall pauses the battle.)
    [Fact]
    public void TheGolemTowersSkillSummonsItsGolem()
    {
        try
        {
            _cards.OverBattles(() =>
            {
                var errors = _cards.ToCardGiver();
                var golem = _cards.Build(EPropId.bd_stoneGolemTower_i).GetComponent<GolemTower>();
                Assert.True(_game.Until(() => !CardsTests.PickCurse() && SkillManager.Instance.ReadyGolemTowerList.Contains(golem), 60 * 30), "the golem tower ready");
                var skill = SkillManager.Instance.SkillDict[ESkillId.ps_summonGolem];
                var at = LandManager.Instance.posLandDict.Values.First(l => l.id != 0 && l.spawnWave == 0).CenterPos;
                _cards.Cast(ESkillId.ps_summonGolem, at);
                Assert.Equal(1, SkillManager.Instance.skillUseCount.GetValueOrDefault(ESkillId.ps_summonGolem));
                Assert.Contains(Object.FindObjectsOfType<Servant>(), s => s.id == EPropId.sv_stoneGolem_stone && Vector3.Distance(s.transform.position, at) < 1);
                Assert.Contains(golem, SkillManager.Instance.FiredGolemTowerList);
                Assert.True(golem.lastUseTime > 0 && skill.bCooldown);
                Assert.True(_game.Errors.Count == errors, string.Join("\n", _game.Errors.Skip(errors)));
            });
        }
        finally { _game.ToCamp(); }
    }
}
