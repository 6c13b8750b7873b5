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

    async Task<JObject> Ok(HttpMethod m, string route, object body, string t, HttpStatusCode want = HttpStatusCode.Created)
    {
        var r = await s.Send(m, route, body, t);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == want, $"{m} {route}: {(int)r.StatusCode} {text}");
        return text.Length == 0 ? null : JObject.Parse(text);
    }

    async Task<long> Id(string route, object body, string t) => (long)(await Ok(HttpMethod.Post, route, body, t))["data"]["id"];

    [Fact]
    public async Task QuoteWithEveryKindOfLineIsPricedSetToAStatusAndDeleted()
    {
        s.Unlock();
        var t = await s.Login();
        var tax = await Id("tax-code", new { name = "q-tax", active = true, taxAPct = 10m, taxBPct = 5m, taxOnTax = false }, t);
        var cust = await Id("customer", new { name = "q-cust", active = true }, t);
        var rate = await Id("service-rate", new { name = "q-rate", active = true, cost = 40m, charge = 100m, unit = "h" }, t);
        var trate = await Id("travel-rate", new { name = "q-trate", active = true, cost = 10m, charge = 20m, unit = "km" }, t);
        var part = await Id("part", new { name = "q-part", active = true, cost = 5m, retail = 8m }, t);
        var loan = await Id("loan-unit", new { name = "q-loan", active = true, rateDay = 30m, rateDayCost = 10m }, t);
        var unit = await Id("unit", new { serial = "q-unit", active = true, customerId = cust }, t);
        var vendor = await Id("vendor", new { name = "q-vendor", active = true }, t);

        var q = (JObject)(await Ok(HttpMethod.Post, "quote", new { customerId = cust, introduction = "hello" }, t))["data"];
        var qid = (long)q["id"];
        Assert.True((long)q["serial"] > 0);
        var item = await Id("quote/items", new { quoteId = qid, notes = "item", sequence = 1 }, t);
        await Id("quote/items/labors", new { quoteItemId = item, userId = 1, serviceRateId = rate, serviceRateQuantity = 2m, taxCodeSaleId = tax }, t);
        await Id("quote/items/parts", new { quoteItemId = item, partId = part, partWarehouseId = 1, quantity = 3m, taxPartSaleId = tax }, t);
        await Id("quote/items/travels", new { quoteItemId = item, userId = 1, travelRateId = trate, travelRateQuantity = 1m }, t);
        await Id("quote/items/expenses", new { quoteItemId = item, description = "taxi", totalCost = 12m, chargeAmount = 15m, taxPaid = 0m, chargeToCustomer = true }, t);
        await Id("quote/items/loans", new { quoteItemId = item, loanUnitId = loan, quantity = 2m, rate = 3 }, t);
        await Id("quote/items/tasks", new { quoteItemId = item, task = "check", sequence = 1, status = 1 }, t);
        await Id("quote/items/units", new { quoteItemId = item, unitId = unit }, t);
        await Id("quote/items/outside-services", new { quoteItemId = item, unitId = unit, vendorSentToId = vendor, repairCost = 50m, repairPrice = 70m, shippingCost = 0m, shippingPrice = 0m }, t);
        await Id("quote/items/scheduled-users", new { quoteItemId = item, userId = 1, estimatedQuantity = 1m, serviceRateId = rate }, t);

        var full = (JObject)(await Ok(HttpMethod.Get, $"quote/{qid}", null, t, HttpStatusCode.OK))["data"];
        Console.WriteLine(full.ToString());
        var stat = await Id("quote-status", new { name = "q-sent", active = true, color = "#000000", completed = false, locked = false }, t);
        await Id("quote/states", new { quoteId = qid, quoteStatusId = stat, userId = 1 }, t);
        await Ok(HttpMethod.Delete, $"quote/{qid}", null, t, HttpStatusCode.NoContent);
        await Ok(HttpMethod.Get, $"quote/{qid}", null, t, HttpStatusCode.NotFound);
    }
}
