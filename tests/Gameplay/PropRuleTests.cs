using Xunit;

// The prop table every placement, targeting and reward rule asks (PropManager over the one EPropId and PropInfo).
[Collection("Engine")]
public class PropRuleTests
{
    // ids and teams are saved, localized and parsed back by name: range markers must not steal a real id's name
    [Fact]
    public void EveryRealIdKeepsItsOwnName()
    {
        foreach (var name in System.Enum.GetNames(typeof(EPropId)))
        {
            var isMarker = name.EndsWith("Begin") || name.EndsWith("End") || name.EndsWith("_start") || name.EndsWith("_end")
                           || name is "mt_soil" or "nenemy001" or "nene184" or "nnpc1" or "nnpc21";
            if (!isMarker)
                Assert.Equal(name, ((EPropId)System.Enum.Parse(typeof(EPropId), name)).ToString());
        }
        Assert.Equal("warMaster", ETeamId.warMaster.ToString());
        Assert.Equal(ETeamId.warMaster, ETeamSkin.warMaster_iii.ToTeamId());
        Assert.Equal("iii", ETeamSkin.warMaster_iii.ToSkinString());
    }

    [Fact]
    public void KindRangesComeFromTheIdAndFlagsFromThePropInfoTable()
    {
        Assert.True(PropManager.IsBuilding(EPropId.bd_crystalTower_UP_i));
        Assert.True(PropManager.IsEnemy(EPropId.enm_desert_beetle_ii));
        Assert.True(PropManager.IsMonster(EPropId.mt_pirateBoat));
        Assert.True(PropManager.IsItem(EPropId.it_stone));
        Assert.False(PropManager.IsItem(EPropId.bd_crystalTower_UP_i));
        Assert.False(PropManager.IsEnemy(EPropId.enemyEnd));

        // flags, kinds and levels from the program's one prop table
        ShippedPropTable.Use();
        Assert.True(PropManager.IsMisc(EPropId.misc_token));
        Assert.True(PropManager.IsChestItem(EPropId.misc_chest_l));
        Assert.False(PropManager.IsChestItem(EPropId.misc_diamond));
        Assert.True(PropManager.IsPlaceOutItem(EPropId.pi_roadBlock_i));
        Assert.False(PropManager.IsPlaceOutItem(EPropId.pi_landmine_i));
        Assert.False(EPropId.pi_landmine_i.IsSameKind(EPropId.pi_roadBlock_i));
        Assert.False(PropManager.IsSameKind(EPropId.misc_scroll_s, EPropId.misc_scroll_l));   // same key, not kindable
        Assert.Equal(2, PropManager.GetPropLv(EPropId.enm_desert_beetle_ii));
    }
}
