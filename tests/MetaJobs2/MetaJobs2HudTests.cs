using UnityEngine;
using UnityEngine.UI;
using Xunit;

// M34 battle HUD: the bird-food pop-up shows the player's count and hides itself after its delay, in real time
// (it is shown while the battle is paused).
[Collection("Engine")]
public class MetaJobs2HudTests
{
    [Fact]
    public void BirdfoodPopupShowsTheCountAndClosesAfterItsDelayEvenWhilePaused()
    {
        MetaJobs2Fixture.Managers();
        var panel = new GameObject("UIBirdfoodPanel").AddComponent<UIBirdfoodPanel>();
        var text = MetaJobs2Fixture.Child(panel.transform, "count").AddComponent<Text>();
        panel.gameObject.SetActive(false);
        Time.timeScale = 0;

        panel.SetActive(true, 1f);
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal(ItemManager.birdFood.Value.ToString(), text.text);
        panel.RefreshPanel("+3");
        Assert.Equal("+3", text.text);

        Engine.Step(50);
        Assert.True(panel.bActive);
        Engine.Step(20); // past one second of real time
        Assert.False(panel.bActive);
    }
}
