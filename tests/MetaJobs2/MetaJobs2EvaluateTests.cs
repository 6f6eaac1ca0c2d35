using CoreKit.Agent;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// M31 rate-the-game prompt: without a store agent (desktop) the prompt stays hidden and is not marked as asked; shown
// (as on a store platform) it is remembered as asked, holds tutorial events back and releases them when closed.
[Collection("Engine")]
public class MetaJobs2EvaluateTests
{
    [Fact]
    public void RatePromptIsSkippedWithoutAStoreAndOnceShownIsRememberedAndClosable()
    {
        var game = MetaJobs2Fixture.Managers();
        UIManager.Instance.WindowUICanvas = new GameObject("UIWindowCanvas", typeof(RectTransform)).GetComponent<RectTransform>();
        var prefab = Engine.Prefab("UIEvaluatePanel");
        prefab.SetActive(false);
        var jump = MetaJobs2Fixture.Child(prefab.transform, "jump").AddComponent<Button>();
        var close = MetaJobs2Fixture.Child(prefab.transform, "close").AddComponent<Button>();
        var template = prefab.AddComponent<UIEvaluatePanel>();
        (template.jumpBtn, template.closeBtn) = (jump, close);
        Engine.RegisterAsset(UIEvaluatePanel.path, prefab);
        game.PopEvaluatePanel = false;

        DebugCommands.OpenEvaluatePanel(); // the console command, as the mission panel does after encounter 2
        var panel = UIManager.Instance.EvaluatePanel;
        Assert.IsType<EmptySpecialAgent>(AgentHub.Instance.Special);
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(game.PopEvaluatePanel);

        panel.gameObject.SetActive(true);
        Assert.True(game.PopEvaluatePanel);
        Assert.True(InteractEvent.stopInteractEvent);
        game.popEvaluatePanel = false;
        game.LoadPopEvaluatePanel();
        Assert.True(game.popEvaluatePanel); // saved: it is not asked again

        panel.closeBtn.onClick.Invoke();
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(InteractEvent.stopInteractEvent);
        game.PopEvaluatePanel = false;
    }
}
