/*
 * Exercises preventive-maintenance records end to end. Each async test logs in and builds a PM
 * through the HTTP routes with NewPM. It then either waits for the server's background jobs to act
 * on the PM or calls the generator directly, and checks the results in the API and the database.
 * The scheduler-driven tests reset a job's lastRun field so that its next pass runs at once, then
 * poll the database through Until because the job keeps its own timing.
 * NextServiceDateByUnitSkippingExcludedDays needs no server and checks the date arithmetic alone.
 */
using System.Net;
using AyaNova.Biz;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Preventive maintenance over HTTP behind the gate, and the server's scheduler generating its work orders.
[Collection("server")]
public class PMTests
{
    readonly ServerFixture s;
    public PMTests(ServerFixture s) => this.s = s;

    /// <summary>
    /// Sends one request and fails with the method, route, status and body unless the status
    /// matches want. It returns the envelope's data member, or its error member when data is
    /// absent, or null for an empty body such as a 204. A JToken body is re-parsed into a
    /// System.Text.Json JsonElement, so a record fetched and edited with Newtonsoft goes back as
    /// its own JSON text.
    /// </summary>
    async Task<JToken> Ok(HttpMethod m, string route, object body, string token, HttpStatusCode want = HttpStatusCode.Created)
    {
        var r = await s.Send(m, route, body is JToken j ? System.Text.Json.JsonDocument.Parse(j.ToString()).RootElement : body, token);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == want, $"{m} {route}: {(int)r.StatusCode} {text}");
        return text.Length == 0 ? null : JObject.Parse(text)["data"] ?? JObject.Parse(text)["error"];
    }

    /// <summary>
    /// Polls f every half second for up to 60 seconds and returns its first non-null result. On
    /// timeout it returns null rather than throwing, so callers must assert on the result.
    /// </summary>
    static async Task<T> Until<T>(Func<Task<T>> f) where T : class
    {
        for (var until = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < until; await Task.Delay(500))
            if (await f() is T v) return v;
        return null;
    }

    // a PM for a new customer with one item: a labor, and a part of which the Default warehouse holds `stock`
    async Task<(long pm, long part)> NewPM(string t, DateTime next, decimal stock)
    {
        var P = HttpMethod.Post;
        long customer = (long)(await Ok(P, "customer", new { name = "PM customer " + Guid.NewGuid() }, t))["id"];
        long part = (long)(await Ok(P, "part", new { name = "PM part " + Guid.NewGuid() }, t))["id"];
        if (stock > 0) await Ok(P, "part-inventory", new { partId = part, partWarehouseId = 1, quantity = stock, description = "stock" }, t);
        // Generation is set 3 days before service with a monthly repeat, so the server's
        // generateDate is nextServiceDate minus 3 days, which the tests check.
        var pm = await Ok(P, "pm", new { customerId = customer, active = true, nextServiceDate = next, repeatUnit = PMTimeUnit.Months, repeatInterval = 1, generateBeforeUnit = PMTimeUnit.Days, generateBeforeInterval = 3 }, t);
        long id = (long)pm["id"];
        long item = (long)(await Ok(P, "pm/items", new { pmId = id, sequence = 1, notes = "service" }, t))["id"];
        await Ok(P, "pm/items/labors", new { pmItemId = item, userId = 1, serviceRateQuantity = 1m, noChargeQuantity = 0m }, t);
        // The part line takes 2 of the part from warehouse 1, so stock of 1 leaves it short and
        // stock of 5 leaves 3 after generation.
        await Ok(P, "pm/items/parts", new { pmItemId = item, partId = part, partWarehouseId = 1, quantity = 2m }, t);
        return (id, part);
    }

    [Fact]
    public async Task SchedulerGeneratesTheDuePMsWorkOrderAndAdvancesIt()
    {
        s.Unlock();
        var t = await s.Login();
        // Tomorrow at 10:00 UTC puts generateDate two days in the past, so the generator treats
        // the PM as due on its next pass.
        var next = DateTime.UtcNow.Date.AddDays(1).AddHours(10);
        var (id, part) = await NewPM(t, next, 5m);
        var pm = await Ok(HttpMethod.Get, "pm/" + id, null, t, HttpStatusCode.OK);
        Assert.Equal(next.AddDays(-3), (DateTime)pm["generateDate"]);

        CoreJobPMGenerate.lastRun = DateTime.MinValue; // the scheduler's next pass (every second) runs the generator
        // The lambda yields a boxed id or null, so Until, which needs a reference type, can tell a
        // found work order from none yet.
        var woId = await Until(async () =>
        {
            using var ct = ServiceProviderProvider.DBContext;
            return await ct.WorkOrder.Where(z => z.FromPMId == id).Select(z => (long?)z.Id).FirstOrDefaultAsync() is long w ? (object)w : null;
        });
        Assert.NotNull(woId);
        var wo = await Ok(HttpMethod.Get, "work-order/" + woId, null, t, HttpStatusCode.OK);
        Assert.Equal(next, (DateTime)wo["serviceDate"]);
        Assert.Single(wo["items"][0]["labors"]);
        Assert.Equal(2m, (decimal)wo["items"][0]["parts"][0]["quantity"]);
        // The generated part line took 2 of the 5 in stock, leaving a balance of 3.
        Assert.Equal(3m, (decimal)(await Ok(HttpMethod.Get, "part/latest-inventory/" + part, null, t, HttpStatusCode.OK))[0]["balance"]);
        pm = await Ok(HttpMethod.Get, "pm/" + id, null, t, HttpStatusCode.OK);
        // After generating, the PM moves on one repeat interval: next plus one month, with
        // generateDate again 3 days before it.
        Assert.Equal(next.AddMonths(1), (DateTime)pm["nextServiceDate"]);
        Assert.Equal(next.AddMonths(1).AddDays(-3), (DateTime)pm["generateDate"]);
        // the PM can't be deleted while its work order stands; once that is gone it can
        Assert.Contains("2208", (await Ok(HttpMethod.Delete, "pm/" + id, null, t, HttpStatusCode.BadRequest)).ToString());
        await Ok(HttpMethod.Delete, "work-order/" + woId, null, t, HttpStatusCode.NoContent);
        await Ok(HttpMethod.Delete, "pm/" + id, null, t, HttpStatusCode.NoContent);
    }

    [Fact]
    public void NextServiceDateByUnitSkippingExcludedDays()
    {
        var fri = new DateTime(2026, 1, 2, 9, 0, 0, DateTimeKind.Utc); // a Friday
        // The last argument is the set of excluded days, and 0 excludes none, so each unit simply
        // adds its interval.
        Assert.Equal(fri.AddMinutes(30), CoreJobPMGenerate.NextServiceDate(fri, PMTimeUnit.Minutes, 30, 0));
        Assert.Equal(fri.AddHours(5), CoreJobPMGenerate.NextServiceDate(fri, PMTimeUnit.Hours, 5, 0));
        Assert.Equal(fri.AddMonths(1), CoreJobPMGenerate.NextServiceDate(fri, PMTimeUnit.Months, 1, 0));
        Assert.Equal(fri.AddYears(2), CoreJobPMGenerate.NextServiceDate(fri, PMTimeUnit.Years, 2, 0));
        // a week on is Friday again; with weekends and Fridays excluded it moves to Monday
        Assert.Equal(fri.AddDays(7), CoreJobPMGenerate.NextServiceDate(fri, PMTimeUnit.Days, 7, AyaDaysOfWeek.Saturday | AyaDaysOfWeek.Sunday));
        // The Friday a week on is excluded, as are the two days after it, so the date rolls three
        // days forward to Monday, 10 days from the start.
        Assert.Equal(fri.AddDays(10), CoreJobPMGenerate.NextServiceDate(fri, PMTimeUnit.Days, 7, AyaDaysOfWeek.Friday | AyaDaysOfWeek.Saturday | AyaDaysOfWeek.Sunday));
    }

    [Fact]
    public async Task StopDateEndsGeneration()
    {
        s.Unlock();
        var t = await s.Login();
        // Two days ahead puts generateDate a day in the past, so the PM is due now, and the stop
        // date of next plus 10 days falls before the following monthly service.
        var next = DateTime.UtcNow.Date.AddDays(2);
        var (id, _) = await NewPM(t, next, 5m);
        var pm = await Ok(HttpMethod.Get, "pm/" + id, null, t, HttpStatusCode.OK);
        pm["stopGeneratingDate"] = next.AddDays(10); // the next service (a month on) falls past it
        // The item list is emptied so that the PUT carries the header alone.
        pm["items"] = new JArray();
        await Ok(HttpMethod.Put, "pm", pm, t, HttpStatusCode.OK);
        // GenerateAsync returns a result when it generates and null when it does not. Here it
        // generates once, and because the advanced service date passes the stop date, the PM is
        // left inactive.
        Assert.NotNull(await CoreJobPMGenerate.GenerateAsync(id));
        pm = await Ok(HttpMethod.Get, "pm/" + id, null, t, HttpStatusCode.OK);
        Assert.False((bool)pm["active"]);
        // a PM already past its stop date generates nothing and is made inactive
        pm["stopGeneratingDate"] = next.AddDays(-1); pm["active"] = true; pm["items"] = new JArray();
        await Ok(HttpMethod.Put, "pm", pm, t, HttpStatusCode.OK);
        // With the stop date a day before the next service, nothing is generated and active is
        // cleared again.
        Assert.Null(await CoreJobPMGenerate.GenerateAsync(id));
        Assert.False((bool)(await Ok(HttpMethod.Get, "pm/" + id, null, t, HttpStatusCode.OK))["active"]);
    }

    [Fact]
    public async Task PMShortOfStockRaisesTheInsufficientInventoryEvent()
    {
        s.Unlock();
        var t = await s.Login();
        // Subscribes user 1 to the insufficient-inventory event with 30 days' advance notice; the
        // PM below is due in 20 days, inside that window.
        var sub = await Ok(HttpMethod.Post, "notify-subscription", new { userId = 1, eventType = NotifyEventType.PMInsufficientInventory, advanceNotice = "30.00:00:00", deliveryMethod = 1 }, t);
        // Stock of 1 against the part line's quantity of 2 leaves the PM short.
        var (id, _) = await NewPM(t, DateTime.UtcNow.AddDays(20), 1m);
        // The inventory-check job runs on the scheduler's next pass once lastRun is reset.
        CoreJobPMInventoryCheck.lastRun = DateTime.MinValue;
        // The message is accepted from either a NotifyEvent row or an InAppNotification row for
        // this PM and event type.
        var msg = await Until(async () =>
        {
            using var ct = ServiceProviderProvider.DBContext;
            return await ct.NotifyEvent.Where(z => z.ObjectId == id && z.EventType == NotifyEventType.PMInsufficientInventory).Select(z => z.Message).FirstOrDefaultAsync()
                ?? await ct.InAppNotification.Where(z => z.ObjectId == id && z.EventType == NotifyEventType.PMInsufficientInventory).Select(z => z.Message).FirstOrDefaultAsync();
        });
        Assert.NotNull(msg);
        Assert.Contains(":  1", msg); // 2 required, 1 in stock
    }
}
