using UnityEngine;
using Xunit;

// Buff rules: which of two same buffs stays (a buff landing, acting and ending, and the sand storm wearing down a
// tower, are tested through the host's battle in BattleFxSkillTests).
[Collection("Engine")]
public class BuffRuleTests
{
    [Fact]
    public void StackRulesDecideWhichOfTwoSameBuffsStays()
    {
        BattleRulesFixture.Managers();
        var bc = BattleRulesFixture.Unit("unit", 100).GetComponent<BuffComponent>();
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
}
