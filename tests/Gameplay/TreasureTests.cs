using Extensions;
using UnityEngine;
using Xunit;

// Treasure between waves: the treasure panel equips owned treasure into the selected slot plan; a full set shows its effect.
[Collection("Engine")]
public class TreasureTests
{
    [Fact]
    public void EquippingMovesATreasureBetweenSlotsAndAFullSetIsFound()
    {
        Engine.Reset();
        var go = new GameObject("BuffManager");
        go.SetActive(false);
        var bm = go.AddComponent<BuffManager>();
        bm.CardBuffsDict.Add(EPropId.none, new());    // card buff data is loaded from an asset only when empty
        go.SetActive(true);
        bm.TreasureSlotConfigs.Clear();                // no saved plan yet: Init builds the default four slots
        bm.InitTreasureSlotConfigs();
        var set = new BuffManager.TreasureSet { contains = { EBuffId.tcbf_decCD, EBuffId.tcbf_rcvHeart }, effect = EBuffId.tcbf_quickStartGetCoin };
        bm.TreasureSets.Add(set);

        EBuffId.tcbf_decCD.Equip(0);
        EBuffId.tcbf_decCD.Equip(2);
        Assert.True(EBuffId.none.IsSlotIndexEmpty(0));
        Assert.Equal(2, EBuffId.tcbf_decCD.SlotIndex());
        Assert.Null(bm.SelectSlotConfig.GetSet());

        EBuffId.tcbf_rcvHeart.Equip(1);
        Assert.Same(set, bm.SelectSlotConfig.GetSet());

        EBuffId.none.Equip(1);
        Assert.False(EBuffId.tcbf_rcvHeart.IsTreasureSlotEquipped());
        Assert.Null(bm.SelectSlotConfig.GetSet());
        Assert.True(EBuffId.tcbf_decCD.IsTreasureBuff());
        Assert.False(EBuffId.bf_invincible.IsTreasureBuff());
    }
}
