using System;
using System.Collections.Generic;
using System.Linq;
using Generated;
using UniRx;
using Xunit;

// M15 mail, against the BraroNia server stand-in through SdkManager.
[Collection("Engine")]
public class MetaJobsSyncTests : IDisposable
{
    public void Dispose()
    {
        SdkManager.service = null;
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", null);
    }

    // M15: the mailbox poll lists new mail once; accepted attachments reach the player's items through the claim
    // poll, and a mail deleted on the server leaves the local list on the next poll.
    [Fact]
    public void M15_PolledMailIsListedItsAttachmentClaimedIntoThePlayerAndDeletedMailDropped()
    {
        MetaJobsWorld.Reset();
        using var server = new BraroNiaServer.Server();
        var sdk = MetaJobsWorld.SignedIn(server, out var user);
        sdk.AddPlayerDataIntegration(server.Url).AddMailIntegration();
        var diamond = EnumDataTable.GetServerItem(EPropId.misc_diamond);
        var id = server.AddMail(user, "gift", ($"{diamond.Tid}:{diamond.Key}", 3));

        SdkManager.SendGetMailsRequest();
        MetaJobsWorld.StepUntil(() => SdkManager.localMails.Count == 1);
        SdkManager.SendGetMailsRequest();                     // the 120 s poll again: no duplicate
        var frames = 0;
        MetaJobsWorld.StepUntil(() => ++frames > 40);
        var mail = Assert.Single(SdkManager.localMails);
        Assert.Equal(id, mail.MailBoxId);
        Assert.False(mail.isRead);

        var ids = new List<Guid> { id };
        MetaJobsWorld.Run(SdkManager.AcceptAttachments(ids).ToTask());
        var claim = MetaJobsWorld.Run(SdkManager.ClaimMailAttachments(1, 0.1f, false).ToTask());
        Assert.Contains(id, claim.mailBoxIds);
        Assert.Equal(3, MetaJobsWorld.Count(EPropId.misc_diamond));

        MetaJobsWorld.Run(SdkManager.DeleteMails(ids).ToTask());
        SdkManager.SendGetMailsRequest();
        MetaJobsWorld.StepUntil(() => SdkManager.localMails.Count == 0);
        Assert.Empty(SdkManager.localMails);
    }
}
