using UnityEngine;
using Xunit;

// Damage, HP, shields, death: HPComponent.GetDamage -> armour, shield stack, ModHP -> HandelDie -> OnDie / despawn.
[Collection("Engine")]
public class HpRuleTests
{
    [Fact]
    public void ArmourAndShieldSoakDamageAndALethalHitKills()
    {
        BattleRulesFixture.Managers();
        var go = BattleRulesFixture.Prefab("unit");
        var hp = go.AddComponent<HPComponent>();
        hp.MaxHP = 100; hp.Armor = 20;             // 20 armour resists half of physical damage
        go.SetActive(true);
        Assert.Equal(100f, hp.HP);
        hp.AddShield(new FBuff { val = 1f });       // a shield of 1 point holds a tenth of max HP
        var died = 0;
        hp.OnDie += _ => died++;

        hp.GetDamage(BattleRulesFixture.Hit(40, go.transform));    // 20 after armour, 10 of it into the shield
        Assert.Equal(90f, hp.HP, 3);
        Assert.Equal(0f, hp.CurrentShieldValue);
        hp.GetDamage(BattleRulesFixture.Hit(0, go.transform, mDmg: 30));   // magic ignores armour
        Assert.Equal(60f, hp.HP, 3);

        hp.GetDamage(BattleRulesFixture.Hit(0, go.transform, mDmg: 500));
        Assert.Equal(0f, hp.HP);
        Assert.Equal(1, died);
        Assert.False(hp.IsAlive());
        hp.GetDamage(BattleRulesFixture.Hit(0, go.transform, mDmg: 5));     // the dead take no more hits
        Assert.Equal(1, died);
    }
}
