using System.Collections;
using System.Net;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace AyaNova.Tests;

// The server boots on a new database, answers health, the licence agreement, the superuser's login
// and the licence routes, and stays locked without a key.
[Collection("server")]
public class BootTests
{
    readonly ServerFixture s;
    public BootTests(ServerFixture s) => this.s = s;

    [Fact]
    public void SchemaIsBuiltAndEveryMappedSetCanBeQueried()
    {
        using var ct = ServiceProviderProvider.DBContext;
        foreach (var p in typeof(AyContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
            foreach (var _ in (IEnumerable)p.GetValue(ct)) break;
        Assert.Equal(1, ct.User.Single(u => u.Login == "superuser").Id);
    }

    [Fact]
    public async Task HealthAnswersHealthy()
    {
        Assert.Equal("Healthy", await s.Client.GetStringAsync("/health"));
        Assert.Contains("Healthy", await s.Client.GetStringAsync("health"));
    }

    [Fact]
    public async Task AgreementThenSuperuserLoginAndLockedServer()
    {
        var creds = new { login = "superuser", password = "l3tm3in" };
        if (AyaNova.Core.License.LicenseConsentRequired)
            Assert.Equal((HttpStatusCode)451, (await s.Send(HttpMethod.Post, "auth", creds)).StatusCode);
        var token = await s.Login();
        Assert.Equal(HttpStatusCode.Unauthorized, (await s.Send(HttpMethod.Post, "auth", new { login = "superuser", password = "wrong" })).StatusCode);

        // no key: the licence check locks the server; the superuser still reaches the licence routes
        await AyaNova.Core.License.InitializeAsync(s.State, ServiceProviderProvider.DBContext, NullLogger.Instance);
        Assert.True(s.State.IsSystemLocked);
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Get, "license", token: token)).StatusCode);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await s.Send(HttpMethod.Get, "customer/1", token: token)).StatusCode);
        // fetching a key fails (the licence servers can't be reached) and the server stays locked
        await s.Send(HttpMethod.Post, "license", token: token);
        Assert.True(s.State.IsSystemLocked);
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Get, "license/database-empty", token: token)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await s.Send(HttpMethod.Post, "license/permanently-erase-all-data", "no", token)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Post, "license/permanently-erase-all-data", "I understand", token)).StatusCode);
    }
}
