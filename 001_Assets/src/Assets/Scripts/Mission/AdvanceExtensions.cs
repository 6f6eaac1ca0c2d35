using UnityEngine;

/// 遭遇进度的编码：x 为遭遇序号、y 为其中的阶段，存成 x * 10 + y（同 AdvanceManager.maxEncounterAdvanceLv）
public static class AdvanceExtensions
{
    public static Vector2Int ToAdv(this int value) => new Vector2Int(value / 10, value % 10);

    public static int ToAdv(this Vector2Int advance) => advance.x * 10 + advance.y;

    /// 达到该进度需要通关的遭遇，按卡片的编号（遭遇 n 的卡片名为“遭遇 n+1”）：进度 (x, 0) 在通关卡片“遭遇 x”时解锁
    public static int ToUnlockAdv(this int value)
    {
        var advance = value.ToAdv();
        return advance.y == 0 ? advance.x : advance.x + 1;
    }
}
