/*
 * Defines star conditions for a level. Each subclass tests one goal against the live tower-defense
 * scene and reports a localised description and a progress string. The base class is always
 * satisfied and returns placeholder text, and every subclass here overrides all three methods.
 * Every subclass check requires the current mission to be passed, so progress strings can change
 * mid-game while IsSatisfy stays false until the level is won.
 */
using System.Linq;
using UnityEngine;
using I2.Loc;

public class StarRequirement
{
    // 达成条件
    public virtual bool IsSatisfy() { return true; }

    // 条件信息
    public virtual string GetInfo() { return "requirement"; }

    // 完成进度
    public virtual string GetProgress() { return string.Empty; }

    /// <summary>
    /// Shared progress format that shows the current value, then the target; for example, 3 and 5
    /// give 3/5.
    /// </summary>
    protected static string defaultStyle = "{0}/{1}";
}

public class GameClearStarRequirement : StarRequirement
{
    static string _finish = "1/1";
    static string _undone = "0/1";

    public override bool IsSatisfy()
    {
        // Unity's bool test on SceneManager_TD guards the mission read, and progress shows 1/1
        // only when this check holds.
        return GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission.bPassed;
    }
    public override string GetInfo()
    {
        return I2.Loc.LocalizationManager.GetTranslation("Advance/StarRequire/GameClear");
    }
    public override string GetProgress()
    {
        if (!IsSatisfy()) return _undone;
        return _finish;
    }
}

public class GameTimeStarRequirement : StarRequirement
{
    // 完成时间，秒
    public float requireGameTime;

    public override bool IsSatisfy()
    {
        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission.bPassed)
        {
            // Sums gameTime over every available mission, not only the current one: 150 and 200
            // seconds total 350, which meets a 360-second requirement.
            float allM = MissionManager.Instance.AvailMissionList.Sum(m => m.gameTime);
            if (allM <= requireGameTime) return true;
        }
        return false;
    }
    public override string GetInfo()
    {
        // Splits the time limit into minutes and seconds. For example, 150 seconds gives 2 minutes
        // 30 seconds and uses the minute-and-second template, while 120 seconds gives 2 and 0 and
        // uses the minute-only text.
        int minute = (int)(requireGameTime / 60);
        int second = (int)(requireGameTime % 60);
        string minute2Str = I2.Loc.LocalizationManager.GetTranslation("Advance/StarRequire/GameTime");
        string minuteStr = I2.Loc.LocalizationManager.GetTranslation("UI/Minute");
        if (second == 0)
        {
            return $"{minute2Str} {minute} {minuteStr}";
        }
        else
        {
            string sStr = string.Format(I2.Loc.LocalizationManager.GetTranslation("UI/MinuteAndSecond"), minute, second);
            return $"{minute2Str} {sStr}";
        }
    }

    public override string GetProgress()
    {
        // Progress reads the scene's GameTime rather than the mission sum that IsSatisfy uses.
        // Seconds are not padded, so 65 seconds against a 90-second limit prints 1:5/1:30.
        int currentMinute = (int)(GameManager.Instance.SceneManager_TD.GameTime / 60);
        int currentSecond = (int)(GameManager.Instance.SceneManager_TD.GameTime % 60);
        int reqMinute = (int)(requireGameTime / 60);
        int reqSecond = (int)(requireGameTime % 60);
        return string.Format(defaultStyle, currentMinute.ToString() + ":" + currentSecond.ToString(), reqMinute.ToString() + ":" + reqSecond.ToString());
    }
}

public class LeakEnemyStarRequirement : StarRequirement
{
    // 允许漏怪数
    public int leakEnemyNum;

    public override bool IsSatisfy()
    {
        // Passes when the leaked-enemy count is at or below the allowance, so an allowance of 0
        // requires that no enemy leaks.
        return GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission.bPassed && HomeBaseController.Instance.LeakEnemy.Count <= leakEnemyNum;
    }

    public override string GetInfo()
    {
        return string.Format(I2.Loc.LocalizationManager.GetTranslation("Advance/StarRequire/LeakEnemy"), leakEnemyNum);
    }
    public override string GetProgress()
    {
        return string.Format(defaultStyle, HomeBaseController.Instance.LeakEnemy.Count, leakEnemyNum);
    }
}

public class BattleEnemyPickStarRequirement : StarRequirement
{
    // 需要选择敌人数
    public int pickedEnemy;

    public override bool IsSatisfy()
    {
        // The type test comes before the cast, so a scene that is not a battle scene yields false
        // rather than a null dereference.
        return GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD is SceneManagerBattle && GameManager.Instance.SceneManager_TD.currentMission.bPassed
            && (GameManager.Instance.SceneManager_TD as SceneManagerBattle).UIBattlePickEnemyPanel.pickedEnemies.Count >= pickedEnemy;
    }

    public override string GetInfo()
    {
        return string.Format(I2.Loc.LocalizationManager.GetTranslation("Advance/StarRequire/BattleEnemyPick"), pickedEnemy);
    }
    public override string GetProgress()
    {
        // Outside a battle scene there is no pick count, so an empty string is shown.
        if (GameManager.Instance.SceneManager_TD is SceneManagerBattle)
        {
            return string.Format(defaultStyle, (GameManager.Instance.SceneManager_TD as SceneManagerBattle).UIBattlePickEnemyPanel.pickedEnemies.Count, pickedEnemy);
        }
        return "";
    }
}
