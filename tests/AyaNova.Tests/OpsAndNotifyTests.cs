using System.Buffers;
using System.Collections.Concurrent;
using System.Net;
using AyaNova.Biz;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

namespace AyaNova.Tests;

// Issue S11: the scheduler's jobs, batch jobs and job monitoring, notifications and e-mail, backup, server state,
// metrics, log files and the event log, driven over HTTP behind the licence gate.
[Collection("server")]
public class OpsAndNotifyTests
{
    readonly ServerFixture s;
    public OpsAndNotifyTests(ServerFixture s) => this.s = s;

    // A local SMTP server (package SmtpServer) that accepts any AUTH and keeps every message's text.
    sealed class Inbox : MessageStore
    {
        public readonly ConcurrentQueue<string> Mail = new();
        public readonly int Port;
        public Inbox()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0); l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var opts = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, Port)).AllowUnsecureAuthentication(true)).Build();
            var sp = new SmtpServer.ComponentModel.ServiceProvider();
            sp.Add(this);
            sp.Add(new DelegatingUserAuthenticator((u, p) => true));
            _ = new SmtpServer.SmtpServer(opts, sp).StartAsync(CancellationToken.None);
        }
        public override Task<SmtpResponse> SaveAsync(ISessionContext c, IMessageTransaction t, ReadOnlySequence<byte> buffer, CancellationToken ct)
        {
            Mail.Enqueue(System.Text.Encoding.UTF8.GetString(buffer.ToArray()));
            return Task.FromResult(SmtpResponse.Ok);
        }
        public async Task<string> WaitFor(string text, int seconds = 20)
        {
            for (var until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; await Task.Delay(250))
                if (Mail.FirstOrDefault(m => m.Contains(text)) is string m) return m;
            Assert.Fail("no mail with " + text);
            return null;
        }
    }

    async Task<JToken> Data(HttpResponseMessage r, HttpStatusCode? expect = null)
    {
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(expect == null ? r.IsSuccessStatusCode : expect == r.StatusCode, $"{r.RequestMessage.Method} {r.RequestMessage.RequestUri}: {(int)r.StatusCode} {text}");
        return text.Length == 0 ? null : JObject.Parse(text)["data"] ?? JObject.Parse(text);
    }

    async Task<long> NewCustomer(string token, string name, string email = null) =>
        (long)(await Data(await s.Send(HttpMethod.Post, "customer", new { name, emailAddress = email, active = true }, token), HttpStatusCode.Created))["id"];

    async Task<JobStatus> WaitForJob(string token, string jobId)
    {
        for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; await Task.Delay(500))
        {
            var st = (JobStatus)(int)await Data(await s.Send(HttpMethod.Get, $"job-operations/status/{jobId}", token: token));
            if (st is JobStatus.Completed or JobStatus.CompletedWithErrors or JobStatus.Failed) return st;
        }
        return JobStatus.Absent;
    }

    async Task<Inbox> SmtpOn(string token)
    {
        var inbox = new Inbox();
        var set = (JObject)await Data(await s.Send(HttpMethod.Get, "global-ops-notification-setting", token: token));
        set["smtpDeliveryActive"] = true; set["smtpServerAddress"] = "127.0.0.1"; set["smtpServerPort"] = inbox.Port;
        set["smtpAccount"] = "u"; set["smtpPassword"] = "p"; set["connectionSecurity"] = 0; set["notifyFromAddress"] = "server@test.invalid";
        await Data(await s.Send(HttpMethod.Put, "global-ops-notification-setting", System.Text.Json.JsonDocument.Parse(set.ToString()).RootElement, token));
        return inbox;
    }

    [Fact]
    public async Task TestJobIsListedLoggedAndFollowedToTheEnd()
    {
        s.Unlock();
        var token = await s.Login();
        var id = (string)(await Data(await s.Send(HttpMethod.Post, "job-operations/test-job", token: token), HttpStatusCode.Accepted))["jobId"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(token, id));
        Assert.Equal("5/5", (string)(await Data(await s.Send(HttpMethod.Get, $"job-operations/progress/{id}", token: token)))["progress"]);
        Assert.NotEmpty(await Data(await s.Send(HttpMethod.Get, $"job-operations/logs/{id}", token: token)));
        Assert.Contains(await Data(await s.Send(HttpMethod.Get, "job-operations", token: token)), j => (string)j["gId"] == id);
        Assert.NotEmpty(await Data(await s.Send(HttpMethod.Get, "job-operations/logs/all-jobs", token: token)));

        // a cancel request stops a running job early
        id = (string)(await Data(await s.Send(HttpMethod.Post, "job-operations/test-job", token: token), HttpStatusCode.Accepted))["jobId"];
        for (var until = DateTime.UtcNow.AddSeconds(30); (JobStatus)(int)await Data(await s.Send(HttpMethod.Get, $"job-operations/status/{id}", token: token)) != JobStatus.Running; await Task.Delay(100))
            Assert.True(DateTime.UtcNow < until);
        await Data(await s.Send(HttpMethod.Post, "job-operations/request-cancel", Guid.Parse(id), token), HttpStatusCode.Accepted);
        Assert.Equal(JobStatus.Completed, await WaitForJob(token, id));
        Assert.NotEqual("5/5", (string)(await Data(await s.Send(HttpMethod.Get, $"job-operations/progress/{id}", token: token)))["progress"]);
        Assert.Equal(JobStatus.Absent, (JobStatus)(int)await Data(await s.Send(HttpMethod.Get, $"job-operations/status/{Guid.NewGuid()}", token: token)));
    }

    [Fact]
    public async Task BatchEmailThenBatchDeleteOfSelectedCustomers()
    {
        s.Unlock();
        var token = await s.Login();
        var inbox = await SmtpOn(token);
        long a = await NewCustomer(token, "Batch A " + Guid.NewGuid(), "a@test.invalid"), b = await NewCustomer(token, "Batch B " + Guid.NewGuid(), "b@test.invalid");
        var sel = new { aType = (int)AyaType.Customer, selectedRowIds = new[] { a, b } };
        var id = (string)(await Data(await s.Send(HttpMethod.Post, "job-operations/batch-direct-smtp", new { selectedRequest = sel, subject = "Batch hello", textBody = "hi" }, token), HttpStatusCode.Accepted))["jobId"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(token, id));
        Assert.Contains("b@test.invalid", await inbox.WaitFor("a@test.invalid") + await inbox.WaitFor("b@test.invalid"));
        // a type that has no e-mail address is refused
        await Data(await s.Send(HttpMethod.Post, "job-operations/batch-direct-smtp", new { selectedRequest = new { aType = (int)AyaType.Project, selectedRowIds = new[] { 1L } }, subject = "x", textBody = "x" }, token), HttpStatusCode.BadRequest);

        id = (string)(await Data(await s.Send(HttpMethod.Post, "job-operations/batch-delete", sel, token), HttpStatusCode.Accepted))["jobId"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(token, id));
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, $"customer/{a}", token: token)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, $"customer/{b}", token: token)).StatusCode);
    }

    [Fact]
    public async Task SubscribedEventIsDeliveredInAppAndByEmailAndDirectMessagesArrive()
    {
        s.Unlock();
        var token = await s.Login();
        var inbox = await SmtpOn(token);
        await Data(await s.Send(HttpMethod.Post, "global-ops-notification-setting/test-smtp-settings/ops@test.invalid", token: token));
        await inbox.WaitFor("ops@test.invalid");

        var tag = "t" + Guid.NewGuid().ToString("N")[..8];
        var sub = new { userId = 1, ayaType = (int)AyaType.Customer, eventType = (int)NotifyEventType.ObjectCreated, deliveryMethod = (int)NotifyDeliveryMethod.App, tags = new[] { tag } };
        var subId = (long)(await Data(await s.Send(HttpMethod.Post, "notify-subscription", sub, token), HttpStatusCode.Created))["id"];
        await Data(await s.Send(HttpMethod.Post, "notify-subscription", new { sub.userId, sub.ayaType, sub.eventType, deliveryMethod = (int)NotifyDeliveryMethod.SMTP, deliveryAddress = "me@test.invalid", sub.tags }, token), HttpStatusCode.Created);
        // an e-mail subscription needs an address
        await Data(await s.Send(HttpMethod.Post, "notify-subscription", new { sub.userId, sub.ayaType, sub.eventType, deliveryMethod = (int)NotifyDeliveryMethod.SMTP }, token), HttpStatusCode.BadRequest);
        Assert.Contains(await Data(await s.Send(HttpMethod.Get, "notify-subscription/list", token: token)), x => (long)x["id"] == subId);

        // a user scheduled on a work order hears of it (the event goes through the dispatch channel)
        await Data(await s.Send(HttpMethod.Post, "notify-subscription", new { userId = 1, ayaType = (int)AyaType.WorkOrderItemScheduledUser, eventType = (int)NotifyEventType.ScheduledOnWorkorder, deliveryMethod = (int)NotifyDeliveryMethod.App }, token));
        var wo = await Data(await s.Send(HttpMethod.Post, "work-order", new { customerId = await NewCustomer(token, "WO " + tag), notes = tag }, token));
        var item = (long)(await Data(await s.Send(HttpMethod.Post, "work-order/items", new { workOrderId = (long)wo["id"], notes = "item", sequence = 1 }, token)))["id"];
        var su = (long)(await Data(await s.Send(HttpMethod.Post, "work-order/items/scheduled-users", new { workOrderItemId = item, userId = 1, estimatedQuantity = 1m, startDate = DateTime.UtcNow.AddDays(1), stopDate = DateTime.UtcNow.AddDays(1).AddHours(1) }, token)))["id"];

        var name = "Notify " + tag;
        await Data(await s.Send(HttpMethod.Post, "customer", new { name, active = true, tags = new[] { tag } }, token), HttpStatusCode.Created);
        await NewCustomer(token, "Untagged " + tag); // no subscription tag: not delivered
        await Data(await s.Send(HttpMethod.Post, "notify/direct-message", new { message = "Direct " + tag, users = new[] { 1L } }, token), HttpStatusCode.NoContent);
        await Data(await s.Send(HttpMethod.Post, "notify/direct-smtp", new { toAddress = "x@test.invalid", subject = "Direct smtp", textBody = "hello " + tag }, token), HttpStatusCode.Accepted);
        await inbox.WaitFor("hello " + tag);

        // the scheduler delivers the queued events (CoreJobNotify runs every 61 s)
        JArray got = null;
        for (var until = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < until; await Task.Delay(1000))
        {
            if ((int)await Data(await s.Send(HttpMethod.Get, "notify/new-count", token: token)) == 0) continue;
            got = (JArray)await Data(await s.Send(HttpMethod.Get, "notify/app-notifications", token: token));
            if (got.Any(n => ((string)n["message"] ?? "").Contains(tag)) && got.Any(n => (string)n["name"] == name) && got.Any(n => (long)n["objectId"] == su)) break;
        }
        Assert.Single(got, n => ((string)n["name"] ?? "").Contains(tag));
        Assert.Contains(got, n => (string)n["message"] == "Direct " + tag);
        Assert.Contains(got, n => (long)n["objectId"] == su && (NotifyEventType)(int)n["eventType"] == NotifyEventType.ScheduledOnWorkorder && (string)n["name"] == (string)wo["serial"]);
        Assert.Equal(0, (int)await Data(await s.Send(HttpMethod.Get, "notify/new-count", token: token)));
        await inbox.WaitFor(name);
        var nid = (long)got.First(n => (string)n["name"] == name)["id"];
        await Data(await s.Send(HttpMethod.Delete, $"notify/{nid}", token: token), HttpStatusCode.NoContent);
        await Data(await s.Send(HttpMethod.Delete, $"notify-subscription/{subId}", token: token), HttpStatusCode.NoContent);
    }

    [Fact]
    public async Task CustomerIsEmailedWhenHisWorkOrderReachesTheSubscribedStatus()
    {
        s.Unlock();
        var token = await s.Login();
        var inbox = await SmtpOn(token);
        var tag = "c" + Guid.NewGuid().ToString("N")[..8];
        long status = (long)(await Data(await s.Send(HttpMethod.Post, "work-order-status", new { name = "Ready " + tag, color = "#ffffff", active = true, selectRoles = 2, removeRoles = 2 }, token)))["id"];
        var sub = new { eventType = (int)NotifyEventType.WorkorderStatusChange, ayaType = (int)AyaType.WorkOrder, idValue = status, customerTags = new[] { tag }, tags = Array.Empty<string>(),
            translationId = 1, languageOverride = "en-US", timeZoneOverride = "UTC", currencyName = "USD", subject = "Work order {{WorkOrderStatus}}", template = "Dear {{Customer}}: " + tag };
        await Data(await s.Send(HttpMethod.Post, "customer-notify-subscription", sub, token));
        await Data(await s.Send(HttpMethod.Post, "customer-notify-subscription", new { sub.eventType, sub.idValue, sub.subject, sub.template }, token), HttpStatusCode.BadRequest);
        var cust = (long)(await Data(await s.Send(HttpMethod.Post, "customer", new { name = "Cust " + tag, emailAddress = tag + "@test.invalid", active = true, tags = new[] { tag } }, token)))["id"];
        Assert.Single(await Data(await s.Send(HttpMethod.Post, "customer-notify-subscription/who", new[] { tag }, token)), w => w.ToString().Contains(tag + "@test.invalid"));

        var wo = (long)(await Data(await s.Send(HttpMethod.Post, "work-order", new { customerId = cust, notes = tag }, token)))["id"];
        await Data(await s.Send(HttpMethod.Post, "work-order/states", new { workOrderId = wo, workOrderStatusId = status, userId = 1 }, token));
        // CoreJobCustomerNotify runs every 61 s
        var mail = await inbox.WaitFor(tag + "@test.invalid", 90);
        Assert.Contains("Work order Ready " + tag, mail);
        Assert.Contains("Dear Cust " + tag, mail);
    }

    [Fact]
    public async Task BackupNowIsListedDownloadedAndDeleted()
    {
        s.Unlock();
        ServerBootConfig.AYANOVA_BACKUP_PG_DUMP_PATH = "/usr/lib/postgresql/15/bin/";
        var r = await s.Send(HttpMethod.Post, "auth", new { login = "superuser", password = "l3tm3in" });
        var login = await Data(r);
        string token = (string)login["token"], dl = (string)login["dlt"] ?? (string)login["downloadToken"];
        // the scheduled backup runs at the time of day of the settings
        var set = (JObject)await Data(await s.Send(HttpMethod.Get, "global-ops-backup-setting", token: token));
        set["active"] = true; set["backupSetsToKeep"] = 3; set["backupTime"] = DateTime.UtcNow.AddMinutes(1);
        await Data(await s.Send(HttpMethod.Put, "global-ops-backup-setting", System.Text.Json.JsonDocument.Parse(set.ToString()).RootElement, token));
        JToken files = null;
        for (var until = DateTime.UtcNow.AddSeconds(150); DateTime.UtcNow < until && files?.Any() != true; await Task.Delay(1000))
            if ((await s.Send(HttpMethod.Get, "backup/status", token: token)) is { IsSuccessStatusCode: true } sr) files = (await Data(sr))["backupFiles"];
        Assert.Single(files);
        Assert.InRange(ServerGlobalOpsSettingsCache.NextBackup, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(24));

        var id = (string)(await Data(await s.Send(HttpMethod.Post, "backup/backup-now", token: token), HttpStatusCode.Accepted))["id"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(token, id));
        var status = await Data(await s.Send(HttpMethod.Get, "backup/status", token: token));
        Assert.Equal(2, status["backupFiles"].Count());
        var file = (string)status["backupFiles"].First(f => ((string)f["name"]).EndsWith(".backup"))["name"];
        var bytes = await (await s.Send(HttpMethod.Get, $"backup/download/{file}?t={dl}")).Content.ReadAsByteArrayAsync();
        Assert.Equal("PGDMP", System.Text.Encoding.ASCII.GetString(bytes, 0, 5));
        await Data(await s.Send(HttpMethod.Delete, $"backup/{file}", token: token), HttpStatusCode.NoContent);
        Assert.DoesNotContain(await Data(await s.Send(HttpMethod.Get, "backup/status", token: token)) is JToken st ? st["backupFiles"] : null, f => (string)f["name"] == file);
    }

    [Fact]
    public async Task ServerStateMetricsLogFilesAndEventLog()
    {
        s.Unlock();
        var token = await s.Login();
        Assert.Equal("Open", (string)(await Data(await s.Send(HttpMethod.Get, "server-state", token: token)))["serverState"]);
        await Data(await s.Send(HttpMethod.Post, "server-state", new { serverState = "Nonsense" }, token), HttpStatusCode.BadRequest);
        Assert.Equal("OpsOnly", (string)(await Data(await s.Send(HttpMethod.Post, "server-state", new { serverState = "OpsOnly", reason = "test" }, token)))["serverState"]);
        Assert.Equal("Open", (string)(await Data(await s.Send(HttpMethod.Post, "server-state", new { serverState = "Open" }, token)))["serverState"]);

        var range = $"?tsStart={DateTime.UtcNow.AddDays(-1):o}&tsEnd={DateTime.UtcNow.AddMinutes(1):o}&maxRecords=50";
        foreach (var m in new[] { "memcpu", "storage", "db" })
            Assert.All(((JObject)await Data(await s.Send(HttpMethod.Get, "server-metric/" + m + range, token: token))).Properties(), p => Assert.NotEmpty(p.Value));

        var logs = await Data(await s.Send(HttpMethod.Get, "log-file", token: token));
        var text = await (await s.Send(HttpMethod.Get, "log-file/" + (string)logs[0]["name"], token: token)).Content.ReadAsStringAsync();
        Assert.Contains("Version check: release server could not be reached", text);
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, "log-file/..%2Fappsettings.json", token: token)).StatusCode);

        var c = await NewCustomer(token, "Logged " + Guid.NewGuid());
        var ev = await Data(await s.Send(HttpMethod.Get, $"event-log/objectlog?AyaType={(int)AyaType.Customer}&AyId={c}", token: token));
        Assert.Contains(ev["events"], e => (AyaEvent)(int)e["event"] == AyaEvent.Created && (long)e["userId"] == 1);
    }

    [Fact]
    public async Task NextBackupDownSamplerAndSweeperRules()
    {
        // the next backup is the next coming time of day of the setting, never the one already set
        var keep = ServerGlobalOpsSettingsCache.Backup.BackupTime;
        ServerGlobalOpsSettingsCache.Backup.BackupTime = DateTime.Now.AddMinutes(-5).ToUniversalTime();
        ServerGlobalOpsSettingsCache.NextBackup = DateTime.MinValue;
        ServerGlobalOpsSettingsCache.SetNextBackup();
        var next = ServerGlobalOpsSettingsCache.NextBackup;
        Assert.InRange(next, DateTime.UtcNow.AddHours(23.8), DateTime.UtcNow.AddHours(24));
        ServerGlobalOpsSettingsCache.SetNextBackup();
        Assert.Equal(next.AddDays(1), ServerGlobalOpsSettingsCache.NextBackup);
        ServerGlobalOpsSettingsCache.Backup.BackupTime = keep;
        ServerGlobalOpsSettingsCache.NextBackup = DateTime.MinValue;
        ServerGlobalOpsSettingsCache.SetNextBackup();

        // the down-sampler keeps the ends and the spike
        var pts = Enumerable.Range(0, 100).Select(i => Tuple.Create((double)i, i == 37 ? 1000.0 : 1.0)).ToList();
        var d = pts.LargestTriangleThreeBuckets(10);
        Assert.Equal(10, d.Count);
        Assert.Equal(pts[0], d[0]); Assert.Equal(pts[99], d[9]);
        Assert.Contains(pts[37], d);
        Assert.Same(pts, pts.LargestTriangleThreeBuckets(200));

        // the sweeper removes finished jobs past their age with their logs, never sleeping ones
        using (var ct = ServiceProviderProvider.DBContext)
        {
            var old = DateTime.UtcNow.AddDays(-15);
            var done = new AyaNova.Models.OpsJob { Name = "old done", JobStatus = JobStatus.Completed };
            var asleep = new AyaNova.Models.OpsJob { Name = "old sleeping", StartAfter = DateTime.UtcNow.AddYears(1) };
            var fresh = new AyaNova.Models.OpsJob { Name = "new done", JobStatus = JobStatus.Failed };
            ct.OpsJob.AddRange(done, asleep, fresh);
            ct.OpsJobLog.Add(new AyaNova.Models.OpsJobLog { JobId = done.GId, StatusText = "x" });
            ct.SaveChanges();
            ct.Database.ExecuteSqlInterpolated($"update aopsjob set created = {old} where gid in ({done.GId}, {asleep.GId})");
            ct.Database.ExecuteSqlInterpolated($"update aopsjoblog set created = {old} where jobid = {done.GId}");
        }
        await CoreJobSweeper.SweepAsync(DateTime.UtcNow - CoreJobSweeper.DELETE_AFTER_AGE);
        using (var ct = ServiceProviderProvider.DBContext)
        {
            var names = ct.OpsJob.Select(j => j.Name).ToList();
            Assert.DoesNotContain("old done", names);
            Assert.Contains("old sleeping", names);
            Assert.Contains("new done", names);
            Assert.False(ct.OpsJobLog.Any(l => l.StatusText == "x" && l.Created < DateTime.UtcNow.AddDays(-14)));
            await JobsBiz.RemoveJobAndLogsAsync(ct.OpsJob.Single(j => j.Name == "old sleeping").GId);
        }

        // subscription tags: all must be on the object
        Assert.True(NotifyEventHelper.ObjectHasAllSubscriptionTags(new() { "a", "b" }, new() { "b" }));
        Assert.False(NotifyEventHelper.ObjectHasAllSubscriptionTags(new() { "a" }, new() { "a", "b" }));
        Assert.True(NotifyEventHelper.ObjectHasAllSubscriptionTags(null, null));
    }
}
