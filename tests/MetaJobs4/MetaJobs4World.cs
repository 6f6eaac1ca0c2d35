using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

// Shared setup of the MetaJobs4 tests: a clean engine with the managers a scene holds for cutscenes, timeline guides
// and the pause panel (built from the real classes, inspector fields set as the prefabs hold them).
static class MetaJobs4World
{
    const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;

    public static GameManager Managers([CallerFilePath] string here = "")
    {
        Engine.Reset();
        typeof(Engine).GetField("s_RepoRoot", Any).SetValue(null, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..")));
        Time.timeScale = 1;
        new GameObject("Pool").AddComponent<PathologicalGames.SpawnPool>().poolName = "Pool";
        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        new GameObject("BuildManager").AddComponent<BuildManager>().enabled = false;       // the player ends a drag through it
        new GameObject("PlayerController").AddComponent<PlayerController>().enabled = false;
        var ui = new GameObject("UIManager").AddComponent<UIManager>();
        ui.WindowUICanvas = new GameObject("UIWindowCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<RectTransform>();
        ui.UILookAroundPanel = Ui("UILookAroundPanel").AddComponent<UILookAroundPanel>();
        new GameObject("VCam_LookAround", typeof(CinemachineVirtualCamera)).transform.SetParent(ui.UILookAroundPanel.transform);
        ui.UIClearUIPanel = Ui("UIClearUIPanel").AddComponent<UIPanel>();
        var dialog = Ui("UIDialogPanel").AddComponent<UIDialogPanel>();
        typeof(UIDialogPanel).GetField("textContent", Any).SetValue(dialog, Ui("text", dialog.transform).AddComponent<Text>());
        ui.UIDialogPanel = dialog;
        PausePanelPrefab();
        var cutscene = new GameObject("CutsceneManager");
        new GameObject("VCam", typeof(CinemachineVirtualCamera), typeof(CinemachineTargetGroup)).transform.SetParent(cutscene.transform);
        var cm = cutscene.AddComponent<CutsceneManager>();
        cm.UpperBound = Ui("UpperBound").GetComponent<RectTransform>();
        cm.BottomBound = Ui("BottomBound").GetComponent<RectTransform>();
        return gm;
    }

    public static GameObject Ui(string name, Transform parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent ?? UIManager.Instance?.WindowUICanvas, false);
        return go;
    }

    /// <summary>A timeline of one clip of type T on a track named track, played by a director on go.</summary>
    public static (PlayableDirector, T) Timeline<T>(GameObject go, string track, double seconds) where T : PlayableAsset
    {
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        var clip = timeline.CreateTrack<PlayableTrack>(null, track).CreateClip<T>();
        clip.duration = seconds;
        var director = go.AddComponent<PlayableDirector>();
        director.playOnAwake = false;
        director.playableAsset = timeline;
        return (director, (T)clip.asset);
    }

    // the in-battle pause panel prefab (Assets/Prefabs/UI/GamePause/UIGamePausePanel.prefab): tab buttons, the
    // status and setting pages, the retry / give-up / save buttons
    static void PausePanelPrefab()
    {
        var root = Engine.Prefab("UIGamePausePanel");
        Transform Part(string name, Transform parent = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent ?? root.transform, false);
            return go.transform;
        }
        Transform Tab(string name, Transform parent)
        {
            var t = Part(name, parent);
            Part("icon", t).gameObject.AddComponent<Text>();
            Part("label", t).gameObject.AddComponent<Text>();
            t.gameObject.AddComponent<Image>();
            t.gameObject.AddComponent<Button>();
            return t;
        }
        var btns = Part("btns");
        var status = Part("status").gameObject.AddComponent<UIPauseStatus>();
        var tabs = Part("tabs");
        var setting = Part("setting").gameObject.AddComponent<UIPauseSetting>();
        (setting.audioBtn, setting.graphyBtn, setting.gameBtn, setting.languageBtn, setting.otherBtn) = (Tab("audio", tabs).GetComponent<Button>(),
            Tab("graphy", tabs).GetComponent<Button>(), Tab("game", tabs).GetComponent<Button>(), Tab("language", tabs).GetComponent<Button>(), Tab("other", tabs).GetComponent<Button>());
        (setting.audioPanel, setting.graphyPanel, setting.gamePanel, setting.languagePanel, setting.otherPanel) =
            (Part("audioPanel"), Part("graphyPanel"), Part("gamePanel"), Part("languagePanel"), Part("otherPanel"));
        Part("retryBtn", btns).gameObject.AddComponent<Button>();
        var panel = root.AddComponent<UIPausePanel>();
        (panel.statusBtn, panel.settingBtn, panel.btns, panel.bgLeft, panel.bgRight) = (Tab("statusBtn", root.transform), Tab("settingBtn", root.transform), btns, Part("bgLeft"), Part("bgRight"));
        panel.backTownBtn = Part("giveupBtn", btns).gameObject.AddComponent<Button>();
        panel.saveBtn = Part("saveBtn", btns).gameObject.AddComponent<Button>();
        (panel.status, panel.setting) = (status, setting);
        Engine.RegisterAsset(UIPausePanel.path, root);
    }
}
