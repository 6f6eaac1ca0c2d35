using System;
using System.Collections.Generic;
using BraroNia.Announcement.V1;
using UnityEngine;
using Xunit;

// Red dots: RedNoteMgr's key tree, the badges that follow it and the notice handle that remembers what was read;
// the debug console's clearreddot command.
[Collection("Engine")]
public class RedDotTests
{
    static RedNoteBehaviour Badge(RedNoteNotify notify, params ulong[] ids)
    {
        var badge = new GameObject("redDot").AddComponent<RedNoteBehaviour>();
        badge.SetNotifyType(notify, ids);
        return badge;
    }

    [Fact]
    public void UnreadAnnouncementsLightTheNoticeButtonUntilReadAndStayRead()
    {
        RedNoteMgr.instance = null; // a fresh session: no announcements from earlier tests
        NoticeRedNoteHandle.instance = null;
        RedNoteMgr.instance.StartUp();
        NoticeRedNoteHandle.instance.Startup();
        var button = Badge(RedNoteNotify.NoticeMain);
        var list = new List<AnnouncementOpenAPIModel>
        {
            new AnnouncementOpenAPIModel { Id = Guid.NewGuid() },
            new AnnouncementOpenAPIModel { Id = Guid.NewGuid() },
        };

        NoticeRedNoteHandle.instance.RegisterAllAnnouncement(list);
        var first = NoticeRedNoteHandle.instance.GetGuidData(list[0].Id);
        var tab = Badge(RedNoteNotify.NoticeMain, first.uid);
        Assert.True(button.state);
        Assert.True(tab.gameObject.activeSelf);

        RedNoteMgr.instance.SetNotifyKeyValue(first.key, false);
        Assert.False(tab.gameObject.activeSelf);
        Assert.True(button.state); // the second one is still unread
        RedNoteMgr.instance.SetNotifyKeyValue(NoticeRedNoteHandle.instance.GetGuidData(list[1].Id).key, false);
        Assert.False(button.state);

        NoticeRedNoteHandle.instance.Startup(); // a new session reads the saved read list
        NoticeRedNoteHandle.instance.RegisterAllAnnouncement(list);
        Assert.False(button.state);

        DebugCommands.RemoveAllRedDot(); // the "clearreddot" console command forgets what was read
        Assert.True(button.state);
    }

    [Fact]
    public void ALeafKeyLightsEveryAncestorAndABadgeMovedToAnotherKeyFollowsIt()
    {
        RedNoteMgr.instance.StartUp();
        var main = Badge(RedNoteNotify.MarketMain);
        var token = Badge(RedNoteNotify.MarketToken, 7ul);
        var other = Badge(RedNoteNotify.MarketChest, 8ul);

        RedNoteMgr.instance.SetNotifyKeyValue(token.notifyDesc, true);
        Assert.True(token.state);
        Assert.True(main.state);
        Assert.False(other.state);

        other.SetNotifyType(RedNoteNotify.MarketToken, 7ul);
        Assert.True(other.state);

        RedNoteMgr.instance.SetNotifyKeyValue(token.notifyDesc, false);
        Assert.False(main.state);
        Assert.False(other.gameObject.activeSelf);
    }
}
