/*
 * Checks the plug-in's migration end to end against the shared server fixture. The server is
 * unlocked and logged into first. A separate net48 xunit run under Mono then executes a single
 * plug-in test, told the server's address by an environment variable. After it passes, a new login
 * reads the migrated records back route by route, and each route's data member is compared with
 * values expected from the desktop data file.
 */
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Plug-in 004 (V8 Migrate) moves the desktop client's data file (tests/PlugIns.Tests/v8migrate.json) into this server:
// its menu command runs under Mono (the net48 test MigrateCommandIntoARealServer), then the server's routes are read.
[Collection("server")]
public class MigrationTests
{
    readonly ServerFixture s;
    public MigrationTests(ServerFixture s) => this.s = s;

    [Fact]
    public async Task MigrationPlugInMovesTheDesktopDataIntoTheServer()
    {
        s.Unlock();
        await s.Login();//accepts the licence agreement before the plug-in logs in
        // The console runner comes from the NuGet package cache: NUGET_PACKAGES when it is set,
        // otherwise .nuget/packages in the user's profile, at a fixed runner version.
        var runner = Path.Combine(Environment.GetEnvironmentVariable("NUGET_PACKAGES") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget/packages"),
            "xunit.runner.console/2.9.3/tools/net48/xunit.console.exe");
        // xvfb-run -a gives the Mono run a virtual X display on a free server number, and -method
        // limits the run to the one migration test.
        var psi = new ProcessStartInfo("xvfb-run", $"-a mono {runner} PlugIns.Tests.dll -method PlugIns.Tests.V8MigrateTests.MigrateCommandIntoARealServer")
        {
            WorkingDirectory = AppContext.BaseDirectory.Replace("AyaNova.Tests", "PlugIns.Tests").Replace("net10.0", "net48"),
            RedirectStandardOutput = true
        };
        psi.Environment["AYTEST_V8_SERVER"] = s.Client.BaseAddress.GetLeftPart(UriPartial.Authority);
        // MONO_IOMAP=all makes Mono treat file paths case-insensitively and map backslashes, for
        // paths written in Windows style.
        psi.Environment["MONO_IOMAP"] = "all";
        using (var p = Process.Start(psi))
        {
            var output = await p.StandardOutput.ReadToEndAsync();
            await p.WaitForExitAsync();
            // Passes only when the runner exits with 0 and its summary shows no failures or skips;
            // the whole runner output becomes the failure message.
            Assert.True(p.ExitCode == 0 && output.Contains("Failed: 0, Skipped: 0"), output);
        }

        // A fresh token is taken after the plug-in's run, and every read below uses it.
        var token = await s.Login();
        // Unwraps the data member of each response envelope, so the checks index the record
        // directly.
        async Task<JToken> Get(string route) => (await s.Json(await s.Send(HttpMethod.Get, route, null, token)))["data"];
        Assert.Equal("Terry Tech", (string)(await Get("user/2"))["name"]);
        Assert.Equal("Acme Group", (string)(await Get("head-office/1"))["name"]);
        Assert.True((bool)(await Get("global-biz-setting"))["useInventory"]);
        Assert.Equal("Plant upgrade", (string)(await Get("project/1"))["name"]);
        Assert.Equal("Refill", (string)(await Get("task-group/1"))["items"][1]["task"]);
        Assert.Equal("Urgent", (string)(await Get("work-order-item-priority/1"))["name"]);
        Assert.Equal(310, (int)(await Get("quote/1"))["serial"]);
        Assert.Equal(12, (int)(await Get("pm/1"))["serial"]);
        var wo = await Get("work-order/1");
        Assert.Equal(1042, (int)wo["serial"]);
        var item = wo["items"][0];
        // The four values are compared as one tuple, so a single failure shows all of them side by
        // side.
        Assert.Equal(("Replaced seal", "W-100 Widget", "Terry Tech", "Urgent"), ((string)item["labors"][0]["serviceDetails"], (string)item["parts"][0]["partNameViz"],
            (string)item["scheduledUsers"][0]["userViz"], (string)item["workOrderItemPriorityNameViz"]));
        Assert.Equal(new[] { "To site", "Back" }, item["travels"].Select(t => (string)t["travelDetails"]));
        // Every migrated travel line must carry a travel rate id, not only the first.
        Assert.All(item["travels"], t => Assert.NotNull((long?)t["travelRateId"]));
        var request = item["partRequests"][0];
        Assert.Equal(10m, (decimal)request["received"]);
        // A received part request must be linked to a purchase order item.
        Assert.NotNull((long?)request["purchaseOrderItemId"]);
        Assert.Equal(new DateTime(2019, 5, 1), ((DateTime)(await Get("unit-model/1"))["introducedDate"]).Date);
        Assert.Contains("field-team.scheduleableusergroup", (await Get("user/2"))["tags"].Values<string>());
        Assert.Equal(1234, (int)(await Get("unit/meter-reading/1"))["meter"]);
        Assert.Equal("Vacation", (string)(await Get("event-log/objectlog?AyaType=52&AyId=1"))["name"]);//a reminder is read only by its own user
        Assert.Equal("Pump noisy", (string)(await Get("csr/1"))["name"]);
        Assert.Equal("site-photo.png", (string)(await Get("attachment/list?AyaType=8&AyaId=1"))[0]["displayFileName"]);
    }
}
