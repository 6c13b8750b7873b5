/*
 * Tests, over HTTP against the shared server, a translation copy through rename, item edit,
 * download and upload; a created customer's event log and the signed-in user's log; and tag lists
 * and search over a customer and a user that share a random word. Each test lifts the licence lock
 * and signs in as the superuser first. Random names keep one test's rows apart from the others' on
 * the same database.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static System.Net.Http.HttpMethod;
using static System.Net.HttpStatusCode;

namespace AyaNova.Tests;

// Translations, event log, tags and search.
[Collection("server")]
public class TranslationLogSearchTests
{
    readonly ServerFixture s;
    public TranslationLogSearchTests(ServerFixture s) => this.s = s;

    [Fact]
    public async Task DuplicateRenameEditDownloadUploadDeleteTranslation()
    {
        s.Unlock();
        await s.Login();
        // A second sign-in through Do keeps the whole answer, because the download route needs its
        // downloadToken; Login returns only the bearer token.
        var login = await s.Do(Post, "auth", new { login = "superuser", password = "l3tm3in" });
        var tok = (string)login["data"]["token"];
        // Translation 1 is a stock one; its copy is an ordinary editable translation, and the rest
        // of the test checks against its id and item count.
        var dup = await s.Data(Post, "translation/duplicate/1", null, tok, want: Created);
        var id = (long)dup["id"];
        var count = ((JArray)dup["translationItems"]).Count;
        var name = "Tr " + Guid.NewGuid().ToString("N")[..8];
        // the rename as the migration plug-in sends it (no items): the items stay
        var put = new JObject { ["id"] = id, ["concurrency"] = dup["concurrency"], ["name"] = name, ["stock"] = false, ["baseLanguage"] = "en", ["cjkIndex"] = false };
        await s.Do(Put, "translation", put, tok);
        // The Cancel item's own id and concurrency token, taken from the copy, let its text be
        // changed by itself.
        var cancel = dup["translationItems"].First(z => (string)z["key"] == "Cancel");
        var edit = new JArray(new JObject { ["id"] = cancel["id"], ["newText"] = "Abbrechen", ["concurrency"] = cancel["concurrency"] });
        await s.Do(Put, "translation/updatetranslationitemsdisplaytext", edit, tok, want: NoContent);
        var got = await s.Data(Get, $"translation/{id}", null, tok);
        Assert.Equal(name, (string)got["name"]);
        // The item count matches the copy's, so the rename without items removed none.
        Assert.Equal(count, ((JArray)got["translationItems"]).Count);
        Assert.Contains(await s.Data(Get, "translation/list", null, tok), z => (string)z["name"] == name);

        // the login page's anonymous subset: only the keys that exist come back
        var sub = await s.Data(Post, $"translation/subset/{id}", new[] { "Cancel", "NoSuchKey" });
        // Single proves the unknown key was left out, and the value is the text set above.
        Assert.Equal("Abbrechen", (string)sub.Single()["value"]);

        // The download is authorised by the t query parameter instead of a bearer header; a wrong
        // value gets 401.
        var file = await s.Client.GetStringAsync($"translation/download/{id}?t={login["data"]["downloadToken"]}");
        Assert.Equal(Unauthorized, (await s.Client.GetAsync($"translation/download/{id}?t=wrong")).StatusCode);
        // FileData carries a JSON array that describes the files, next to the file part holding
        // the downloaded content.
        var mp = new MultipartFormDataContent
        {
            { new StringContent("[{\"name\":\"t.json\",\"lastModified\":0}]"), "FileData" },
            { new ByteArrayContent(Encoding.UTF8.GetBytes(file)), "file", "t.json" }
        };
        var req = new HttpRequestMessage(Post, "translation/upload") { Content = mp };
        req.Headers.Authorization = new("Bearer", tok);
        Assert.Equal(Accepted, (await s.Client.SendAsync(req)).StatusCode);
        var list = await s.Data(Get, "translation/list", null, tok);
        // The import gets a name that starts with the renamed copy's name but differs from it;
        // Single requires exactly one such translation.
        var imported = list.Single(z => (string)z["name"] != name && ((string)z["name"]).StartsWith(name));

        await s.Do(Delete, $"translation/{imported["id"]}", null, tok, want: NoContent);
        await s.Do(Delete, $"translation/{id}", null, tok, want: NoContent);
        // stock translations stay, unchanged
        var stock = await s.Data(Get, "translation/1", null, tok);
        // Setting stock to false on translation 1 is refused, and so is deleting it.
        await s.Do(Put, "translation", new JObject { ["id"] = 1, ["concurrency"] = stock["concurrency"], ["name"] = stock["name"], ["stock"] = false, ["baseLanguage"] = stock["baseLanguage"], ["cjkIndex"] = stock["cjkIndex"] }, tok, want: BadRequest);
        await s.Do(Delete, "translation/1", null, tok, want: BadRequest);
    }

    [Fact]
    public async Task ObjectAndUserHistoryAndMigratedEvents()
    {
        s.Unlock();
        var tok = await s.Login();
        var c = await s.Data(Post, "customer", new { name = "Logged " + Guid.NewGuid().ToString("N")[..8], active = true }, tok, want: Created);
        var id = (long)c["id"];
        // Type 8 is the number these routes use for the customer made just above.
        var log = await s.Data(Get, $"event-log/objectlog?ayaType=8&ayId={id}", null, tok);
        Assert.Equal((string)c["name"], (string)log["name"]);
        // Events come newest first, so the last one is the oldest, and it has event code 1.
        Assert.Equal(1, (int)log["events"].Last()["event"]);
        var ul = await s.Data(Get, "event-log/userlog?userId=1", null, tok);
        // The superuser (user 1) made the customer, so that user's log holds an entry for it.
        Assert.Contains(ul["events"], z => (long)z["objectId"] == id && (int)z["aType"] == 8);

        // a migrated record's history becomes its created and modified events at the given times
        await s.Do(Post, "event-log/v7", new { ayaType = 8, ayId = id, creator = 1, modifier = 1, created = "2019-05-01T10:00:00.000Z", modified = "2020-06-01T10:00:00.000Z" }, tok, want: NoContent);
        var ev = (await s.Data(Get, $"event-log/objectlog?ayaType=8&ayId={id}", null, tok))["events"];
        // Exactly two events, newest first, carry the imported years: the given times take the
        // place of the event the create wrote.
        Assert.Equal(new[] { 2020, 2019 }, ev.Select(z => ((DateTime)z["date"]).Year));
    }

    [Fact]
    public async Task TagsAndSearch()
    {
        s.Unlock();
        var tok = await s.Login();
        var word = "zq" + Guid.NewGuid().ToString("N")[..6];
        // The tags " " and "-" exercise the dropping checked below; the kept tags come back
        // sorted.
        var c = await s.Data(Post, "customer", new { name = "Acme " + word, active = true, tags = new[] { word + "-red", " ", "-", word + "-blue" } }, tok, want: Created);
        Assert.Equal(new[] { word + "-blue", word + "-red" }, c["tags"].Values<string>()); // blank tags are dropped
        var id = (long)c["id"];
        // The user is inactive because the licence allows no other active staff user; it shares
        // the red tag with the customer.
        await s.Data(Post, "user", new { name = "Staff " + word, userType = 2, active = false, tags = new[] { word + "-red" } }, tok, want: Created);

        Assert.Equal(new[] { word + "-blue", word + "-red" }, (await s.Data(Get, $"tag-list/list?query={word}", null, tok)).Select(z => (string)z).OrderBy(z => z));
        var cloud = await s.Data(Get, $"tag-list/cloudlist?query={word}", null, tok);
        // The red tag is on two records: the customer and the user.
        Assert.Equal(2, (int)cloud.Single(z => (string)z["name"] == word + "-red")["refCount"]);

        // both records hold the word; a type filter and a wildcard narrow or widen the hits
        var hits = (await s.Data(Post, "search", new { phrase = word, maxResults = 20 }, tok))["searchResults"];
        // There is one hit per record: type 3 for the user and 8 for the customer.
        Assert.Equal(new[] { 3, 8 }, hits.Select(z => (int)z["type"]).OrderBy(z => z));
        hits = (await s.Data(Post, "search", new { phrase = word, typeOnly = 8 }, tok))["searchResults"];
        Assert.Equal(id, (long)hits.Single()["id"]);
        // word is "zq" plus six hex characters; its first five characters followed by * still
        // match the customer.
        hits = (await s.Data(Post, "search", new { phrase = word[..5] + "*", typeOnly = 8 }, tok))["searchResults"];
        Assert.Contains(hits, z => (long)z["id"] == id);
        Assert.Empty((await s.Data(Post, "search", new { phrase = word + "nomatch" }, tok))["searchResults"]);
        Assert.Empty((await s.Data(Post, "search", new { phrase = "a" }, tok))["searchResults"]); // too short to be a word
        Assert.Contains(word, (string)await s.Data(Get, $"search/info/8/{id}?phrase={word}", null, tok));
        // A bare * only needs to answer 200.
        await s.Data(Get, $"search/info/8/{id}?phrase=*", null, tok);
        // only child rows (work order, quote, PM items) have an ancestor
        await s.Do(Get, $"search/ancestor/8/{id}", null, tok, want: BadRequest);
    }
}
