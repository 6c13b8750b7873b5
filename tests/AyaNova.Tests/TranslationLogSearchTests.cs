using System.Net;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AyaNova.Tests;

// Issue S4: translations, event log, tags and search.
[Collection("server")]
public class TranslationLogSearchTests
{
    readonly ServerFixture s;
    public TranslationLogSearchTests(ServerFixture s) => this.s = s;

    static object J(JToken o) => JsonDocument.Parse(o.ToString()).RootElement;
    async Task<JToken> Data(HttpResponseMessage r, HttpStatusCode want = HttpStatusCode.OK)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(want == r.StatusCode, $"{(int)r.StatusCode} {body}");
        return JObject.Parse(body)["data"];
    }

    [Fact]
    public async Task DuplicateRenameEditDownloadUploadDeleteTranslation()
    {
        s.Unlock();
        await s.Login();
        var login = await s.Json(await s.Send(HttpMethod.Post, "auth", new { login = "superuser", password = "l3tm3in" }));
        var tok = (string)login["data"]["token"];
        var dup = await Data(await s.Send(HttpMethod.Post, "translation/duplicate/1", null, tok), HttpStatusCode.Created);
        var id = (long)dup["id"];
        var count = ((JArray)dup["translationItems"]).Count;
        var name = "Tr " + Guid.NewGuid().ToString("N")[..8];
        // the rename as the migration plug-in sends it (no items): the items stay
        var put = new JObject { ["id"] = id, ["concurrency"] = dup["concurrency"], ["name"] = name, ["stock"] = false, ["baseLanguage"] = "en", ["cjkIndex"] = false };
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Put, "translation", J(put), tok)).StatusCode);
        var cancel = dup["translationItems"].First(z => (string)z["key"] == "Cancel");
        var edit = new JArray(new JObject { ["id"] = cancel["id"], ["newText"] = "Abbrechen", ["concurrency"] = cancel["concurrency"] });
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Put, "translation/updatetranslationitemsdisplaytext", J(edit), tok)).StatusCode);
        var got = await Data(await s.Send(HttpMethod.Get, $"translation/{id}", null, tok));
        Assert.Equal(name, (string)got["name"]);
        Assert.Equal(count, ((JArray)got["translationItems"]).Count);
        Assert.Contains((await Data(await s.Send(HttpMethod.Get, "translation/list", null, tok))), z => (string)z["name"] == name);

        // the login page's anonymous subset: only the keys that exist come back
        var sub = await Data(await s.Send(HttpMethod.Post, $"translation/subset/{id}", new[] { "Cancel", "NoSuchKey" }));
        Assert.Equal("Abbrechen", (string)sub.Single()["value"]);

        var file = await s.Client.GetStringAsync($"translation/download/{id}?t={login["data"]["downloadToken"]}");
        Assert.Equal(HttpStatusCode.Unauthorized, (await s.Client.GetAsync($"translation/download/{id}?t=wrong")).StatusCode);
        var mp = new MultipartFormDataContent
        {
            { new StringContent("[{\"name\":\"t.json\",\"lastModified\":0}]"), "FileData" },
            { new ByteArrayContent(Encoding.UTF8.GetBytes(file)), "file", "t.json" }
        };
        var req = new HttpRequestMessage(HttpMethod.Post, "translation/upload") { Content = mp };
        req.Headers.Authorization = new("Bearer", tok);
        Assert.Equal(HttpStatusCode.Accepted, (await s.Client.SendAsync(req)).StatusCode);
        var list = await Data(await s.Send(HttpMethod.Get, "translation/list", null, tok));
        var imported = list.Single(z => (string)z["name"] != name && ((string)z["name"]).StartsWith(name));

        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Delete, $"translation/{imported["id"]}", null, tok)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Delete, $"translation/{id}", null, tok)).StatusCode);
        // stock translations stay
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Delete, "translation/1", null, tok)).StatusCode);
    }

    [Fact]
    public async Task ObjectAndUserHistoryAndMigratedEvents()
    {
        s.Unlock();
        var tok = await s.Login();
        var c = await Data(await s.Send(HttpMethod.Post, "customer", new { name = "Logged " + Guid.NewGuid().ToString("N")[..8], active = true }, tok), HttpStatusCode.Created);
        var id = (long)c["id"];
        var log = await Data(await s.Send(HttpMethod.Get, $"event-log/objectlog?ayaType=8&ayId={id}", null, tok));
        Assert.Equal((string)c["name"], (string)log["name"]);
        Assert.Equal(1, (int)log["events"].Last()["event"]);
        var ul = await Data(await s.Send(HttpMethod.Get, "event-log/userlog?userId=1", null, tok));
        Assert.Contains(ul["events"], z => (long)z["objectId"] == id && (int)z["aType"] == 8);

        // a migrated record's history becomes its created and modified events at the given times
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Post, "event-log/v7", new { ayaType = 8, ayId = id, creator = 1, modifier = 1, created = "2019-05-01T10:00:00.000Z", modified = "2020-06-01T10:00:00.000Z" }, tok)).StatusCode);
        var ev = (await Data(await s.Send(HttpMethod.Get, $"event-log/objectlog?ayaType=8&ayId={id}", null, tok)))["events"];
        Assert.Equal(new[] { 2020, 2019 }, ev.Select(z => ((DateTime)z["date"]).Year));
    }

    [Fact]
    public async Task TagsAndSearch()
    {
        s.Unlock();
        var tok = await s.Login();
        var word = "zq" + Guid.NewGuid().ToString("N")[..6];
        var c = await Data(await s.Send(HttpMethod.Post, "customer", new { name = "Acme " + word, active = true, tags = new[] { word + "-red", word + "-blue" } }, tok), HttpStatusCode.Created);
        var id = (long)c["id"];
        await Data(await s.Send(HttpMethod.Post, "user", new { name = "Staff " + word, userType = 2, active = false, tags = new[] { word + "-red" } }, tok), HttpStatusCode.Created);

        Assert.Equal(new[] { word + "-blue", word + "-red" }, (await Data(await s.Send(HttpMethod.Get, $"tag-list/list?query={word}", null, tok))).Select(z => (string)z).OrderBy(z => z));
        var cloud = await Data(await s.Send(HttpMethod.Get, $"tag-list/cloudlist?query={word}", null, tok));
        Assert.Equal(2, (int)cloud.Single(z => (string)z["name"] == word + "-red")["refCount"]);

        // both records hold the word; a type filter and a wildcard narrow or widen the hits
        var hits = (await Data(await s.Send(HttpMethod.Post, "search", new { phrase = word, maxResults = 20 }, tok)))["searchResults"];
        Assert.Equal(new[] { 3, 8 }, hits.Select(z => (int)z["type"]).OrderBy(z => z));
        hits = (await Data(await s.Send(HttpMethod.Post, "search", new { phrase = word, typeOnly = 8 }, tok)))["searchResults"];
        Assert.Equal(id, (long)hits.Single()["id"]);
        hits = (await Data(await s.Send(HttpMethod.Post, "search", new { phrase = word[..5] + "*", typeOnly = 8 }, tok)))["searchResults"];
        Assert.Contains(hits, z => (long)z["id"] == id);
        Assert.Empty((await Data(await s.Send(HttpMethod.Post, "search", new { phrase = word + "nomatch" }, tok)))["searchResults"]);
        Assert.Contains(word, (string)await Data(await s.Send(HttpMethod.Get, $"search/info/8/{id}?phrase={word}", null, tok)));
        // only child rows (work order, quote, PM items) have an ancestor
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Get, $"search/ancestor/8/{id}", null, tok)).StatusCode);
    }
}
