/*
 * Fills the battle top bar from the player, curse and buff managers when the panel is refreshed,
 * not every frame.
 */
using UnityEngine.UI;

/// <summary>
/// 战斗顶栏：金币、诅咒数、宝物数
/// </summary>
public class UITopPanel : UIPanel
{
    public Text coinTxt;
    public Text curseNumTxt;
    public Text treasureNumTxt;

    public override void RefreshPanel(params object[] objs)
    {
        base.RefreshPanel(objs);
        // Each text changes only when its widget and manager exist; otherwise it keeps its old
        // value.
        if (coinTxt && PlayerController.Instance)
            coinTxt.text = PlayerController.Instance.Coin.Value.ToString();
        if (curseNumTxt && CurseManager.Instance)
            curseNumTxt.text = CurseManager.Instance.currentCurses.Count.ToString();
        if (treasureNumTxt && BuffManager.Instance)
            treasureNumTxt.text = BuffManager.Instance.OwnedTreasureBuff.Count.ToString();
    }
}
