using Renrozo.Api;
using Xunit;

namespace Renrozo.Tests;

public class SignInTests
{
    private const string Password = "Password1!";

    private static async Task<RenrozoClient> ClientAsync()
    {
        await TestApp.BackendAsync();
        return new RenrozoClient();
    }

    [Fact]
    public async Task SignInGivesATokenAndASessionThatRefreshesIt()
    {
        var client = await ClientAsync();
        var token = await client.LoginAsync("dj@renrozo.test", Password);
        Assert.True(TokenUtility.IsValid(token, out var expiry));

        var refreshed = await client.RefreshSessionAsync();
        Assert.True(TokenUtility.IsValid(refreshed, out var refreshedExpiry));
        Assert.NotEqual(token, refreshed);
        Assert.True(refreshedExpiry >= expiry);
        Assert.Contains("dj@renrozo.test", await client.GetProfileAsync());
    }

    [Fact]
    public async Task RefusedSignInsReturnTheServersMessage()
    {
        var client = await ClientAsync();
        Assert.Equal("Credenziali non valide", await client.LoginAsync("dj@renrozo.test", "sbagliata"));
        Assert.Equal(RenrozoClient.Messages.AccountNotVerified, await client.LoginAsync("nuovo@renrozo.test", Password));

        var unauthorized = false;
        client.Unauthorized += (_, _) => unauthorized = true;
        Assert.Equal(string.Empty, await client.RefreshSessionAsync());
        Assert.True(unauthorized);
    }

    [Fact]
    public async Task BansAreReportedWithTheirEnd()
    {
        var client = await ClientAsync();
        var bans = new List<BanEventArgs>();
        client.Banned += (_, e) => bans.Add(e);

        Assert.Equal(RenrozoClient.Messages.UserBannedUntil + "31/01/2030 00:00", await client.LoginAsync("sospeso@renrozo.test", Password));
        Assert.Equal(RenrozoClient.Messages.UserBannedPermanently, await client.LoginAsync("escluso@renrozo.test", Password));
        Assert.Equal([new DateTime(2030, 1, 31), DateTime.MaxValue], bans.Select(b => b.Until));
    }
}
