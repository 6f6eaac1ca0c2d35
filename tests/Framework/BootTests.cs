using Framework.Resource.Patch;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// S1 start, first leg: the boot object hands over through AssetsLoader, UpdateEx and PatchManager to the title scene.
[Collection("Engine")]
public class BootTests
{
    [Fact]
    public void BootObjectReachesTheTitleSceneThroughThePatchManager()
    {
        Engine.Reset();
        var titleBuilt = false;
        Engine.RegisterScene(PatchManager.kTitleScene, () =>
        {
            titleBuilt = true;
            new GameObject("TitleMarker");
        });

        new GameObject("BuiltinEntry").AddComponent<NoHotfixEntry>();
        Assert.False(titleBuilt);            // the patch step runs from the next frame on
        Engine.Step(10);

        Assert.True(titleBuilt);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("TitleMarker"));
    }
}
