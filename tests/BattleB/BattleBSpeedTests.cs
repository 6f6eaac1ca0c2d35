using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

// B20 speed up and pause: the speed button cycles normal -> fast -> slow -> normal through GameManager.MultiplyGameSpeed;
// a pause from each caller holds time still until every caller has resumed, and the chosen speed comes back.
[Collection("Engine")]
public class BattleBSpeedTests
{
    [Fact]
    public void SpeedButtonCyclesSpeedsAndPausesStackByCaller()
    {
        var gm = BattleBFixture.Managers();
        var go = BattleBFixture.Prefab("SpeedUpBtn");
        var icon = new GameObject("Image");
        icon.transform.SetParent(go.transform);
        icon.AddComponent<Image>();
        icon.AddComponent<UIFlippable>();
        var btn = go.AddComponent<SpeedUpBtn>();
        go.SetActive(true);
        Engine.Step(1);
        void Press() => ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);

        Press();
        Assert.Equal(1.6f, Time.timeScale, 3);
        gm.GamePause("pausePanel");
        gm.GamePause("adDialog");
        Assert.Equal(0f, Time.timeScale);
        Press();                                      // the speed changes but stays held while paused
        Assert.Equal(0f, Time.timeScale);
        gm.GameResume(resumeCaller: "pausePanel");
        Assert.Equal(0f, Time.timeScale);
        gm.GameResume(resumeCaller: "adDialog");
        Assert.Equal(0.4f, Time.timeScale, 3);
        Assert.True(icon.GetComponent<UIFlippable>().vertical);
        Press();
        Assert.Equal(1f, Time.timeScale, 3);
        gm.GamePause("x");
        gm.GameResume(bFully: true);
        Assert.Equal(1f, Time.timeScale, 3);
    }
}
