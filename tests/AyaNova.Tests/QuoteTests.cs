/*
 * Drives quotes through the running server's HTTP routes: creating headers and every kind of item
 * line, and checking the prices the server computes. It also checks how status role rules,
 * locking, contracts, stale concurrency values and user permissions limit what may change. Each
 * test unlocks the server, logs in as the superuser and builds its own records, using N for unique
 * names so runs don't collide. Most records are made through Id, which posts a body and returns
 * the new id, on top of Call, which performs the request and asserts the expected status.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Quotes and quote statuses over HTTP against the real server, behind the licence gate.
[Collection("server")]
public class QuoteTests
{
    readonly ServerFixture s;
    public QuoteTests(ServerFixture s) => this.s = s;
    static readonly HttpMethod Get = HttpMethod.Get, Post = HttpMethod.Post, Put = HttpMethod.Put, Delete = HttpMethod.Delete;

    /// <summary>
    /// Asserts the status (Created by default), putting the route and body in the failure message.
    /// It returns the data member, else the error member, else null for an empty body. JToken
    /// bodies are re-parsed into a System.Text.Json element so that edited Newtonsoft records go
    /// back as their JSON text.
    /// </summary>
    async Task<JToken> Call(HttpMethod m, string route, object body, string t, HttpStatusCode want = HttpStatusCode.Created)
    {
        var r = await s.Send(m, route, body is JToken j ? System.Text.Json.JsonDocument.Parse(j.ToString()).RootElement : body, t);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == want, $"{m} {route}: {(int)r.StatusCode} {text}");
        return text.Length == 0 ? null : JObject.Parse(text)["data"] ?? JObject.Parse(text)["error"];
    }

    async Task<long> Id(string route, object body, string t) => (long)(await Call(Post, route, body, t))["id"];

    /// <summary>
    /// Makes a customer, a quote for it and one item with sequence 1, and returns the quote and
    /// item ids. The customer is an active one with a unique name by default, or the given body,
    /// such as one bound to a contract.
    /// </summary>
    async Task<(long quote, long item)> QuoteWithItem(string t, object customer = null)
    {
        var cust = await Id("customer", customer ?? new { name = "qc" + Guid.NewGuid().ToString("N")[..8], active = true }, t);
        var q = await Id("quote", new { customerId = cust }, t);
        return (q, await Id("quote/items", new { quoteId = q, sequence = 1, notes = "item" }, t));
    }

    /// <summary>
    /// Appends the first 8 hex digits of a new GUID to the prefix, keeping names unique where the
    /// server requires it, as it does for quote statuses.
    /// </summary>
    static string N(string p) => p + Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task QuoteWithEveryKindOfLineIsPricedSetToAStatusAndDeleted()
    {
        s.Unlock();
        var t = await s.Login();
        // Tax A at 10% and tax B at 5% apply to the labor and part lines below. The travel, loan
        // and outside-service lines carry no tax code, so they total untaxed.
        var tax = await Id("tax-code", new { name = N("tax"), active = true, taxAPct = 10m, taxBPct = 5m }, t);
        var cust = await Id("customer", new { name = N("cust"), active = true }, t);
        var rate = await Id("service-rate", new { name = N("rate"), active = true, cost = 40m, charge = 100m }, t);
        var trate = await Id("travel-rate", new { name = N("trate"), active = true, cost = 10m, charge = 20m }, t);
        var part = await Id("part", new { name = N("part"), active = true, cost = 5m, retail = 8m }, t);
        var loan = await Id("loan-unit", new { name = N("loan"), active = true, rateDay = 30m }, t);
        var model = await Id("unit-model", new { name = N("model"), active = true, tags = new string[0] }, t);
        var unit = await Id("unit", new { serial = N("unit"), active = true, customerId = cust, unitModelId = model }, t);
        var vendor = await Id("vendor", new { name = N("vendor"), active = true }, t);

        // the header as the migration plug-in (004) posts it: its own number kept, then PUT back as answered
        var posted = await Call(Post, "quote", new { serial = 7100, customerId = cust, introduction = "hello", onsite = true, createdDate = DateTime.UtcNow, requested = DateTime.UtcNow, tags = new[] { "v7" } }, t);
        var qid = (long)posted["id"];
        // Looking up number 7100 returns this id, showing the posted serial was kept.
        Assert.Equal(qid, (long)await Call(Get, "quote/id-from-number/7100", null, t, HttpStatusCode.OK));
        var item = await Id("quote/items", new { quoteId = qid, sequence = 1, notes = "item", requestDate = DateTime.UtcNow, warrantyService = false }, t);
        await Id("quote/items/labors", new { quoteItemId = item, userId = 1, serviceRateId = rate, serviceRateQuantity = 2m, noChargeQuantity = 0m, taxCodeSaleId = tax }, t);
        await Id("quote/items/parts", new { quoteItemId = item, partId = part, partWarehouseId = 1, quantity = 3m, taxPartSaleId = tax }, t);
        await Id("quote/items/travels", new { quoteItemId = item, userId = 1, travelRateId = trate, travelRateQuantity = 1m }, t);
        await Id("quote/items/expenses", new { quoteItemId = item, description = "taxi", totalCost = 12m, chargeAmount = 15m, taxPaid = 0m, chargeToCustomer = true }, t);
        await Id("quote/items/loans", new { quoteItemId = item, loanUnitId = loan, quantity = 2m, rate = 3 }, t);
        await Id("quote/items/tasks", new { quoteItemId = item, task = "check", sequence = 1, status = 1 }, t);
        await Id("quote/items/units", new { quoteItemId = item, unitId = unit }, t);
        // The same unit is added twice on purpose, and both lines must come back.
        await Id("quote/items/units", new { quoteItemId = item, unitId = unit }, t);
        await Id("quote/items/outside-services", new { quoteItemId = item, unitId = unit, vendorSentToId = vendor, repairCost = 50m, repairPrice = 70m, shippingCost = 0m, shippingPrice = 0m }, t);
        await Id("quote/items/scheduled-users", new { quoteItemId = item, userId = 1, estimatedQuantity = 1m, serviceRateId = rate }, t);
        // The POST response goes back as a PUT with only the notes changed; the GET below checks
        // that they were saved.
        posted["notes"] = "with wiki";
        await Call(Put, "quote", posted, t, HttpStatusCode.OK);

        var stat = await Id("quote-status", new { name = N("sent"), active = true, selectRoles = 2, removeRoles = 2 }, t);
        // Adding a state sets the quote's lastStatusId, which is checked below.
        var state = await Id("quote/states", new { quoteId = qid, quoteStatusId = stat, userId = 1 }, t);
        Assert.Equal(stat, (long)(await Call(Get, $"quote/states/{state}", null, t, HttpStatusCode.OK))["quoteStatusId"]);

        var q = await Call(Get, $"quote/{qid}", null, t, HttpStatusCode.OK);
        Assert.Equal("with wiki", (string)q["notes"]);
        Assert.Equal(stat, (long)q["lastStatusId"]);
        var i = q["items"][0];
        Assert.Equal(230m, (decimal)i["labors"][0]["lineTotalViz"]);  // 2 x 100 + 10% + 5%
        Assert.Equal(27.6m, (decimal)i["parts"][0]["lineTotalViz"]); // 3 x the part's retail 8, taxed
        Assert.Equal(20m, (decimal)i["travels"][0]["lineTotalViz"]);
        Assert.Equal(60m, (decimal)i["loans"][0]["lineTotalViz"]);   // 2 days x 30
        // The outside-service total is the repair price of 70 plus a shipping price of 0.
        Assert.Equal(70m, (decimal)i["outsideServices"][0]["lineTotalViz"]);
        Assert.Single(i["expenses"]); Assert.Single(i["tasks"]); Assert.Single(i["scheduledUsers"]);
        // the same unit twice: each line names its model
        Assert.All(i["units"], x => Assert.StartsWith("model", (string)x["unitModelNameViz"]));
        Assert.Equal(2, i["units"].Count());

        await Call(Delete, $"quote/{qid}", null, t, HttpStatusCode.NoContent);
        await Call(Get, $"quote/{qid}", null, t, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task QuoteStatusesAreCreatedListedChangedAndDeleted()
    {
        s.Unlock();
        var t = await s.Login();
        var name = N("status");
        var id = await Id("quote-status", new { name, active = true, color = "#ff0000", selectRoles = 4096 }, t);
        var st = await Call(Get, $"quote-status/{id}", null, t, HttpStatusCode.OK);
        // The list returns every status under all, and only those the caller may select under
        // iCanList.
        var list = await Call(Get, "quote-status/list", null, t, HttpStatusCode.OK);
        Assert.Contains(list["all"], z => (long)z["id"] == id);
        Assert.DoesNotContain(list["iCanList"], z => (long)z["id"] == id); // customer-only status is not the superuser's to pick
        st["notes"] = "changed";
        await Call(Put, "quote-status", st, t, HttpStatusCode.OK);
        // The same body again carries the concurrency value from before the first update, so the
        // server refuses it as stale.
        await Call(Put, "quote-status", st, t, HttpStatusCode.Conflict);
        await Call(Post, "quote-status", new { name, active = true }, t, HttpStatusCode.BadRequest); // name must be unique
        await Call(Delete, $"quote-status/{id}", null, t, HttpStatusCode.NoContent);
        await Call(Get, $"quote-status/{id}", null, t, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task StatusRolesAndLockingGovernChangesToTheQuote()
    {
        s.Unlock();
        var t = await s.Login();
        var (q, item) = await QuoteWithItem(t);
        // There are four statuses. One only the 4096 role may select or leave. One this login may
        // select but only 4096 may leave. One locks the quote, and the last is ordinary.
        var customersOnly = await Id("quote-status", new { name = N("c"), active = true, selectRoles = 4096, removeRoles = 4096 }, t);
        var sticky = await Id("quote-status", new { name = N("s"), active = true, selectRoles = 2, removeRoles = 4096 }, t);
        var locked = await Id("quote-status", new { name = N("l"), active = true, locked = true, selectRoles = 2, removeRoles = 2 }, t);
        var open = await Id("quote-status", new { name = N("o"), active = true, selectRoles = 2, removeRoles = 2 }, t);
        // a status the user's roles may not select, then one the user's roles may not leave
        Assert.Contains("SelectRoles", (string)(await Call(Post, "quote/states", new { quoteId = q, quoteStatusId = customersOnly, userId = 1 }, t, HttpStatusCode.BadRequest)).ToString());
        // A separate quote takes the sticky status, since once it is set the superuser can't move
        // that quote to another status.
        var other = (await QuoteWithItem(t)).quote;
        await Id("quote/states", new { quoteId = other, quoteStatusId = sticky, userId = 1 }, t);
        Assert.Contains("RemoveRoles", (string)(await Call(Post, "quote/states", new { quoteId = other, quoteStatusId = open, userId = 1 }, t, HttpStatusCode.BadRequest)).ToString());
        // a locked quote can't be changed or deleted until moved to an unlocked status; a status in use can't be deleted
        await Id("quote/states", new { quoteId = q, quoteStatusId = locked, userId = 1 }, t);
        var h = await Call(Get, $"quote/{q}", null, t, HttpStatusCode.OK);
        Assert.True((bool)h["isLockedAtServer"]);
        h["items"] = new JArray();
        // While the quote is locked, the header PUT, an item PUT and the delete all come back
        // BadRequest. The locked status itself can't be deleted while the quote uses it.
        await Call(Put, "quote", h, t, HttpStatusCode.BadRequest);
        await Call(Put, "quote/items", await Call(Get, $"quote/items/{item}", null, t, HttpStatusCode.OK), t, HttpStatusCode.BadRequest);
        await Call(Delete, $"quote/{q}", null, t, HttpStatusCode.BadRequest);
        await Call(Delete, $"quote-status/{locked}", null, t, HttpStatusCode.BadRequest);
        // This login may leave the locked status because its removeRoles match the ones it could
        // select with. Moving to open lifts the lock, so the delete then succeeds.
        await Id("quote/states", new { quoteId = q, quoteStatusId = open, userId = 1 }, t);
        await Call(Delete, $"quote/{q}", null, t, HttpStatusCode.NoContent);
    }

    [Fact]
    public async Task PricingFollowsTheCustomersContractUnlessOverridden()
    {
        s.Unlock();
        var t = await s.Login();
        // Type 1 takes a percentage off the list charge and type 2 adds a percentage to cost. The
        // numbers below show it: 100 less 10% is 90, and a travel cost of 10 plus 50% is 15.
        var contract = await Id("contract", new { name = N("k"), active = true, serviceRatesOverridePct = 10m, serviceRatesOverrideType = 1, travelRatesOverridePct = 50m, travelRatesOverrideType = 2, partsOverrideType = 1 }, t);
        var (q, item) = await QuoteWithItem(t, new { name = N("kc"), active = true, contractId = contract, contractExpires = DateTime.UtcNow.AddYears(1) });
        // The new quote takes the customer's contract.
        Assert.Equal(contract, (long)(await Call(Get, $"quote/{q}", null, t, HttpStatusCode.OK))["contractId"]);
        var rate = await Id("service-rate", new { name = N("r"), active = true, cost = 40m, charge = 100m }, t);
        var trate = await Id("travel-rate", new { name = N("tr"), active = true, cost = 10m, charge = 20m }, t);
        // With taxOnTax set, tax B is figured on the price plus tax A.
        var taxOnTax = await Id("tax-code", new { name = N("tt"), active = true, taxAPct = 10m, taxBPct = 5m, taxOnTax = true }, t);
        var labor = await Call(Post, "quote/items/labors", new { quoteItemId = item, serviceRateId = rate, serviceRateQuantity = 1m, taxCodeSaleId = taxOnTax }, t);
        Assert.Equal(90m, (decimal)labor["priceViz"]);     // 10% off the list price
        Assert.Equal(103.95m, (decimal)labor["lineTotalViz"]); // 90 + 9 + 5% of 99
        Assert.Equal(15m, (decimal)(await Call(Post, "quote/items/travels", new { quoteItemId = item, travelRateId = trate, travelRateQuantity = 1m }, t))["priceViz"]); // cost 10 + 50%
        // An explicit priceOverride wins over the contract price.
        Assert.Equal(55m, (decimal)(await Call(Post, "quote/items/labors", new { quoteItemId = item, serviceRateId = rate, serviceRateQuantity = 1m, priceOverride = 55m }, t))["priceViz"]);
    }

    [Fact]
    public async Task ContractOverridesPriceQuoteLinesMostSpecificFirst()
    {
        s.Unlock();
        var t = await s.Login();
        var rate = await Id("service-rate", new { name = N("n"), active = true, cost = 40m, charge = 80m, tags = new[] { "after-hours" } }, t);
        var trate = await Id("travel-rate", new { name = N("tn"), active = true, cost = 10m, charge = 20m, tags = new[] { "after-hours" } }, t);
        var part = await Id("part", new { name = N("f"), active = true, cost = 2m, retail = 5m, tags = new[] { "filters" } }, t);
        // each tagged override is more specific than the untagged one beside it
        var con = await Id("contract", new
        {
            name = N("k"), active = true, partsOverrideType = 1, serviceRatesOverrideType = 1, travelRatesOverrideType = 1,
            contractServiceRateOverrideItems = new[] { new { overridePct = 25m, overrideType = 2, tags = new[] { "after-hours" } }, new { overridePct = 10m, overrideType = 1, tags = new string[0] } },
            contractTravelRateOverrideItems = new[] { new { overridePct = 50m, overrideType = 2, tags = new[] { "after-hours" } }, new { overridePct = 10m, overrideType = 1, tags = new string[0] } },
            contractPartOverrideItems = new[] { new { overridePct = 15m, overrideType = 1, tags = new[] { "filters" } }, new { overridePct = 50m, overrideType = 2, tags = new string[0] } },
        }, t);
        var (q, item) = await QuoteWithItem(t, new { name = N("kc"), active = true, contractId = con, contractExpires = DateTime.UtcNow.AddYears(1) });
        await Id("quote/items/labors", new { quoteItemId = item, serviceRateId = rate, serviceRateQuantity = 1m }, t);
        await Id("quote/items/parts", new { quoteItemId = item, partId = part, partWarehouseId = 1, quantity = 1m }, t);
        await Id("quote/items/travels", new { quoteItemId = item, travelRateId = trate, travelRateQuantity = 1m }, t);
        // The untagged overrides would give 72 for labor (80 less 10%), 3 for the part (cost 2
        // plus 50%) and 18 for travel (20 less 10%). The asserted prices show that the overrides
        // whose tags match each record were chosen instead.
        var i = (await Call(Get, $"quote/{q}", null, t, HttpStatusCode.OK))["items"][0];
        Assert.Equal(50m, (decimal)i["labors"][0]["priceViz"]);   // cost 40 + 25%
        Assert.Equal(4.25m, (decimal)i["parts"][0]["priceViz"]);  // list 5 - 15%
        Assert.Equal(15m, (decimal)i["travels"][0]["priceViz"]);  // cost 10 + 50%
    }

    [Fact]
    public async Task QuoteRequestsAreRefusedWhenInvalidOrStale()
    {
        s.Unlock();
        var t = await s.Login();
        // A zero customer id and one that doesn't exist are both refused.
        await Call(Post, "quote", new { customerId = 0 }, t, HttpStatusCode.BadRequest);
        await Call(Post, "quote", new { customerId = 999999 }, t, HttpStatusCode.BadRequest);
        var (q, _) = await QuoteWithItem(t);
        await Call(Post, "quote", new { customerId = 1, items = new[] { new { sequence = 1 } } }, t, HttpStatusCode.BadRequest); // header only
        var h = await Call(Get, $"quote/{q}", null, t, HttpStatusCode.OK);
        h["items"] = new JArray();
        // The first PUT of the fetched header succeeds; the second reuses its now stale
        // concurrency value and gets Conflict.
        await Call(Put, "quote", h, t, HttpStatusCode.OK);
        await Call(Put, "quote", h, t, HttpStatusCode.Conflict);
        await Call(Get, "quote/id-from-number/987654", null, t, HttpStatusCode.NotFound);
        // A state is refused for a quote that doesn't exist and for a status that doesn't exist.
        await Call(Post, "quote/states", new { quoteId = 999999, quoteStatusId = 1, userId = 1 }, t, HttpStatusCode.BadRequest);
        await Call(Post, "quote/states", new { quoteId = q, quoteStatusId = 999999999, userId = 1 }, t, HttpStatusCode.BadRequest);
        // a work order made from the quote keeps it from deletion
        await Id("work-order", new { customerId = (long)h["customerId"], fromQuoteId = q }, t);
        await Call(Delete, $"quote/{q}", null, t, HttpStatusCode.BadRequest);
        // a customer-type user (outside the licensed user count) with no staff role may not create or read quotes
        var u = N("qu");
        // userType 3 with roles 0 and a customer id makes a login without staff roles, whose
        // password is its login name.
        await Id("user", new { name = u, login = u, password = u, active = true, allowLogin = true, userType = 3, customerId = (long)h["customerId"], roles = 0 }, t);
        // The next two calls run with this user's token.
        var ct = await s.Login(u, u);
        await Call(Post, "quote", new { customerId = (long)h["customerId"] }, ct, HttpStatusCode.Forbidden);
        await Call(Get, $"quote/{q}", null, ct, HttpStatusCode.Forbidden);
    }
}
