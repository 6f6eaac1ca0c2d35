/*
 * Reads saves back through new objects: a fresh IntNotifier with the same id, and the
 * GameTipsManager singleton once its cached instance is cleared.
 */
using System.Reflection;
using Xunit;

// Save and load: instant-save values and the versioned ES3 singletons go through SaveEx into the ES3 store.
[Collection("Engine")]
public class SaveTests
{
    static void PlayDirectly()
    {
        G.isEnteredFromTitle = false;
        G.isEnteredFromOther = true;
    }

    [Fact]
    public void InstantSaveValueIsReadBackByAFreshValueWithTheSameId()
    {
        PlayDirectly();
        var coins = new IntNotifier("FrameworkTest.Coins", 0, SyncMode.Save);
        coins.Value = 7;

        Assert.Equal(7, new IntNotifier("FrameworkTest.Coins").Value);
        Assert.Equal(0, new IntNotifier("FrameworkTest.Other").Value);
    }

    static GameTipsManager Reload()
    {
        // Clearing the base class's private static _instance stops the next instance access from
        // returning the cached object, so the test sees the stored copy.
        typeof(Managers.Base.ES3SingletonClass<GameTipsManager>)
            .GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return GameTipsManager.instance;
    }

    [Fact]
    public void SingletonKeepsASaveOfItsVersionAndRebuildsFromCodeForAnOlderOne()
    {
        PlayDirectly();
        var tips = GameTipsManager.instance;
        tips.tipsArray = new[] { new GameTips() };
        tips.Save();
        Assert.Single(Reload().tipsArray);

        var old = GameTipsManager.instance;
        // Version 0 is older than the code's version 1, so the reload discards this save and
        // rebuilds with no tipsArray.
        old.version = 0;
        old.Save();
        var rebuilt = Reload();
        Assert.Null(rebuilt.tipsArray);
        Assert.Equal(1, rebuilt.version);
    }
}
