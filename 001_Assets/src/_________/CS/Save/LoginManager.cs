/*
 * On wake, clears the static instance references of the listed manager singletons. Managers
 * created afterwards then register as fresh instances instead of finding stale references.
 */
using Builtin.Common.Framework;
using UnityEngine;

public class LoginManager : BaseMonoBehaviour
{
    private void Awake()
    {
        AdvanceManager.Instance = null;
        BuffManager.Instance = null;
        CraftManager.Instance = null;
        CutsceneManager.Instance = null;
        DailyManager.instance = null;
        GameTipsManager.instance = null;
        InteractEventManager.Instance = null;
        MissionStoryManager.instance = null;
        PropManager.Instance = null;
        RedNoteMgr.instance = null;
        TaskManager.Instance = null;
        BuildManager.Instance = null;
        CurseManager.Instance = null;
        DecorationManager.Instance = null;
        GameManager.Instance = null;
        HitFxManager.instance = null;
        InputManager.instance = null;
        // ItemManager.Awake destroys the GameObject of any instance that is already set, so
        // clearing this first keeps a new ItemManager from acting on a leftover one.
        ItemManager.Instance = null;
        MissionManager.Instance = null;
        NpcManager.Instance = null;
        PseudoRandomManager.Instance = null;
        SkillManager.Instance = null;
        StageManager.Instance = null;
        TeamManager.Instance = null;
        WaveManager.Instance = null;
    }
}
