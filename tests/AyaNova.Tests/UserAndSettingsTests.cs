/*
 * Tests, over HTTP against the shared server, sign-in flows, user records and their options,
 * global settings, and form customisation. Contact makes a fresh customer contact, and that
 * contact is the user who signs in for the password-change, reset and two-factor tests.
 * SetResetCode writes a reset code and its expiry straight into the database through the server's
 * own context. Each test first lifts the licence lock and signs in as the superuser, and changes
 * to shared settings such as the Contact form template are put back so later tests on the same
 * server still pass.
 */
using System.Net;
using System.Text.Json;
using AyaNova.Util;
using Newtonsoft.Json.Linq;
using OtpNet;
using Xunit;
using static System.Net.Http.HttpMethod;
using static System.Net.HttpStatusCode;

namespace AyaNova.Tests;

// Sign-in (password change, reset, two-factor), users and user options, settings and forms.
// Without a key the licence holds one active staff user (the superuser): new staff users here are inactive,
// and the users who sign in are customer contacts, which the licence does not count.
[Collection("server")]
public class UserAndSettingsTests
{
    readonly ServerFixture s;
    public UserAndSettingsTests(ServerFixture s) => this.s = s;

    // a customer contact who may sign in: returns its id and login (password "pw")
    async Task<(long id, string login)> Contact(string tok)
    {
        // A random login keeps contacts from different tests apart. The customer is created first
        // because a contact user (type 3) needs a customerId.
        var login = "cc" + Guid.NewGuid().ToString("N")[..8];
        var c = await s.Do(Post, "customer", new { name = "Cust " + login, active = true }, tok, want: Created);
        // allowLogin and a password let the contact sign in; the id is read from the answer's
        // data.
        var u = await s.Do(Post, "user", new { name = "Contact " + login, userType = 3, customerId = (long)c["data"]["id"], active = true, allowLogin = true, login, password = "pw" }, tok, want: Created);
        return ((long)u["data"]["id"], login);
    }

    /// <summary>
    /// Sets the user's reset code with an expiry the given number of hours from now; a negative
    /// count gives a code that has already expired.
    /// </summary>
    static void SetResetCode(long id, string code, int hours)
    {
        // A new context from the server's service provider; it is disposed at the end, after
        // SaveChanges has written the row.
        using var ct = ServiceProviderProvider.DBContext;
        // Single throws if no user has this id.
        var u = ct.User.Single(z => z.Id == id);
        (u.PasswordResetCode, u.PasswordResetCodeExpire) = (code, DateTime.UtcNow.AddHours(hours));
        ct.SaveChanges();
    }

    [Fact]
    public async Task ChangeAndResetPassword()
    {
        s.Unlock();
        var tok = await s.Login();
        var (id, login) = await Contact(tok);
        // The contact's own token authorises its password change.
        var ctok = await s.Login(login, "pw");
        await s.Do(Post, "auth/change-password", new { loginName = login, oldPassword = "pw", newPassword = "pw2", confirmPassword = "pw2" }, ctok, want: NoContent);
        ctok = await s.Login(login, "pw2");
        // New and confirm passwords differ, so the change is refused.
        await s.Do(Post, "auth/change-password", new { loginName = login, oldPassword = "pw2", newPassword = "a", confirmPassword = "b" }, ctok, want: BadRequest);

        // the reset code goes by e-mail: with no address none is made; the code itself is set here as the mailer would send it
        var err = await s.Do(Post, $"auth/request-reset-password/{id}", null, tok, want: BadRequest);
        Assert.Equal("EmailAddress", (string)err["error"]["details"][0]["target"]);
        SetResetCode(id, "CODE-" + login, 1);
        // This is sent with no token: the reset code alone authorises it.
        await s.Do(Post, "auth/reset-password", new { passwordResetCode = "CODE-" + login, password = "pw3" }, want: NoContent);
        // Login asserts a 200, which shows the new password works.
        await s.Login(login, "pw3");
        // a used code is gone, an expired one refused
        await s.Do(Post, "auth/reset-password", new { passwordResetCode = "CODE-" + login, password = "x" }, want: BadRequest);
        // This code expired an hour ago.
        SetResetCode(id, "OLD-" + login, -1);
        await s.Do(Post, "auth/reset-password", new { passwordResetCode = "OLD-" + login, password = "x" }, want: BadRequest);
    }

    [Fact]
    public async Task TwoFactorSignIn()
    {
        s.Unlock();
        var tok = await s.Login();
        var (id, login) = await Contact(tok);
        var ctok = await s.Login(login, "pw");
        // The answer holds a base64 QR code image and the secret in base32; OtpNet's Totp turns
        // that secret into the current PIN.
        var t = await s.Do(Get, "auth/totp", null, ctok);
        Assert.NotEmpty(Convert.FromBase64String((string)t["data"]["qrCode"]));
        var totp = new Totp(Base32Encoding.ToBytes((string)t["data"]["secret"]));
        // Validating a correct PIN here turns two-factor on for the contact, as the next sign-in
        // shows.
        var v = await s.Do(Post, "auth/totp-validate", new { pin = totp.ComputeTotp() }, ctok);
        Assert.True((bool)v["data"]["valid"]);

        // the password now gives only a temporary token; the PIN step gives the real one
        var a = await s.Do(Post, "auth", new { login, password = "pw" });
        Assert.Null(a["data"]["token"]);
        var temp = (string)a["data"]["tempToken"];
        // A wrong PIN sent with the temporary token gets 401.
        await s.Do(Post, "auth/tfa-authenticate", new { pin = "000000", tempToken = temp }, want: Unauthorized);
        var f = await s.Do(Post, "auth/tfa-authenticate", new { pin = totp.ComputeTotp(), tempToken = temp });
        ctok = (string)f["data"]["token"];

        // a contact may not turn off another user's two-factor; the superuser may turn off theirs
        await s.Do(Post, "auth/totp-disable/1", null, ctok, want: Forbidden);
        await s.Do(Post, $"auth/totp-disable/{id}", null, tok, want: NoContent);
        await s.Login(login, "pw");
    }

    [Fact]
    public async Task CreateReadUpdateDeleteUserAndOptions()
    {
        s.Unlock();
        var tok = await s.Login();
        var name = "Staff " + Guid.NewGuid().ToString("N")[..8];
        // no salt, login or password from the client: the server makes them
        var u = (JObject)(await s.Data(Post, "user", new { name, userType = 2, active = false, employeeNumber = "E1" }, tok, want: Created));
        var id = (long)u["id"];
        Assert.Equal("E1", (string)(await s.Data(Get, $"user/{id}", null, tok))["employeeNumber"]);
        Assert.Contains(await s.Data(Get, "user/list", null, tok), z => (long)z["id"] == id);
        // inside-type is true for this staff user. amsu is true with the superuser's token and
        // false with a contact's token, further down.
        Assert.True((bool)await s.Data(Get, $"user/inside-type/{id}", null, tok));
        Assert.True((bool)await s.Data(Get, "user/amsu", null, tok));

        // the migration plug-in's way: PUT the saved user back with login and password left null
        u["notes"] = "moved";
        u["login"] = null;
        u["password"] = null;
        // The first PUT carries the concurrency token from the create and succeeds. The second
        // sends that token again, now stale, and gets 409.
        await s.Do(Put, "user", u, tok);
        await s.Do(Put, "user", u, tok, want: Conflict);

        // User options are fetched and saved by the user's id; the PUT sends the whole fetched
        // object with phone and e-mail changed.
        var o = (JObject)(await s.Data(Get, $"user-option/{id}", null, tok));
        o["emailAddress"] = "staff@example.com";
        o["phone1"] = "555-0100";
        await s.Do(Put, $"user-option/{id}", o, tok);
        Assert.Equal("555-0100", (string)(await s.Data(Get, $"user-option/{id}", null, tok))["phone1"]);

        await s.Do(Delete, $"user/{id}", null, tok, want: NoContent);
        // Once deleted, the user gets 404.
        await s.Do(Get, $"user/{id}", null, tok, want: NotFound);
    }

    [Fact]
    public async Task UserRulesCapacityContactsAndRoles()
    {
        s.Unlock();
        var tok = await s.Login();
        // the licence with no key has no room for another active staff user
        var e = await s.Do(Post, "user", new { name = "Over capacity", userType = 2, active = true }, tok, want: BadRequest);
        Assert.Equal(2020, (int)e["error"]["details"][0]["error"]);
        // A contact (type 3) without a customerId is refused, and the detail's target names that
        // field.
        e = await s.Do(Post, "user", new { name = "No customer", userType = 3, active = true }, tok, want: BadRequest);
        Assert.Equal("CustomerId", (string)e["error"]["details"][0]["target"]);
        // Renaming the superuser is refused, even by the superuser.
        var su = (JObject)(await s.Data(Get, "user/1", null, tok));
        su["name"] = "Renamed";
        await s.Do(Put, "user", su, tok, want: BadRequest);

        var (id, login) = await Contact(tok);
        // The contact's customerId, read back from its user record, lists the contact among that
        // customer's contacts.
        var cust = (long)(await s.Data(Get, $"user/{id}", null, tok))["customerId"];
        Assert.Contains(await s.Data(Get, $"user/customer-contacts/{cust}", null, tok), z => (long)z["id"] == id);
        var ctok = await s.Login(login, "pw");
        Assert.False((bool)await s.Data(Get, "user/amsu", null, ctok));
        // The contact's token is refused the user list, user creation and the global settings.
        await s.Do(Get, "user/list", null, ctok, want: Forbidden);
        await s.Do(Post, "user", new { name = "x", userType = 2 }, ctok, want: Forbidden);
        await s.Do(Get, "global-biz-setting", null, ctok, want: Forbidden);
    }

    [Fact]
    public async Task GlobalSettingsSeedsEnumsRolesAndHello()
    {
        s.Unlock();
        var tok = await s.Login();
        var g = (JObject)(await s.Data(Get, "global-biz-setting", null, tok));
        g["phone1"] = "555-0199";
        // The PUT sends back the fetched object, concurrency token included, with phone1 changed.
        await s.Do(Put, "global-biz-setting", g, tok);
        Assert.Equal("555-0199", (string)(await s.Data(Get, "global-biz-setting", null, tok))["phone1"]);

        // Sets the next-number seed of type 26 to 700; the purchaseOrder seed read back then is at
        // least 700.
        await s.Do(Put, "global-biz-setting/seeds/26/700", null, tok);
        Assert.True((long)(await s.Data(Get, "global-biz-setting/seeds", null, tok))["purchaseOrder"] >= 700);
        // The same call for type 3 is refused.
        await s.Do(Put, "global-biz-setting/seeds/3/700", null, tok, want: BadRequest);

        Assert.Contains(await s.Data(Get, "enum-list/list/authorizationroles", null, tok), z => (int)z["id"] == 2);
        // With AsJson=true the roles come as one JSON string, which holds "User".
        Assert.Contains("\"User\"", (string)await s.Data(Get, "authorization-roles/list?AsJson=true", null, tok));
        // notify/hello needs no token; its data carries suIsDefault.
        Assert.NotNull((await s.Data(Get, "notify/hello"))["suIsDefault"]);
    }

    [Fact]
    public async Task FormCustomisationAndFormUserOptions()
    {
        s.Unlock();
        var tok = await s.Login();
        var fc = (JObject)(await s.Data(Get, "form-custom/User", null, tok));
        // The template is a JSON string holding an array of field rules, each with fld naming a
        // field of the form.
        fc["template"] = "[{\"fld\":\"Notes\",\"required\":false,\"hide\":true}]";
        await s.Do(Put, "form-custom/User", fc, tok);
        Assert.Contains("Notes", (string)(await s.Data(Get, "form-custom/User", null, tok))["template"]);
        // stale token, unknown field
        await s.Do(Put, "form-custom/User", fc, tok, want: Conflict);
        fc = (JObject)(await s.Data(Get, "form-custom/User", null, tok));
        fc["template"] = "[{\"fld\":\"NoSuchField\",\"required\":true}]";
        await s.Do(Put, "form-custom/User", fc, tok, want: BadRequest);

        // customer contacts are users: the Contact form's standard fields are the User model's
        fc = (JObject)(await s.Data(Get, "form-custom/Contact", null, tok));
        // Requiring Notes on the Contact form makes a contact created without notes fail, with
        // target Notes.
        fc["template"] = "[{\"fld\":\"Notes\",\"required\":true}]";
        await s.Do(Put, "form-custom/Contact", fc, tok);
        var cust = (long)(await s.Data(Post, "customer", new { name = "Form " + Guid.NewGuid(), active = true }, tok, want: Created))["id"];
        var e = await s.Do(Post, "user", new { name = "No notes", userType = 3, customerId = cust, active = false }, tok, want: BadRequest);
        Assert.Equal("Notes", (string)e["error"]["details"][0]["target"]);
        await s.Do(Post, "user", new { name = "Noted", userType = 3, customerId = cust, active = false, notes = "n" }, tok, want: Created);
        fc = (JObject)(await s.Data(Get, "form-custom/Contact", null, tok));
        // The template is set back to empty; otherwise contacts made by Contact, which have no
        // notes, would be refused in other tests on this server.
        fc["template"] = "[]";
        await s.Do(Put, "form-custom/Contact", fc, tok);

        // Options are stored per form key for the signed-in user; after the delete, the GET
        // answers 200 with null data.
        await s.Do(Post, "form-user-options", new { formKey = "Customer", options = "{\"cols\":2}" }, tok, want: Created);
        Assert.Equal("{\"cols\":2}", (string)(await s.Data(Get, "form-user-options/Customer", null, tok))["options"]);
        await s.Do(Delete, "form-user-options/Customer", null, tok, want: NoContent);
        Assert.Equal(JTokenType.Null, (await s.Data(Get, "form-user-options/Customer", null, tok)).Type);
    }
}

// Sends a request (a JToken body as JSON) and checks the status; Do returns the whole answer, Data its "data".
static class ServerCalls
{
    /// <summary>
    /// A JToken body is parsed again into a System.Text.Json element, so Send's JsonContent writes
    /// the same JSON text. Other bodies are passed on unchanged.
    /// </summary>
    public static async Task<JObject> Do(this ServerFixture s, HttpMethod m, string route, object body = null, string tok = null, HttpStatusCode want = HttpStatusCode.OK)
    {
        var r = await s.Send(m, route, body is JToken j ? JsonDocument.Parse(j.ToString()).RootElement : body, tok);
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(want == r.StatusCode, $"{m} {route}: {(int)r.StatusCode} {text}");
        // An answer that is not a JSON object, such as the empty body of a 204, gives null, so
        // Data is only used where an object comes back.
        return text.StartsWith("{") ? JObject.Parse(text) : null;
    }

    public static async Task<JToken> Data(this ServerFixture s, HttpMethod m, string route, object body = null, string tok = null, HttpStatusCode want = HttpStatusCode.OK)
        => (await s.Do(m, route, body, tok, want))["data"];
}
