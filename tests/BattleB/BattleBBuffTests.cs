using UnityEngine;
using Xunit;

// B12 buffs/debuffs and weather rules: which of two same buffs stays; a sand storm's trigger hits and debuffs what
// stands in it (a buff landing, acting and ending is tested through the host's battle in BattleFxSkillTests).
[Collection("Engine")]
public class BattleBBuffTests
{
    [Fact]
    public void StackRulesDecideWhichOfTwoSameBuffsStays()
    {
        BattleBFixture.Managers();
        var bc = BattleBFixture.Unit("unit", 100).GetComponent<BuffComponent>();
        FBuff Slow(float val, float dur, FBuff.StackType st) => new() { id = EBuffId.dbf_assasinSlow, val = val, duration = dur, stackType = st };

        bc.AddBuff(Slow(0.5f, 2, FBuff.StackType.keepLonger));
        Assert.Null(bc.AddBuff(Slow(0.5f, 5, FBuff.StackType.keepLonger)));
        Assert.Equal(5f, Assert.Single(bc.InBuff).duration);
        Assert.Null(bc.AddBuff(Slow(0.3f, 1, FBuff.StackType.discardSelf)));
        Assert.NotNull(bc.AddBuff(Slow(0.8f, 1, FBuff.StackType.keepBiggerVal)));
        Assert.Equal(0.8f, Assert.Single(bc.InBuff).val);
        bc.AddBuff(Slow(0.1f, 1, FBuff.StackType.independent));
        Assert.Equal(2, bc.InBuff.Count);
    }

    [Fact]
    public void SandStormHitsAndDebuffsAUnitStandingInItOnce()
    {
        BattleBFixture.Managers();
        BattleBFixture.Buffs(new FBuff { id = EBuffId.basebf_moveSpdMod, val = 0.5f, duration = 10f });
        var unit = BattleBFixture.Unit("unit", 100);
        unit.gameObject.layer = 8;
        unit.gameObject.AddComponent<Rigidbody2D>();
        unit.gameObject.AddComponent<CircleCollider2D>().radius = 0.3f;

        var storm = BattleBFixture.Prefab("storm");
        var col = storm.AddComponent<BoxCollider2D>();
        col.isTrigger = true; col.size = new Vector2(4, 4);
        storm.AddComponent<AIController>().HitLayers = 1 << 8;
        var ss = storm.AddComponent<SandStorm>();
        ss.bAttackOnTrigger = true;
        ss.triggerAtkParam = new FAtkParam { MDamage = 20, buffVal = 0.5f, buffDuration = 10f };
        ss.triggerAtkBuff = EBuffId.basebf_moveSpdMod;
        storm.SetActive(true);

        Engine.Step(30);
        Assert.Equal(80f, unit.HP, 3);
        Assert.Contains(unit.GetComponent<BuffComponent>().InBuff, b => b.id == EBuffId.basebf_moveSpdMod);
    }
}
