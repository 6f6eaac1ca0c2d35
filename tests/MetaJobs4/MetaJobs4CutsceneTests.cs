using Cinemachine;
using UnityEngine;
using Xunit;

// M11 cutscenes: CutsceneManager.BeginCutscene(id) spawns the DirectorController of CutsceneDict[id], plays its timeline,
// saves the id to the seen list, focuses the cutscene camera on it and hides the UI; the timeline's end restores all.
// Dialog lines come from "Cutscene/<id>/<n>"; a cutscene flag set by the timeline is read by the guide clips.
[Collection("Engine")]
public class MetaJobs4CutsceneTests
{
    [Fact]
    public void M11_CutscenePlaysToItsEndWithSeenListCameraDialogAndFlag()
    {
        var gm = MetaJobs4World.Managers();
        I2.Loc.LocalizationManager.Sources[0].Import_CSV("", "Key,Type,Desc,English\nCutscene/CS_INTRO/0,Text,,Ahoy captain!\n");
        var prefab = Engine.Prefab("CS_INTRO");
        MetaJobs4World.Timeline<DialogAsset>(prefab, "DirectorController", 2);
        var ctrl = prefab.AddComponent<DirectorController>();
        ctrl.id = new CutsceneId { id = "CS_INTRO" };
        ctrl.actors = new();
        var cm = CutsceneManager.Instance;
        cm.CutsceneDict["CS_INTRO"] = ctrl;
        Engine.Step();
        var ended = 0;
        cm.OnCutsceneEnd += () => ended++;

        cm.BeginCutscene(ctrl.id);
        var playing = cm.directorCtrl;
        Assert.NotSame(ctrl, playing);                                   // a spawned copy plays
        Assert.Equal(UnityEngine.Playables.PlayState.Playing, playing.Director.state);
        Assert.True(cm.bOnCutscene);
        Assert.Equal(10, cm.VCam_Cutscene.Priority);
        Assert.Contains(cm.TargetGroup.m_Targets, t => t.target == playing.transform);
        cm.BeginCutscene(ctrl.id);                                       // one cutscene at a time
        Assert.Same(playing, cm.directorCtrl);

        playing.SetInfo(0);                                              // the timeline's dialog event
        Assert.Equal("Ahoy captain!", UIManager.Instance.UIDialogPanel.GetComponentInChildren<UnityEngine.UI.Text>(true).text);
        Assert.False(CutsceneManager.GetFlagState(CutsceneFlagId.lv2EndCutscene));
        playing.SetCutsceneFlag(CutsceneFlagId.lv2EndCutscene);
        Assert.True(CutsceneManager.GetFlagState(CutsceneFlagId.lv2EndCutscene));
        Engine.Step(60);
        Assert.True(cm.bOnCutscene);
        Assert.False(PlayerController.Instance.canInteract);

        Engine.Step(70);                                                 // past the 2 s timeline
        Assert.False(cm.bOnCutscene);
        Assert.Null(cm.directorCtrl);
        Assert.Equal((0, 1), (cm.VCam_Cutscene.Priority, ended));
        Assert.True(PlayerController.Instance.canInteract);
        Assert.Equal(11, UIManager.Instance.UILookAroundPanel.GetComponentInChildren<CinemachineVirtualCamera>().Priority); // free camera back

        cm.SeenCutsceneList = new();                                     // next start: the seen list comes back from the save
        gm.LoadSeenCutsceneList();
        Assert.Equal(new[] { "CS_INTRO" }, cm.SeenCutsceneList.ConvertAll(c => c.id));
    }
}
