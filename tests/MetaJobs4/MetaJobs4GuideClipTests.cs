using UnityEngine;
using UnityEngine.Playables;
using Xunit;

// M10 timeline guide steps: a SkipBy* clip pauses its director until the player has done the step, then jumps the
// timeline past the clip; a Wait* clip keeps looping its own stretch until the step is done, then jumps past it.
[Collection("Engine")]
public class MetaJobs4GuideClipTests
{
    [Fact]
    public void M10_SkipByClipHoldsTheTimelineUntilTheFlagThenJumpsPastIt()
    {
        MetaJobs4World.Managers();
        var guide = new GameObject("InteractEventManager").AddComponent<InteractEventManager>();
        guide.enabled = false;                                             // only its mask is read
        guide.blackBgMask = MetaJobs4World.Ui("blackBgMask").transform;
        var (director, clip) = MetaJobs4World.Timeline<SkipByCutsceneFlag>(new GameObject("Guide"), "Guide", 3);
        clip.id = CutsceneFlagId.lv2EndCutscene;
        CutsceneManager.GetFlagState(clip.id);                             // flags start cleared
        var stopped = 0;
        director.stopped += _ => stopped++;

        director.Play();
        Engine.Step(240);                                                  // 4 s: longer than the clip
        Assert.Equal(PlayState.Paused, director.state);
        Assert.True(director.time < 0.1);

        CutsceneManager.SetFlag(clip.id);                                  // the player did the step
        Engine.Step(5);
        Assert.Equal(1, stopped);                                          // jumped past the 3 s clip at once
    }

    [Fact]
    public void M10_WaitClipLoopsUntilTheMainTaskPanelOpens()
    {
        MetaJobs4World.Managers();
        var tasks = new GameObject("UIMainTaskPanel");
        tasks.SetActive(false);                                            // dormant: only its page is read
        var panel = tasks.AddComponent<UIMainTaskPanel>();
        panel.mainTaskPanel = MetaJobs4World.Ui("mainTaskPanel", tasks.transform).GetComponent<RectTransform>();
        panel.mainTaskPanel.gameObject.SetActive(false);
        UIManager.Instance.UIMainTaskPanel = panel;
        var (director, clip) = MetaJobs4World.Timeline<WaitUntilOpenMainTaskPanel>(new GameObject("Guide"), "Guide", 2);
        var stopped = 0;
        director.stopped += _ => stopped++;

        director.Play();
        Engine.Step(600);                                                  // 10 s of a 2 s clip
        Assert.Equal((PlayState.Playing, 0), (director.state, stopped));
        Assert.True(director.time < 2 * clip.loopEndPointPctg + 0.05);

        panel.mainTaskPanel.gameObject.SetActive(true);                    // the player opens the task panel
        Engine.Step(3);
        Assert.Equal(1, stopped);
    }
}
