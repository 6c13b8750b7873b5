using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
namespace AyaNova.Tests;
[Collection("server")]
public class S4Probe
{
    readonly ServerFixture s;
    public S4Probe(ServerFixture s) => this.s = s;
    static string Cut(string x) => x.Length > 400 ? x[..400] : x;
    async Task<string> P(string m, string route, object body, string tok)
    {
        var r = await s.Send(new HttpMethod(m), route, body, tok);
        var t = await r.Content.ReadAsStringAsync();
        File.AppendAllText("/tmp/s4probe.txt", $"{m} {route} -> {(int)r.StatusCode} {Cut(t)}\n");
        return t;
    }
    [Fact]
    public async Task Probe()
    {
        File.WriteAllText("/tmp/s4probe.txt", "");
        s.Unlock();
        var tok = await s.Login();
        var u = await P("POST", "user", new { name = "Probe One", login = "probe1", password = "pw1", userType = 2, active = false, allowLogin = true, roles = 0 }, tok);
        long id = 0; try { id = (long)JObject.Parse(u)["data"]["id"]; } catch { }
        await P("GET", $"user/{id}", null, tok);
        await P("GET", "user/list", null, tok);
        await P("GET", $"user/inside-type/{id}", null, tok);
        await P("GET", "user/amsu", null, tok);
        await P("GET", "user/customer-contacts/1", null, tok);
        await P("GET", "user/head-office-contacts/1", null, tok);
        var uo = await P("GET", $"user-option/{id}", null, tok);
        try { var o = (JObject)JObject.Parse(uo)["data"]; o["phone1"] = "555"; await P("PUT", $"user-option/{id}", o, tok); } catch { }
        try { var o = (JObject)JObject.Parse(u)["data"]; o["notes"] = "n"; o["login"] = null; o["password"] = null; await P("PUT", "user", o, tok); } catch { }
        await P("GET", $"event-log/objectlog?ayaType=3&ayId={id}", null, tok);
        await P("GET", "event-log/userlog?userId=1", null, tok);
        await P("POST", "event-log/v7", new { ayaType = 3, ayId = id, creator = 1, modifier = 1, created = "2020-01-01T00:00:00.000Z", modified = "2021-01-01T00:00:00.000Z" }, tok);
        await P("GET", $"event-log/objectlog?ayaType=3&ayId={id}", null, tok);
        await P("POST", "search", new { phrase = "probe", maxResults = 20 }, tok);
        await P("GET", $"search/info/3/{id}?phrase=probe", null, tok);
        await P("GET", $"search/ancestor/3/{id}", null, tok);
        await P("GET", "tag-list/list?query=a", null, tok);
        await P("GET", "tag-list/cloudlist?query=a", null, tok);
        await P("DELETE", $"user/{id}", null, tok);
        // translations
        await P("GET", "translation/list", null, tok);
        await P("GET", "translation/1", null, tok);
        await P("POST", "translation/subset", new[] { "Cancel", "AuthEnterPin" }, tok);
        await P("POST", "translation/subset/1", new[] { "Cancel", "AuthEnterPin" }, null);
        var dup = await P("POST", "translation/duplicate/1", null, tok);
        // settings
        await P("GET", "global-biz-setting", null, tok);
        await P("GET", "global-biz-setting/client", null, tok);
        await P("GET", "global-biz-setting/seeds", null, tok);
        await P("GET", "form-custom/Customer", null, tok);
        await P("GET", "form-user-options/Customer", null, tok);
        await P("GET", "enum-list/listkeys", null, tok);
        await P("GET", "enum-list/list/authorizationroles", null, tok);
        await P("GET", "enum-list/list/usertype", null, tok);
        await P("GET", "authorization-roles/list?AsJson=true", null, tok);
        await P("GET", "notify/hello", null, tok);
        await P("GET", "auth/totp", null, tok);
        await P("POST", "auth/change-password", new { loginName = "superuser", oldPassword = "l3tm3in", newPassword = "l3tm3in", confirmPassword = "l3tm3in" }, tok);
    }
}
