using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Research: the player-upgrade levels come back from the player's server items at load and every earned level's
// effect is applied in order; the console's level-up stops at the last level.
[Collection("Engine")]
public class PlayerUpgradeTests
{
    static UpgradeInfo Level(int hearts) => new UpgradeInfo
    {
        upgradeRewards = new List<PermanentReward> { new UpgradeHomebaseHeart { homebaseHeart = hearts } },
    };

    [Fact]
    public void UpgradeLevelsAreRestoredFromThePlayerAndTheirEffectsApplied()
    {
        var game = PlayerUpgradeFixture.Managers();
        game.homeBaseInitHeart = new InstantlySaveLoadValue<int>("homeBaseInitHeart", 3); // set on the manager prefab
        var craft = new GameObject("CraftManager").AddComponent<CraftManager>();
        var heart = new PlayerUpgradeData { id = EPlayerUpgrade.homebaseHeart };
        heart.upgradeInfoEachLv.AddRange(new[] { Level(4), Level(5), Level(6) });
        craft.PlayerUpgradeDataDict[EPlayerUpgrade.homebaseHeart] = heart;
        var item = SdkManager.Player.GetItem(EPlayerUpgrade.homebaseHeart); // as the server sync leaves it
        item.Cnt = 1;
        item.Level = 2;

        game.LoadPlayerUpgrade();
        Assert.True(heart.bUnlock);
        Assert.Equal(2, heart.lv);
        Assert.Equal(5, game.homeBaseInitHeart.Value); // levels 0 and 1 applied, in order

        DebugCommands.LvUpPlayerUpgrade(EPlayerUpgrade.homebaseHeart);
        Assert.Equal(2, heart.lv); // already the last level
    }
}
