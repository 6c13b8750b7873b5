using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

[Collection("server")]
public class S6ExploreTests
{
    readonly ServerFixture s;
    public S6ExploreTests(ServerFixture s) => this.s = s;
    string t;
    async Task<JToken> Go(string m, string route, object body = null)
    {
        var r = await s.Send(new HttpMethod(m), route, body, t);
        var txt = await r.Content.ReadAsStringAsync();
        File.AppendAllText("/tmp/s6/explore.log", $"{m} {route} -> {(int)r.StatusCode} {(txt.Length > 700 ? txt[..700] : txt)}\n");
        try { return JToken.Parse(txt)["data"]; } catch { return null; }
    }
    static object J(JToken j) => System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(j.ToString());
    [Fact]
    public async Task Explore2()
    {
        File.WriteAllText("/tmp/s6/explore.log", "");
        s.Unlock(); t = await s.Login();
        var wh = await Go("POST", "part-warehouse", new { name = "WH-B", active = true, tags = new string[0] });
        long whId = (long)wh["id"];
        var p = await Go("POST", "part", new { name = "P-200", active = true, tags = new string[0] });
        long pId = (long)p["id"];
        var v = await Go("POST", "vendor", new { name = "Vendor B", active = true, tags = new string[0] });
        long vId = (long)v["id"];
        var po = await Go("POST", "purchase-order", new { vendorId = vId, status = 1, tags = new string[0], items = new[] { new { partId = pId, partWarehouseId = whId, quantityOrdered = 5, quantityReceived = 2, serials = "A1,A2" } } });
        await Go("GET", $"part/latest-inventory/{pId}");
        var po2 = await Go("GET", $"purchase-order/{(long)po["id"]}");
        po2["items"][0]["quantityReceived"] = 5;
        var put = await Go("PUT", "purchase-order", J(po2));
        await Go("GET", $"part/latest-inventory/{pId}");
        po2 = await Go("GET", $"purchase-order/{(long)po["id"]}");
        po2["items"][0]["quantityReceived"] = 6;
        await Go("PUT", "purchase-order", J(po2));
        po2["items"][0]["quantityReceived"] = -1;
        await Go("PUT", "purchase-order", J(po2));
        po2["concurrency"] = 1;
        po2["items"][0]["quantityReceived"] = 1;
        await Go("PUT", "purchase-order", J(po2));
        await Go("GET", $"part/serials/{pId}");
        await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = whId, quantity = -4, description = "use" });
        await Go("DELETE", $"purchase-order/{(long)po["id"]}");
        await Go("GET", $"part/latest-inventory/{pId}");
        await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = whId, quantity = 0, description = "zero" });
        await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = 999, quantity = 1, description = "nowh" });
        await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = whId, quantity = 1 });
        var inv = await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = whId, quantity = 3, description = "x" });
        await Go("GET", $"part-inventory/{(long)inv["id"]}");
        await Go("DELETE", $"part/{pId}");
        var p3 = await Go("POST", "part", new { name = "P-300", active = true, tags = new string[0] });
        await Go("DELETE", $"part/{(long)p3["id"]}");
        await Go("POST", "part", new { name = "P-200", active = true, tags = new string[0] });
        // customer portal
        var c = await Go("POST", "customer", new { name = "Cust B", active = true, tags = new string[0] });
        long cId = (long)c["id"];
        await Go("POST", "user", new { name = "Cust User", login = "custb", password = "pw123456", active = true, allowLogin = true, userType = 3, customerId = cId, roles = 0, tags = new string[0] });
        var gs = await Go("GET", "global-biz-setting");
        gs["customerAllowCreateUnit"] = true;
        await Go("PUT", "global-biz-setting", J(gs));
        var ct = await s.Login("custb", "pw123456");
        var save = t; t = ct;
        await Go("POST", "unit/customerunit", new { serial = "CU-1", customerId = cId, description = "mine" });
        t = save;
        var um = await Go("POST", "unit-model", new { name = "UM-B", active = true, tags = new string[0] });
        um["name"] = "UM-B2";
        await Go("PUT", "unit-model", J(um));
        var u = await Go("POST", "unit", new { serial = "U-B", customerId = cId, unitModelId = (long)um["id"], active = true, metered = true, tags = new string[]{"blue"} });
        long uId = (long)u["id"];
        await Go("POST", "unit/bulk-add-selection-list", new { tags = new[]{"blue"}, restrictToCustomerId = cId });
        await Go("POST", "unit/meter-reading", new { unitId = uId, meter = -5, meterDate = DateTime.UtcNow });
        await Go("POST", "unit/meter-reading", new { unitId = 9999, meter = 5, meterDate = DateTime.UtcNow });
        await Go("POST", "unit/meter-reading", new { unitId = uId, meter = 500, meterDate = DateTime.UtcNow, notes = "n" });
        await Go("GET", $"unit/{uId}");
        await Go("DELETE", $"unit-model/{(long)um["id"]}");
        await Go("POST", "unit", new { serial = "U-B", customerId = cId, unitModelId = (long)um["id"], active = true, tags = new string[0] });
        var lu = await Go("POST", "loan-unit", new { name = "Loaner B", active = true, tags = new string[0] });
        lu["rateDay"] = 25;
        await Go("PUT", "loan-unit", J(lu));
        await Go("GET", $"loan-unit/{(long)lu["id"]}");
        await Go("DELETE", $"loan-unit/{(long)lu["id"]}");
        await Go("POST", "data-list", new { dataListKey = "PartInventoryDataList", limit = 5, offset = 0 });
        await Go("POST", "data-list", new { dataListKey = "PurchaseOrderDataList", limit = 5, offset = 0 });
        await Go("POST", "data-list", new { dataListKey = "UnitMeterReadingDataList", limit = 5, offset = 0 });
        await Go("POST", "data-list", new { dataListKey = "PartRestockDataList", limit = 5, offset = 0 });
    }
    [Fact]
    public async Task Explore1()
    {
        File.WriteAllText("/tmp/s6/explore.log", "");
        s.Unlock(); t = await s.Login();
        var wh = await Go("POST", "part-warehouse", new { name = "WH-A", active = true, tags = new string[0] });
        long whId = (long)wh["id"];
        await Go("GET", $"part-warehouse/{whId}");
        await Go("PUT", "part-warehouse", new { id = whId, concurrency = (uint)wh["concurrency"], name = "WH-A2", active = true, tags = new string[0] });
        var p = await Go("POST", "part", new { name = "P-100", description = "widget", active = true, cost = 2.5, retail = 5, unitOfMeasure = "each", tags = new string[0] });
        long pId = (long)p["id"];
        await Go("GET", $"part/{pId}");
        await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = whId, quantity = 10, description = "opening" });
        await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = whId, quantity = -3, description = "use" });
        await Go("POST", "part-inventory", new { partId = pId, partWarehouseId = whId, quantity = -30, description = "too much" });
        await Go("GET", $"part/latest-inventory/{pId}");
        await Go("PUT", $"part/stock-levels/{pId}", new[] { new { partWarehouseId = whId, partId = pId, minimumQuantity = 4 } });
        await Go("GET", $"part/stock-levels/{pId}");
        await Go("PUT", $"part/serials/{pId}", new[] { "S1", "S2" });
        await Go("GET", $"part/serials/{pId}");
        await Go("PUT", $"part-cost/{pId}", 3.5);
        await Go("PUT", $"part/part-cost/{pId}", 3.5);
        await Go("GET", "part/prior-unit-of-measure-list");
        await Go("GET", "part/accounting-list");
        var a = await Go("POST", "part-assembly", new { name = "ASM-1", active = true, tags = new string[0], items = new[] { new { partId = pId, quantity = 2 } } });
        if (a != null) await Go("GET", $"part-assembly/{(long)a["id"]}");
        var v = await Go("POST", "vendor", new { name = "Vendor A", active = true, tags = new string[0] });
        long vId = (long)v["id"];
        var po = await Go("POST", "purchase-order", new { vendorId = vId, status = 1, tags = new string[0], items = new[] { new { partId = pId, partWarehouseId = whId, quantityOrdered = 5, quantityReceived = 2, serials = "S3" } } });
        if (po != null)
        {
            await Go("GET", $"part/latest-inventory/{pId}");
            var po2 = await Go("GET", $"purchase-order/{(long)po["id"]}");
            po2["items"][0]["quantityReceived"] = 5;
            await Go("PUT", "purchase-order", po2);
            await Go("GET", $"part/latest-inventory/{pId}");
            po2 = await Go("GET", $"purchase-order/{(long)po["id"]}");
            po2["items"][0]["quantityReceived"] = 6;
            await Go("PUT", "purchase-order", po2);
            await Go("GET", $"part/serials/{pId}");
        }
        await Go("GET", $"purchase-order/restock-by-vendor/{vId}");
        await Go("GET", $"purchase-order/requests-by-vendor/{vId}");
        var c = await Go("POST", "customer", new { name = "Cust A", active = true, tags = new string[0] });
        long cId = (long)c["id"];
        var um = await Go("POST", "unit-model", new { name = "UM-1", active = true, vendorId = vId, warrantyLength = 12, tags = new string[0] });
        var u = await Go("POST", "unit", new { serial = "U-1", customerId = cId, unitModelId = (long)um["id"], active = true, metered = true, tags = new string[0] });
        long uId = (long)u["id"];
        await Go("GET", $"unit/{uId}");
        await Go("GET", $"unit/address/{uId}");
        await Go("POST", "unit/bulk-add-selection-list", new { tags = new string[0], restrictToCustomerId = cId });
        await Go("GET", $"unit/service-warranty-info/{uId}");
        await Go("GET", $"unit/work-order-info/{uId}");
        var mr = await Go("POST", "unit/meter-reading", new { unitId = uId, meter = 100, meterDate = DateTime.UtcNow });
        if (mr != null) await Go("GET", $"unit/meter-reading/{(long)mr["id"]}");
        await Go("POST", "unit-meter-reading", new { unitId = uId, meter = 150, meterDate = DateTime.UtcNow });
        await Go("GET", $"unit/{uId}");
        await Go("POST", "unit/customerunit", new { serial = "U-2", customerId = cId, tags = new string[0] });
        var lu = await Go("POST", "loan-unit", new { name = "Loaner 1", serial = "L1", active = true, rateDay = 20, rateWeek = 100, tags = new string[0] });
        if (lu != null) await Go("GET", $"loan-unit/{(long)lu["id"]}");
        await Go("DELETE", $"part-warehouse/{whId}");
    }
}
