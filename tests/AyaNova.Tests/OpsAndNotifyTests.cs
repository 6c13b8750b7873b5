/*
 * Drives the server's operations side over HTTP through the shared server fixture, with some
 * checks made straight against the database and scheduler classes. Each test unlocks the server,
 * logs in and keeps the bearer token in t, which Go, Get and Post send with every request. Data
 * checks each response's status and unwraps its body. Jobs are started with a POST and followed by
 * WaitForJob's polling. E-mail goes to an in-process SMTP server, Inbox, whose port SmtpOn writes
 * into the notification settings so that mail the server sends lands in its queue.
 */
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

// The scheduler's jobs, batch jobs and job monitoring, notifications and e-mail, backup, server state,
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
            // Finds a free loopback port by letting the system pick one for a listener on port 0,
            // then releases it so the SMTP server can bind the same number.
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0); l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var opts = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(b => b.Endpoint(new IPEndPoint(IPAddress.Loopback, Port)).AllowUnsecureAuthentication(true)).Build();
            var sp = new SmtpServer.ComponentModel.ServiceProvider();
            sp.Add(this);
            // Registers this inbox as the message store and an authenticator that accepts every
            // user name and password.
            sp.Add(new DelegatingUserAuthenticator((u, p) => true));
            // Started without awaiting and with no cancellation token, so it keeps listening in
            // the background after the constructor returns.
            _ = new SmtpServer.SmtpServer(opts, sp).StartAsync(CancellationToken.None);
        }
        public override Task<SmtpResponse> SaveAsync(ISessionContext c, IMessageTransaction t, ReadOnlySequence<byte> buffer, CancellationToken ct)
        {
            // The whole raw message, headers included, is decoded as UTF-8, so WaitFor can match
            // recipient addresses as well as body text.
            Mail.Enqueue(System.Text.Encoding.UTF8.GetString(buffer.ToArray()));
            return Task.FromResult(SmtpResponse.Ok);
        }
        public async Task<string> WaitFor(string text, int seconds = 20)
        {
            // Polls every 250 ms until the deadline and returns the first stored message
            // containing the text. Messages are never removed, so an earlier mail can satisfy a
            // later wait.
            for (var until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; await Task.Delay(250))
                if (Mail.FirstOrDefault(m => m.Contains(text)) is string m) return m;
            Assert.Fail("no mail with " + text);
            return null;
        }
    }

    static async Task<JToken> Data(HttpResponseMessage r, HttpStatusCode? expect = null)
    {
        var text = await r.Content.ReadAsStringAsync();
        // With no expected status, any 2xx passes; otherwise the status must match exactly. The
        // failure message carries the URI, the numeric status and the body.
        Assert.True(expect == null ? r.IsSuccessStatusCode : expect == r.StatusCode, $"{r.RequestMessage.RequestUri}: {(int)r.StatusCode} {text}");
        // An empty body yields null; otherwise the data member is returned, or the whole object
        // when it has none.
        return text.Length == 0 ? null : JObject.Parse(text)["data"] ?? JObject.Parse(text);
    }

    /// <summary>
    /// Bearer token sent by Go; a test can swap it to act as another user and restore it
    /// afterwards.
    /// </summary>
    string t;
    async Task<JToken> Go(HttpMethod m, string route, object body = null, HttpStatusCode? expect = null) => await Data(await s.Send(m, route, body, t), expect);
    Task<JToken> Get(string route) => Go(HttpMethod.Get, route);
    Task<JToken> Post(string route, object body = null, HttpStatusCode? expect = null) => Go(HttpMethod.Post, route, body, expect);
    /// <summary>
    /// Re-parses an edited JToken as a System.Text.Json element so that it can be sent back as a
    /// request body.
    /// </summary>
    static System.Text.Json.JsonElement Body(JToken o) => System.Text.Json.JsonDocument.Parse(o.ToString()).RootElement;

    async Task<long> NewCustomer(string name, string email = null, params string[] tags) =>
        (long)(await Post("customer", new { name, emailAddress = email, active = true, tags }))["id"];

    /// <summary>
    /// The status route returns a number that is cast to JobStatus; an unknown job id comes back as
    /// Absent.
    /// </summary>
    async Task<JobStatus> Status(string jobId) => (JobStatus)(int)await Get($"job-operations/status/{jobId}");
    async Task<JobStatus> WaitForJob(string jobId)
    {
        // Polls every 500 ms for up to 60 s. CompletedWithErrors and Failed also end the wait, and
        // Absent is returned on timeout, so a check against Completed fails in every one of those
        // cases.
        for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; await Task.Delay(500))
            if (await Status(jobId) is var st && st is JobStatus.Completed or JobStatus.CompletedWithErrors or JobStatus.Failed) return st;
        return JobStatus.Absent;
    }

    async Task<Inbox> SmtpOn()
    {
        // Each call starts a new inbox on a new port, and the settings written below point
        // delivery at it, replacing any earlier inbox.
        var inbox = new Inbox();
        var set = await Get("global-ops-notification-setting");
        // Reads the current settings, then turns on SMTP delivery at the inbox's loopback address
        // and port with any account, a plain connection and a from address.
        set["smtpDeliveryActive"] = true; set["smtpServerAddress"] = "127.0.0.1"; set["smtpServerPort"] = inbox.Port;
        set["smtpAccount"] = "u"; set["smtpPassword"] = "p"; set["connectionSecurity"] = 0; set["notifyFromAddress"] = "server@test.invalid";
        await Go(HttpMethod.Put, "global-ops-notification-setting", Body(set));
        return inbox;
    }

    [Fact]
    public async Task TestJobIsListedLoggedAndFollowedToTheEnd()
    {
        s.Unlock();
        t = await s.Login();
        var id = (string)(await Post("job-operations/test-job", null, HttpStatusCode.Accepted))["jobId"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(id));
        // The test job reports 5/5 when it runs to its end without interruption.
        Assert.Equal("5/5", (string)(await Get($"job-operations/progress/{id}"))["progress"]);
        Assert.NotEmpty(await Get($"job-operations/logs/{id}"));
        Assert.Contains(await Get("job-operations"), j => (string)j["gId"] == id);

        // a cancel request stops a running job early
        id = (string)(await Post("job-operations/test-job", null, HttpStatusCode.Accepted))["jobId"];
        // Waits until the job is actually running before cancelling, and fails after 30 s.
        for (var until = DateTime.UtcNow.AddSeconds(30); await Status(id) != JobStatus.Running; await Task.Delay(100))
            Assert.True(DateTime.UtcNow < until);
        await Post("job-operations/request-cancel", Guid.Parse(id), HttpStatusCode.Accepted);
        // A cancelled job still finishes as Completed, but its progress stops short of 5/5.
        Assert.Equal(JobStatus.Completed, await WaitForJob(id));
        Assert.NotEqual("5/5", (string)(await Get($"job-operations/progress/{id}"))["progress"]);
        // A random GUID that names no job reports Absent.
        Assert.Equal(JobStatus.Absent, await Status(Guid.NewGuid().ToString()));
    }

    [Fact]
    public async Task BatchEmailTagAndDeleteOfSelectedCustomers()
    {
        s.Unlock();
        t = await s.Login();
        var inbox = await SmtpOn();
        long a = await NewCustomer("Batch A " + Guid.NewGuid(), "a@test.invalid"), b = await NewCustomer("Batch B " + Guid.NewGuid(), "b@test.invalid");
        var sel = new { aType = (int)AyaType.Customer, selectedRowIds = new[] { a, b } };
        var id = (string)(await Post("job-operations/batch-direct-smtp", new { selectedRequest = sel, subject = "Batch hello", textBody = "hi" }, HttpStatusCode.Accepted))["jobId"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(id));
        // The first wait already holds a's address; concatenating both mails and finding b's
        // address confirms that both arrived.
        Assert.Contains("b@test.invalid", await inbox.WaitFor("a@test.invalid") + await inbox.WaitFor("b@test.invalid"));
        // a type that has no e-mail address is refused
        await Post("job-operations/batch-direct-smtp", new { selectedRequest = new { aType = (int)AyaType.Project, selectedRowIds = new[] { 1L } }, subject = "x", textBody = "x" }, HttpStatusCode.BadRequest);

        // Adds the tag Batched to both selected customers as a job.
        Assert.Equal(JobStatus.Completed, await WaitForJob((string)(await Post("tag-list/batch-add/Batched", sel, HttpStatusCode.Accepted))["jobId"]));
        // The tag is read back in lower case.
        Assert.Contains("batched", (await Get($"customer/{b}"))["tags"].Values<string>());
        id = (string)(await Post("job-operations/batch-delete", sel, HttpStatusCode.Accepted))["jobId"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(id));
        // After the batch delete, both customers answer 404.
        await Go(HttpMethod.Get, $"customer/{a}", null, HttpStatusCode.NotFound);
        await Go(HttpMethod.Get, $"customer/{b}", null, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task BatchTagKeepsAUsersPasswordAndBatchDeletesGoOnPastARecordThatIsGone()
    {
        s.Unlock();
        t = await s.Login();
        // A unique login keeps repeated runs from colliding with users left in the shared
        // database.
        var login = "bt" + Guid.NewGuid().ToString("N")[..8];
        long cust = await NewCustomer("Batch user " + login);
        long user = (long)(await Post("user", new { name = "Contact " + login, userType = 3, customerId = cust, active = true, allowLogin = true, login, password = "pw" }))["id"];
        Assert.Equal(JobStatus.Completed, await WaitForJob((string)(await Post("tag-list/batch-add/Batched", new { aType = (int)AyaType.User, selectedRowIds = new[] { user } }, HttpStatusCode.Accepted))["jobId"]));
        // The new user can still log in with the same password after the batch tag job has saved
        // the record.
        await s.Login(login, "pw");

        long note = (long)(await Post("customer-note", new { customerId = cust, userId = 1, noteDate = DateTime.UtcNow, notes = "n" }))["id"];
        long wo = (long)(await Post("work-order", new { customerId = cust }))["id"];
        long item = (long)(await Post("work-order/items", new { workOrderId = wo, sequence = 1, notes = "i" }))["id"];
        long task = (long)(await Post("work-order/items/tasks", new { workOrderItemId = item, sequence = 1, task = "check" }))["id"];
        foreach (var (aType, id, route) in new[] { (AyaType.CustomerNote, note, "customer-note"), (AyaType.WorkOrderItemTask, task, "work-order/items/tasks"), (AyaType.User, user, "user") })
        {
            // Each selection starts with an id that matches no record; the real record after it
            // must still be deleted, as the 404 below shows.
            await WaitForJob((string)(await Post("job-operations/batch-delete", new { aType = (int)aType, selectedRowIds = new[] { 999999999L, id } }, HttpStatusCode.Accepted))["jobId"]);
            await Go(HttpMethod.Get, $"{route}/{id}", null, HttpStatusCode.NotFound);
        }
    }

    [Fact]
    public async Task SubscribedEventIsDeliveredInAppAndByEmailAndDirectMessagesArrive()
    {
        s.Unlock();
        t = await s.Login();
        var inbox = await SmtpOn();
        // The settings test mail goes to the ops address and must reach the inbox before going on.
        await Post("global-ops-notification-setting/test-smtp-settings/ops@test.invalid");
        await inbox.WaitFor("ops@test.invalid");

        var tag = "t" + Guid.NewGuid().ToString("N")[..8];
        // Subscribes user 1 to in-app notice of customers created with this run's tag. The tag
        // keeps other tests' customers from matching.
        var sub = new { userId = 1, ayaType = (int)AyaType.Customer, eventType = (int)NotifyEventType.ObjectCreated, deliveryMethod = (int)NotifyDeliveryMethod.App, tags = new[] { tag } };
        var subId = (long)(await Post("notify-subscription", sub, HttpStatusCode.Created))["id"];
        await Post("notify-subscription", new { sub.userId, sub.ayaType, sub.eventType, deliveryMethod = (int)NotifyDeliveryMethod.SMTP, deliveryAddress = "me@test.invalid", sub.tags }, HttpStatusCode.Created);
        // held a day by its age; an e-mail subscription needs an address
        await Post("notify-subscription", new { sub.userId, sub.ayaType, sub.eventType, sub.deliveryMethod, ageValue = "1.00:00:00", tags = new[] { tag, "held" } });
        await Post("notify-subscription", new { sub.userId, sub.ayaType, sub.eventType, deliveryMethod = (int)NotifyDeliveryMethod.SMTP }, HttpStatusCode.BadRequest);

        // a user scheduled on a work order hears of it (the event goes through the dispatch channel)
        await Post("notify-subscription", new { userId = 1, ayaType = (int)AyaType.WorkOrderItemScheduledUser, eventType = (int)NotifyEventType.ScheduledOnWorkorder, deliveryMethod = (int)NotifyDeliveryMethod.App });
        var wo = await Post("work-order", new { customerId = await NewCustomer("WO " + tag), notes = tag });
        var item = (long)(await Post("work-order/items", new { workOrderId = (long)wo["id"], notes = "item", sequence = 1 }))["id"];
        // Scheduling user 1 on the item raises the scheduled-on-work-order event; the returned id
        // is matched later against a notification's objectId.
        var su = (long)(await Post("work-order/items/scheduled-users", new { workOrderItemId = item, userId = 1, estimatedQuantity = 1m, startDate = DateTime.UtcNow.AddDays(1), stopDate = DateTime.UtcNow.AddDays(1).AddHours(1) }))["id"];

        var name = "Notify " + tag;
        // Tagged with both the run's tag and held, this customer matches the immediate in-app
        // subscription, the e-mail subscription and the subscription held by a day.
        await NewCustomer(name, null, tag, "held");
        // server problems reach a subscriber once in 12 hours
        await Post("notify-subscription", new { userId = 1, eventType = (int)NotifyEventType.ServerOperationsProblem, deliveryMethod = (int)NotifyDeliveryMethod.App });
        await NotifyEventHelper.AddOpsProblemEvent("problem 1 " + tag);
        // Two problems are raised, but only one notification is expected further down.
        await NotifyEventHelper.AddOpsProblemEvent("problem 2 " + tag);
        await NewCustomer("Untagged " + tag); // no subscription tag: not delivered
        await Post("notify/direct-message", new { message = "Direct " + tag, users = new[] { 1L } }, HttpStatusCode.NoContent);
        await Post("notify/direct-smtp", new { toAddress = "x@test.invalid", subject = "Direct smtp", textBody = "hello " + tag }, HttpStatusCode.Accepted);
        // mailing a record takes the right to change it: a portal user with no role may not mail a customer
        var mailed = await NewCustomer("Mailed " + tag, "m@test.invalid");
        // A customer-type user with roles 0 is linked to the mailed customer.
        await Post("user", new { name = "NM" + tag, login = "nm" + tag, password = "pw", active = true, allowLogin = true, userType = 3, customerId = mailed, roles = 0, tags = new string[0] });
        // Keeps the staff token so it can be restored after acting as the portal user.
        var staff = t; t = await s.Login("nm" + tag, "pw");
        await Post("notify/direct-smtp", new { aType = (int)AyaType.Customer, objectId = mailed, subject = "x", textBody = "x" }, HttpStatusCode.Forbidden);
        t = staff;
        // The direct e-mail must arrive; the notifications are checked only after it has.
        await inbox.WaitFor("hello " + tag);

        // the scheduler delivers the queued events (CoreJobNotify runs every 61 s)
        JArray got = null;
        // Polls each second for up to 90 s. Polls while the new count is 0 are skipped. The loop
        // stops once the direct message, the tagged customer and the scheduled user's notification
        // are all present.
        for (var until = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < until; await Task.Delay(1000))
        {
            if ((int)await Get("notify/new-count") == 0) continue;
            got = (JArray)await Get("notify/app-notifications");
            if (got.Any(n => ((string)n["message"] ?? "").Contains(tag)) && got.Any(n => (string)n["name"] == name) && got.Any(n => (long)n["objectId"] == su)) break;
        }
        // Exactly one in-app notification names the tag. The held copy and the untagged customer
        // have produced none, and the work order notice is named by serial.
        Assert.Single(got, n => ((string)n["name"] ?? "").Contains(tag));
        Assert.Contains(got, n => (string)n["message"] == "Direct " + tag);
        Assert.Single(got, n => (NotifyEventType)(int)n["eventType"] == NotifyEventType.ServerOperationsProblem);
        var queue = await Get("notify/queue");
        // The held copy waits in the delivery queue with a deliver-after time more than 23 hours
        // ahead.
        Assert.Contains(queue, q => (string)q["name"] == name && (DateTime)q["deliverAfter"] > DateTime.UtcNow.AddHours(23));
        // No event row whose message mentions the tag is left in the events table.
        using (var ct = ServiceProviderProvider.DBContext) Assert.False(ct.NotifyEvent.Any(e => e.Message.Contains(tag)));
        // The scheduled-on-work-order notice refers to the scheduled user record and carries the
        // work order's serial as its name.
        Assert.Contains(got, n => (long)n["objectId"] == su && (NotifyEventType)(int)n["eventType"] == NotifyEventType.ScheduledOnWorkorder && (string)n["name"] == (string)wo["serial"]);
        // Once the list has been read, the new count is expected to be 0.
        Assert.Equal(0, (int)await Get("notify/new-count"));
        // The e-mail subscription's message names the customer.
        await inbox.WaitFor(name);
        var nid = (long)got.First(n => (string)n["name"] == name)["id"];
        await Go(HttpMethod.Delete, $"notify/{nid}", null, HttpStatusCode.NoContent);
        await Go(HttpMethod.Delete, $"notify-subscription/{subId}", null, HttpStatusCode.NoContent);
    }

    [Fact]
    public async Task PasswordResetMailLinksToTheServerAddressOfTheNotificationSettings()
    {
        s.Unlock();
        t = await s.Login();
        var inbox = await SmtpOn();
        var set = (JObject)await Get("global-ops-notification-setting");
        // The property is removed and sent back under a different casing; the read below shows
        // that the server stores it and returns it as ayaNovaServerURL.
        set.Remove("ayaNovaServerURL");
        set["ayanovaServerURL"] = "http://ay.test.invalid/"; // as the migration plug-in sends it
        await Go(HttpMethod.Put, "global-ops-notification-setting", Body(set));
        Assert.Equal("http://ay.test.invalid/", (string)(await Get("global-ops-notification-setting"))["ayaNovaServerURL"]);
        var o = await Get("user-option/1");
        // Gives the user an e-mail address so the reset mail has a recipient.
        o["emailAddress"] = "su@test.invalid";
        await Go(HttpMethod.Put, "user-option/1", Body(o));
        await Post("auth/request-reset-password/1");
        // The reset link is built from the server URL in the notification settings, followed by
        // home-reset?rc=.
        await inbox.WaitFor("http://ay.test.invalid/home-reset?rc=");
    }

    [Fact]
    public async Task CustomerIsEmailedWhenHisWorkOrderReachesTheSubscribedStatus()
    {
        s.Unlock();
        t = await s.Login();
        var inbox = await SmtpOn();
        var tag = "c" + Guid.NewGuid().ToString("N")[..8];
        long status = (long)(await Post("work-order-status", new { name = "Ready " + tag, color = "#ffffff", active = true, selectRoles = 2, removeRoles = 2 }))["id"];
        // The subscription matches customers tagged with this run's tag and the new status's id.
        // The placeholders in the subject and template are filled in when the mail is built.
        var sub = new { eventType = (int)NotifyEventType.WorkorderStatusChange, ayaType = (int)AyaType.WorkOrder, idValue = status, customerTags = new[] { tag }, tags = Array.Empty<string>(),
            translationId = 1, languageOverride = "en-US", timeZoneOverride = "UTC", currencyName = "USD", subject = "Work order {{WorkOrderStatus}}", template = "Dear {{Customer}}: " + tag };
        await Post("customer-notify-subscription", sub);
        // A subscription with only the event, status, subject and template is refused.
        await Post("customer-notify-subscription", new { sub.eventType, sub.idValue, sub.subject, sub.template }, HttpStatusCode.BadRequest);
        var cust = await NewCustomer("Cust " + tag, tag + "@test.invalid", tag);
        // The who route lists the customers that the tags match; exactly one entry shows this
        // run's customer address.
        Assert.Single(await Post("customer-notify-subscription/who", new[] { tag }), w => w.ToString().Contains(tag + "@test.invalid"));

        var wo = (long)(await Post("work-order", new { customerId = cust, notes = tag }))["id"];
        // Setting the new status on the work order raises the status change event that the
        // subscription waits for.
        await Post("work-order/states", new { workOrderId = wo, workOrderStatusId = status, userId = 1 });
        // CoreJobCustomerNotify runs every 61 s
        var mail = await inbox.WaitFor(tag + "@test.invalid", 90);
        // {{WorkOrderStatus}} became the status name and {{Customer}} became the customer's name.
        Assert.Contains("Work order Ready " + tag, mail);
        Assert.Contains("Dear Cust " + tag, mail);
    }

    [Fact]
    public async Task BackupNowIsListedDownloadedAndDeleted()
    {
        s.Unlock();
        // The pg_dump folder is a static setting, so it holds for the whole test process.
        ServerBootConfig.AYANOVA_BACKUP_PG_DUMP_PATH = "/usr/lib/postgresql/15/bin/";
        await s.Login();
        // Logging in through the auth route returns a download token alongside the bearer token;
        // downloads use the download token.
        var login = await Post("auth", new { login = "superuser", password = "l3tm3in" });
        string dl = (string)login["downloadToken"];
        t = (string)login["token"];
        // the scheduled backup runs at the time of day of the settings
        var set = (JObject)await Get("global-ops-backup-setting");
        // Schedules a backup one minute from now and keeps up to 3 sets.
        set["active"] = true; set["backupSetsToKeep"] = 3; set["backupTime"] = DateTime.UtcNow.AddMinutes(1);
        await Go(HttpMethod.Put, "global-ops-backup-setting", Body(set));
        JToken files = null;
        // Polls the backup status each second for up to 150 s, ignoring failed responses, until
        // the file list is no longer empty.
        for (var until = DateTime.UtcNow.AddSeconds(150); DateTime.UtcNow < until && files?.Any() != true; await Task.Delay(1000))
            if ((await s.Send(HttpMethod.Get, "backup/status", null, t)) is { IsSuccessStatusCode: true } sr) files = (await Data(sr))["backupFiles"];
        Assert.Single(files);
        // After the scheduled run, the next backup moves about a day ahead, between 23 and 24
        // hours from now.
        Assert.InRange(ServerGlobalOpsSettingsCache.NextBackup, DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(24));

        var id = (string)(await Post("backup/backup-now", null, HttpStatusCode.Accepted))["id"];
        Assert.Equal(JobStatus.Completed, await WaitForJob(id));
        var status = await Get("backup/status");
        // The scheduled backup and the on-demand one together give two files.
        Assert.Equal(2, status["backupFiles"].Count());
        var file = (string)status["backupFiles"].First(f => ((string)f["name"]).EndsWith(".backup"))["name"];
        // A pg_dump custom-format archive starts with PGDMP. The download authenticates by the
        // token in the query rather than the bearer header.
        Assert.StartsWith("PGDMP", await s.Client.GetStringAsync($"backup/download/{file}?t={dl}"));
        await Go(HttpMethod.Delete, $"backup/{file}", null, HttpStatusCode.NoContent);
        Assert.DoesNotContain((await Get("backup/status"))["backupFiles"], f => (string)f["name"] == file);
    }

    [Fact]
    public async Task ServerStateMetricsLogFilesAndEventLog()
    {
        s.Unlock();
        t = await s.Login();
        Assert.Equal("Open", (string)(await Get("server-state"))["serverState"]);
        await Post("server-state", new { serverState = "Nonsense" }, HttpStatusCode.BadRequest);
        // OpsOnly is set with a reason and then put back to Open, so the rest of the shared server
        // is not left closed.
        Assert.Equal("OpsOnly", (string)(await Post("server-state", new { serverState = "OpsOnly", reason = "test" }))["serverState"]);
        Assert.Equal("Open", (string)(await Post("server-state", new { serverState = "Open" }))["serverState"]);

        // Asks for metrics from a day ago to one minute ahead, as round-trip (o) timestamps, at
        // most 50 records each.
        var range = $"?tsStart={DateTime.UtcNow.AddDays(-1):o}&tsEnd={DateTime.UtcNow.AddMinutes(1):o}&maxRecords=50";
        foreach (var m in new[] { "memcpu", "storage", "db" })
            Assert.All(((JObject)await Get("server-metric/" + m + range)).Properties(), p => Assert.NotEmpty(p.Value));

        // the version check finds no release server and records that
        var log = await (await s.Send(HttpMethod.Get, "log-file/" + (await Get("log-file"))[0]["name"], null, t)).Content.ReadAsStringAsync();
        Assert.Contains("Version check: release server could not be reached", log);
        // An encoded ../ in the name must not reach a file outside the log folder; it answers 404.
        await Go(HttpMethod.Get, "log-file/..%2Fappsettings.json", null, HttpStatusCode.NotFound);

        var c = await NewCustomer("Logged " + Guid.NewGuid());
        // Creating a customer logs a Created event for user 1 on that object.
        Assert.Contains((await Get($"event-log/objectlog?AyaType={(int)AyaType.Customer}&AyId={c}"))["events"], e => (AyaEvent)(int)e["event"] == AyaEvent.Created && (long)e["userId"] == 1);
    }

    [Fact]
    public async Task DownSamplerAndSweeperRetention()
    {
        // the down-sampler keeps the ends and the spike
        var pts = Enumerable.Range(0, 100).Select(i => Tuple.Create((double)i, i == 37 ? 1000.0 : 1.0)).ToList();
        // Largest-triangle-three-buckets down-sampling to 10 points keeps the first and last
        // points and picks, for each bucket, the point forming the largest triangle, which here is
        // the spike at 37.
        var d = pts.LargestTriangleThreeBuckets(10);
        Assert.Equal(10, d.Count);
        Assert.Equal(pts[0], d[0]); Assert.Equal(pts[99], d[9]);
        Assert.Contains(pts[37], d);
        // With a target above the point count, the same list instance is returned unchanged.
        Assert.Same(pts, pts.LargestTriangleThreeBuckets(200));

        // the sweeper removes finished jobs past their age with their logs, never sleeping ones
        using (var ct = ServiceProviderProvider.DBContext)
        {
            var old = DateTime.UtcNow.AddDays(-15);
            var done = new AyaNova.Models.OpsJob { Name = "old done", JobStatus = JobStatus.Completed };
            // The sleeping job has a start time a year ahead and no finished status.
            var asleep = new AyaNova.Models.OpsJob { Name = "old sleeping", StartAfter = DateTime.UtcNow.AddYears(1) };
            var fresh = new AyaNova.Models.OpsJob { Name = "new done", JobStatus = JobStatus.Failed };
            ct.OpsJob.AddRange(done, asleep, fresh);
            ct.OpsJobLog.Add(new AyaNova.Models.OpsJobLog { JobId = done.GId, StatusText = "x" });
            ct.SaveChanges();
            // Ages are backdated with raw SQL after saving, putting the finished job, its log and
            // the sleeping job 15 days in the past.
            ct.Database.ExecuteSqlInterpolated($"update aopsjob set created = {old} where gid in ({done.GId}, {asleep.GId})");
            ct.Database.ExecuteSqlInterpolated($"update aopsjoblog set created = {old} where jobid = {done.GId}");
        }
        // Sweeps with a cutoff of now minus DELETE_AFTER_AGE. The finished old job and its log go;
        // the sleeping job and the new failed job stay.
        await CoreJobSweeper.SweepAsync(DateTime.UtcNow - CoreJobSweeper.DELETE_AFTER_AGE);
        using (var ct = ServiceProviderProvider.DBContext)
        {
            var names = ct.OpsJob.Select(j => j.Name).ToList();
            Assert.DoesNotContain("old done", names);
            Assert.Contains("old sleeping", names);
            Assert.Contains("new done", names);
            Assert.False(ct.OpsJobLog.Any(l => l.StatusText == "x" && l.Created < DateTime.UtcNow.AddDays(-14)));
            // Removes the sleeping job and its logs, so it does not stay in the shared database.
            await JobsBiz.RemoveJobAndLogsAsync(ct.OpsJob.Single(j => j.Name == "old sleeping").GId);
        }
    }
}
