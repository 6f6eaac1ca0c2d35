using UnityEngine;
using UnityEngine.UI;
using Xunit;

// M20 decoration: the panel lists the camp scenes, a scene the player owns unlocks, and travelling to it is
// remembered as the camp to come back to and counted by the TravelCampTimes task target.
[Collection("Engine")]
public class MetaJobsDecorationTests
{
    static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    [Fact]
    public void M20_OwnedCampSceneUnlocksInThePanelAndTravelIsSavedAndCounted()
    {
        MetaJobsWorld.Reset();
        MetaJobsWorld.Make<UIManager>();
        MetaJobsWorld.Make<PathologicalGames.SpawnPool>("Pool").poolName = "Pool";   // list cells come from the pool
        var game = MetaJobsWorld.Game();
        game.lastCampScene.Value = EScene.camp_default;
        game.SceneManager_CMP = MetaJobsWorld.Make<SceneManagerCamp>();
        var deco = MetaJobsWorld.Make<DecorationManager>();
        var sea = new DecorationManager.FCampScene { scene = EScene.sea_td };
        deco.CampSceneList.Add(new DecorationManager.FCampScene { scene = EScene.camp_default, bUnlocked = true });
        deco.CampSceneList.Add(sea);
        var travels = new TravelCampTimes { targetValue = 3 };
        travels.AddDelegate();

        var panel = new GameObject("UIDecorationPanel", typeof(RectTransform)).AddComponent<UIDecorationPanel>();
        panel.bWindowUI = true;
        panel.sceneList = Child<RectTransform>(panel.transform, "sceneList");
        var cell = Child<Button>(panel.sceneList, "scene");
        Child<Text>(cell.transform, "name");
        panel.sceneImg = Child<Image>(panel.transform, "sceneImg");
        Child<Text>(panel.sceneImg.transform, "locked");
        panel.confirmBtn = Child<RectTransform>(panel.transform, "confirm");
        panel.unlockTxt = Child<RectTransform>(panel.transform, "unlockInfo");

        panel.SetActive(true);
        Assert.Equal(2, panel.sceneList.childCount);
        panel.sceneList.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.True(panel.unlockTxt.gameObject.activeSelf);   // not owned yet: no way to go there
        Assert.False(panel.confirmBtn.gameObject.activeSelf);

        DebugCommands.AddItem("10_3");                        // the player gets the sea camp
        deco.RefreshDecorationScene();
        Assert.True(sea.bUnlocked);
        panel.sceneList.GetChild(0).GetComponent<Button>().onClick.Invoke();
        Assert.False(panel.confirmBtn.gameObject.activeSelf); // already in the default camp
        panel.sceneList.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Assert.True(panel.confirmBtn.gameObject.activeSelf);

        panel.Confirm();
        Assert.Equal(EScene.sea_td, game.lastCampScene.Value);
        Assert.Equal(1, travels.TargetProgress);
        travels.RemoveDelegate();
        Engine.Step(2);   // the scene change it started runs out here (no transition panel in this scene)
    }
}
