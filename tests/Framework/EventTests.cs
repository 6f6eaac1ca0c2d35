/*
 * Checks the game's event plumbing on the engine: posted messages arrive only after Engine.Step, a
 * disposed EventGroup stops hearing, a result request returns false without listeners and calls
 * back on SetResult, and EventSystem keeps listeners of different enum types apart.
 */
using Builtin.Common.Framework;
using BraroNia.Services.Accounts.Utils;
using UnityEngine;
using Xunit;

// Game-wide events: typed messages (EventMessage / AsyncResultMessage) reaching the game's listeners, and the SDK's
// account events (EventSystem) reaching theirs.
[Collection("Engine")]
public class EventTests
{
    [Fact]
    public void PostReachesListenersOnTheNextFrameAndDisposedGroupsHearNothing()
    {
        var heard = 0;
        var group = new EventGroup();
        group.AddListener<Events.SyncPlayerDone>(_ => heard++);

        // Post only queues the message, so heard stays 0 until Engine.Step runs a frame.
        EventMessage<Events.SyncPlayerDone>.Post(null);
        Assert.Equal(0, heard);
        Engine.Step();
        Assert.Equal(1, heard);

        group.Dispose();
        // heard staying at 1 shows that Dispose detached the group's listener.
        EventMessage<Events.SyncPlayerDone>.Send(null);
        Assert.Equal(1, heard);
    }

    [Fact]
    public void ResultRequestAnswersOnlyWhenSomeoneListensAndAfterTheyReply()
    {
        Assert.False(AsyncResultMessage<Events.BeforeReturnTitle, bool>.Request(_ => { }));

        Events.BeforeReturnTitle pending = null;
        var group = new EventGroup();
        group.AddListener<Events.BeforeReturnTitle>(m => pending = m);
        bool? answer = null;

        Assert.True(AsyncResultMessage<Events.BeforeReturnTitle, bool>.Request(r => answer = r));
        // Request returns true once a listener exists, but the callback waits for SetResult.
        Assert.Null(answer);
        pending.SetResult(true);
        Assert.True(answer);
        group.Dispose();
    }

    enum AccountViewEvent { Refreshed }

    [Fact]
    public void AccountEventsOfTwoEnumsWithTheSameValueKeepTheirOwnListeners()
    {
        var heard = "";
        System.Action onLogout = () => heard += "logout";
        System.Action<int> onRefreshed = n => heard += "refreshed " + n;
        EventSystem.AddListener(NewUIEventEnum.LogoutSuccess, onLogout);
        EventSystem.AddListener(AccountViewEvent.Refreshed, onRefreshed);  // the same value, 0, with another signature
        // The logout listener under the other enum must not fire, so heard holds only the
        // refreshed text.
        EventSystem.Broadcast(AccountViewEvent.Refreshed, 3);
        EventSystem.RemoveListener(AccountViewEvent.Refreshed, onRefreshed);
        EventSystem.RemoveListener(NewUIEventEnum.LogoutSuccess, onLogout);
        Assert.Equal("refreshed 3", heard);
    }
}
