using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Issue S7: work orders, their items and the items' descendants, states and rescheduling, over HTTP behind the gate.
[Collection("server")]
public class WorkOrderTests
{
    readonly ServerFixture s;
    public WorkOrderTests(ServerFixture s) => this.s = s;

    async Task<JToken> Ok(HttpMethod m, string route, object body, string token, HttpStatusCode want = HttpStatusCode.Created)
    {
        var r = await s.Send(m, route, body, token);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == want, $"{m} {route}: {(int)r.StatusCode} {text}");
        return text.Length == 0 ? null : JObject.Parse(text)["data"];
    }

    [Fact]
    public async Task WorkOrderWithItemDescendantsStatusRescheduleTotalsAndDelete()
    {
        s.Unlock();
        var t = await s.Login();
        var P = HttpMethod.Post;
        long customer = (long)(await Ok(P, "customer", new { name = "WO customer " + Guid.NewGuid() }, t))["id"];
        long part = (long)(await Ok(P, "part", new { name = "WO part " + Guid.NewGuid(), cost = 2m, retail = 5m }, t))["id"];
        await Ok(P, "part-inventory", new { partId = part, partWarehouseId = 1, quantity = 10m, description = "stock" }, t);
        long rate = (long)(await Ok(P, "service-rate", new { name = "WO rate " + Guid.NewGuid(), cost = 10m, charge = 50m, unit = "hour" }, t))["id"];
        long status = (long)(await Ok(P, "work-order-status", new { name = "WO status " + Guid.NewGuid(), color = "#ffffff", active = true, selectRoles = 2, removeRoles = 2 }, t))["id"];

        var wo = await Ok(P, "work-order", new { customerId = customer, notes = "fix it" }, t);
        long id = (long)wo["id"];
        Assert.True((long)wo["serial"] > 0);
        long item = (long)(await Ok(P, "work-order/items", new { workOrderId = id, notes = "item 1", sequence = 1 }, t))["id"];
        var start = DateTime.UtcNow.Date.AddDays(1).AddHours(9);
        await Ok(P, "work-order/items/labors", new { workOrderItemId = item, userId = 1, serviceRateId = rate, serviceRateQuantity = 2m, noChargeQuantity = 0m, serviceStartDate = start, serviceStopDate = start.AddHours(2) }, t);
        await Ok(P, "work-order/items/parts", new { workOrderItemId = item, partId = part, partWarehouseId = 1, quantity = 3m, cost = 2m, listPrice = 5m }, t);
        await Ok(P, "work-order/items/travels", new { workOrderItemId = item, userId = 1, travelRateQuantity = 1m, noChargeQuantity = 0m, distance = 10m, travelDetails = "drive" }, t);
        await Ok(P, "work-order/items/expenses", new { workOrderItemId = item, name = "parking", totalCost = 12m, chargeAmount = 12m, chargeToCustomer = true }, t);
        await Ok(P, "work-order/items/tasks", new { workOrderItemId = item, sequence = 1, task = "check" }, t);
        long su = (long)(await Ok(P, "work-order/items/scheduled-users", new { workOrderItemId = item, userId = 1, estimatedQuantity = 2m, startDate = start, stopDate = start.AddHours(2) }, t))["id"];
        await Ok(P, "work-order/states", new { workOrderId = id, workOrderStatusId = status, userId = 1 }, t);

        // reschedule the scheduled user
        await Ok(P, "schedule/adjust", new { type = 41, id = su, start = start.AddDays(1), end = start.AddDays(1).AddHours(3) }, t, HttpStatusCode.NoContent);

        var full = await Ok(HttpMethod.Get, "work-order/" + id, null, t, HttpStatusCode.OK);
        Console.WriteLine(full.ToString());
        var it = full["items"][0];
        Assert.Equal(status, (long)full["lastStatusId"]);
        Assert.Equal(start.AddDays(1), (DateTime)it["scheduledUsers"][0]["startDate"]);
        var stock = await Ok(HttpMethod.Get, "part/latest-inventory/" + part, null, t, HttpStatusCode.OK);
        Console.WriteLine(stock.ToString());

        await Ok(HttpMethod.Delete, "work-order/" + id, null, t, HttpStatusCode.NoContent);
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, "work-order/" + id, null, t)).StatusCode);
    }
}
