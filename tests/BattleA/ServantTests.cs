using UnityEngine;
using Xunit;

// B9: an established barrack spawns its servants from the prop table; a servant that dies is queued at its barrack
// and revived at the barrack when its craft time has passed.
[Collection("Engine")]
public class BattleAServantTests
{
    [Fact]
    public void BarrackSpawnsItsServantsAndRevivesOneThatDies()
    {
        BattleFixture.Managers();
        BattleFixture.PropTable();
        try
        {
            var servant = BattleFixture.PropPrefab<Servant>(EPropId.sv_mouth).gameObject;
            servant.AddComponent<HPComponent>().MaxHP = 50;
            servant.AddComponent<BuffComponent>();
            servant.AddComponent<AIController>();

            var go = new GameObject("barrack");
            go.SetActive(false);
            go.transform.position = new Vector3(5, 5, 0);
            var building = go.AddComponent<Building>();
            var barrack = go.AddComponent<CraftBarrack>();
            barrack.PropTimeNumDict[EPropId.sv_mouth] = new FTimeNum { time = 1, num = 2 };
            go.SetActive(true);
            building.bEstablished = true;              // as Building.Establish leaves it, which then spawns:
            barrack.SpawnAllServant();

            Assert.Equal(2, barrack.containServants.Count);
            var first = barrack.containServants[0];
            Assert.Same(barrack, first.barrack);
            Assert.True(first.gameObject.activeSelf);

            first.GetComponent<HPComponent>().GetDamage(new FHitInfo { atkParam = new FAtkParam(0) { Damage = 100 }, sender = go.transform, reciever = first.transform });
            Engine.Step(60);
            Assert.False(first.gameObject.activeSelf);  // down and queued for revival
            Engine.Step(60 * 7);                        // revival takes at least 6 s
            Assert.True(first.gameObject.activeSelf);
            Assert.Equal(50, first.GetComponent<HPComponent>().HP);
            Assert.Equal(2, barrack.containServants.Count);
            Assert.Empty(BattleFixture.Errors);
        }
        finally
        {
            BattleFixture.Done();
        }
    }
}
