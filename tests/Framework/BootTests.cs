using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// S1 start (and M1 title screen): the boot object runs the game's own chain as the host does it — AssetsLoader,
// PatchManager, title, entrance (language, version check, announcements, consent, sign-in against the server
// stand-in, cloud load, persistent managers), Start pressed, ChangeScene — to the camp, with no error logged.
// AssetsLoader hands over only once per process, so this is the one test that runs NoHotfixEntry.
[Collection("Engine")]
public class BootTests
{
    [Fact]
    public void BootObjectReachesTheCampThroughTitleAndEntrance()
    {
        Engine.Reset();
        var errors = new List<string>();
        Application.LogCallback log = (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) errors.Add(message);
        };
        Application.logMessageReceived += log;
        try
        {
            using var server = new BraroNiaServer.Server();
            Program.Start(server);
            var clock = Stopwatch.StartNew();
            for (var frame = 0; frame < 1200 && !Scenes.CampReady(); frame++)
                Program.Frame(frame, clock);

            Assert.NotNull(SdkManager.userState?.User);                       // signed in against the stand-in
            Assert.IsType<SceneManagerCamp>(GameManager.Instance.SceneManager_CMP);
            Assert.True(LandManager.Instance.initCompleted);
            Assert.False(GameManager.Instance.loading);
            Assert.Equal("camp_default", SceneManager.GetActiveScene().name);
            Assert.Empty(errors);
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }
}
