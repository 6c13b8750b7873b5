using System.Net;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Seeding sample data. No trial key can be had here, so the seed route and the Seeder's own licence check
// refuse; the seeding itself is run behind the gate by the test through the Seeder's steps of the smallest level.
[Collection("server")]
public class SeedTests
{
    readonly ServerFixture s;
    public SeedTests(ServerFixture s) => this.s = s;

    async Task<JobStatus> RunJob(OpsJob job)
    {
        await JobsBiz.AddJobAsync(job);
        for (var until = DateTime.UtcNow.AddMinutes(2); DateTime.UtcNow < until; await Task.Delay(500))
        {
            var st = await JobsBiz.GetJobStatusAsync(job.GId);
            if (st == JobStatus.Completed || st == JobStatus.Failed) return st;
        }
        return JobStatus.Absent;
    }

    async Task<JObject> Ok(HttpMethod m, string route, object body, string t)
    {
        var r = await s.Send(m, route, body, t);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == HttpStatusCode.OK, $"{route}: {(int)r.StatusCode} {text}");
        return JObject.Parse(text);
    }

    [Fact]
    public async Task SeedIsRefusedWithoutATrialKeyByTheRouteAndByTheQueuedJob()
    {
        s.Unlock();
        var t = await s.Login();
        var r = await s.Send(HttpMethod.Post, "trial/seed", new { seedLevel = "small", timeZoneOffset = 0 }, t);
        Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
        Assert.Contains("not a trial", await r.Content.ReadAsStringAsync());
        // the job the route would queue reaches the Seeder (TrialBiz through BizObjectFactory), which refuses too
        var job = new OpsJob { Name = "seed", JobType = JobType.SeedTestData, Exclusive = true, JobInfo = new JObject { ["seedLevel"] = 1, ["timezone"] = 0 }.ToString() };
        Assert.Equal(JobStatus.Failed, await RunJob(job));
        var logs = await s.Json(await s.Send(HttpMethod.Get, "job-operations/logs/" + job.GId, token: t));
        Assert.Contains("can't be seeded", logs.ToString());
        Assert.True(s.State.IsOpen);
    }

    [Fact]
    public async Task SmallSeedFillsTheListsAndLeavesTheDatabaseNotEmpty()
    {
        s.Unlock();
        var t = await s.Login();
        Assert.Equal(HttpStatusCode.Created, (await s.Send(HttpMethod.Post, "translation/duplicate/1", null, t)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Post, "license/permanently-erase-all-data", "I understand", t)).StatusCode);
        // a custom translation goes with the erase, the stock ones stay
        Assert.Equal(new[] { "de", "en", "es", "fr" }, ((JArray)(await Ok(HttpMethod.Get, "translation/list", null, t))["data"]).Select(z => (string)z["name"]).Order());
        var log = NullLogger.Instance;
        using (var ct = ServiceProviderProvider.DBContext) Assert.True(await DbUtil.DBIsEmptyAsync(ct, log));
        // SeedKnownObjectsAsync can't run here (its active staff users exceed the no-key user limit): the superuser
        // stands for its known users, and the contracts and statuses the seeded rows name by id (from id 1 once
        // erased) are made over HTTP
        foreach (var (route, n) in new[] { ("contract", 3), ("work-order-status", 9), ("quote-status", 3), ("work-order-item-status", 3), ("work-order-item-priority", 5) })
            for (var i = 1; i <= n; i++)
                Assert.Equal(HttpStatusCode.Created, (await s.Send(HttpMethod.Post, route, new { name = "seed " + i, active = true, color = "#ffffff", selectRoles = 2, removeRoles = 2, partsOverrideType = 1, serviceRatesOverrideType = 1, travelRatesOverrideType = 1 }, t)).StatusCode);
        var sd = new Seeder { KnownUserTechId = 1, KnownUserTechRestrictedId = 1, KnownUserSalesId = 1, KnownUserSubContractorId = 1, KnownUserSubContractorRestrictedId = 1 };
        var small = Seeder.Level.SeedLevel.Small;
        // technicians (ids 2-13, as the known users would be), inactive: the no-key licence allows no more active staff
        await sd.SeedUserAsync(log, 12, AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech, UserType.Service, null, null, active: false);
        await sd.SeedVendorAsync(log, 2, null);
        await sd.SeedUnitModelAsync(log, 2);
        await sd.SeedCustomerAsync(log, 3, small, null, null);
        await sd.SeedHeadOfficeAsync(log, 1, small, null, null);
        await sd.SeedProjectAsync(log, 1);
        await sd.SeedServiceRateAsync(log, 1);
        await sd.SeedTravelRateAsync(log, 1);
        await sd.SeedCustomerServiceRequestAsync(log, 1, null, null);
        await sd.SeedPartWarehouseAsync(log, 1);
        await sd.SeedPartAsync(log, 3, 100);
        await sd.SeedPartAssemblyAsync(log, 1);
        await sd.SeedPurchaseOrderAsync(log, 1);
        await sd.SeedQuoteAsync(log, 1);
        await sd.SeedPMAsync(log, 1);
        await sd.SeedWorkOrderAsync(log, small);
        foreach (var (list, min) in new[] { ("CustomerDataList", 3), ("UnitDataList", 1), ("WorkOrderDataList", 10), ("QuoteDataList", 1), ("PMDataList", 1) })
            Assert.True((long)(await Ok(HttpMethod.Post, "data-list", new { dataListKey = list, limit = 100, offset = 0 }, t))["totalRecordCount"] >= min, list);
        Assert.True(((JArray)(await Ok(HttpMethod.Get, "user/list", null, t))["data"]).Count >= 3);
        Assert.True(((JArray)(await Ok(HttpMethod.Post, "pick-list/list", new { ayaType = (int)AyaType.Part, inactive = true }, t))["data"]).Count >= 3);
        // a second seed is refused: the database is no longer empty
        using (var ct = ServiceProviderProvider.DBContext) Assert.False(await DbUtil.DBIsEmptyAsync(ct, log));
    }
}
