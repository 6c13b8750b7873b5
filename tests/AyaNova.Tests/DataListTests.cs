/*
 * Exercises the server's data lists, saved filters, column views, pick lists, KPIs and the
 * dashboard layout over HTTP, and separately runs the SQL filter builder against PostgreSQL. Each
 * HTTP test calls Start to lift the licence gate and log in, keeps the bearer token in t, and
 * sends every request through Ok (which asserts success) or Code (which only reports the status).
 * The value u tags every created name, so a filter matches only the rows its own test made, even
 * though the server and database are shared. Match takes the other path: it builds a filter object
 * in memory, turns it into a WHERE clause plus parameters with DataListSqlFilterCriteriaBuilder,
 * and runs that clause over an inline three-row table through the application's own database
 * context.
 */
using System.Net;
using AyaNova.Biz;
using AyaNova.DataList;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Data lists with saved filters and column views, pick lists, KPIs and the dashboard, over HTTP behind
// the licence gate; the filter builder's rules against PostgreSQL.
[Collection("server")]
public class DataListTests
{
    /// <summary>
    /// Shared server fixture that sends requests, logs in and lifts the licence gate for the whole
    /// "server" collection.
    /// </summary>
    readonly ServerFixture s;
    public DataListTests(ServerFixture s) => this.s = s;
    /// <summary>
    /// Bearer token for the current caller. Tests that act as a portal user overwrite it and then
    /// put back the staff token they saved.
    /// </summary>
    string t;
    /// <summary>
    /// The first eight hex characters of a fresh GUID. xUnit builds a new instance for each test,
    /// so each test gets its own prefix for names, tags and layout ids.
    /// </summary>
    readonly string u = Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Unlock runs before Login, and the token from the no-argument login becomes t, which every
    /// later call uses.
    /// </summary>
    async Task Start() { s.Unlock(); t = await s.Login(); }

    async Task<JToken> Ok(HttpMethod m, string route, object body = null)
    {
        // Sends with whatever token t holds at the moment of the call.
        var r = await s.Send(m, route, body, t);
        var txt = await r.Content.ReadAsStringAsync();
        // The failure text carries the method, the route, the numeric status and the raw body, so
        // a refused call shows the server's reason. An empty body comes back as null.
        Assert.True(r.IsSuccessStatusCode, $"{m} {route}: {(int)r.StatusCode} {txt}");
        // {data: x} answers give x; data lists and KPIs answer with data beside other members
        return txt.Length == 0 ? null : JToken.Parse(txt) is JObject o && o.Count == 1 && o["data"] != null ? o["data"] : JToken.Parse(txt);
    }

    /// <summary>
    /// For calls that are expected to be refused: the status is returned without any assertion.
    /// </summary>
    async Task<HttpStatusCode> Code(HttpMethod m, string route, object body = null) => (await s.Send(m, route, body, t)).StatusCode;

    /// <summary>
    /// Every customer is created active. With no tags given, params passes an empty array, so tags
    /// is sent as [] rather than null.
    /// </summary>
    async Task<long> Customer(string name, params string[] tags) =>
        (long)(await Ok(HttpMethod.Post, "customer", new { name, active = true, tags }))["id"];

    /// <summary>
    /// One entry per tuple, each with a single item and any = false. The result is an already
    /// serialised JSON string, because the filter travels as a string inside the request body. For
    /// example, ("customername","%-","dlabc") gives
    /// [{"column":"customername","any":false,"items":[{"op":"%-","value":"dlabc"}]}].
    /// </summary>
    static object ListFilter(params (string col, string op, string val)[] f) => JsonConvert.SerializeObject(
        f.Select(x => new { column = x.col, any = false, items = new[] { new { op = x.op, value = x.val } } }));

    [Fact]
    public async Task CustomerListFilteredByNameAndTagThroughSavedFilterAndColumnViewSortedAndPaged()
    {
        await Start();
        // Creates customers 0 to 4. Only the even ones (0, 2, 4) carry the tag u, so the tag
        // filter below leaves three of the five.
        for (int i = 0; i < 5; i++) await Customer($"DL{u}-{i}", i % 2 == 0 ? new[] { u } : new string[0]);
        const string key = "CustomerDataList";
        // The name value is lower case while the names start "DL". The match depends on text
        // comparison ignoring case, as the builder test below shows.
        var filter = ListFilter(("customername", "%-", $"dl{u}"), ("customertags", "=", u));
        // A private, non-default filter saved for user 1. Its id is what the list requests refer
        // to.
        var fid = (long)(await Ok(HttpMethod.Post, "data-list-filter", new { userId = 1, name = "mine" + u, listKey = key, @public = false, defaultFilter = false, filter }))["id"];
        Assert.Contains(await Ok(HttpMethod.Get, "data-list-filter/list?ListKey=" + key), f => (string)f["name"] == "mine" + u);
        // Two columns with a descending sort on name ("-"). This view shapes the columns and row
        // order of the next list request.
        await Ok(HttpMethod.Post, "data-list-column-view", new { userId = 1, listKey = key, columns = "[\"customername\",\"customertags\"]", sort = "{\"customername\":\"-\"}" });

        // matches 0, 2, 4; sorted by name descending, the second page of one row is customer 2
        var r = await Ok(HttpMethod.Post, "data-list", new { dataListKey = key, filterId = fid, offset = 1, limit = 1 });
        // totalRecordCount counts every matching row (3), not just the one row the page returns.
        Assert.Equal(3, (int)r["totalRecordCount"]);
        // The descending order is 4, 2, 0, so offset 1 with limit 1 lands on customer 2.
        var row = Assert.Single(r["data"]);
        Assert.Equal($"DL{u}-2", (string)row[0]["v"]);
        // A tags cell holds an array in v, and the first element is the tag u.
        Assert.Equal(u, (string)row[1]["v"][0]);
        // The columns follow the saved view, not the list's default set.
        Assert.Equal(2, r["columns"].Count());

        // Switches the saved sort to ascending. With offset left at its default, the first row
        // becomes customer 0.
        await Ok(HttpMethod.Post, "data-list-column-view/sort", new { listKey = key, sortBy = new[] { "customername" }, sortDesc = new[] { false } });
        r = await Ok(HttpMethod.Post, "data-list", new { dataListKey = key, filterId = fid, limit = 1 });
        Assert.Equal($"DL{u}-0", (string)r["data"][0][0]["v"]);

        // the column view resets to the list's defaults; filters are saved for oneself only
        Assert.Equal(4, JArray.Parse((string)(await Ok(HttpMethod.Delete, "data-list-column-view/" + key))["columns"]).Count);
        // User 99 is not the logged-in user, so the server refuses the filter.
        Assert.Equal(HttpStatusCode.BadRequest, await Code(HttpMethod.Post, "data-list-filter", new { userId = 99, name = "x", listKey = key, @public = false, defaultFilter = false, filter = "[]" }));
        // A filter with defaultFilter set is also refused when posted this way.
        Assert.Equal(HttpStatusCode.BadRequest, await Code(HttpMethod.Post, "data-list-filter", new { userId = 1, name = "d", listKey = key, @public = false, defaultFilter = true, filter = "[]" }));
        // Removes the saved filter so it does not linger in the shared database.
        await Ok(HttpMethod.Delete, "data-list-filter/" + fid);
    }

    [Fact]
    public async Task ExportWithNoRowsSelectedGivesTheRowsUnderTheSavedFilter()
    {
        await Start();
        // Two customers whose names contain EX{u} and one, OT{u}, that does not, so the export has
        // a row to leave out.
        foreach (var n in new[] { "a", "b" }) await Customer($"EX{u}-{n}");
        await Customer($"OT{u}");
        var fid = (long)(await Ok(HttpMethod.Post, "data-list-filter", new { userId = 1, name = "ex" + u, listKey = "CustomerDataList", @public = false, defaultFilter = false, filter = ListFilter(("customername", "-%-", $"ex{u}")) }))["id"];
        // No row ids are sent, so the export falls back to the rows the saved filter selects. Each
        // exported row names its field "Name", with a capital N.
        var rows = await Ok(HttpMethod.Post, "export", new { aType = (int)AyaType.Customer, dataListKey = "CustomerDataList", filterId = fid });
        // The rows are sorted before comparing, so the export's own order does not matter to the
        // assertion.
        Assert.Equal(new[] { $"EX{u}-a", $"EX{u}-b" }, rows.Select(r => (string)r["Name"]).Order());
    }

    [Fact]
    public async Task EveryListRunsItsDefaultViewAndBadRequestsAreRefused()
    {
        await Start();
        // Walks every list key the server reports, so a list added later is covered without
        // changing the test.
        foreach (string key in await Ok(HttpMethod.Get, "data-list/listkeys"))
        {
            // Uses Send directly so that the failure message can name the list key. Every list
            // gets the same clientCriteria of "1".
            var r = await s.Send(HttpMethod.Post, "data-list", new { dataListKey = key, limit = 1, clientCriteria = "1" }, t);
            Assert.True(r.StatusCode == HttpStatusCode.OK, key + ": " + await r.Content.ReadAsStringAsync());
        }
        // An unknown list key gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, await Code(HttpMethod.Post, "data-list", new { dataListKey = "NoSuchDataList" }));
        // ">" on a true/false column is not a valid comparison; the builder test below refuses the
        // same pair.
        var bad = ListFilter(("customeractive", ">", "true"));
        // Saving the bad filter succeeds. The refusal only comes when the list is run with it.
        var fid = (long)(await Ok(HttpMethod.Post, "data-list-filter", new { userId = 1, name = "bad" + u, listKey = "CustomerDataList", @public = false, defaultFilter = false, filter = bad }))["id"];
        Assert.Equal(HttpStatusCode.BadRequest, await Code(HttpMethod.Post, "data-list", new { dataListKey = "CustomerDataList", filterId = fid }));
        await Ok(HttpMethod.Delete, "data-list-filter/" + fid);
    }

    [Fact]
    public async Task PortalUserIsHeldToOwnWorkOrdersAndRefusedStaffListsAndKpis()
    {
        await Start();
        // Two customers: c1 belongs to the portal user and c2 to someone else.
        long c1 = await Customer("PO1" + u), c2 = await Customer("PO2" + u);
        // The serial, not the id, is kept, because that is what the list's first cell shows.
        var mine = (long)(await Ok(HttpMethod.Post, "work-order", new { customerId = c1, notes = "mine" }))["serial"];
        await Ok(HttpMethod.Post, "work-order", new { customerId = c2, notes = "theirs" });
        // a customer-type user (outside the licensed user count) with the Customer role
        await Ok(HttpMethod.Post, "user", new { name = "CU" + u, login = "cu" + u, password = "pw", active = true, allowLogin = true, userType = 3, customerId = c1, roles = 4096, tags = new string[0] });
        // Reads the global settings, flips customerAllowViewWO, and writes the whole object back.
        // The JToken is re-parsed into a System.Text.Json element before it is sent.
        async Task ViewWO(bool on)
        {
            var gs = await Ok(HttpMethod.Get, "global-biz-setting");
            gs["customerAllowViewWO"] = on;
            await Ok(HttpMethod.Put, "global-biz-setting", System.Text.Json.JsonDocument.Parse(gs.ToString()).RootElement);
        }
        // Holds the staff token so the test can switch back to make settings changes.
        var staff = t;
        // Viewing is turned off first, so the refusals below are tested before the permission
        // exists.
        await ViewWO(false);
        // From here on t is the portal user's token.
        t = await s.Login("cu" + u, "pw");
        // The criteria name c2, the other customer, so the later call shows the server overriding
        // what the client asked for.
        var woList = new { dataListKey = "CustomerWorkOrderDataList", clientCriteria = c2 + ",8" };
        Assert.Equal(HttpStatusCode.Forbidden, await Code(HttpMethod.Post, "data-list", woList));
        Assert.Equal(HttpStatusCode.Forbidden, await Code(HttpMethod.Post, "data-list", new { dataListKey = "CustomerDataList" }));
        // KPI refusal arrives as a successful response with a message, so Ok passes and the
        // message is checked instead.
        Assert.Equal("NOT AUTHORIZED", (string)(await Ok(HttpMethod.Post, "kpi", new { kpiName = "WorkOrderCreatedCount", criteria = new { } }))["message"]);
        t = staff;
        await ViewWO(true);
        // Logs in as the portal user again after the setting has changed.
        t = await s.Login("cu" + u, "pw");
        // the criteria naming another customer are replaced by the user's own customer
        var r = await Ok(HttpMethod.Post, "data-list", woList);
        // Exactly one row comes back, and its first cell is the serial of c1's work order, not
        // c2's.
        Assert.Equal(mine, (long)Assert.Single(r["data"])[0]["v"]);
        t = staff;
        // The setting is global server state shared across the collection, so it is turned back
        // off before the test ends.
        await ViewWO(false);
    }

    [Fact]
    public async Task PickListByQueryTagVariantAndEditedTemplate()
    {
        await Start();
        // Only customer a carries the tag pk{u}.
        var a = await Customer($"PK{u}a", "pk" + u);
        await Customer($"PK{u}b");
        // Posted directly rather than through Customer, because that helper always creates active
        // customers.
        await Ok(HttpMethod.Post, "customer", new { name = $"PK{u}c", active = false });
        async Task<string[]> Names(object q) => (await Ok(HttpMethod.Post, "pick-list/list", q)).Select(x => (string)x["name"]).ToArray();

        // A lower-case query finds both active customers. The inactive c is left out by default,
        // and the order is a then b.
        Assert.Equal(new[] { $"PK{u}a", $"PK{u}b" }, await Names(new { ayaType = 8, query = "pk" + u }));
        // With inactive set, c is included too, which makes three.
        Assert.Equal(3, (await Names(new { ayaType = 8, query = "pk" + u, inactive = true })).Length);
        // This query form narrows the result to a, the only one of the three tagged pk{u}.
        Assert.Equal(new[] { $"PK{u}a" }, await Names(new { ayaType = 8, query = $"pk{u}.. pk" }));
        // A query of two plain words is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, await Code(HttpMethod.Post, "pick-list/list", new { ayaType = 8, query = "two words" }));
        // The "inside" variant lists a name containing SuperUser first. The "outside" variant on
        // the next line contains no such name.
        Assert.Contains("SuperUser", (await Names(new { ayaType = 3, listVariant = "inside" }))[0]);
        Assert.DoesNotContain(await Names(new { ayaType = 3, listVariant = "outside" }), n => n.Contains("SuperUser"));

        // an edited template changes the displayed name; deleting it brings back the default
        await Ok(HttpMethod.Post, "pick-list/template", new { id = 8, template = "[{\"fld\":\"customername\"},{\"fld\":\"customertags\"}]" });
        // The stored template can be read back and includes the added tags field.
        Assert.Contains("customertags", (string)(await Ok(HttpMethod.Get, "pick-list/template/8"))["template"]);
        // The edited template shows the name followed by the tag, separated by a space.
        Assert.Equal($"PK{u}a pk{u}", (string)await Ok(HttpMethod.Post, "pick-list/single", new { ayaType = 8, id = a }));
        await Ok(HttpMethod.Delete, "pick-list/template/8");
        Assert.Equal($"PK{u}a", (string)await Ok(HttpMethod.Post, "pick-list/single", new { ayaType = 8, id = a }));

        // a contract held to its own rates that lists none offers no rate
        var con = (long)(await Ok(HttpMethod.Post, "contract", new { name = "PK" + u, active = true, contractServiceRatesOnly = true, partsOverrideType = 1, serviceRatesOverrideType = 1, travelRatesOverrideType = 1 }))["id"];
        // The contract id travels inside listVariant after the "contractid:" prefix.
        Assert.Empty(await Names(new { ayaType = (int)AyaType.ServiceRate, listVariant = "contractid:" + con }));
        Assert.Empty(await Names(new { ayaType = (int)AyaType.TravelRate, listVariant = "contractid:" + con }));

        // the template list, like the templates, is for users holding a role
        Assert.NotEmpty(await Ok(HttpMethod.Get, "pick-list/template/list"));
        // A customer-type user with roles set to 0, that is, holding no role.
        await Ok(HttpMethod.Post, "user", new { name = "PU" + u, login = "pu" + u, password = "pw", active = true, allowLogin = true, userType = 3, customerId = a, roles = 0, tags = new string[0] });
        t = await s.Login("pu" + u, "pw");
        // The same request that succeeded for staff just above is forbidden for this user.
        Assert.Equal(HttpStatusCode.Forbidden, await Code(HttpMethod.Get, "pick-list/template/list"));
    }

    [Fact]
    public async Task ListLinksNameTheTypeOfTheRecordTheirIdOpens()
    {
        await Start();
        // Each tuple is a list key, a field key in that list, and the type that field's id should
        // open. Both outside-service lists use the same field key but must report different types.
        foreach (var (key, field, type) in new[] {
            ("WorkOrderItemOutsideServiceDataList", "WorkOrderItemOutsideServiceUnit", AyaType.WorkOrderItemOutsideService),
            ("PMItemOutsideServiceDataList", "WorkOrderItemOutsideServiceUnit", AyaType.PMItemOutsideService),
            ("QuoteItemDataList", "WorkOrderItemWorkOrderStatusID", AyaType.WorkOrderItemStatus) })
            Assert.Equal((int)type, (int)(await Ok(HttpMethod.Get, "data-list/listfields?DataListKey=" + key)).First(f => (string)f["fieldKey"] == field)["aType"]);
    }

    [Fact]
    public async Task WorkOrdersCreatedKpiAndSavedDashboardLayout()
    {
        await Start();
        // The id is kept, because the items below attach to it.
        var wo = (long)(await Ok(HttpMethod.Post, "work-order", new { customerId = await Customer("KPI" + u), notes = "k" }))["id"];
        // Both items carry the same unique tag, so a count by that tag is not affected by other
        // tests' work orders.
        for (int i = 1; i <= 2; i++) await Ok(HttpMethod.Post, "work-order/items", new { workOrderId = wo, sequence = i, notes = "k", tags = new[] { "k" + u } });
        // The KPI counts over the last seven days, using the client's current timestamp. Item tags
        // are matched with any = false, so an item must carry all of the given tags.
        object Kpi(string interval, params string[] woitemtags) => new
        {
            kpiName = "WorkOrderCreatedCount", clientTimeStamp = DateTimeOffset.Now,
            criteria = new { timeSpan = "*last7days*", interval, wotags = new string[0], wotagsany = false, woitemtags, woitemtagsany = false }
        };
        var r = await Ok(HttpMethod.Post, "kpi", Kpi("day"));
        // At least one, not exactly one, because other tests on the shared server also create work
        // orders within the span.
        Assert.True(r["data"].Sum(p => (long)p["y"]) >= 1);
        // by work order item tag: the one work order whose two items carry it
        Assert.Equal(1, (await Ok(HttpMethod.Post, "kpi", Kpi("day", "k" + u)))["data"].Sum(p => (long)p["y"]));
        // An interval carrying SQL text is refused with a message in a successful response, not
        // with an error status.
        Assert.Equal("Invalid 'interval' criteria", (string)(await Ok(HttpMethod.Post, "kpi", Kpi("day');--")))["message"]);

        // The layout id contains u, so the read-back below cannot pick up a layout saved by
        // another test.
        var layout = $"[{{\"id\":\"dash-wo-count-{u}\"}}]";
        await Ok(HttpMethod.Put, "dashboard-view", layout);
        // The layout string comes back unchanged under "view".
        Assert.Equal(layout, (string)(await Ok(HttpMethod.Get, "dashboard-view"))["view"]);
    }

    // Rows: Alpha (n 1, true, tags red+blue, 02:00 UTC on the 11th = the client's evening of the 10th),
    // beta (n 5, false, red, noon UTC on the 9th), Gamma_x (all empty).
    static readonly List<DataListFieldDefinition> Fields = new()
    {
        new() { FieldKey = "name", UiFieldDataType = (int)UiFieldDataType.Text, SqlValueColumnName = "t.name" },
        new() { FieldKey = "n", UiFieldDataType = (int)UiFieldDataType.Decimal, SqlValueColumnName = "t.n" },
        new() { FieldKey = "b", UiFieldDataType = (int)UiFieldDataType.Bool, SqlValueColumnName = "t.b" },
        new() { FieldKey = "tags", UiFieldDataType = (int)UiFieldDataType.Tags, SqlValueColumnName = "t.tags" },
        new() { FieldKey = "d", UiFieldDataType = (int)UiFieldDataType.DateTime, SqlValueColumnName = "t.d" },
    };

    /// <summary>
    /// Each argument has the form "column|op|value" and is split on '|'. Items for the same column
    /// are grouped into one filter option that shares the any flag. For example,
    /// Match(false,"n|&gt;=|1","n|&lt;=|5") makes one option for n with two items that must both
    /// hold, which keeps Alpha (1) and beta (5).
    /// </summary>
    static async Task<string> Match(bool any, params string[] colOpValue)
    {
        // The client's clock reads 23:30 on the 10th at UTC-5, which is 04:30 UTC on the 11th.
        // Relative date words are resolved against this moment.
        var o = new AyaNova.Models.DataListProcessingBase { ClientTimeStamp = new DateTimeOffset(2026, 3, 10, 23, 30, 0, TimeSpan.FromHours(-5)) };
        foreach (var g in colOpValue.Select(x => x.Split('|')).GroupBy(x => x[0]))
            o.Filter.Add(new DataListFilterOption { Column = g.Key, Any = any, Items = g.Select(x => new DataListColumnFilter { op = x[1], value = x[2] }).ToList() });
        // Filled by the builder with the parameters that the WHERE text refers to.
        var p = new List<KeyValuePair<string, object>>();
        // The result is appended straight after the table alias, so it carries its own WHERE
        // keyword. Invalid columns, operators or values throw ArgumentOutOfRangeException here,
        // before any SQL runs.
        var where = DataListSqlFilterCriteriaBuilder.DataFilterToSQLCriteria(Fields, o, p);
        using var ct = ServiceProviderProvider.DBContext;
        using var cmd = ct.Database.GetDbConnection().CreateCommand();
        // The connection is opened explicitly because the raw command is run outside Entity
        // Framework's own queries.
        await ct.Database.OpenConnectionAsync();
        // The casts give the tags and date columns array and timestamptz types. Row three is all
        // NULL apart from its name, so it tests the empty-value cases.
        cmd.CommandText = @"SELECT t.name FROM (VALUES
            ('Alpha', 1.0, true, ARRAY['red','blue']::varchar(255)[], '2026-03-11T02:00:00Z'::timestamptz),
            ('beta', 5.0, false, ARRAY['red']::varchar(255)[], '2026-03-09T12:00:00Z'::timestamptz),
            ('Gamma_x', NULL, NULL, NULL, NULL)) AS t(name, n, b, tags, d) " + where + " ORDER BY lower(t.name)";
        // Binds the collected parameters to the command. Without them the placeholders in the
        // WHERE clause would have no values.
        DataListSqlFilterCriteriaBuilder.AddParameters(cmd, p);
        var names = new List<string>();
        using (var rd = await cmd.ExecuteReaderAsync()) while (await rd.ReadAsync()) names.Add(rd.GetString(0));
        // An empty string means no row matched, which is what the "it's" case expects.
        return string.Join(",", names);
    }

    [Fact]
    public async Task FilterBuilderOperatorsTagsAndClientRelativeDates()
    {
        // text: case-insensitive, wildcards in the value are plain characters, quotes are data
        Assert.Equal("Alpha", await Match(false, "name|%-|AL"));
        Assert.Equal("beta", await Match(false, "name|-%|TA"));
        // In SQL "_" is a single-character wildcard that would match all three names. Only Gamma_x
        // matching shows the value is taken literally.
        Assert.Equal("Gamma_x", await Match(false, "name|-%-|_"));
        // "!=" keeps Gamma_x, whose name is not beta.
        Assert.Equal("Alpha,Gamma_x", await Match(false, "name|!=|beta"));
        // The quote passes as data: the query runs and simply matches nothing.
        Assert.Equal("", await Match(false, "name|=|it's"));
        // numbers: comparisons, != keeps empty values, an empty value means "no value"
        Assert.Equal("beta", await Match(false, "n|>|1"));
        Assert.Equal("Alpha", await Match(false, "n|<=|1"));
        // "!=" also keeps the row whose n is NULL.
        Assert.Equal("Alpha,Gamma_x", await Match(false, "n|!=|5"));
        // An empty value selects the row whose n is NULL.
        Assert.Equal("Gamma_x", await Match(false, "n|=|"));
        Assert.Equal("Alpha,beta", await Match(false, "n|>=|1", "n|<=|5"));
        // With any set, either item may match, so 1 or 5 keeps both Alpha and beta.
        Assert.Equal("Alpha,beta", await Match(true, "n|=|1", "n|=|5"));
        // true/false and *NULL*
        Assert.Equal("Alpha", await Match(false, "b|=|true"));
        // "!=" true keeps both the false row and the NULL row.
        Assert.Equal("beta,Gamma_x", await Match(false, "b|!=|true"));
        Assert.Equal("Gamma_x", await Match(false, "d|=|*NULL*"));
        // tags: all of a list, any of several items, none of them, no tags
        Assert.Equal("Alpha", await Match(false, "tags|=|Red,blue"));
        Assert.Equal("Alpha,beta", await Match(true, "tags|=|blue", "tags|=|red"));
        // The NULL-tag row counts as not having blue.
        Assert.Equal("beta,Gamma_x", await Match(false, "tags|!=|blue"));
        Assert.Equal("Gamma_x", await Match(false, "tags|=|"));
        // dates: relative spans in the client's own time zone (UTC-5 here), and absolute instants
        Assert.Equal("Alpha", await Match(false, "d|=|*today*"));
        // beta's noon UTC on the 9th is 07:00 on the 9th at UTC-5, which is the client's
        // yesterday.
        Assert.Equal("beta", await Match(false, "d|=|*yesterday*"));
        // Both dates fall in March in the client's zone.
        Assert.Equal("Alpha,beta", await Match(false, "d|=|*thismonth*"));
        // An absolute instant is compared as given: only beta lies before midnight UTC on the
        // 10th.
        Assert.Equal("beta", await Match(false, "d|<|2026-03-10T00:00:00Z"));
        // columns are joined with AND
        Assert.Equal("Alpha", await Match(false, "name|-%-|a", "tags|=|blue"));
        // refusals
        foreach (var bad in new[] { "b|>|true", "n|=|abc", "d|=|*someday*", "tags|>|red", "nosuch|=|1" })
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Match(false, bad));
    }
}
