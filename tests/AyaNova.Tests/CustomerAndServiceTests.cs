/*
 * Exercises the server's business-object routes end to end over HTTP, sending JSON as the
 * superuser after unlocking the server. Most objects go through Crud, which creates a record,
 * reads it back, changes one text field, checks that a stale concurrency value is refused with
 * 409, deletes the record and checks it is gone. Other tests build linked records (contracts,
 * customers, work orders, quotes, PMs). They then check derived values such as contract-priced
 * lines, delete refusals while a record is still referenced, and the list, alert and log routes.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Customers, head offices, notes, contracts, projects, rates, tax codes, vendors, task groups, memos,
// reminders, service requests and integrations, driven over HTTP behind the licence gate.
[Collection("server")]
public class CustomerAndServiceTests
{
    readonly ServerFixture s;
    public CustomerAndServiceTests(ServerFixture s) => this.s = s;

    /// <summary>
    /// BootTests, in the same server collection, leaves the system locked, so every test here calls
    /// s.Unlock before it logs in as the superuser and takes the bearer token.
    /// </summary>
    async Task<string> Open() { s.Unlock(); return await s.Login(); }

    /// <summary>
    /// Sends a JToken as the body exactly as it was read back, so fields such as concurrency go
    /// back unchanged; Crud relies on this to replay a stale record.
    /// </summary>
    async Task<HttpResponseMessage> Send(HttpMethod m, string route, JToken body, string token)
    {
        var req = new HttpRequestMessage(m, route) { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
        req.Headers.Authorization = new("Bearer", token);
        return await s.Client.SendAsync(req);
    }

    /// <summary>
    /// Posts a body, requires 201 Created (on failure the assert message is the server's reply) and
    /// returns the record under the reply's data property.
    /// </summary>
    async Task<JObject> Created(string route, object body, string token)
    {
        var r = await s.Send(HttpMethod.Post, route, body, token);
        Assert.True(r.StatusCode == HttpStatusCode.Created, await r.Content.ReadAsStringAsync());
        return (JObject)(await s.Json(r))["data"];
    }

    // create, read, update (a stale concurrency token is refused), delete, then it is gone
    async Task<JToken> Crud(string route, object body, string t = null, string field = "name")
    {
        // A caller that already holds a token passes it, so records created beforehand stay under
        // the same login.
        t ??= await Open();
        var id = (long)(await Created(route, body, t))["id"];
        var r = await s.Send(HttpMethod.Get, $"{route}/{id}", null, t);
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        var o = (JObject)(await s.Json(r))["data"];
        // Appends to the chosen field, e.g. "Acme 1a2b3c" becomes "Acme 1a2b3c changed"; customer
        // notes pass "notes" because they have no name.
        o[field] = o[field] + " changed";
        r = await Send(HttpMethod.Put, route, o, t);
        Assert.True(r.StatusCode == HttpStatusCode.OK, await r.Content.ReadAsStringAsync());
        var d = (await s.Json(r))["data"];
        // The updated record names its token either concurrency or concurrencyToken, so whichever
        // is present is compared with the value sent.
        Assert.NotEqual((uint)o["concurrency"], (uint)(d["concurrency"] ?? d["concurrencyToken"]));
        // o still carries the old concurrency value, so sending it a second time must be refused
        // as a conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await Send(HttpMethod.Put, route, o, t)).StatusCode);
        var after = (await s.Json(await s.Send(HttpMethod.Get, $"{route}/{id}", null, t)))["data"];
        Assert.EndsWith("changed", (string)after[field]);
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Delete, $"{route}/{id}", null, t)).StatusCode);
        Assert.False((await s.Send(HttpMethod.Get, $"{route}/{id}", null, t)).IsSuccessStatusCode); // reminder answers 400
        // The record as read after the update is returned, so tests can check nested lists that
        // survived the round trip.
        return after;
    }

    /// <summary>
    /// Appends the first six hex digits of a new GUID, e.g. "Acme 3f9a0c", so names don't clash
    /// across tests or repeated runs on one database.
    /// </summary>
    static string N(string n) => n + " " + Guid.NewGuid().ToString("N")[..6];

    [Fact] public Task Customer() => Crud("customer", new { name = N("Acme"), active = true, tags = new[] { "vip" } });
    [Fact] public Task HeadOffice() => Crud("head-office", new { name = N("HQ"), active = true });
    [Fact] public Task Project() => Crud("project", new { name = N("Build"), active = true, dateStarted = DateTime.UtcNow });
    [Fact] public Task ServiceRate() => Crud("service-rate", new { name = N("Labour"), active = true, cost = 40m, charge = 80m, unit = "hour" });
    [Fact] public Task TravelRate() => Crud("travel-rate", new { name = N("Km"), active = true, cost = 0.3m, charge = 0.6m, unit = "km" });
    [Fact] public Task TaxCode() => Crud("tax-code", new { name = N("GST"), active = true, taxAPct = 5m });
    [Fact] public Task Vendor() => Crud("vendor", new { name = N("Supply Co"), active = true, contact = "Pat" });
    /// <summary>
    /// Both task lines must come back after the update, so the items list is not lost when the
    /// record is written again.
    /// </summary>
    [Fact] public async Task TaskGroup() => Assert.Equal(2, (await Crud("task-group", new { name = N("Checks"), active = true, items = new[] { new { sequence = 1, task = "Inspect" }, new { sequence = 2, task = "Clean" } } }))["items"].Count());
    [Fact] public Task Reminder() => Crud("reminder", new { name = N("Call back"), userId = 1, startDate = DateTime.UtcNow, stopDate = DateTime.UtcNow.AddHours(1), color = "#ff0000" });

    /// <summary>
    /// The nested override lists and the linked service rate must survive the create and the update
    /// unchanged.
    /// </summary>
    [Fact]
    public async Task ContractWithRateAndPartOverrides()
    {
        var t = await Open();
        var rate = (long)(await Created("service-rate", new { name = N("Rate"), active = true }, t))["id"];
        var o = await Crud("contract", new
        {
            name = N("Gold"), active = true, responseTime = "04:00:00", partsOverridePct = 10m, partsOverrideType = 1,
            serviceRatesOverridePct = 15m, serviceRatesOverrideType = 2, travelRatesOverridePct = 0m, travelRatesOverrideType = 1,
            contractPartOverrideItems = new[] { new { overridePct = 20m, overrideType = 1, tags = new[] { "filters" } } },
            contractServiceRateOverrideItems = new[] { new { overridePct = 25m, overrideType = 2, tags = new string[0] } },
            serviceRateItems = new[] { new { serviceRateId = rate } },
        }, t);
        Assert.Equal(20m, (decimal)o["contractPartOverrideItems"].Single()["overridePct"]);
        Assert.Equal(2, (int)o["contractServiceRateOverrideItems"].Single()["overrideType"]);
        Assert.Equal(rate, (long)o["serviceRateItems"].Single()["serviceRateId"]);
    }

    [Fact]
    public async Task RateListsReminderScheduleAndReview()
    {
        var t = await Open();
        // A travel rate with unit "mile" must make that unit show up in the list of units already
        // in use.
        await Created("travel-rate", new { name = N("Mile"), active = true, unit = "mile" }, t);
        Assert.Contains("mile", await (await s.Send(HttpMethod.Get, "travel-rate/prior-unit-list", null, t)).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Get, "travel-rate/accounting-list", null, t)).StatusCode);
        var rem = (long)(await Created("reminder", new { name = N("Visit"), userId = 1, startDate = DateTime.UtcNow, stopDate = DateTime.UtcNow.AddHours(1), color = "#00ff00" }, t))["id"];
        var r = await s.Send(HttpMethod.Get, $"reminder/sched-info/{rem}", null, t);
        Assert.True(r.StatusCode == HttpStatusCode.OK, await r.Content.ReadAsStringAsync());
        var cust = (long)(await Created("customer", new { name = N("Reviewed"), active = true }, t))["id"];
        // The review's objectId points at the customer created just before it, so it is tied to a
        // record that exists.
        await Crud("review", new { name = N("Check account"), reviewDate = DateTime.UtcNow.AddDays(7), userId = 1, assignedByUserId = 1, aType = 8, objectId = cust }, t);
    }

    [Fact]
    public async Task CustomerNoteAndServiceRequest()
    {
        // The customer comes first because both the note and the service request name it by
        // customerId.
        var t = await Open();
        var cust = (long)(await Created("customer", new { name = N("Note Co"), active = true }, t))["id"];
        await Crud("customer-note", new { customerId = cust, userId = 1, noteDate = DateTime.UtcNow, notes = "called" }, t, "notes");
        await Crud("csr", new { name = N("Fix it"), customerId = cust, requestedByUserId = 1, dateRequested = DateTime.UtcNow, notes = "broken" }, t);
    }

    [Fact]
    public async Task CustomerAlertAddressAccountingAndContactLists()
    {
        // The customer is created with alert notes, an address and an account number, so each list
        // route below has content to return.
        var t = await Open();
        var id = (long)(await Created("customer", new { name = N("Lists"), active = true, alertNotes = "dog on site", address = "1 Main St", city = "Town", accountNumber = "A-1" }, t))["id"];
        foreach (var route in new[] { $"customer/alert/{id}", $"customer/address/{id}", "customer/accounting-list", $"customer/contact-name-list/{id}" })
        {
            var r = await s.Send(HttpMethod.Get, route, null, t);
            Assert.True(r.StatusCode == HttpStatusCode.OK, route + " " + await r.Content.ReadAsStringAsync());
        }
        Assert.Contains("dog on site", await (await s.Send(HttpMethod.Get, $"customer/alert/{id}", null, t)).Content.ReadAsStringAsync());
        Assert.Contains("1 Main St", await (await s.Send(HttpMethod.Get, $"customer/address/{id}", null, t)).Content.ReadAsStringAsync());
        // The trailing comma keeps the match exact: for id 12 the fragment "id":12, does not match
        // a customer whose id is 123.
        Assert.Contains($"\"id\":{id},", await (await s.Send(HttpMethod.Get, "customer/accounting-list", null, t)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task MemoInTheFormTheMigrationPostsIt()
    {
        var t = await Open();
        var memo = new { fromId = 1, toId = 1, name = "V8 Migrate log", notes = "log", replied = false, viewed = false, sent = DateTime.UtcNow, tags = new[] { "v7-import" } };
        // The users list here holds -7, yet the memo is created and its toId reads 1; the same
        // memo body is then run through Crud with user 1.
        var created = await Created("memo", new { users = new[] { -7 }, memo }, t);
        Assert.Equal(1, (long)created["toId"]);
        await Crud("memo", new { users = new[] { 1 }, memo }, t);
        // a memo needs a name and a recipient that is a user
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Post, "memo", new { users = new[] { -7 }, memo = new { fromId = 1, toId = 1 } }, t)).StatusCode);
        // A users list that names a user id that doesn't exist is refused as well.
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Post, "memo", new { users = new[] { 999999 }, memo }, t)).StatusCode);
    }

    [Fact]
    public async Task IntegrationAndItsLog()
    {
        var t = await Open();
        // Integrations are looked up, read and deleted by this application GUID, but read for
        // editing and logged by their database id.
        var app = Guid.NewGuid();
        var id = (long)(await Created("integration", new { integrationAppId = app, name = N("Accounting link"), active = true }, t))["id"];
        Assert.True((bool)(await s.Json(await s.Send(HttpMethod.Get, $"integration/exists/{app}", null, t)))["data"]);
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Get, $"integration/{app}", null, t)).StatusCode);
        var o = (JObject)(await s.Json(await s.Send(HttpMethod.Get, $"integration/by-dbid/{id}", null, t)))["data"];
        o["integrationData"] = "{\"lastSync\":1}";
        Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Put, "integration", o, t)).StatusCode);
        // Repeating the PUT with the same, now stale, record must be refused as a conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await Send(HttpMethod.Put, "integration", o, t)).StatusCode);
        var r = await s.Send(HttpMethod.Post, "integration/log", new { id, name = "synced 3 invoices" }, t);
        Assert.True(r.IsSuccessStatusCode, await r.Content.ReadAsStringAsync());
        Assert.Contains("synced 3 invoices", await (await s.Send(HttpMethod.Get, $"integration/log/{id}", null, t)).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Delete, $"integration/{app}", null, t)).StatusCode);
        // After the delete the exists route must answer false for the same GUID.
        Assert.False((bool)(await s.Json(await s.Send(HttpMethod.Get, $"integration/exists/{app}", null, t)))["data"]);
    }

    /// <summary>
    /// Each line's expected priceViz follows from the override rule whose tags match it, ahead of
    /// the contract-wide percentages.
    /// </summary>
    [Fact]
    public async Task ContractOverridesPriceWorkOrderLinesMostSpecificFirst()
    {
        var t = await Open();
        var P = HttpMethod.Post;
        var night = (long)(await Created("service-rate", new { name = N("Night"), active = true, cost = 40m, charge = 80m, tags = new[] { "after-hours" } }, t))["id"];
        var day = (long)(await Created("service-rate", new { name = N("Day"), active = true, cost = 40m, charge = 80m }, t))["id"];
        var part = (long)(await Created("part", new { name = N("Filter"), cost = 2m, retail = 5m, tags = new[] { "filters" } }, t))["id"];
        var km = (long)(await Created("travel-rate", new { name = N("Km"), active = true, cost = 10m, charge = 20m, tags = new[] { "after-hours" } }, t))["id"];
        // Puts 10 in stock in warehouse 1, which the part line below names.
        await Created("part-inventory", new { partId = part, partWarehouseId = 1, quantity = 10m, description = "stock" }, t);
        // tagged rate: cost + 25%, untagged rate: 50% off list; tagged part: 15% off list, untagged part: cost + 50%;
        // tagged travel rate: cost + 50%, untagged travel rate: 10% off list. The tagged override is the more specific.
        var con = (long)(await Created("contract", new
        {
            name = N("Gold"), active = true, partsOverrideType = 1, serviceRatesOverridePct = 10m, serviceRatesOverrideType = 1, travelRatesOverrideType = 1,
            contractServiceRateOverrideItems = new[] { new { overridePct = 25m, overrideType = 2, tags = new[] { "after-hours" } }, new { overridePct = 50m, overrideType = 1, tags = new string[0] } },
            contractPartOverrideItems = new[] { new { overridePct = 15m, overrideType = 1, tags = new[] { "filters" } }, new { overridePct = 50m, overrideType = 2, tags = new string[0] } },
            contractTravelRateOverrideItems = new[] { new { overridePct = 50m, overrideType = 2, tags = new[] { "after-hours" } }, new { overridePct = 10m, overrideType = 1, tags = new string[0] } },
        }, t))["id"];
        var cust = (long)(await Created("customer", new { name = N("Contracted"), active = true, contractId = con, contractExpires = DateTime.UtcNow.AddYears(1) }, t))["id"];
        // The work order is created with the contract, so its lines are priced through that
        // contract's overrides.
        var wo = (long)(await Created("work-order", new { customerId = cust, contractId = con }, t))["id"];
        var item = (long)(await Created("work-order/items", new { workOrderId = wo, sequence = 1, notes = "service" }, t))["id"];
        // Both service rates have cost 40 and charge 80; only the night rate carries the
        // after-hours tag.
        foreach (var rate in new[] { night, day })
            await Created("work-order/items/labors", new { workOrderItemId = item, userId = 1, serviceRateId = rate, serviceRateQuantity = 1m }, t);
        await Created("work-order/items/parts", new { workOrderItemId = item, partId = part, partWarehouseId = 1, quantity = 1m, cost = 2m, listPrice = 5m }, t);
        await Created("work-order/items/travels", new { workOrderItemId = item, userId = 1, travelRateId = km, travelRateQuantity = 1m }, t);
        var it = (await s.Json(await s.Send(HttpMethod.Get, $"work-order/{wo}", null, t)))["data"]["items"][0];
        // Night matches the tagged rule, 40 + 25% = 50; day falls to the untagged rule, 80 less
        // 50% = 40. The labors are sorted, since their order is not assumed.
        Assert.Equal(new[] { 40m, 50m }, it["labors"].Select(l => (decimal)l["priceViz"]).OrderBy(x => x));
        // The filter part matches the tagged rule: list 5 less 15% = 4.25.
        Assert.Equal(4.25m, (decimal)it["parts"][0]["priceViz"]);
        // The km rate matches the tagged travel rule: cost 10 + 50% = 15.
        Assert.Equal(15m, (decimal)it["travels"][0]["priceViz"]);
    }

    [Fact]
    public async Task DeleteRefusedWhileInUseAndNameRequired()
    {
        // Each record made here is referenced by the next one: the customer names the head office
        // and the contract, the contract lists the rate, and the service request names the
        // customer.
        var t = await Open();
        var ho = (long)(await Created("head-office", new { name = N("HQ"), active = true }, t))["id"];
        var rate = (long)(await Created("service-rate", new { name = N("Rate"), active = true }, t))["id"];
        var con = (long)(await Created("contract", new { name = N("Silver"), active = true, partsOverrideType = 1, serviceRatesOverrideType = 1, travelRatesOverrideType = 1, serviceRateItems = new[] { new { serviceRateId = rate } } }, t))["id"];
        var cust = (long)(await Created("customer", new { name = N("User"), active = true, headOfficeId = ho, billHeadOffice = true, contractId = con, contractExpires = DateTime.UtcNow.AddYears(1) }, t))["id"];
        await Created("csr", new { name = N("Req"), customerId = cust, requestedByUserId = 1, dateRequested = DateTime.UtcNow }, t);
        // Every referenced record must refuse deletion with 400, and the reply must carry error
        // code 2208.
        foreach (var route in new[] { $"head-office/{ho}", $"contract/{con}", $"service-rate/{rate}", $"customer/{cust}" })
        {
            var r = await s.Send(HttpMethod.Delete, route, null, t);
            Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            Assert.Contains("2208", await r.Content.ReadAsStringAsync()); // VALIDATION_REFERENTIAL_INTEGRITY
        }
        // A customer without a name is refused.
        var noName = await s.Send(HttpMethod.Post, "customer", new { active = true }, t);
        Assert.Equal(HttpStatusCode.BadRequest, noName.StatusCode);
        // a head office's own contacts don't hold it: they go with it
        var ho2 = (long)(await Created("head-office", new { name = N("HQ2"), active = true }, t))["id"];
        // The user is tied to the second head office through headOfficeId.
        var contact = (long)(await Created("user", new { name = N("HO contact"), login = N("hoc"), password = "pw", active = true, allowLogin = true, userType = 4, headOfficeId = ho2, roles = 0, tags = new string[0] }, t))["id"];
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Delete, $"head-office/{ho2}", null, t)).StatusCode);
        // The contact went with its head office, so reading it now gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, $"user/{contact}", null, t)).StatusCode);
    }

    /// <summary>
    /// A contract with no override items still prices parts by its parts-wide percentage, the same
    /// way on work orders, quotes and PMs.
    /// </summary>
    [Fact]
    public async Task ContractPartsOverridePricesPartsNoRuleMatches()
    {
        var t = await Open();
        var part = (long)(await Created("part", new { name = N("Belt"), cost = 2m, retail = 5m }, t))["id"];
        await Created("part-inventory", new { partId = part, partWarehouseId = 1, quantity = 10m, description = "stock" }, t);
        // 20% off list for parts; the service rates' 10% is not for parts
        var con = (long)(await Created("contract", new { name = N("Parts"), active = true, partsOverridePct = 20m, partsOverrideType = 1, serviceRatesOverridePct = 10m, serviceRatesOverrideType = 1, travelRatesOverrideType = 1 }, t))["id"];
        var cust = (long)(await Created("customer", new { name = N("Parts"), active = true, contractId = con, contractExpires = DateTime.UtcNow.AddYears(1) }, t))["id"];
        // Each document type names its parent key differently (workOrderId, quoteId, pmId), so the
        // item and part bodies are built as dictionaries from this prefix.
        foreach (var (doc, parent) in new[] { ("work-order", "workOrder"), ("quote", "quote"), ("pm", "pm") })
        {
            // One body serves all three types; the scheduling fields are sent to the work order
            // and the quote too.
            var id = (long)(await Created(doc, new { customerId = cust, contractId = con, active = true, nextServiceDate = DateTime.UtcNow.AddDays(30), repeatUnit = 4, repeatInterval = 1, generateBeforeUnit = 3, generateBeforeInterval = 1 }, t))["id"];
            var itemId = (long)(await Created($"{doc}/items", new Dictionary<string, object> { [parent + "Id"] = id, ["sequence"] = 1, ["notes"] = "parts" }, t))["id"];
            await Created($"{doc}/items/parts", new Dictionary<string, object> { [parent + "ItemId"] = itemId, ["partId"] = part, ["partWarehouseId"] = 1, ["quantity"] = 1m, ["cost"] = 2m, ["listPrice"] = 5m }, t);
            var got = (await s.Json(await s.Send(HttpMethod.Get, $"{doc}/{id}", null, t)))["data"]["items"][0]["parts"][0];
            // The message names the document type, so a failure shows which of the three priced
            // the part wrongly.
            Assert.True(4m == (decimal)got["priceViz"], $"{doc}: {got["priceViz"]}");
        }
    }
}
