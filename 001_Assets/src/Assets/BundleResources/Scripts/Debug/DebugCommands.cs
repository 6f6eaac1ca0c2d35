/*
 * Debug console commands that change game state directly, for testing in the editor or a running
 * build. Most commands marked ProximaCommand either change a manager singleton and then call the
 * matching GameManager save method, or build an ItemOperateRequest tagged "debug" and pass it to
 * an SdkManager call, ending with Subscribe on the returned observable. The four UI-hiding
 * commands call TryCreateComponent first, which puts EditorHideMono markers with a mode on named
 * UI objects, and then set the shared static EditorHideMono.curMode. UnlockAll runs several other
 * commands in a fixed order. The last region feeds an inspector dropdown of enum items into the
 * static target field, which OperateTarget then sends.
 */
using BuffManagerSpace;

using BraroNia.BirdCamp.Common.API.V1;
using BraroNia.Services.Stub;

using Cinemachine;

using MEC;

using Proxima;


using System.Collections.Generic;
using System.Linq;
using System.Text;

using Sirenix.OdinInspector;

using UniRx;

using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class DebugCommands
{
	/// <summary>
	/// Set once, when the class is first used, from EditorPrefabGetBool, which returns true as
	/// shown, so this flag starts true.
	/// </summary>
	public static bool showCustomDebug = EditorPrefabGetBool();

	/// <summary>
	/// Each of the four mode setters calls TryCreateComponent first, so the UI objects in the
	/// current scene have their markers before the shared static mode changes. How each marker
	/// reacts to curMode is decided inside EditorHideMono.
	/// </summary>
	public static void HideAllUI()
    {
        TryCreateComponent();
		EditorHideMono.curMode = EditorHideMono.HideUIMode.None;
    }
    public static void HideFeedbackAndLeftRight()
    {
        TryCreateComponent();
        EditorHideMono.curMode = EditorHideMono.HideUIMode.Around;
    }
    public static void HideFeedback()
    {
        TryCreateComponent();
        EditorHideMono.curMode = EditorHideMono.HideUIMode.LeftRight;
    }
    public static void ShowFeedback()
    {
        TryCreateComponent();
        EditorHideMono.curMode = EditorHideMono.HideUIMode.Feedback;
    }


    /// <summary>
    /// Attaches EditorHideMono to known UI objects and sorts them into groups by mode. The feedback
    /// canvas, the WaveInfo node and every pickEnemyBtn get Feedback. The three camp containers get
    /// LeftRight. The four main panels get Around. Any object that is not found is skipped without
    /// an error, so this can run in any scene.
    /// </summary>
    public static void TryCreateComponent()
    {
        // GameObject.Find only returns active objects, so a feedback canvas that is already hidden
        // gets no marker here.
        GameObject easyFeedbackCanvasObj = GameObject.Find("EasyFeedbackCanvas");
        if (easyFeedbackCanvasObj != null)
        {
            Transform windowTransform = easyFeedbackCanvasObj.transform;
            EditorHideMono monoComp = windowTransform.TryCreateComponent<EditorHideMono>();
            monoComp.mode = EditorHideMono.HideUIMode.Feedback;
        }

        GameObject uiWindowCanvasObj = GameObject.Find("UIWindowCanvas");
        if (uiWindowCanvasObj != null)
        {
            // WaveInfo is searched for through the whole hierarchy with FindDeepChild. The other
            // lookups use Transform.Find with a plain name, which only checks direct children of
            // UIWindowCanvas.
            Transform windowTransform = uiWindowCanvasObj.transform.FindDeepChild("WaveInfo");
            Transform camp1 = uiWindowCanvasObj.transform.Find("UICampCanvas");
            Transform camp2 = uiWindowCanvasObj.transform.Find("UIBuildHelpContainer");
            Transform camp3 = uiWindowCanvasObj.transform.Find("UISKillPanelContainer");
            Transform main1 = uiWindowCanvasObj.transform.Find("UIRightPanel");
            Transform main2 = uiWindowCanvasObj.transform.Find("UITopPanel");
            Transform main3 = uiWindowCanvasObj.transform.Find("UILeftPanel");
            Transform main4 = uiWindowCanvasObj.transform.Find("UIBuildPanel");

            if (windowTransform != null)
            {
                EditorHideMono monoComp = windowTransform.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.Feedback;
            }

            if (camp1 != null)
            {
                EditorHideMono monoComp = camp1.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.LeftRight;
            }
            if (camp2 != null)
            {
                EditorHideMono monoComp = camp2.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.LeftRight;
            }
            if (camp3 != null)
            {
                EditorHideMono monoComp = camp3.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.LeftRight;
            }

            if (main1 != null)
            {
                EditorHideMono monoComp = main1.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.Around;
            }
            if (main2 != null)
            {
                EditorHideMono monoComp = main2.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.Around;
            }
            if (main3 != null)
            {
                EditorHideMono monoComp = main3.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.Around;
            }
            if (main4 != null)
            {
                EditorHideMono monoComp = main4.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.Around;
            }
        }

        // Every active SceneManagerTowerDefense in the loaded scenes is checked, so each one's
        // pickEnemyBtn gets the Feedback marker.
        SceneManagerTowerDefense[] sceneManagerTowerDefenses = GameObject.FindObjectsOfType<SceneManagerTowerDefense>();
        foreach (SceneManagerTowerDefense sceneManagerTowerDefense in sceneManagerTowerDefenses)
        {
            Transform buttonTransform = sceneManagerTowerDefense.transform.FindDeepChild("pickEnemyBtn");
            // The implicit bool conversion on the Transform is a Unity null check, so a child that
            // is missing or destroyed is skipped.
            if (buttonTransform)
            {
                EditorHideMono monoComp = buttonTransform.TryCreateComponent<EditorHideMono>();
                monoComp.mode = EditorHideMono.HideUIMode.Feedback;
            }
        }

    }

    /// <summary>
    /// Sends the save through EditorPrefabSetBool, which has an empty body as shown.
    /// </summary>
    private static void SaveCustomDebug()
    {
        EditorPrefabSetBool();
    }
    protected static void EditorPrefabSetBool()
    {

    }
    protected static bool EditorPrefabGetBool()
    {
        return true;
    }


    #region test command
    /// <summary>
    /// Writes Unity's global Time.timeScale directly. For example, 0 freezes scaled time, 1 is
    /// normal speed and 2 doubles it.
    /// </summary>
    [ProximaCommand("DebugCommand", "", "", "", "")]
    public static void TimeScale(float scale)
    {
        Time.timeScale = scale;
    }

    [ProximaCommand("DebugCommand", "", "", "", "")]
    public static void OpenEvaluatePanel()
    {
        UIManager.Instance.EvaluatePanel.Startup();
    }

    [ProximaCommand("DebugCommand", "", "", "", "")]
    public static void AddCoin(int amount)
    {
        PlayerController.Instance.AddCoin(amount, false);
    }

    [ProximaCommand("DebugCommand", "", "", "", "")]
    public static void AddBirdfood(int amount)
    {
        // Adds to the current Value in place, so a negative amount lowers the count.
        ItemManager.birdFood.Value += amount;
    }

    /// <summary>
    /// Logs the prop name and id for every id from 1 to 350. When GetProp returns null, the
    /// null-conditional prints an empty name, so ids with no prop still show their number.
    /// </summary>
    [ProximaCommand("DebugCommand", "", "list all item and its id", "", "")]
    public static void ListAllItem()
    {
        for (int i = 1; i < 351; i++)
        {
            Debug.Log($"{PropManager.GetProp((EPropId)i)?.name}  {i}");
        }
    }

    [ProximaCommand("DebugCommand", "", "list all item and its id", "", "")]
    public static void ShowItemList()
    {
    }

    [ProximaCommand("DebugCommand", "", "list all buff and its id", "", "")]
    public static void ListAllBuff()
    {
        // Casts every integer from 0 to 70004 to EBuffId. C# prints an enum value that has no name
        // as its number, so an undefined k such as 5 logs "5  5", while a defined buff logs its
        // name next to its id.
        for (int k = 0; k < 70005; k++)
        {
            Debug.Log($"{(EBuffId)k}  {k}");
        }
    }

    [ProximaCommand("DebugCommand", "", "toggle imbaHeart on homebase", "", "")]
    public static void InvincibleHeart()
    {
        // Unity null check on the singleton. The toggle is skipped when no home base exists in the
        // scene.
        if (!HomeBaseController.Instance)
        {
            return;
        }
        HomeBaseController.Instance.imbaHeart = !HomeBaseController.Instance.imbaHeart;
    }

    [ProximaCommand("DebugCommand", "", "add a skill", "", "")]
    public static void AddSkill(ESkillId skillId)
    {
        SkillManager.Instance.AddSkill(skillId);
    }
    [ProximaCommand("DebugCommand", "upgradeskill", "upgrade a skill", "", "")]
    public static void SkillUpgrade(int skillIndex, int upgradeIndex)
    {
        // Picks a skill by its position in SkillList, not by its id, and then applies the upgrade
        // option at upgradeIndex. Neither index is checked here.
        SkillManager.Instance.SkillList[skillIndex].UpgradeByIndex(upgradeIndex);
    }

    [ProximaCommand("DebugCommand", "", "add buff", "", "")]
    public static void AddBuff(EBuffId buffId)
    {
        BuffManager.Instance.AddTreasureBuff(buffId);
        // Refreshes the top panel so that the new treasure buff appears in the UI straight away.
        UIManager.Instance.UITopPanel.RefreshPanel();
    }

    [ProximaCommand("DebugCommand", "cleartreasure", "clear treasure", "", "")]
    public static void RemoveAllTreasure()
    {
        // Resets treasures in four steps. It empties the slot configs, sets every unlock flag to
        // false, rebuilds the slot configs after all flags are false, and then saves.
        BuffManager.Instance.TreasureSlotConfigs.Clear();
        // The keys are copied with ToArray before the loop, because writing to a Dictionary while
        // enumerating its live Keys collection throws an InvalidOperationException.
        foreach (EBuffId key in BuffManager.Instance.TreasureUnlockDict.Keys.ToArray())
        {
            BuffManager.Instance.TreasureUnlockDict[key] = false;
        }
        BuffManager.Instance.InitTreasureSlotConfigs();
        GameManager.Instance.SaveTreasure();
    }
    [ProximaCommand("DebugCommand", "clearreddot", "clear red dot", "", "")]
    public static void RemoveAllRedDot()
    {
        NoticeRedNoteHandle.instance.ClearSaveRedDotData();
        BackpageRedNoteHandle.instance.ClearSaveRedDotData();
    }

    [ProximaCommand("DebugCommand", "", "lock all character", "", "")]
    public static void LockAllChara()
    {
        // Calls RemoveTeam for every preset key and saves the team info once, after the loop.
        foreach (var item in TeamManager.Instance.TeamPresetDict)
        {
            TeamManager.Instance.RemoveTeam(item.Key);
        }
        GameManager.Instance.SaveTeamInfo();
    }

    [ProximaCommand("DebugCommand", "", "unlock all character", "", "")]
    public static void UnlockAllChara()
    {
        foreach (var item in TeamManager.Instance.TeamPresetDict)
        {
            TeamManager.Instance.AddTeam(item.Key);
        }
        GameManager.Instance.SaveTeamInfo();
    }
    [ProximaCommand("DebugCommand", "", "unlock all installation", "", "")]
    public static void UnlockAllInstallation()
    {
        // Sets bUnlock on each installation entry and then saves the whole dictionary once.
        foreach (var item in CraftManager.Instance.InstallationDatasDict)
        {
            item.Value.bUnlock = true;
        }
        GameManager.Instance.SaveInstallationDict();
    }

    [ProximaCommand("DebugCommand", "", "lock all town building", "", "")]
    public static void LockTown()
    {
        // Only runs when a camp scene manager exists, because the Buildings node under LandManager
        // is only searched in that case.
        if (GameManager.Instance.SceneManager_CMP)
        {
            Transform buildingsTransform = LandManager.Instance.transform.FindDeepChild("Buildings");
            for (int i = 0; i < buildingsTransform.childCount; ++i)
            {
                if (buildingsTransform.GetChild(i).TryGetComponent<Prop>(out var prop))
                {
                    // The mission hub is never removed from the camp building list, so the camp
                    // keeps that building after a full lock.
                    if (prop.id != EPropId.cst_missionHub)
                    {
                        SceneManagerCamp.CampBuildingList.Remove(prop.id);
                    }
                }
            }
            GameManager.Instance.SaveCampBd();
#pragma warning disable CS0618 // Type or member is obsolete
            GameManager.Instance.SceneManager_CMP.UpdateCampLand();
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }

    [ProximaCommand("DebugCommand", "", "unlock all town building", "", "")]
    public static void UnlockTown()
    {
        if (GameManager.Instance.SceneManager_CMP)
        {
            Transform buildingsTransform = LandManager.Instance.transform.FindDeepChild("Buildings");
            for (int i = 0; i < buildingsTransform.childCount; ++i)
            {
                if (buildingsTransform.GetChild(i).TryGetComponent<Prop>(out var prop))
                {
                    // Adds the id of each direct child of Buildings that has a Prop, including the
                    // mission hub, using AddNew.
                    SceneManagerCamp.CampBuildingList.AddNew(prop.id);
                }
                GameManager.Instance.SaveCampBd();
#pragma warning disable CS0618 // Type or member is obsolete
                GameManager.Instance.SceneManager_CMP.UpdateCampLand();
#pragma warning restore CS0618 // Type or member is obsolete
            }
        }
    }

    [ProximaCommand("DebugCommand", "", "begin certain interact event", "", "")]
    public static void BeginInteractEvent(InteractEventId id)
    {
        var manager = InteractEventManager.Instance;
        if (manager)
        {
            // Matches events by casting InteractEventId to string and comparing it with each
            // event's id. The first match is used.
            var e = manager.interactEvents.FirstOrDefault((InteractEvent e) => { return e.id == (string)id; });
            if (e == null)
            {
                // An unknown id logs an error and starts nothing. When there is no
                // InteractEventManager, the command does nothing at all.
                Debug.LogError("Invalid event id");
                return;
            }
            e.TestEventProgression();
        }
    }

    [ProximaCommand("DebugCommand", "", "try resume cutscene manager current timeline", "", "")]
    public static void ResumeTimeline()
    {
        var manager = CutsceneManager.Instance;
        // The && chain stops early, so TryGetComponent is only called when a cutscene is running
        // and directorCtrl is not null. The timeline resumes only when that object has a
        // PlayableDirector.
        if (manager && manager.bOnCutscene && manager.directorCtrl != null
            && manager.directorCtrl.TryGetComponent<PlayableDirector>(out var timeline))
        {
            timeline.Resume();
        }
    }

    [ProximaCommand("DebugCommand", "setteam", "change current timescale", "", "")]
    public static void SetAllTeamItem(int amount = 0)
    {
        // Sends one request in two steps. First, every reward item of every TeamProp config is set
        // to 0. Then the nine listed team ids are set to amount. For example, amount 2 gives
        // reward items 0 and each team 2.
        var opRequest = new ItemOperateRequest("debug");
        foreach (var team in ServerDataTable.GetConfigs("TeamProp"))
        {
            foreach (var item in team.rewards)
            {
                opRequest.Set(item.e, 0);
            }
        }

        // Set returns the request itself, so the nine team entries are added in one chained
        // expression before the request is sent.
        SdkManager.DebugOperateItem(
            opRequest.Set(ETeamId.warMaster, amount)
            .Set(ETeamId.deathSquad, amount)
            .Set(ETeamId.strangeTeam, amount)
            .Set(ETeamId.mistShadow, amount)
            .Set(ETeamId.eagleEyes, amount)
            .Set(ETeamId.magician, amount)
            .Set(ETeamId.trickMaster, amount)
            .Set(ETeamId.lightArmy, amount)
            .Set(ETeamId.doveTeam, amount),
            nameof(SdkManager.DebugOperateItem)
        ).Subscribe();
    }

    /// <summary>
    /// Sets the same reward items to 0 as SetAllTeamItem, then sets ETeamId.none and the nine teams
    /// to 0.
    /// </summary>
    public static void LockAllTeamItem()
    {
        var opRequest = new ItemOperateRequest("debug");
        foreach (var team in ServerDataTable.GetConfigs("TeamProp"))
        {
            foreach (var item in team.rewards)
            {
                opRequest.Set(item.e, 0);
            }
        }

        SdkManager.DebugOperateItem(
            opRequest.Set(ETeamId.none, 0)
            .Set(ETeamId.warMaster, 0)
            .Set(ETeamId.deathSquad, 0)
            .Set(ETeamId.strangeTeam, 0)
            .Set(ETeamId.mistShadow, 0)
            .Set(ETeamId.eagleEyes, 0)
            .Set(ETeamId.magician, 0)
            .Set(ETeamId.trickMaster, 0)
            .Set(ETeamId.lightArmy, 0)
            .Set(ETeamId.doveTeam, 0),
            nameof(SdkManager.DebugOperateItem)
        ).Subscribe();
    }

    /// <summary>
    /// The reverse of LockAllTeamItem. Reward items and ETeamId.none are set to 1, and the nine
    /// teams are set to 3.
    /// </summary>
    public static void UnlockAllTeamItem()
    {
        var opRequest = new ItemOperateRequest("debug");

        foreach (var team in ServerDataTable.GetConfigs("TeamProp"))
        {
            foreach (var item in team.rewards)
            {
                opRequest.Set(item.e, 1);
            }
        }

        SdkManager.DebugOperateItem(
            opRequest.Set(ETeamId.none, 1)
            .Set(ETeamId.warMaster, 3)
            .Set(ETeamId.deathSquad, 3)
            .Set(ETeamId.strangeTeam, 3)
            .Set(ETeamId.mistShadow, 3)
            .Set(ETeamId.eagleEyes, 3)
            .Set(ETeamId.magician, 3)
            .Set(ETeamId.trickMaster, 3)
            .Set(ETeamId.lightArmy, 3)
            .Set(ETeamId.doveTeam, 3),
            nameof(SdkManager.DebugOperateItem)
        ).Subscribe();
    }

    [ProximaCommand("DebugCommand", "", "all item add 99", "", "")]
    public static void AddAllItem(int amount = 99)
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");

        // Steps through the EPropId values from it_stone up to 350, converting between the enum
        // and int because C# has no ++ that keeps the enum type here.
        for (EPropId i = EPropId.it_stone; (int)i < 351; i = (EPropId)((int)i + 1))
        {
            // Skips any id whose name contains "misc_", so the chests, diamond and token handled
            // by the commands below are not granted here. An integer with no enum name prints as
            // digits and has no "misc_", so it is still added.
            if (!i.ToString().Contains("misc_"))
                operateRequest.Add(i, amount);
        }

        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }

    [ProximaCommand("DebugCommand", "", "all chest add 99", "", "")]
    public static void AddAllChest(int amount = 99)
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");
        // Grants the same amount of each chest size, the small, medium and large entries.
        operateRequest.Add(EPropId.misc_chest_s, amount);
        operateRequest.Add(EPropId.misc_chest_m, amount);
        operateRequest.Add(EPropId.misc_chest_l, amount);
        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }

    [ProximaCommand("DebugCommand", "", "diamond add 99", "", "")]
    public static void AddDiamond(int amount = 99)
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");

        operateRequest.Add(EPropId.misc_diamond, amount);

        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }

    [ProximaCommand("DebugCommand", "", "token add 99", "", "")]
    public static void AddToken(int amount = 99)
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");

        operateRequest.Add(EPropId.misc_token, amount);

        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }

    [ProximaCommand("DebugCommand", "", "item add 99", "", "")]
    public static void AddItem(string id = "8_341", int amount = 1)
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");

        // Turns the text id into a server item with ServerBridge.ToServerItem and applies an Add
        // operation of amount to it.
        operateRequest.Operate(ServerBridge.ToServerItem(id), amount, OperateType.Add);

        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }

    [ProximaCommand("DebugCommand", "", "unlock all advance card", "", "")]
    public static void UnlockCard()
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");

        // For each TeamProp config, the trigger item is set to 3 and every reward item is set to
        // 1. LockCard below sets all of them to 0.
        foreach (var card in ServerDataTable.GetConfigs("TeamProp"))
        {
            operateRequest.Set(card.trigger.e, 3);
            foreach (var item in card.rewards)
            {
                operateRequest.Set(item.e, 1);
            }
        }

        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }

    [ProximaCommand("DebugCommand", "", "lock all advance card", "", "")]
    public static void LockCard()
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");

        foreach (var card in ServerDataTable.GetConfigs("TeamProp"))
        {
            operateRequest.Set(card.trigger.e, 0);
            foreach (var item in card.rewards)
            {
                operateRequest.Set(item.e, 0);
            }
        }

        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }

    [ProximaCommand("DebugCommand", "passadv", "pass advance", "", "")]
    public static void PassAdvance()
    {
        // Builds a made-up clear record. It has one clear time of 0, clearedWave increased by one
        // from its default, a new-record flag, the current NTP time, the teams and cards in use,
        // and three satisfied stars.
        FMissionClearInfo clearInfo = new FMissionClearInfo();
        clearInfo.lvClearTime.Add(0);
        ++clearInfo.clearedWave;
        clearInfo.bNewRecord = true;
        clearInfo.date = NtpEx.UtcNow;
        clearInfo.pickedTeams = TeamManager.Instance.SelectedTeams;
        clearInfo.pickedCards = BuildManager.Instance.AllCards.ToList();
        clearInfo.satisfiedStar = new List<int> { 1, 1, 1 };
        // The indexer on the next line needs the key to exist, so a list is first supplied for the
        // current highest level x.
        MissionManager.Instance.BestAdvanceClearInfoDict.AddOrDiscard(AdvanceManager.maxEncounterAdvanceLv.Value.x, new List<FMissionClearInfo>());
        MissionManager.Instance.BestAdvanceClearInfoDict[AdvanceManager.maxEncounterAdvanceLv.Value.x].Add(clearInfo);

        // Moves the highest level to the next x with y reset to 0, and then saves. For example,
        // (4,2) records a clear under 4 and becomes (5,0).
        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(AdvanceManager.maxEncounterAdvanceLv.Value.x + 1, 0);
        GameManager.Instance.SaveBestAdvanceClearInfo();
    }

    [ProximaCommand("DebugCommand", "passall", "pass advance", "", "")]
    public static void PassAllAdvance()
    {
        // Counts tmp from 0 up to totalEncounterAdvance, both ends included. Each step sets the
        // highest level to (tmp,0) and calls PassAdvance, which records a clear under tmp. For
        // example, a total of 3 records levels 0, 1, 2 and 3 and ends at (4,0). Each step saves.
        int tmp = 0;
        for (int i = AdvanceManager.Instance.totalEncounterAdvance; tmp <= i; tmp++)
        {
            AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(tmp, 0);
            PassAdvance();
        }
    }

    [ProximaCommand("DebugCommand", "passcur", "pass cur advance", "", "")]
    public static void PassCurAdvance()
    {
        SdkManager.PropertyOperateItem(EMaxAdvanceLv.Encounter);
    }

    [ProximaCommand("DebugCommand", "", "clear all task and unlock all chara", "", "")]
    public static void UnlockAll()
    {
        // Debug mode is switched on for this block and switched off again before PassAllAdvance,
        // so PassAllAdvance runs with debug mode off.
        SdkManager.EnableDebugMode();
        // Sets the highest level to (total,1). PassAllAdvance at the end rewrites this value
        // starting from 0, so the final value is (total+1,0).
        AdvanceManager.maxEncounterAdvanceLv.Value = new Vector2Int(AdvanceManager.Instance.totalEncounterAdvance, 1);

        // Claims the rewards of every task in every group and of every main task progress entry.
        foreach (var taskGroup in TaskManager.Instance.allTasks)
        {
            foreach (var task in taskGroup)
            {
                task.GetRewards();
            }
        }
        foreach (var task in TaskManager.Instance.mainTaskProgress)
        {
            task.GetRewards();
        }

        const int txStart = 50000;
        const int txEnd = 50184;
        // Checks ids from 50000 to 50183 and only unlocks ids that have a prop prefab, so ids with
        // no prefab are not added.
        for (int i = txStart; i < txEnd; ++i)
        {
            var prefab = PropManager.GetProp((EPropId)i);
            if (prefab)
                MissionManager.Instance.UnlockedEnemyList.Add((EPropId)i);
        }
        GameManager.Instance.SaveUnlockedEnemyList();

        // AddNew adds the four stages before the stage status is saved.
        StageManager.Instance.UnlockedStage.AddNew(EStage.sea);
        StageManager.Instance.UnlockedStage.AddNew(EStage.desert);
        StageManager.Instance.UnlockedStage.AddNew(EStage.snowfield);
        StageManager.Instance.UnlockedStage.AddNew(EStage.swamp);

        GameManager.Instance.SaveStageManagerStatus();
        // Runs the other unlock commands in order. Each one saves its own data.
        UnlockAllChara();
        UnlockAllInstallation();
        UnlockTown();
        UnlockCard();
        SdkManager.DisableDebugMode();
        PassAllAdvance();
    }

    [ProximaCommand("DebugCommand", "", "skip to next wave", "", "")]
    public static void NextWave(int count)
    {
        if (WaveManager.Instance)
        {
            // Runs the wave skip as a MEC coroutine. CancelWith stops it when the WaveManager
            // GameObject is destroyed or disabled, for example on a scene change.
            Timing.RunCoroutine(WaveManager.Instance.SkipWaveCoroutine(count).CancelWith(WaveManager.Instance.gameObject));
        }
    }

    [ProximaCommand("DebugCommand", "", "clear saved data", "", "")]
    public static void ClearData()
    {
        // Clears data in layers. It deletes all PlayerPrefs and local save files, writes an empty
        // JSON object under "Save", asks the server to delete the player and sets dataCleared.
        PlayerPrefs.DeleteAll();
        SaveEx.DeleteAllFiles();

        SdkManager.SetString("Save", "{}");
        // The null-conditional skips the subscription when DeletePlayer returns null. The result's
        // IsOk value is read and then not used.
        SdkManager.DeletePlayer()?.Subscribe(result =>
        {
            bool ok = result.IsOk();
        });
        // This flag is set straight away and does not wait for the delete request to finish.
        SdkManager.KVSave.dataCleared = true;
    }

    [ProximaCommand("DebugCommand", "", "report score", "", "")]
    public static void ReportScore(EInfinityAdvanceLv lv = EInfinityAdvanceLv.Lv8, int score = 100,
        ETeamId teamId1 = ETeamId.warMaster, ETeamId teamId2 = ETeamId.deathSquad)
    {
        // Sends the score with the level number as a string for Scene and the two team ids as
        // integer items.
        SdkManager.ReportScore(new ReportRequest
        {
            Scene = ((int)lv).ToString(),
            Score = score,
            Items = new List<int>
            {
                (int)teamId1,
                (int)teamId2
            }
        }).Subscribe(result =>
        {
            bool ok = result.IsOk();
        });
        FMissionClearInfo clearInfo = new FMissionClearInfo();
        clearInfo.lvClearTime.Add(0);
        // clearedWave is the default value plus score, so the local record shows score as its wave
        // count. For example, 100 is added to the default.
        clearInfo.clearedWave += score;
        clearInfo.bNewRecord = true;
        clearInfo.date = clearInfo.beginDate = NtpEx.UtcNow;
        clearInfo.pickedTeams = new List<ETeamId>
        {
            teamId1,
            teamId2
        };
        clearInfo.pickedCards = BuildManager.Instance.AllCards.ToList();
        clearInfo.satisfiedStar = new List<int> { 1, 1, 1 };

        // Stores the local record under the level's integer value, the same number used as Scene
        // in the report above.
        MissionManager.Instance.BestInfinityAdClearInfoDict.AddOrDiscard((int)lv, new List<FMissionClearInfo>());
        MissionManager.Instance.BestInfinityAdClearInfoDict[(int)lv].Add(clearInfo);

        GameManager.Instance.SaveBestAdvanceClearInfo();
    }

    [ProximaCommand("DebugCommand", "", "report score", "", "")]
    public static void GetLeaderBoard(EInfinityAdvanceLv lv = EInfinityAdvanceLv.Lv8,
        ETeamId teamId1 = ETeamId.warMaster, ETeamId teamId2 = ETeamId.deathSquad)
    {
        // The board key is made from the level and the two team ids. For example, level 8 with
        // team ids 3 and 5 gives "8#3_5".
        SdkManager.GetLeaderBoards(new BoardsRequest
        {
            Boards = new List<string>
            {
                $"{(int)lv}#{(int)teamId1}_{(int)teamId2}"
            }
        }).Subscribe(result =>
        {
            if (result.IsOk())
            {
                LeaderboardsResult leaderboards = result.Unwrap();

                StringBuilder stringBuilder = new StringBuilder();
                foreach (var item in leaderboards.Top1)
                {
                    var key = item.Key;
                    var value = item.Value;
                    // For each Top1 entry, prints the key, its score and the rank from Rank under
                    // the same key. The lines are logged with LogError, so they stand out in the
                    // console.
                    stringBuilder.AppendLine($"{key}: {value.Score} {leaderboards.Rank[key]}");
                }

                Debug.LogError(stringBuilder);
            }
        });
    }

    [ProximaCommand("DebugCommand", "", "", "", "")]
    public static void ClearLocalData(bool includePlayerPrefs)
    {
        // Local save files are always deleted. PlayerPrefs are deleted only when
        // includePlayerPrefs is true.
        if (includePlayerPrefs)
        {
            PlayerPrefs.DeleteAll();
        }
        SaveEx.DeleteAllFiles();
    }

    [ProximaCommand("DebugCommand", "", "clear task data", "", "")]
    public static void ClearTaskData()
    {
        foreach (var group in TaskManager.Instance.allTasks)
        {
            foreach (var task in group)
            {
                // Deletes each task's saved key, which is built from its ID. For example, ID (2,5)
                // gives "Task2-5".
                SaveEx.DeleteKey("Task" + task.ID.x.ToString() + "-" + task.ID.y.ToString());
            }
        }
        GameManager.Instance.ClearTaskManagerStatus();
        // After clearing the task status, the last camp scene is loaded again through the camp
        // scene manager.
        GameManager.Instance.SceneManager_CMP.ChangeScene(GameManager.Instance.lastCampScene.Value);
    }

    [ProximaCommand("DebugCommand", "", "retry this mission", "", "")]
    public static void Retry()
    {
        HomeBaseController.Instance.Retry();
    }

    [ProximaCommand("DebugCommand", "", "game over", "", "")]
    public static void GG()
    {
        // gameOverShowEnd is set and the home base is killed first. Then Timing.KillCoroutines
        // with no arguments stops every MEC coroutine, for example running waves. Only after that
        // does GameOver(false) start, so the kill does not stop it.
        GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
        HomeBaseController.Instance.GetComponent<HPComponent>().InstantKill();
        Timing.KillCoroutines();
        Timing.RunCoroutine(GameManager.Instance.SceneManager_TD.GameOver(false));
    }

    [ProximaCommand("DebugCommand", "", "game clear", "", "")]
    public static void GameClear()
    {
        // The same order as GG, with the end flag set and all coroutines stopped before
        // GameOver(true) starts, but the home base stays alive.
        GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
        Timing.KillCoroutines();
        Timing.RunCoroutine(GameManager.Instance.SceneManager_TD.GameOver(true));
    }

    [ProximaCommand("DebugCommand", "", "kill enemies of this wave", "", "")]
    public static void KillEnemies()
    {
        Timing.RunCoroutine(WaveManager.Instance.KillWaveEnemies());
    }

    [ProximaCommand("DebugCommand", "", "enchant a buff on a card", "", "")]
    public static void EnchantBuff(EBuffId buffId, int cardIndex)
    {
        // Looks for the first card buff with a matching id across all card buff lists. It adds
        // that buff's override info to the deck card with index cardIndex and refreshes the build
        // panel.
        foreach (var item in BuffManager.Instance.CardBuffsDict)
        {
            foreach (var buff in item.Value)
            {
                if (buff.buffOvrdInfo.id == buffId)
                {
                    FCardInfo card = BuildManager.Instance.AllCards.Find((FCardInfo c) => { return c.index == cardIndex; });
                    if (card != null)
                    {
                        GameManager.Instance.SceneManager_TD.AddBuffToCard(card.id, buff.buffOvrdInfo);
                        UIManager.Instance.UIBuildPanel.RefreshPanel();
                    }
                    // Returns after the first match whether or not a card with that index was
                    // found. If no buff matches, nothing happens.
                    return;
                }
            }
        }
    }

    [ProximaCommand("DebugCommand", "", "add card", "", "")]
    public static void AddCard(EPropId id)
    {
        FCardInfo cardInfo = new FCardInfo(id);
        // Adds the new card to the deck and then refreshes the build panel so that it shows.
        GameManager.Instance.SceneManager_TD.AddCardToDeck(cardInfo, 1, cardInfo.GetMaxNum() - 1);
        UIManager.Instance.UIBuildPanel.RefreshPanel();
    }

    [ProximaCommand("DebugCommand", "", "add battle servant", "", "")]
    public static void AddBtsv(EPropId id)
    {
        // Registers a new battle NPC entry that only has its id set, spawns the servant from the
        // home base and gives the NPC the entry's exp.
        NpcManager.BattleNpcInfo bnInfo = new NpcManager.BattleNpcInfo
        {
            id = id
        };
        NpcManager.Instance.BattleNpcList.AddNew(bnInfo);
        NPC stv = HomeBaseController.Instance.SpawnServant(bnInfo.id).GetComponent<NPC>();
        stv.AddExp(bnInfo.exp);
    }

    [ProximaCommand("DebugCommand", "", "spawn an enemy", "", "")]
    public static void SpawnEnemy(EPropId id)
    {
        // Spawns at the enemySpawner object when it exists and otherwise at the world origin. The
        // point is then moved to the closest free land position.
        Vector3 posv = Vector3.zero;
        GameObject enemySpawner = GameObject.Find("enemySpawner");
        if (enemySpawner)
        {
            posv = enemySpawner.transform.position;
        }
        // Prepares wave slot 0 before spawning. A list is supplied for key 0, and wave 0's data is
        // replaced with fresh data with a total enemy count of 0.
        WaveManager.Instance.WaveEnemyDict.AddOrDiscard(0, new List<Transform>());
        GameManager.Instance.SceneManager_TD.currentMission.waveData[0] = new FMission.WaveEnemyData();
        GameManager.Instance.SceneManager_TD.currentMission.waveData[0].totalEnemyNum = 0;
        // The enemy is tagged with the current WaveCount.
        WaveManager.Instance.SpawnEnemy(id, LandManager.Instance.GetClosestAvailLandPos(posv), WaveManager.Instance.WaveCount);
    }

    [ProximaCommand("DebugCommand", "", "SaveLevelSeed", "", "")]
    public static void SaveLevelSeed(int seed)
    {
        // The mission type and advance are read from the current mission before the seeds change,
        // so the save targets the mission that is being played.
        var id = GameManager.Instance.SceneManager_TD.currentMission.missionType;
        var advance = GameManager.Instance.SceneManager_TD.currentMission.advance;

        foreach (var mission in MissionManager.Instance.AvailMissionList)
        {
            if (mission != null)
            {
                // Writes the same seed into every non-null available mission. Retry then restarts
                // the level so the new seed is used.
                mission.Seed = seed;
            }
        }
        GameManager.Instance.SaveMissionList(id, advance);
        UIManager.Instance.PausePanel.Retry();
    }

    [ProximaCommand("DebugCommand", "", "list all player ug and its id", "", "")]
    public static void ListAllPlayerUpgrade()
    {
        var values = System.Enum.GetValues(typeof(EPlayerUpgrade));
        foreach (var item in values)
        {
            string tmp = item.ToString();
            // Logs each name followed directly by its integer value with no separator, so an entry
            // reads as the name with its number appended.
            Debug.Log(tmp + ((int)System.Enum.Parse(typeof(EPlayerUpgrade), tmp)));
        }
    }

    [ProximaCommand("DebugCommand", "playerupgrade", "trigger a player ug by id", "", "")]
    public static void LvUpPlayerUpgrade(EPlayerUpgrade id)
    {
        if (CraftManager.Instance.PlayerUpgradeDataDict.TryGetValue(id, out var pud))
        {
            // Raises the level by one and limits it to the last index of upgradeInfoEachLv. For
            // example, with 4 entries, level 3 goes to 4 and is set back to 3.
            pud.lv++;
            pud.lv = Mathf.Min(pud.lv, pud.upgradeInfoEachLv.Count - 1);
            GameManager.Instance.SavePlayerUpgrade();
            Debug.Log("upgrade successed: " + pud.lv);
        }
        else
        {
            // An id that is not in PlayerUpgradeDataDict only logs a message, and nothing is
            // saved.
            Debug.Log("invalid id");
        }
    }

    [ProximaCommand("DebugCommand", "", "add character", "", "")]
    public static void AddChara()
    {
        // Adds warMaster to the selected teams and then calls LoadTeamInfo.
        TeamManager.Instance.SelectedTeams.Add(ETeamId.warMaster);
        GameManager.Instance.LoadTeamInfo();
    }

    [ProximaCommand("DebugCommand", "", "add reward", "", "")]
    public static void AddReward(EPropId reward = EPropId.itr_majorBdShop, int times = 1)
    {
        for (int i = 0; i < times; i++)
        {
            // Spawns the reward times times. When there is no WaveManager, the wave count passed
            // is 0.
            UIManager.Instance.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(reward), WaveManager.Instance ? WaveManager.Instance.WaveCount : 0);
        }
    }

    [ProximaCommand("DebugCommand", "", "save infinity data", "", "")]
    public static void SaveInfinity()
    {
        GameManager.Instance.SceneManager_TD.SaveBestClearRecord();
        // The as-cast gives null unless the TD scene manager is a SceneManagerInfinity, so only
        // infinity scenes provide the coroutine that saves the data.
        Timing.RunCoroutine((GameManager.Instance.SceneManager_TD as SceneManagerInfinity)?.SaveInfinityData());
    }

    [ProximaCommand("DebugCommand", "", "show spawn object panel", "", "")]
    public static void ShowSOP()
    {
        // Passing true to GetComponentInChildren also searches inactive children, which is needed
        // because the panel is hidden until this command runs.
        UIManager.Instance.WindowUICanvas.GetComponentInChildren<SpawnObjectPanel>(true).SetActive(true);
    }

    [ProximaCommand("DebugCommand", "", "set heart of homebase to max ", "", "")]
    public static void HomeHeartMax()
    {
        // 999999999 fits well below int.MaxValue.
        HomeBaseController.Instance.Heart = 999999999;
    }
    [ProximaCommand("DebugCommand", "", "set heart of homebase to value ", "", "")]
    public static void HomeHeartValue(int value)
    {
        HomeBaseController.Instance.Heart = value;
    }
    [ProximaCommand("DebugCommand", "repairbase", "repair homebase", "", "")]
    public static void RepaireHomebase()
    {
        HomeBaseController.Instance.Repair();
    }

    [ProximaCommand("DebugCommand", "brokebase", "broke homebase", "", "")]
    public static void BrokeHomebase()
    {
        HomeBaseController.Instance.HpComp.InstantKill();
    }

    [ProximaCommand("DebugCommand", "redailytask", "refresh daily task", "", "")]
    public static void RefreshDailyTask()
    {
        TaskManager.Instance.RefreshDailyTask();
    }

    [ProximaCommand("DebugCommand", "", "set task id", "", "")]
    public static void SetTaskId(int x, int y, int bAchievedValue = 0)
    {
        // Only the value 1 means achieved. Any other value, including the default 0, means not
        // achieved.
        bool bAchieved = bAchievedValue == 1 ? true : false;
        Vector2Int id = new Vector2Int(x, y);
        // When x is 0, only the main task progress list is changed, ordered by y. Earlier entries
        // are unlocked and achieved, the target entry takes bAchieved, and later entries are
        // locked. Every task is saved.
        if (x == 0)
        {
            foreach (var t1 in TaskManager.Instance.mainTaskProgress)
            {
                if (id.y > t1.ID.y)
                {
                    t1.bUnlocked = true;
                    t1.bGotRewards = false;
                    t1.bAchieved = true;
                }
                else if (id.y == t1.ID.y)
                {
                    t1.bUnlocked = true;
                    t1.bAchieved = bAchieved;
                    t1.bGotRewards = false;
                }
                else
                {
                    t1.bAchieved = false;
                    t1.bUnlocked = false;
                    t1.bGotRewards = false;
                }
                GameManager.Instance.SaveTask(t1.ID);
            }
            return;
        }
        // Tasks are ordered by (x,y). For example, with SetTaskId(2,3,1), task (1,9) and task
        // (2,1) become achieved, task (2,3) is unlocked and achieved, and tasks (2,4) and (3,0)
        // are locked. bGotRewards is cleared on every task.
        foreach (var t1 in TaskManager.Instance.allTasks)
        {
            foreach (var t2 in t1)
            {
                if (id.x > t2.ID.x)
                {
                    t2.bUnlocked = true;
                    t2.bGotRewards = false;
                    t2.bAchieved = true;
                }
                else if (id.x == t2.ID.x)
                {
                    if (id.y > t2.ID.y)
                    {
                        t2.bUnlocked = true;
                        t2.bGotRewards = false;
                        t2.bAchieved = true;
                    }
                    else if (id.y == t2.ID.y)
                    {
                        t2.bUnlocked = true;
                        t2.bAchieved = bAchieved;
                        t2.bGotRewards = false;
                    }
                    else
                    {
                        t2.bAchieved = false;
                        t2.bUnlocked = false;
                        t2.bGotRewards = false;
                    }
                }
                else
                {
                    t2.bAchieved = false;
                    t2.bUnlocked = false;
                    t2.bGotRewards = false;
                }
                GameManager.Instance.SaveTask(t2.ID);
            }
        }
    }

    public static void Test()
    {
        // Saves the value true under the key "clientServer".
        SaveEx.Save("clientServer", true);
    }

    public static void BlockCutScene()
    {
        // Flips the shared flag, so calling this twice restores the earlier state.
        ValueDebug.blockCutscene = !ValueDebug.blockCutscene;
    }

    public static void QuickClaimAchieve()
    {
        UIMainTaskPanel.OnAchieveRewardQuickClaim();
    }

    public static void DebugValueChange()
    {
        // Fires a change notification and a save notification for UnlockedEnemyList using fixed
        // test values.
        ValueListener.OnValueChanged("UnlockedEnemyList", 1, 2);
        ValueListener.OnValueSave("UnlockedEnemyList", 1);
    }



    public static void SetConstLocal(bool isLocal = true)
    {
        // Sets the debug constant by field name through nameof. bool.ToString writes "True" or
        // "False".
        Builtin.Common.DebugConstants<Builtin.Common.Constants>.SetValue(nameof(Builtin.Common.Constants.isLocal), isLocal.ToString());
    }

    public static void SetConstConsole(bool isConsole = true)
    {
        Builtin.Common.DebugConstants<Builtin.Common.Constants>.SetValue(nameof(Builtin.Common.Constants.isConsole), isConsole.ToString());
    }

    public static void Decompress()
    {
    }
    #endregion test command

    #region command editor

    /// <summary>
    /// Chosen from the inspector dropdown filled by AllEnumItems. It must be set before
    /// OperateTarget runs, because OperateTarget reads it without a null check.
    /// </summary>
    public static ServerItem target = null;

    static void OnOperateTargetChanged()
    {
    }
    static void LoadPreset()
    {
    }

    static IEnumerable<ValueDropdownItem> AllEnumItems()
    {
        // Returns null while playing until the asset loader has finished, so the dropdown stays
        // empty until enum data is available.
        if (Application.isPlaying && !Framework.Resource.AssetsLoader.initialized)
        {
            return null;
        }

        // Labels each entry "Type/Type|value", for example "EPropId/EPropId|it_stone". The slash
        // puts entries in submenus by enum type, and each entry holds its own copy of the item.
        return EnumDataTable.enumItems.Values.Select(t => new ValueDropdownItem(t.e.GetType().Name + "/" + t.e.GetType().Name + "|" + t.e.ToString(), ServerItem.Copy(t)));
    }

    static void OperateServerItem(ServerItem serverItem, OperateType operateType = OperateType.Add)
    {
        ItemOperateRequest operateRequest = new ItemOperateRequest("debug");
        // The operate entry is added straight to the operates list, so the item's own Cnt goes
        // with it unchanged.
        operateRequest.operates.Add(new ServerItemOperate { item = serverItem, op = operateType });

        SdkManager.DebugOperateItem(operateRequest, nameof(SdkManager.DebugOperateItem)).Subscribe();
    }


    public static void OperateTarget(int cnt = 1, OperateType operateType = OperateType.Add)
    {
        // Overwrites Cnt on the shared target before sending, so the new count stays on target
        // after this call.
        target.Cnt = cnt;
        OperateServerItem(target, operateType);
    }

    public static void OperateAchievement(EAchievement achievement = EAchievement.PerfectAdvance, int cnt = 1)
    {
        // Sets the achievement counter property directly on the client, without a server request.
        EnumDataTable.GetCntProperty(achievement).Value = cnt;
    }

    public static void AchievementClaim(EAchievement id = EAchievement.CampScene)
    {
        // Like the commands that follow, sends a new "debug" request to the matching SdkManager
        // endpoint with the given id and subscribes to the result.
        SdkManager.AchievementClaim(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void AchievementQuickClaim(params EAchievement[] ids)
    {
        SdkManager.AchievementQuickClaim(new ItemOperateRequest("debug"), ids).Subscribe();
    }

    public static void DailyCheckInComplete(EDailyCheckIn id = EDailyCheckIn.Day1)
    {
        SdkManager.DailyCheckInComplete(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void DailyTaskComplete(EDailyTask id = EDailyTask.expedition_0)
    {
        SdkManager.DailyTaskComplete(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void DailyTaskCompleteDouble(EDailyTask id = EDailyTask.expedition_0)
    {
        SdkManager.DailyTaskCompleteDouble(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void CommonTaskComplete(ECommonTask id = ECommonTask.Questionnaire)
    {
        SdkManager.CommonTaskComplete(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void MainTaskComplete(EMainTask id = EMainTask.ID_1_1)
    {
        SdkManager.MainTaskComplete(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void MainTaskProgressComplete(EMainTaskProgress id = EMainTaskProgress.ID_0)
    {
        SdkManager.MainTaskProgressComplete(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void MainTaskQuickComplete_MainTask(params EMainTask[] ids)
    {
        // Both quick-complete helpers cast their ids to a System.Enum array, so the same
        // MainTaskQuickComplete call takes main tasks or progress entries.
        SdkManager.MainTaskQuickComplete(new ItemOperateRequest("debug"), ids.Cast<System.Enum>().ToArray()).Subscribe();
    }

    public static void MainTaskQuickComplete_MainTaskProgress(params EMainTaskProgress[] ids)
    {
        SdkManager.MainTaskQuickComplete(new ItemOperateRequest("debug"), ids.Cast<System.Enum>().ToArray()).Subscribe();
    }

    public static void ResearchUpgrade_Prop(EPropId id = EPropId.bd_forge)
    {
        // The cast to System.Enum lets prop ids and player upgrade ids go through the same
        // ResearchUpgrade call.
        SdkManager.ResearchUpgrade(new ItemOperateRequest("debug"), (System.Enum)id).Subscribe();
    }

    public static void ResearchUpgrade_Player(EPlayerUpgrade id = EPlayerUpgrade.homebaseHeart)
    {
        SdkManager.ResearchUpgrade(new ItemOperateRequest("debug"), (System.Enum)id).Subscribe();
    }

    public static void TrainCampUpgrade(EPropId id = EPropId.pi_assemblyWarrior_i)
    {
        SdkManager.TrainCampUpgrade(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void TreasureRoll()
    {
        SdkManager.TreasureRoll(new ItemOperateRequest("debug")).Subscribe();
    }

    public static void TreasureExchange(EBuffId id = EBuffId.bf_bloodsuck)
    {
        SdkManager.TreasureExchange(new ItemOperateRequest("debug"), id).Subscribe();
    }

    public static void MarketOpenChest(EPropId id = EPropId.misc_chest_l, int cnt = 1)
    {
        SdkManager.MarketOpenChest(new ItemOperateRequest("debug"), id, cnt).Subscribe();
    }

    public static void MarketBuy(EMarketId id = EMarketId.birdfood2chest_l, int cnt = 1)
    {
        SdkManager.MarketBuy(new ItemOperateRequest("debug"), id, cnt).Subscribe();
    }

    public static void MarketCharge(EMarketId id = EMarketId.rmb2token_gp_0, int cnt = 1)
    {
        SdkManager.MarketCharge(new ItemOperateRequest("debug"), id, cnt).Subscribe();
    }

    public static void AdvanceGamePlay()
    {
        SdkManager.AdvanceGamePlay(new ItemOperateRequest("debug")).Subscribe();
    }

    public static void InfinityGamePlay()
    {
        SdkManager.InfinityGamePlay(new ItemOperateRequest("debug")).Subscribe();
    }

    public static void MarketCronRefresh()
    {
        SdkManager.MarketCronRefresh(new ItemOperateRequest("debug")).Subscribe();
    }

    public static void AdvPassedReward(EAdvPassedReward advPassedReward = EAdvPassedReward.Lv0, int claim = 1)
    {
        // PassedReward adds the reward claim to the request before it is sent through
        // AdvanceGamePlay. SimPassedReward does the same with the sim reward enum.
        SdkManager.AdvanceGamePlay(new ItemOperateRequest("debug").PassedReward(advPassedReward, claim)).Subscribe();
    }

    public static void SimPassedReward(ESimPassedReward advPassedReward = ESimPassedReward.Lv0, int claim = 1)
    {
        SdkManager.AdvanceGamePlay(new ItemOperateRequest("debug").PassedReward(advPassedReward, claim)).Subscribe();
    }
    #endregion command editor
}
