/*
 * Drives the work-order API over HTTP through the shared server fixture. Each test unlocks the
 * server, logs in for a token and creates the records an order needs. It then works through the
 * order with Ok, which fails the test on any unexpected status and hands back the response's data
 * node, or its error node. Ids returned by one call feed the routes and bodies of the next, so the
 * calls within a test must keep their order. Most record names carry a fresh Guid so repeated runs
 * against one database don't collide.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Work orders, their items and the items' descendants, states and rescheduling, over HTTP behind the gate.
[Collection("server")]
public class WorkOrderTests
{
    readonly ServerFixture s;
    public WorkOrderTests(ServerFixture s) => this.s = s;

    /// <summary>
    /// Sends one request and asserts the status equals want, which is Created unless given; a
    /// failure shows method, route, numeric status and body text. An empty body returns null.
    /// Otherwise the data node is returned, falling back to the error node so refusal tests can
    /// search the error for a code.
    /// </summary>
    async Task<JToken> Ok(HttpMethod m, string route, object body, string token, HttpStatusCode want = HttpStatusCode.Created)
    {
        var r = await s.Send(m, route, J(body), token);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == want, $"{m} {route}: {(int)r.StatusCode} {text}");
        return text.Length == 0 ? null : JObject.Parse(text)["data"] ?? JObject.Parse(text)["error"];
    }

    /// <summary>
    /// Turns a JToken body into a System.Text.Json element by way of its JSON text, so a record
    /// read back and edited as a JObject is sent in the same form as an anonymous object; anything
    /// else, null included, passes through unchanged.
    /// </summary>
    static object J(object o) => o is JToken j ? System.Text.Json.JsonDocument.Parse(j.ToString()).RootElement : o;

    [Fact]
    public async Task WorkOrderWithItemDescendantsStatusRescheduleTotalsAndDelete()
    {
        s.Unlock();
        var t = await s.Login();
        var P = HttpMethod.Post;
        long customer = (long)(await Ok(P, "customer", new { name = "WO customer " + Guid.NewGuid() }, t))["id"];
        long part = (long)(await Ok(P, "part", new { name = "WO part " + Guid.NewGuid(), cost = 2m, retail = 5m }, t))["id"];
        // Ten units go into warehouse 1, the warehouse the part line below draws from, so the
        // later balance works out to 10 − 3 = 7.
        await Ok(P, "part-inventory", new { partId = part, partWarehouseId = 1, quantity = 10m, description = "stock" }, t);
        // Charge 50 per hour; the labor line's quantity of 2 is what prices at 2 × 50 = 100 below.
        long rate = (long)(await Ok(P, "service-rate", new { name = "WO rate " + Guid.NewGuid(), cost = 10m, charge = 50m, unit = "hour" }, t))["id"];
        // The state posted below is accepted, so the logged-in user can select a status with these
        // role values.
        long status = (long)(await Ok(P, "work-order-status", new { name = "WO status " + Guid.NewGuid(), color = "#ffffff", active = true, selectRoles = 2, removeRoles = 2 }, t))["id"];

        var wo = await Ok(P, "work-order", new { customerId = customer, notes = "fix it" }, t);
        long id = (long)wo["id"];
        Assert.True((long)wo["serial"] > 0);
        long item = (long)(await Ok(P, "work-order/items", new { workOrderId = id, notes = "item 1", sequence = 1 }, t))["id"];
        // Tomorrow at 09:00 UTC, built from the date part so the time is a whole hour; the labor
        // and scheduled-user spans both start here.
        var start = DateTime.UtcNow.Date.AddDays(1).AddHours(9);
        await Ok(P, "work-order/items/labors", new { workOrderItemId = item, userId = 1, serviceRateId = rate, serviceRateQuantity = 2m, noChargeQuantity = 0m, serviceStartDate = start, serviceStopDate = start.AddHours(2) }, t);
        // Three units at list price 5 give the 15 checked below and take 3 from the stock of 10.
        await Ok(P, "work-order/items/parts", new { workOrderItemId = item, partId = part, partWarehouseId = 1, quantity = 3m, cost = 2m, listPrice = 5m }, t);
        await Ok(P, "work-order/items/travels", new { workOrderItemId = item, userId = 1, travelRateQuantity = 1m, noChargeQuantity = 0m, distance = 10m, travelDetails = "drive" }, t);
        await Ok(P, "work-order/items/expenses", new { workOrderItemId = item, name = "parking", totalCost = 12m, chargeAmount = 12m, chargeToCustomer = true }, t);
        await Ok(P, "work-order/items/tasks", new { workOrderItemId = item, sequence = 1, task = "check" }, t);
        long su = (long)(await Ok(P, "work-order/items/scheduled-users", new { workOrderItemId = item, userId = 1, estimatedQuantity = 2m, startDate = start, stopDate = start.AddHours(2) }, t))["id"];
        await Ok(P, "work-order/states", new { workOrderId = id, workOrderStatusId = status, userId = 1 }, t);

        // reschedule the scheduled user
        await Ok(P, "schedule/adjust", new { type = 41, id = su, userId = 1, start = start.AddDays(1), end = start.AddDays(1).AddHours(3) }, t, HttpStatusCode.NoContent);

        // The full order comes back with its items nested, each carrying scheduledUsers, labors
        // and parts arrays; index 0 is the only item posted.
        var full = await Ok(HttpMethod.Get, "work-order/" + id, null, t, HttpStatusCode.OK);
        var it = full["items"][0];
        Assert.Equal(status, (long)full["lastStatusId"]);
        // The start reads one day later than posted, so the adjust call moved the scheduled user.
        Assert.Equal(start.AddDays(1), (DateTime)it["scheduledUsers"][0]["startDate"]);
        Assert.Equal(1, (long)it["scheduledUsers"][0]["userId"]);
        Assert.Equal(100m, (decimal)it["labors"][0]["lineTotalViz"]); // 2 h at 50
        Assert.Equal(15m, (decimal)it["parts"][0]["lineTotalViz"]); // 3 at 5
        var stock = await Ok(HttpMethod.Get, "part/latest-inventory/" + part, null, t, HttpStatusCode.OK);
        Assert.Equal(7m, (decimal)stock[0]["balance"]); // 10 in stock, 3 used

        // header update: a stale concurrency token conflicts, the current one saves
        full["items"] = new JArray(); full["states"] = new JArray(); full["notes"] = "fixed";
        // The clone is taken after the edits, so the two bodies differ only in the concurrency
        // token, raised by one so it no longer matches the stored value. Items and states were
        // emptied so each PUT carries just the header.
        var stale = (JObject)full.DeepClone(); stale["concurrency"] = (uint)full["concurrency"] + 1;
        await Ok(HttpMethod.Put, "work-order", stale, t, HttpStatusCode.Conflict);
        // The OK response returns the saved header, so its notes show the edit took.
        Assert.Equal("fixed", (string)(await Ok(HttpMethod.Put, "work-order", full, t, HttpStatusCode.OK))["notes"]);

        await Ok(HttpMethod.Delete, "work-order/" + id, null, t, HttpStatusCode.NoContent);
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, "work-order/" + id, null, t)).StatusCode);
    }

    [Fact]
    public async Task WorkOrderMadeFromAServiceRequestDeletesAndThenTheRequestToo()
    {
        s.Unlock();
        var t = await s.Login();
        long customer = (long)(await Ok(HttpMethod.Post, "customer", new { name = "CSR customer " + Guid.NewGuid() }, t))["id"];
        // A service request for the same customer; its id goes onto the work-order item as
        // fromCSRId.
        long csr = (long)(await Ok(HttpMethod.Post, "csr", new { name = "Req", customerId = customer, requestedByUserId = 1, dateRequested = DateTime.UtcNow }, t))["id"];
        long id = (long)(await Ok(HttpMethod.Post, "work-order", new { customerId = customer }, t))["id"];
        await Ok(HttpMethod.Post, "work-order/items", new { workOrderId = id, notes = "from request", sequence = 1, fromCSRId = csr }, t);
        // The order, whose item points at the request, is deleted first; only then is the request
        // deleted, and both must answer 204.
        await Ok(HttpMethod.Delete, "work-order/" + id, null, t, HttpStatusCode.NoContent);
        await Ok(HttpMethod.Delete, "csr/" + csr, null, t, HttpStatusCode.NoContent);
    }

    [Fact]
    public async Task LoanMovedToAnotherUnitFreesTheFirstAndHoldsTheSecond()
    {
        s.Unlock();
        var t = await s.Login();
        var P = HttpMethod.Post;
        var u = Guid.NewGuid().ToString("N")[..8];
        long a = (long)(await Ok(P, "loan-unit", new { name = "Loan A " + u, active = true, rateDay = 30m }, t))["id"];
        long b = (long)(await Ok(P, "loan-unit", new { name = "Loan B " + u, active = true, rateDay = 30m }, t))["id"];
        long customer = (long)(await Ok(P, "customer", new { name = "Loan customer " + u }, t))["id"];
        long id = (long)(await Ok(P, "work-order", new { customerId = customer }, t))["id"];
        long item = (long)(await Ok(P, "work-order/items", new { workOrderId = id, notes = "loan", sequence = 1 }, t))["id"];
        // The loan line puts unit A on the item; A then reports this line's id in
        // workOrderItemLoanId.
        long loan = (long)(await Ok(P, "work-order/items/loans", new { workOrderItemId = item, loanUnitId = a, quantity = 1m, rate = 3 }, t))["id"];
        // Cast to long? so a missing or null link reads as null, which the checks after the move
        // rely on.
        Assert.Equal(loan, (long?)(await Ok(HttpMethod.Get, $"loan-unit/{a}", null, t, HttpStatusCode.OK))["workOrderItemLoanId"]);
        // The line is read back so the PUT carries every stored field with only the unit changed.
        var line = await Ok(HttpMethod.Get, $"work-order/items/loans/{loan}", null, t, HttpStatusCode.OK);
        line["loanUnitId"] = b;
        await Ok(HttpMethod.Put, "work-order/items/loans", line, t, HttpStatusCode.OK);
        // After the move A's link reads null and B's names the same loan line, so one PUT released
        // the old unit and held the new one.
        Assert.Null((long?)(await Ok(HttpMethod.Get, $"loan-unit/{a}", null, t, HttpStatusCode.OK))["workOrderItemLoanId"]);
        Assert.Equal(loan, (long?)(await Ok(HttpMethod.Get, $"loan-unit/{b}", null, t, HttpStatusCode.OK))["workOrderItemLoanId"]);
    }

    // the bodies the migration plug-in (004) posts, then its "Closed (v7)" status: locked and completed
    [Fact]
    public async Task MigratedShapesThenLockedCompletedStatusAndStatusRoles()
    {
        s.Unlock();
        var t = await s.Login();
        var P = HttpMethod.Post;
        var u = Guid.NewGuid().ToString();
        long customer = (long)(await Ok(P, "customer", new { name = "Mig " + u }, t))["id"];
        long model = (long)(await Ok(P, "unit-model", new { name = "Model " + u, active = true, tags = new string[0] }, t))["id"];
        long unit = (long)(await Ok(P, "unit", new { serial = "S" + u, customerId = customer, active = true, unitModelId = model }, t))["id"];
        long part = (long)(await Ok(P, "part", new { name = "Mig part " + u }, t))["id"];
        long itemStatus = (long)(await Ok(P, "work-order-item-status", new { name = "Mig " + u, active = true, color = "#00ff00", tags = new[] { "v7-import" } }, t))["id"];
        long priority = (long)(await Ok(P, "work-order-item-priority", new { name = "Mig " + u, active = true, color = "#ff0000" }, t))["id"];
        // Locked and completed: applying it below makes the order read as locked and gives it a
        // completion duration.
        long closed = (long)(await Ok(P, "work-order-status", new { name = "Closed " + u, active = true, locked = true, completed = true, selectRoles = 1290, removeRoles = 10, color = "#000000" }, t))["id"];
        long custOnly = (long)(await Ok(P, "work-order-status", new { name = "Cust " + u, active = true, selectRoles = 4096, removeRoles = 4096, color = "#000000" }, t))["id"];
        // Serial in 900000 to 999998, since Next(99999) gives 0 to 99998; the order is posted with
        // this serial and later looked up by it.
        long serial = 900000 + Random.Shared.Next(99999);
        // Shaped like the migrated bodies: an explicit serial, past created and service dates
        // given as strings, an invoice number and tags.
        long id = (long)(await Ok(P, "work-order", new { serial, notes = "v7", customerId = customer, onsite = true, createdDate = "2020-01-02T03:04:05Z", serviceDate = "2020-01-03T00:00:00Z", invoiceNumber = "I1", tags = new[] { "v7-import" } }, t))["id"];
        long item = (long)(await Ok(P, "work-order/items", new { workOrderId = id, sequence = 1, notes = "i", techNotes = "tn", requestDate = "2020-01-02T00:00:00Z", warrantyService = true, workOrderItemStatusId = itemStatus, workOrderItemPriorityId = priority, tags = new[] { "type" } }, t))["id"];
        await Ok(P, "work-order/items/units", new { workOrderItemId = item, unitId = unit }, t);
        await Ok(P, "work-order/items/units", new { workOrderItemId = item, unitId = unit }, t);
        // Scheduled user and labor lines with null dates and null rate ids must still be created
        // with 201.
        await Ok(P, "work-order/items/scheduled-users", new { workOrderItemId = item, userId = 1, estimatedQuantity = 1m, startDate = (string)null, stopDate = (string)null, serviceRateId = (long?)null }, t);
        await Ok(P, "work-order/items/labors", new { workOrderItemId = item, userId = 1, serviceStartDate = (string)null, serviceStopDate = (string)null, serviceRateId = (long?)null, serviceDetails = "d", serviceRateQuantity = 1m, noChargeQuantity = 0m, taxCodeSaleId = (long?)null }, t);
        await Ok(P, "work-order/items/part-requests", new { workOrderItemId = item, partId = part, partWarehouseId = 1, quantity = 2m, received = 0m, requestDate = "2020-01-02T00:00:00Z", requestedByUserId = 1 }, t);
        Assert.Equal(id, (long)await Ok(HttpMethod.Get, "work-order/id-from-number/" + serial, null, t, HttpStatusCode.OK));

        // a status that doesn't exist, or whose select roles the user lacks, is refused
        await Ok(P, "work-order/states", new { workOrderId = id, workOrderStatusId = 999999999, userId = 1 }, t, HttpStatusCode.BadRequest);
        Assert.Contains("2004", (await Ok(P, "work-order/states", new { workOrderId = id, workOrderStatusId = custOnly, userId = 1 }, t, HttpStatusCode.BadRequest)).ToString());
        await Ok(P, "work-order/states", new { workOrderId = id, workOrderStatusId = closed, userId = 1 }, t);
        var wo = await Ok(HttpMethod.Get, "work-order/" + id, null, t, HttpStatusCode.OK);
        Assert.True((bool)wo["lastStateLockedViz"]);
        // Any value other than all zeros shows a completion duration was worked out once the
        // completed status was applied.
        Assert.NotEqual("00:00:00", (string)wo["durationToCompleted"]);
        Assert.Equal("I1", (string)wo["invoiceNumber"]);
        Assert.Single(wo["items"][0]["partRequests"]);
        // the same unit twice: each line names its model
        Assert.Equal(new[] { "Model " + u, "Model " + u }, wo["items"][0]["units"].Select(x => (string)x["unitModelNameViz"]));
        // locked: existing lines, the header and the order can't be changed or deleted
        var labor = wo["items"][0]["labors"][0];
        // The labor line is taken from the read-back, changed in place and PUT whole, so only the
        // quantity differs from what is stored.
        labor["serviceRateQuantity"] = 5m;
        Assert.Contains("2209", (await Ok(HttpMethod.Put, "work-order/items/labors", labor, t, HttpStatusCode.BadRequest)).ToString());
        wo["items"] = new JArray(); wo["states"] = new JArray(); wo["notes"] = "changed";
        Assert.Contains("2209", (await Ok(HttpMethod.Put, "work-order", wo, t, HttpStatusCode.BadRequest)).ToString());
        Assert.Contains("2209", (await Ok(HttpMethod.Delete, "work-order/" + id, null, t, HttpStatusCode.BadRequest)).ToString());
        // Sets the work-order seed, addressed by the WorkOrder type's numeric value in the route,
        // to one past the explicit serial posted above; a 200 is required.
        await Ok(HttpMethod.Put, $"global-biz-setting/seeds/{(int)AyaNova.Biz.AyaType.WorkOrder}/{serial + 1}", null, t, HttpStatusCode.OK);
    }
}
