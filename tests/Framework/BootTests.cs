using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// S1 start (and M1 title screen): the boot object runs the game's own chain as the host does it — AssetsLoader,
// PatchManager, title, entrance (language, version check, announcements, consent, sign-in against the server
// stand-in, cloud load, persistent managers), Start pressed, ChangeScene — to the camp, with no error logged.
// B1/M32: then the camp's mission panel confirms encounter 0 with the first team, and ChangeScene carries the player
// into its battle: mission, team, deck (hand dealt) and skill set up, no error logged.
// AssetsLoader hands over only once per process, so this is the one test that runs NoHotfixEntry.
[Collection("Engine")]
public class BootTests
{
    [Fact]
    public void BootObjectReachesTheCampThenAMissionChosenThereEntersItsBattle()
    {
        Engine.Reset();
        var errors = new List<string>();
        Application.LogCallback log = (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) errors.Add(message + "\n" + stack);
        };
        Application.logMessageReceived += log;
        try
        {
            using var server = new BraroNiaServer.Server();
            Program.Start(server);
            // Tests before this one may have left another prop table in PropManager's and AssetsLoader's caches.
            Framework.Resource.AssetsLoader.AddAsset(Scenes.PropTable, (LubanPropAsset)Engine.LoadAsset(Scenes.PropTable, typeof(LubanPropAsset)));
            PropManager.autoReimport = true;
            var clock = Stopwatch.StartNew();
            for (var frame = 0; frame < 1200 && !Scenes.CampReady(); frame++)
                Program.Frame(frame, clock);

            Assert.NotNull(SdkManager.userState?.User);                       // signed in against the stand-in
            Assert.IsType<SceneManagerCamp>(GameManager.Instance.SceneManager_CMP);
            Assert.True(LandManager.Instance.initCompleted);
            Assert.False(GameManager.Instance.loading);
            Assert.Equal("camp_default", SceneManager.GetActiveScene().name);
            Assert.True(errors.Count == 0, string.Join("\n", errors));

            // B1/M32: from the camp into the first encounter's battle through the mission panel's confirm.
            Scenes.ChooseFirstMission();
            for (var frame = 1200; frame < 2400 && !Scenes.BattleReady(); frame++)
                Program.Frame(frame, clock);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
            var battle = Assert.IsType<SceneManagerTowerDefense>(GameManager.Instance.SceneManager_TD);
            Assert.Equal("sea_td", SceneManager.GetActiveScene().name);
            Assert.Equal(0, battle.currentMission.advance);
            Assert.Equal(new[] { ETeamId.warMaster }, TeamManager.Instance.SelectedTeams);
            Assert.Contains(BuildManager.Instance.InHandCards, c => c.id == EPropId.bd_arrowTower_i);
            Assert.Contains(SkillManager.Instance.SkillList, s => s.id == ESkillId.ps_plsThunder);
        }
        finally
        {
            Application.logMessageReceived -= log;
            PropManager.autoReimport = false;
        }
    }
}
