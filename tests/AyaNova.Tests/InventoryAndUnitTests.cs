/*
 * Exercises the part, warehouse, inventory, assembly, purchase-order, unit, meter-reading and
 * loan-unit endpoints against the real server. Call sends any method with the current token and
 * returns the status with the parsed body. Ok asserts a status below 300 and hands back the data
 * member, and Create returns the new id. Balance and Adjust read and change stock for one part in
 * one warehouse, and later assertions rely on the running total of earlier adjustments and
 * receipts. Tests that act as a portal user save the staff token in a local and restore t before
 * any staff-only calls.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Parts, warehouses, assemblies, inventory and purchase orders; units, unit models, meter readings and loan units,
// driven over HTTP against the real server (behind the licence gate, lifted by each test).
[Collection("server")]
public class InventoryAndUnitTests
{
    readonly ServerFixture s;
    /// <summary>
    /// The bearer token, null until Start's first login. Portal tests swap it out for a while.
    /// </summary>
    string t;
    readonly string u = Guid.NewGuid().ToString("N")[..6];
    public InventoryAndUnitTests(ServerFixture s) => this.s = s;

    /// <summary>
    /// Returns the status and the body without asserting, so refusals can be checked.
    /// </summary>
    async Task<(HttpStatusCode code, JToken body)> Call(string method, string route, object body = null)
    {
        // Objects read back and edited as JTokens are rebuilt as System.Text.Json elements from
        // their JSON text before sending.
        if (body is JToken j) body = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(j.ToString());
        var r = await s.Send(new HttpMethod(method), route, body, t);
        var txt = await r.Content.ReadAsStringAsync();
        // An empty response body becomes null instead of a parse error.
        return (r.StatusCode, txt.Length == 0 ? null : JToken.Parse(txt));
    }

    async Task<JToken> Ok(string method, string route, object body = null)
    {
        var (code, b) = await Call(method, route, body);
        // Any status below 300 counts as success.
        Assert.True((int)code < 300, $"{method} {route} -> {code} {b}");
        // Returns null when the body was empty.
        return b?["data"];
    }

    /// <summary>
    /// Expects the data member to carry an id.
    /// </summary>
    async Task<long> Create(string route, object body) => (long)(await Ok("POST", route, body))["id"];

    /// <summary>
    /// The licence gate is lifted on every call, but the ??= logs in only when no token is held
    /// yet.
    /// </summary>
    async Task Start() { s.Unlock(); t ??= await s.Login(); }

    /// <summary>
    /// Picks the one row for the given warehouse from the part's latest per-warehouse balances.
    /// Single throws if that warehouse has no row.
    /// </summary>
    async Task<decimal> Balance(long partId, long whId) =>
        (decimal)((JArray)await Ok("GET", $"part/latest-inventory/{partId}")).Single(x => (long)x["partWarehouseId"] == whId)["balance"];

    /// <summary>
    /// Posts a signed change in quantity. A description is always sent because a request without
    /// one is refused.
    /// </summary>
    Task<long> Adjust(long partId, long whId, decimal q) =>
        Create("part-inventory", new { partId, partWarehouseId = whId, quantity = q, description = "count" });

    [Fact]
    public async Task WarehousePartAndInventoryAdjustments()
    {
        await Start();
        var wh = await Create("part-warehouse", new { name = "WH-" + u, active = true, tags = new string[0] });
        var other = await Create("part-warehouse", new { name = "WH2-" + u, active = true, tags = new string[0] });
        var part = await Create("part", new { name = "P-" + u, description = "widget", unitOfMeasure = "box-" + u, active = true, tags = new string[0] });

        // The net balance is 10 - 3 = 7 in wh and 1 in other.
        await Adjust(part, wh, 10);
        await Adjust(part, other, 1);
        await Adjust(part, wh, -3);
        Assert.Equal(7m, await Balance(part, wh));
        Assert.Equal(1m, await Balance(part, other));

        // stock levels, cost and the lists that read them
        await Ok("PUT", $"part/stock-levels/{part}", new[] { new { partId = part, partWarehouseId = wh, minimumQuantity = 4 } });
        // The minimum quantity set for wh reads back as 4.
        Assert.Equal(4m, (decimal)(await Ok("GET", $"part/stock-levels/{part}"))[0]["minimumQuantity"]);
        // The cost is sent as a bare JSON number body.
        await Ok("PUT", $"part/part-cost/{part}", 3.25m);
        // The accounting list shows the new cost for this part.
        Assert.Equal(3.25m, (decimal)((JArray)await Ok("GET", "part/accounting-list")).Single(x => (long)x["id"] == part)["cost"]);
        // The unit of measure typed on the part now appears in the list of prior units.
        Assert.Contains("box-" + u, ((JArray)await Ok("GET", "part/prior-unit-of-measure-list")).Values<string>());

        // a warehouse or part with inventory can't be deleted; a fresh one can
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("DELETE", $"part-warehouse/{other}")).code);
        // The part itself also has stock, so deleting it is refused too.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("DELETE", $"part/{part}")).code);
        // A warehouse that never held stock can be deleted.
        await Ok("DELETE", $"part-warehouse/{await Create("part-warehouse", new { name = "WH3-" + u, active = true, tags = new string[0] })}");
    }

    [Fact]
    public async Task InventoryRulesRefuseBadAdjustments()
    {
        await Start();
        var part = await Create("part", new { name = "PR-" + u, active = true, tags = new string[0] });
        // Warehouse 1 is used as a warehouse that already exists. The part starts with 5 there.
        await Adjust(part, 1, 5);

        // taking more than the balance leaves it unchanged
        var (code, b) = await Call("POST", "part-inventory", new { partId = part, partWarehouseId = 1, quantity = -6, description = "too many" });
        // Taking 6 from a balance of 5 is refused.
        Assert.Equal(HttpStatusCode.BadRequest, code);
        Assert.Equal("2021", (string)b["error"]["details"][0]["error"]); // INSUFFICIENT_INVENTORY
        // The refused take left the balance at 5.
        Assert.Equal(5m, await Balance(part, 1));

        // A zero quantity is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "part-inventory", new { partId = part, partWarehouseId = 1, quantity = 0, description = "zero" })).code);
        // A warehouse id that does not exist is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "part-inventory", new { partId = part, partWarehouseId = 999999, quantity = 1, description = "no such warehouse" })).code);
        // A request with no description is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "part-inventory", new { partId = part, partWarehouseId = 1, quantity = 1 })).code);
        // a part's name is its unique part number
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "part", new { name = "PR-" + u, active = true, tags = new string[0] })).code);
    }

    [Fact]
    public async Task BuildAnAssembly()
    {
        await Start();
        var p1 = await Create("part", new { name = "A1-" + u, active = true, tags = new string[0] });
        var p2 = await Create("part", new { name = "A2-" + u, active = true, tags = new string[0] });
        // The assembly starts with one item: two of p1.
        var id = await Create("part-assembly", new { name = "ASM-" + u, active = true, tags = new string[0], items = new[] { new { partId = p1, quantity = 2 } } });
        var a = await Ok("GET", $"part-assembly/{id}");
        // The part name is trimmed before comparing.
        Assert.Equal("A1-" + u, ((string)a["items"][0]["partNameViz"]).Trim());
        ((JArray)a["items"]).Add(JObject.FromObject(new { partId = p2, quantity = 1, partAssemblyId = id }));
        // The edited object, now holding a second item for p2, is sent back whole.
        await Ok("PUT", "part-assembly", a);
        // Both items are kept after the update.
        Assert.Equal(2, ((JArray)(await Ok("GET", $"part-assembly/{id}"))["items"]).Count);
        await Ok("DELETE", $"part-assembly/{id}");
    }

    [Fact]
    public async Task PurchaseOrderReceivesIntoInventory()
    {
        await Start();
        var vendor = await Create("vendor", new { name = "V-" + u, active = true, tags = new string[0] });
        // The vendor is set as the part's wholesaler, which puts the part in that vendor's restock
        // list.
        var part = await Create("part", new { name = "PO-" + u, wholeSalerId = vendor, active = true, tags = new string[0] });
        await Ok("PUT", $"part/stock-levels/{part}", new[] { new { partId = part, partWarehouseId = 1, minimumQuantity = 10 } });
        await Adjust(part, 1, 1);
        var restock = ((JArray)await Ok("GET", $"purchase-order/restock-by-vendor/{vendor}")).Single(x => (long)x["partId"] == part);
        // A minimum of 10 with a balance of 1 needs 9.
        Assert.Equal(9m, (decimal)restock["requiredQuantity"]);
        // The restock data list also names the part.
        Assert.Contains("PO-" + u, (await Ok("POST", "data-list", new { dataListKey = "PartRestockDataList", limit = 500, offset = 0 })).ToString());

        // partial receipt on create: the balance rises by what was received and the serials join the part
        var po = await Create("purchase-order", new { vendorId = vendor, status = 1, tags = new string[0],
            items = new[] { new { partId = part, partWarehouseId = 1, quantityOrdered = 9, quantityReceived = 2, serials = $"S1-{u},S2-{u}" } } });
        // The balance was 1, plus 2 received, which gives 3.
        Assert.Equal(3m, await Balance(part, 1));
        // Both serials received on the order are now listed for the part.
        Assert.Equal(new[] { $"S1-{u}", $"S2-{u}" }, ((JArray)await Ok("GET", $"part/serials/{part}")).Values<string>());

        // receive the rest
        var o = await Ok("GET", $"purchase-order/{po}");
        o["items"][0]["quantityReceived"] = 9;
        await Ok("PUT", "purchase-order", o);
        // The received quantity goes from 2 to 9, so the balance rises by 7, to 10.
        Assert.Equal(10m, await Balance(part, 1));

        // over-receipt and negative receipt are refused, so is a stale copy
        o = await Ok("GET", $"purchase-order/{po}");
        // 10 is more than the 9 ordered, and -1 is negative, so both updates are refused.
        foreach (var q in new[] { 10, -1 })
        {
            o["items"][0]["quantityReceived"] = q;
            Assert.Equal(HttpStatusCode.BadRequest, (await Call("PUT", "purchase-order", o)).code);
        }
        // 8 is a valid quantity. Only the bumped concurrency value makes this update fail, with
        // 409.
        o["items"][0]["quantityReceived"] = 8;
        o["concurrency"] = (uint)o["concurrency"] + 1;
        Assert.Equal(HttpStatusCode.Conflict, (await Call("PUT", "purchase-order", o)).code);
        // None of the refused updates touched the stock.
        Assert.Equal(10m, await Balance(part, 1));

        // deleting the order takes its receipt back out, unless the stock is already used
        await Adjust(part, 1, -5);
        // After taking 5 the balance is 5. Deleting the order would remove its 9 received, so the
        // delete is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("DELETE", $"purchase-order/{po}")).code);
        await Adjust(part, 1, 5);
        await Ok("DELETE", $"purchase-order/{po}");
        // With the balance back at 10, the delete removes the 9 received, leaving 1.
        Assert.Equal(1m, await Balance(part, 1));
        // The serials the order added are removed along with it.
        Assert.Empty((JArray)await Ok("GET", $"part/serials/{part}"));

        // a work order's part request is listed for the vendor until a purchase order receives it
        var wo = await Create("work-order", new { customerId = await Create("customer", new { name = "POC-" + u, active = true, tags = new string[0] }) });
        var item = await Create("work-order/items", new { workOrderId = wo, sequence = 1, notes = "fix" });
        // A part request for 2 on a work order item puts the part on the vendor's request list.
        var req = await Create("work-order/items/part-requests", new { workOrderItemId = item, partId = part, partWarehouseId = 1, quantity = 2 });
        Assert.Contains((JArray)await Ok("GET", $"purchase-order/requests-by-vendor/{vendor}"), x => (long)x["requestId"] == req);
        // The linked request field ties this order's fully received item to the request.
        await Create("purchase-order", new { vendorId = vendor, status = 1, tags = new string[0],
            items = new[] { new { partId = part, partWarehouseId = 1, quantityOrdered = 2, quantityReceived = 2, workOrderItemPartRequestId = req } } });
        // Once received, the request no longer appears for the vendor.
        Assert.DoesNotContain((JArray)await Ok("GET", $"purchase-order/requests-by-vendor/{vendor}"), x => (long)x["requestId"] == req);
        // The balance was 1, plus 2 received on the new order, which gives 3.
        Assert.Equal(3m, await Balance(part, 1));
    }

    [Fact]
    public async Task UnitModelUnitAndMeterReadings()
    {
        await Start();
        var cust = await Create("customer", new { name = "C-" + u, active = true, tags = new string[0] });
        var model = await Create("unit-model", new { name = "UM-" + u, warrantyLength = 12, warrantyTerms = "parts", active = true, tags = new string[0] });
        // Purchased on 31 January 2026 with a 12-month warranty from the model, so it expires on
        // 31 January 2027.
        var unit = await Create("unit", new { serial = "U-" + u, customerId = cust, unitModelId = model, purchasedDate = new DateTime(2026, 1, 31), metered = true, active = true, tags = new[] { "t" + u } });
        // same serial and model twice is refused
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "unit", new { serial = "U-" + u, customerId = cust, unitModelId = model, active = true, tags = new string[0] })).code);

        var w = await Ok("GET", $"unit/service-warranty-info/{unit}");
        Assert.Equal(new DateTime(2027, 1, 31), (DateTime)w["warrantyExpiryDate"]);
        Assert.Equal("parts", (string)w["warrantyTerms"]);
        Assert.True((bool)(await Ok("GET", $"unit/work-order-info/{unit}"))["metered"]);
        // The address record is named after the unit's serial.
        Assert.Equal("U-" + u, (string)(await Ok("GET", $"unit/address/{unit}"))["address"]["name"]);
        // Units tagged t{u} for this customer are listed, and the first one is this unit.
        Assert.Equal(unit, (long)(await Ok("POST", "unit/bulk-add-selection-list", new { tags = new[] { "t" + u }, restrictToCustomerId = cust }))[0]["unitId"]);
        // a model in use can't be deleted
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("DELETE", $"unit-model/{model}")).code);

        var reading = await Create("unit/meter-reading", new { unitId = unit, meter = 1200, meterDate = DateTime.UtcNow, notes = "first" });
        // The reading reads back with its meter value of 1200.
        Assert.Equal(1200, (long)(await Ok("GET", $"unit/meter-reading/{reading}"))["meter"]);
        // A negative meter value is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "unit/meter-reading", new { unitId = unit, meter = -1, meterDate = DateTime.UtcNow })).code);
        // A reading for a unit that does not exist is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "unit/meter-reading", new { unitId = 999999, meter = 1, meterDate = DateTime.UtcNow })).code);
    }

    [Fact]
    public async Task CustomerAddsAUnitFromThePortal()
    {
        await Start();
        var cust = await Create("customer", new { name = "CP-" + u, active = true, tags = new string[0] });
        // a customer-type user (outside the licensed user count) with no staff role
        await Create("user", new { name = "CU-" + u, login = "cu" + u, password = "pw" + u, active = true, allowLogin = true, userType = 3, customerId = cust, roles = 0, tags = new string[0] });
        // Keeps the staff token so the test can change global settings between portal calls.
        var staff = t;
        t = await s.Login("cu" + u, "pw" + u);
        // A user with no role cannot post inventory.
        Assert.Equal(HttpStatusCode.Forbidden, (await Call("POST", "part-inventory", new { partId = 1, partWarehouseId = 1, quantity = 1, description = "x" })).code);

        // The same unit body is used for both the refused and the accepted attempt.
        var unit = new { serial = "CU-" + u, customerId = cust, description = "mine" };
        t = staff;
        var gs = await Ok("GET", "global-biz-setting");
        gs["customerAllowCreateUnit"] = false;
        // The whole settings object goes back with only customerAllowCreateUnit changed.
        await Ok("PUT", "global-biz-setting", gs);
        t = await s.Login("cu" + u, "pw" + u);
        // With creation turned off, the customer's post is forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, (await Call("POST", "unit/customerunit", unit)).code);

        t = staff;
        gs = await Ok("GET", "global-biz-setting");
        gs["customerAllowCreateUnit"] = true;
        await Ok("PUT", "global-biz-setting", gs);
        t = await s.Login("cu" + u, "pw" + u);
        // This endpoint returns the new id itself as data, not an object holding it.
        var id = (long)await Ok("POST", "unit/customerunit", unit);
        t = staff;
        var made = await Ok("GET", $"unit/{id}");
        Assert.Equal(cust, (long)made["customerId"]);
        // The server links the unit to the customer and writes its own note.
        Assert.Equal("This unit was added by a Customer", (string)made["notes"]);
    }

    [Fact]
    public async Task CreateAndPriceALoanUnit()
    {
        await Start();
        var id = await Create("loan-unit", new { name = "L-" + u, serial = "LS-" + u, rateDay = 20, rateWeek = 100, active = true, tags = new string[0] });
        var l = await Ok("GET", $"loan-unit/{id}");
        Assert.Equal(20m, (decimal)l["rateDay"]);
        // The read-back object is edited and sent back whole.
        l["rateDay"] = 25;
        l["rateDayCost"] = 5;
        await Ok("PUT", "loan-unit", l);
        l = await Ok("GET", $"loan-unit/{id}");
        // Both the new day rate and its cost are stored.
        Assert.Equal((25m, 5m), ((decimal)l["rateDay"], (decimal)l["rateDayCost"]));
        // A loan unit with neither a name nor a serial is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await Call("POST", "loan-unit", new { active = true, tags = new string[0] })).code);
        await Ok("DELETE", $"loan-unit/{id}");
        // After the delete, reading the unit gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Call("GET", $"loan-unit/{id}")).code);
    }
}
