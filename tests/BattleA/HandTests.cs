using System.Linq;
using UnityEngine;
using Xunit;

// B3: the deck is built card by card; a draw fills the hand from the pile (the first one always with a major
// building); a refresh returns the hand to the pile, single-use cards to the discard pile, and draws again.
[Collection("Engine")]
public class BattleAHandTests
{
    [Fact]
    public void DrawFillsTheHandAndARefreshDiscardsOnlySingleUseCards()
    {
        BattleFixture.Managers();
        BattleFixture.PropTable();
        try
        {
            foreach (var id in new[] { EPropId.bd_arrowTower_i, EPropId.bd_artillery_i, EPropId.bd_furnace })
                BattleFixture.PropPrefab<Building>(id);
            BattleFixture.PropPrefab<Prop>(EPropId.pi_roadBlock_i);
            var scene = BattleFixture.DormantBattleScene();
            var bm = BuildManager.Instance;
            scene.AddCardToDeck(new FCardInfo(EPropId.bd_arrowTower_i), 0, 1);
            scene.AddCardToDeck(new FCardInfo(EPropId.bd_artillery_i), 0, 3);
            scene.AddCardToDeck(new FCardInfo(EPropId.bd_furnace), 0, 3);
            scene.AddCardToDeck(new FCardInfo(EPropId.pi_roadBlock_i) { bSingleUse = true }, 0, 3);
            Assert.Equal(10, bm.InPileCards.Count);
            Assert.Equal(3, bm.AllCardTypeInfo[EPropId.bd_artillery_i].getCount);

            scene.DrawCards();
            Assert.Equal(3, bm.InHandCards.Count);
            Assert.Contains(bm.InHandCards, c => c.id == EPropId.bd_arrowTower_i);   // the only major card
            Assert.Equal(7, bm.InPileCards.Count);

            var firstHand = bm.InHandCards.ToList();
            scene.DrawCards();
            Assert.Equal(3, bm.InHandCards.Count);
            Assert.Equal(firstHand.Where(c => c.bSingleUse), bm.DiscardCards);
            Assert.Equal(10, bm.InHandCards.Count + bm.InPileCards.Count + bm.DiscardCards.Count);
            Assert.Equal(2, scene.RefreshCount);
            Assert.Empty(BattleFixture.Errors);
        }
        finally
        {
            BattleFixture.Done();
        }
    }
}
