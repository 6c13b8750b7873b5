/*
 * Runs report rendering, report data, file attachments and record import against the live server
 * over HTTP. Login unlocks the server and returns both the bearer token for API calls and the
 * download token, which the download routes take as a query parameter. Report renders and
 * attachment maintenance run as background jobs: the tests start them and poll WaitJob until a
 * final status, then read the job's logs or the database. Attachment uploads are built by hand as
 * multipart forms and sent through SendForm, since that route takes a form rather than a JSON
 * body.
 */
using System.Net;
using System.Net.Http.Headers;
using AyaNova.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Reports rendered to PDF by Chromium, attachments, import; over HTTP behind the gate.
[Collection("server")]
public class ReportAttachmentImportTests
{
    readonly ServerFixture s;
    public ReportAttachmentImportTests(ServerFixture s) => this.s = s;

    /// <summary>
    /// Returns the whole parsed response rather than its data member, so callers pick ["data"]
    /// themselves; the default expected status is OK.
    /// </summary>
    async Task<JToken> Ok(HttpMethod m, string route, object body, string t, HttpStatusCode want = HttpStatusCode.OK)
    {
        var r = await s.Send(m, route, body, t);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == want, $"{m} {route}: {(int)r.StatusCode} {text}");
        return text.Length == 0 ? null : JToken.Parse(text);
    }

    // the bearer token and the download token of a fresh superuser login
    async Task<(string token, string dl)> Login()
    {
        s.Unlock();
        await s.Login();
        // A second auth call is made because its data holds downloadToken as well as token.
        var d = (await Ok(HttpMethod.Post, "auth", new { login = "superuser", password = "l3tm3in" }, null))["data"];
        return ((string)d["token"], (string)d["downloadToken"]);
    }

    async Task<long> NewCustomer(string t) => (long)(await Ok(HttpMethod.Post, "customer", new { name = "rai " + Guid.NewGuid() }, t, HttpStatusCode.Created))["data"]["id"];

    Task<HttpResponseMessage> Upload(string t, string type, string id, string fileName = "notes.txt", bool withFileData = true)
    {
        var form = new MultipartFormDataContent();
        // FileData is a JSON array describing the file by name and lastModified in milliseconds;
        // leaving it out is one of the refused cases.
        if (withFileData) form.Add(new StringContent($"[{{\"name\":\"{fileName}\",\"lastModified\":1700000000000}}]"), "FileData");
        form.Add(new StringContent(type), "AttachToAType");
        form.Add(new StringContent(id), "AttachToObjectId");
        form.Add(new StringContent("uploaded by the test"), "Notes");
        var file = new ByteArrayContent("hello attachment"u8.ToArray());
        file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
        // The file part and FileData share fileName.
        form.Add(file, "file", fileName);
        return SendForm(t, form);
    }

    Task<HttpResponseMessage> SendForm(string t, MultipartFormDataContent form)
    {
        var req = new HttpRequestMessage(HttpMethod.Post, "attachment") { Content = form };
        req.Headers.Authorization = new("Bearer", t);
        return s.Client.SendAsync(req);
    }

    async Task<int> WaitJob(string job, string t)
    {
        int status = 0;
        // Polls every half second for up to two minutes and stops on 3, 4 or 5, which it treats as
        // final. It returns the last status read, and the callers require 3.
        for (var until = DateTime.UtcNow.AddMinutes(2); DateTime.UtcNow < until && status != 3 && status != 4 && status != 5; await Task.Delay(500))
            status = (int)(await Ok(HttpMethod.Get, "job-operations/status/" + job, null, t))["data"];
        return status;
    }

    [Fact]
    public async Task RenderCustomerListAndWorkOrderReportsToPdfAndDownloadThem()
    {
        var (t, dl) = await Login();
        long cust = await NewCustomer(t);
        long wo = (long)(await Ok(HttpMethod.Post, "work-order", new { customerId = cust, notes = "report me" }, t, HttpStatusCode.Created))["data"]["id"];
        foreach (var (aType, id) in new[] { (8, cust), (34, wo) })
        {
            var reports = (JArray)(await Ok(HttpMethod.Get, $"report/list/{aType}", null, t))["data"];
            Assert.NotEmpty(reports);
            // clientMeta passes the date, time, time zone, language, clock and currency settings
            // along with the render request.
            var job = (string)(await Ok(HttpMethod.Post, "report/render", new { reportId = (long)reports[0]["id"], aType, selectedRowIds = new[] { id }, clientMeta = new { PDFDate = "2026-01-02", PDFTime = "09:00", TimeZoneName = "UTC", LanguageName = "en-US", Hour12 = true, CurrencyName = "USD" } }, t, HttpStatusCode.Accepted))["jobId"];
            int status = await WaitJob(job, t);
            var logs = (await Ok(HttpMethod.Get, "job-operations/logs/" + job, null, t)).ToString();
            // The job's logs go into the failure message, so a failed render shows its log
            // entries.
            Assert.True(status == 3, logs);
            // The log entry whose statusText is JSON carrying outputFileName names the rendered
            // file, and exactly one such entry must exist.
            var file = ((JArray)JObject.Parse(logs)["data"]).Select(l => (string)l["statusText"]).Where(x => x.Contains("outputFileName"))
                .Select(x => (string)JObject.Parse(x)["outputFileName"]).Single();
            var pdf = await s.Client.GetByteArrayAsync($"report/download/{file}?t={dl}");
            // A PDF file starts with the ASCII bytes %PDF.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        }
    }

    [Fact]
    public async Task ReportDataLeavesOutSelectedRecordsThatAreGone()
    {
        var (t, _) = await Login();
        long cust = await NewCustomer(t);
        foreach (var (aType, route) in new[] { (34, "work-order"), (21, "pm") })
        {
            // The same body goes to both routes and carries the schedule fields a PM needs.
            long id = (long)(await Ok(HttpMethod.Post, route, new { customerId = cust, notes = "report me", active = true, nextServiceDate = DateTime.UtcNow.AddDays(30), repeatUnit = AyaNova.Biz.PMTimeUnit.Months, repeatInterval = 1, generateBeforeUnit = AyaNova.Biz.PMTimeUnit.Days, generateBeforeInterval = 3 }, t, HttpStatusCode.Created))["data"]["id"];
            // 999999999 names no record, so the data holds only the real one.
            var data = (JArray)(await Ok(HttpMethod.Post, "report/data", new { aType, selectedRowIds = new[] { id, 999999999L } }, t))["data"];
            Assert.Equal(id, (long)data.Single()["Id"]);
        }
    }

    [Fact]
    public async Task AttachToCustomerListRenameDownloadMoveMaintainAndDelete()
    {
        var (t, dl) = await Login();
        long a = await NewCustomer(t), b = await NewCustomer(t);
        var up = await Upload(t, "Customer", a.ToString());
        Assert.True(up.StatusCode == HttpStatusCode.OK, await up.Content.ReadAsStringAsync());
        var item = (await Ok(HttpMethod.Get, $"attachment/list?ayaType=8&ayaId={a}", null, t))["data"].Single();
        long id = (long)item["id"];
        Assert.Equal("notes.txt", (string)item["displayFileName"]);
        Assert.Equal(a, (long)(await Ok(HttpMethod.Get, $"attachment/parent/{id}", null, t))["data"]["id"]);
        // The rename sends the concurrency value read from the list, with notes set to null.
        await Ok(HttpMethod.Put, $"attachment/{id}", new { concurrency = (uint)item["concurrency"], displayFileName = "renamed.txt", notes = (string)null }, t);
        Assert.Equal("hello attachment", await s.Client.GetStringAsync($"attachment/download/{id}?t={dl}"));

        // Moves the attachment from customer a to customer b; the list under a is then empty and
        // b's shows the renamed file.
        await Ok(HttpMethod.Post, "attachment/batch-move", new { idList = new[] { id }, toType = 8, toId = b }, t, HttpStatusCode.NoContent);
        Assert.Empty((await Ok(HttpMethod.Get, $"attachment/list?ayaType=8&ayaId={a}", null, t))["data"]);
        Assert.Equal("renamed.txt", (string)(await Ok(HttpMethod.Get, $"attachment/list?ayaType=8&ayaId={b}", null, t))["data"].Single()["displayFileName"]);
        // the maintenance job marks an attachment whose file left the store as missing
        using (var ct = ServiceProviderProvider.DBContext)
            File.Delete(FileUtil.GetPermanentAttachmentFilePath(ct.FileAttachment.Single(z => z.Id == id).StoredFileName));
        Assert.Equal(3, await WaitJob((string)(await Ok(HttpMethod.Post, "attachment/maintenance", null, t, HttpStatusCode.Accepted))["jobId"], t));
        using (var ct = ServiceProviderProvider.DBContext)
            Assert.False(ct.FileAttachment.Single(z => z.Id == id).Exists);
        await Ok(HttpMethod.Delete, $"attachment/{id}", null, t, HttpStatusCode.NoContent);
        Assert.Empty((await Ok(HttpMethod.Get, $"attachment/list?ayaType=8&ayaId={b}", null, t))["data"]);
    }

    [Fact]
    public async Task UploadsRefusedWhenNotMultipartIncompleteNotAttachableOrOverTheFormLimit()
    {
        var (t, _) = await Login();
        long cust = await NewCustomer(t);
        // A JSON body, not a multipart form, is refused outright.
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Post, "attachment", new { x = 1 }, t)).StatusCode);
        foreach (var (r, why) in new[] {
            (await Upload(t, "Customer", cust.ToString(), withFileData: false), "Missing one or more"),
            (await Upload(t, "Customer", "999999999"), "Invalid attach object"),
            (await Upload(t, "Global", "1"), "does not support attachments"),
            (await SendForm(t, Enumerable.Range(0, 1025).Aggregate(new MultipartFormDataContent(), (f, i) => { f.Add(new StringContent("x"), "k" + i); return f; })), "count limit 1024") })
        {
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Contains(why, await r.Content.ReadAsStringAsync());
        }
        // A wrong download token gets Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, (await s.Client.GetAsync("attachment/download/1?t=wrong")).StatusCode);
    }

    [Fact]
    public async Task ImportTaxCodesAndAPartRefusingTheBadRows()
    {
        var (t, _) = await Login();
        var tag = Guid.NewGuid().ToString("N")[..8];
        var tax = (await Ok(HttpMethod.Post, "import", new { aType = 64, data = new object[] {
            new { name = "GST " + tag, taxAPct = 5m }, new { name = "PST " + tag, taxAPct = 7m, taxBPct = 1m, taxOnTax = true }, new { name = "" } } }, t))["data"];
        // Element 0 of the result is skipped. Each imported row is reported as its name followed
        // by " - ok", and a refused row starts with "* ".
        Assert.Equal(new[] { "GST " + tag + " - ok", "PST " + tag + " - ok" }, tax.Skip(1).Take(2).Select(x => (string)x));
        Assert.StartsWith("* ", (string)tax[3]);
        var part = (await Ok(HttpMethod.Post, "import", new { aType = 20, data = new object[] { new { name = "P " + tag, cost = 1m, retail = 2m }, new { name = "P " + tag } } }, t))["data"];
        Assert.Equal("P " + tag + " - ok", (string)part[1]);
        Assert.Contains("* P " + tag, (string)part[2]); // a second part of the same name
        using (var ct = ServiceProviderProvider.DBContext)
            Assert.Equal(2, ct.TaxCode.Count(z => z.Name.EndsWith(tag)));
        // a type whose Biz can't import is refused as a whole
        var r = await s.Send(HttpMethod.Post, "import", new { aType = 34, data = new object[] { new { notes = "x" } } }, t);
        Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
    }
}
