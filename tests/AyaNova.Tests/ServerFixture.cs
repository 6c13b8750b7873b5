/*
 * Starts the real server inside the test process and gives the tests one shared HTTP client and
 * helpers to reach it. The constructor sets the server's environment variables, runs Program.Main
 * on a background thread and polls /health until it answers. Send attaches a JSON body and bearer
 * token, Login signs in, and State reads the live ApiServerState from the server's own service
 * provider. Dispose drops the database the run created.
 */
using System.Net;
using System.Net.Http.Json;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Boots the real server once per test run: Program.Main with its own configuration and Startup, on the local test
// PostgreSQL (tests/pg-start) with a throwaway database, listening on a free loopback port.
public sealed class ServerFixture : IDisposable
{
    public readonly HttpClient Client;
    /// <summary>
    /// Ten hex characters of a new Guid give each run its own database name, which Dispose drops.
    /// </summary>
    readonly string db = "aytest_" + Guid.NewGuid().ToString("N")[..10];

    public ServerFixture()
    {
        // Port 0 lets the OS pick a free loopback port; the listener is stopped so the server can
        // bind that same port.
        var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)l.LocalEndpoint).Port}";
        l.Stop();
        var pgPort = Environment.GetEnvironmentVariable("AYTEST_PGPORT") ?? "5433";
        // These are set before Program.Main starts, so the server reads them when it boots.
        Environment.SetEnvironmentVariable("AYANOVA_DB_CONNECTION", $"Server=127.0.0.1;Port={pgPort};Username=postgres;Database={db}");
        Environment.SetEnvironmentVariable("AYANOVA_USE_URLS", url);
        Environment.SetEnvironmentVariable("AYANOVA_DATA_PATH", Directory.CreateTempSubdirectory("aydata").FullName);
        Environment.SetEnvironmentVariable("AYANOVA_REPORT_RENDER_BROWSER_PATH", "/usr/bin/chromium");
        Environment.SetEnvironmentVariable("AYANOVA_JWT_SECRET", "test-secret-test-secret-test-secret-1234");
        new Thread(() => Program.Main(Array.Empty<string>())) { IsBackground = true }.Start();
        Client = new HttpClient { BaseAddress = new Uri(url + "/api/v8/") };
        for (var until = DateTime.UtcNow.AddMinutes(3); ; Thread.Sleep(500))
        {
            // The leading slash makes /health resolve from the host root, not under /api/v8/.
            // While the server is still starting, .Result throws AggregateException for the
            // refused connection; swallowing it lets polling go on every 500 ms.
            try { if (Client.GetAsync("/health").Result.IsSuccessStatusCode) break; } catch (AggregateException) { }
            Assert.True(DateTime.UtcNow < until, "server did not boot");
        }
    }

    public ApiServerState State => ServiceProviderProvider.Provider.GetRequiredService<ApiServerState>();

    // Tests of the jobs begin behind the licence gate: this, the test's own call, lifts the lock.
    public void Unlock() => State.ClearSystemLock();

    public async Task<HttpResponseMessage> Send(HttpMethod method, string route, object body = null, string token = null)
    {
        var req = new HttpRequestMessage(method, route);
        if (body != null) req.Content = JsonContent.Create(body);
        if (token != null) req.Headers.Authorization = new("Bearer", token);
        return await Client.SendAsync(req);
    }

    public async Task<JObject> Json(HttpResponseMessage r) => JObject.Parse(await r.Content.ReadAsStringAsync());

    public async Task<string> Login(string login = "superuser", string password = "l3tm3in")
    {
        // Posts the licence-agreement acceptance first and ignores its answer, then signs in; only
        // the bearer token of the answer is returned.
        await Send(HttpMethod.Post, "license/lc", "iaccepttheagreement");
        var r = await Send(HttpMethod.Post, "auth", new { login, password });
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        return (string)(await Json(r))["data"]["token"];
    }

    public void Dispose()
    {
        Client.Dispose();
        var cs = new Npgsql.NpgsqlConnectionStringBuilder(ServerBootConfig.AYANOVA_DB_CONNECTION) { Database = "postgres" };
        using var c = new Npgsql.NpgsqlConnection(cs.ConnectionString);
        c.Open();
        // FORCE ends the server's still-open connections, which would otherwise block the drop.
        using var drop = new Npgsql.NpgsqlCommand($"DROP DATABASE IF EXISTS \"{db}\" WITH (FORCE)", c);
        drop.ExecuteNonQuery();
    }
}

/// <summary>
/// Every test class marked [Collection("server")] shares the one ServerFixture, and xUnit runs
/// those classes one after another, not in parallel.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
