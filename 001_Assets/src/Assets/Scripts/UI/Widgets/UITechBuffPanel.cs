/// <summary>
/// 宝物补给（TreasureBuffShop）的交互面板
/// </summary>
public class UITechBuffPanel : UIInteractiveWindowPanel
{
    /// <summary>
    /// Prefab asset path; it is static, so it can be read without an instance.
    /// </summary>
    public static string path = "Assets/Prefabs/UI/UITechBuffPanel.prefab";
}
