using System.Collections.Generic;
using UnityEngine;
using Xunit;

// B17 collect coins: ItemManager.SpawnItem throws coin props out of a source; each lands (tween end), is absorbed
// by Item.Update into PlayerController.AddCoin and goes back to the pool. Past 20 coins the rest are paid at once.
[Collection("Engine")]
public class BattleBCoinTests
{
    [Fact]
    public void DroppedCoinsLandAndAreCollectedIntoThePlayersCoins()
    {
        BattleBFixture.Managers();
        var battle = BattleBFixture.Battle();
        var coin = Engine.Prefab("coin");
        coin.AddComponent<SpriteRenderer>();
        coin.AddComponent<CircleCollider2D>();
        coin.AddComponent<Animator>();
        coin.AddComponent<Item>().id = EPropId.misc_coin;
        var pm = BattleBFixture.Prefab("PropManager");
        pm.AddComponent<PropManager>().idPropDict = new Dictionary<EPropId, Prop> { [EPropId.misc_coin] = coin.GetComponent<Item>() };
        pm.SetActive(true);
        new GameObject("LandManager").AddComponent<LandManager>();
        var im = new GameObject("ItemManager").AddComponent<ItemManager>();
        var pc = PlayerController.Instance;
        var before = pc.Coin.Value;
        var counted = battle.TotalGetCoin.Value;

        im.SpawnItem(EPropId.misc_coin, Vector3.zero, Vector3.up, 3);
        Assert.Equal(3, Object.FindObjectsOfType<Item>().Length);
        Assert.Equal(before, pc.Coin.Value);
        Engine.Step(60);
        Assert.Equal(before + 3, pc.Coin.Value);
        Assert.Empty(Object.FindObjectsOfType<Item>());

        im.SpawnItem(EPropId.misc_coin, Vector3.zero, Vector3.up, 25);
        Assert.Equal(before + 8, pc.Coin.Value);
        Engine.Step(120);
        Assert.Equal(before + 28, pc.Coin.Value);
        Assert.Equal(counted + 28, battle.TotalGetCoin.Value);         // counted for the level's result
    }
}
