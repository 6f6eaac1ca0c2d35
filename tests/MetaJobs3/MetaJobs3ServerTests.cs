using System;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using CoreKit.Platform;
using Generated;
using Generated.BraroNiaSdkClient;
using Xunit;
using static MetaJobs3World;

// Market payment (M17) and gift code (M18) against the server stand-in: a diamond pack stays unpaid; a gift code's
// items reach the player through the gift-code attachment claim.
[Collection("Engine")]
public class MetaJobs3ServerTests : IDisposable
{
    public void Dispose()
    {
        SdkManager.service = null;
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", null);
    }

    BraroNiaService SignedIn(BraroNiaServer.Server server)
    {
        Environment.SetEnvironmentVariable("BRARONIA_SERVER_URL", server.Url);
        var sdk = SdkManager.service = new BraroNiaService(new GameConfig
        {
            Id = "7", Version = "1.0.0", Distro = new DistroInfo { Id = "pc", Name = "pc", DeliveryPlatform = "pc", AdditionalRules = new AdditionalRules() }
        });
        server.AddAccount("bob@example.com", "secret");
        sdk.core.Context.Token = Run(new UserAuthClient(server.Url, sdk.httpClient)
            .LoginByPasswordAsync(UniversalSdkType.Email, "bob@example.com", "secret", new RequestContext())).result.Session.Token;
        return sdk;
    }

    // M17: a diamond pack bought through the market's payment path ends unpaid at the billing stand-in; nothing is given.
    [Fact]
    public void M17_DiamondPurchaseEndsUnpaidAndGivesNothing()
    {
        Reset();
        using var server = new BraroNiaServer.Server();
        SignedIn(server).AddPaymentIntegration(true);
        var sku = Run(SdkManager.ListSku()).Unwrap()[0];
        Assert.False(Run(SdkManager.Purchase(sku, 1)).IsOk());
        Assert.Equal(0, Assert.Single(server.Orders).Status);
        Assert.Equal(0, Count(EPropId.misc_diamond) + Count(EPropId.misc_token));
    }

    [Fact]
    public void M18_ExchangedGiftCodeItemsReachThePlayerThroughTheClaim()
    {
        Reset();
        using var server = new BraroNiaServer.Server();
        SignedIn(server).AddPlayerDataIntegration(server.Url);
        var diamond = EPropId.misc_diamond.ToServer(0);
        server.GiftCodes["SPRING"] = $"{diamond.Tid}:{diamond.Key}:25";

        Assert.True(Run(SdkManager.ExchangeGiftCode("SPRING")).IsOk());
        var claim = Run(SdkManager.ClaimGiftCodeAttachments(1, 0.1f, false));
        Assert.Single(claim.attachments);
        Assert.Equal(25, Count(EPropId.misc_diamond));
    }
}
