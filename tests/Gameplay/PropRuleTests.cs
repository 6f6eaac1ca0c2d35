using UnityEngine;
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

        var table = ScriptableObject.CreateInstance<LubanPropAsset>();
        table.propInfos.Add(new PropInfo { id = EPropId.pi_landmine_i, flags = EPropFlags.AssemblyItem, key = "landmine", kindable = true, lv = 1 });
        table.propInfos.Add(new PropInfo { id = EPropId.pi_landmine_ii, flags = EPropFlags.AssemblyItem, key = "landmine", kindable = true, lv = 2 });
        table.propInfos.Add(new PropInfo { id = EPropId.pi_roadBlock_i, flags = EPropFlags.PlaceOutItem, key = "roadBlock", kindable = true, lv = 1 });
        Framework.Resource.AssetsLoader.AddAsset("Assets/Public/Data/PropInfo.asset", table);
        PropManager.autoReimport = true;
        try
        {
            Assert.True(EPropId.pi_landmine_ii.IsAssemblyItem());
            Assert.False(PropManager.IsPlaceOutItem(EPropId.pi_landmine_i));
            Assert.True(PropManager.IsPlaceOutItem(EPropId.pi_roadBlock_i));
            Assert.True(PropManager.IsSameKind(EPropId.pi_landmine_i, EPropId.pi_landmine_ii));
            Assert.False(EPropId.pi_landmine_i.IsSameKind(EPropId.pi_roadBlock_i));
            Assert.Equal(2, PropManager.GetPropLv(EPropId.pi_landmine_ii));
        }
        finally
        {
            PropManager.autoReimport = false;
        }
    }
}
