using System.Net;
using System.Text.Json;
using AyaNova.Util;
using Newtonsoft.Json.Linq;
using OtpNet;
using Xunit;

namespace AyaNova.Tests;

// Issue S4: sign-in (password change, reset, two-factor), users and user options, settings and forms.
// Without a key the licence holds one active staff user (the superuser): new staff users here are inactive,
// and the users who sign in are customer contacts, which the licence does not count.
[Collection("server")]
public class UserAndSettingsTests
{
    readonly ServerFixture s;
    public UserAndSettingsTests(ServerFixture s) => this.s = s;

    static object J(JToken o) => JsonDocument.Parse(o.ToString()).RootElement;
    async Task<JObject> Data(HttpResponseMessage r, HttpStatusCode want)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(want == r.StatusCode, $"{(int)r.StatusCode} {body}");
        return body.Length == 0 ? null : JObject.Parse(body);
    }

    // a customer contact who may sign in: returns its id and login (password "pw")
    async Task<(long id, string login)> Contact(string tok)
    {
        var login = "cc" + Guid.NewGuid().ToString("N")[..8];
        var c = await Data(await s.Send(HttpMethod.Post, "customer", new { name = "Cust " + login, active = true }, tok), HttpStatusCode.Created);
        var u = await Data(await s.Send(HttpMethod.Post, "user", new { name = "Contact " + login, userType = 3, customerId = (long)c["data"]["id"], active = true, allowLogin = true, login, password = "pw" }, tok), HttpStatusCode.Created);
        return ((long)u["data"]["id"], login);
    }

    [Fact]
    public async Task ChangeAndResetPassword()
    {
        s.Unlock();
        var tok = await s.Login();
        var (id, login) = await Contact(tok);
        var ctok = await s.Login(login, "pw");
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Post, "auth/change-password", new { loginName = login, oldPassword = "pw", newPassword = "pw2", confirmPassword = "pw2" }, ctok)).StatusCode);
        ctok = await s.Login(login, "pw2");
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Post, "auth/change-password", new { loginName = login, oldPassword = "pw2", newPassword = "a", confirmPassword = "b" }, ctok)).StatusCode);

        // the reset code goes by e-mail: with no address none is made; the code itself is set here as the mailer would send it
        var err = await Data(await s.Send(HttpMethod.Post, $"auth/request-reset-password/{id}", null, tok), HttpStatusCode.BadRequest);
        Assert.Equal("EmailAddress", (string)err["error"]["details"][0]["target"]);
        using (var ct = ServiceProviderProvider.DBContext)
        {
            var u = ct.User.Single(z => z.Id == id);
            u.PasswordResetCode = "CODE-" + login;
            u.PasswordResetCodeExpire = DateTime.UtcNow.AddHours(1);
            ct.SaveChanges();
        }
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Post, "auth/reset-password", new { passwordResetCode = "CODE-" + login, password = "pw3" }, null)).StatusCode);
        await s.Login(login, "pw3");
        // a used code is gone, an expired one refused
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Post, "auth/reset-password", new { passwordResetCode = "CODE-" + login, password = "x" }, null)).StatusCode);
        using (var ct = ServiceProviderProvider.DBContext)
        {
            var u = ct.User.Single(z => z.Id == id);
            u.PasswordResetCode = "OLD-" + login;
            u.PasswordResetCodeExpire = DateTime.UtcNow.AddHours(-1);
            ct.SaveChanges();
        }
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Post, "auth/reset-password", new { passwordResetCode = "OLD-" + login, password = "x" }, null)).StatusCode);
    }

    [Fact]
    public async Task TwoFactorSignIn()
    {
        s.Unlock();
        var tok = await s.Login();
        var (id, login) = await Contact(tok);
        var ctok = await s.Login(login, "pw");
        var t = await Data(await s.Send(HttpMethod.Get, "auth/totp", null, ctok), HttpStatusCode.OK);
        Assert.NotEmpty(Convert.FromBase64String((string)t["data"]["qrCode"]));
        var totp = new Totp(Base32Encoding.ToBytes((string)t["data"]["secret"]));
        var v = await Data(await s.Send(HttpMethod.Post, "auth/totp-validate", new { pin = totp.ComputeTotp() }, ctok), HttpStatusCode.OK);
        Assert.True((bool)v["data"]["valid"]);

        // the password now gives only a temporary token; the PIN step gives the real one
        var a = await Data(await s.Send(HttpMethod.Post, "auth", new { login, password = "pw" }), HttpStatusCode.OK);
        Assert.Null(a["data"]["token"]);
        var temp = (string)a["data"]["tempToken"];
        Assert.Equal(HttpStatusCode.Unauthorized, (await s.Send(HttpMethod.Post, "auth/tfa-authenticate", new { pin = "000000", tempToken = temp })).StatusCode);
        var f = await Data(await s.Send(HttpMethod.Post, "auth/tfa-authenticate", new { pin = totp.ComputeTotp(), tempToken = temp }), HttpStatusCode.OK);
        ctok = (string)f["data"]["token"];

        // a contact may not turn off another user's two-factor; the superuser may turn off theirs
        Assert.Equal(HttpStatusCode.Forbidden, (await s.Send(HttpMethod.Post, "auth/totp-disable/1", null, ctok)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Post, $"auth/totp-disable/{id}", null, tok)).StatusCode);
        await s.Login(login, "pw");
    }

    [Fact]
    public async Task CreateReadUpdateDeleteUserAndOptions()
    {
        s.Unlock();
        var tok = await s.Login();
        var name = "Staff " + Guid.NewGuid().ToString("N")[..8];
        // no salt, login or password from the client: the server makes them
        var u = (JObject)(await Data(await s.Send(HttpMethod.Post, "user", new { name, userType = 2, active = false, employeeNumber = "E1" }, tok), HttpStatusCode.Created))["data"];
        var id = (long)u["id"];
        Assert.Equal("E1", (string)(await Data(await s.Send(HttpMethod.Get, $"user/{id}", null, tok), HttpStatusCode.OK))["data"]["employeeNumber"]);
        Assert.Contains((await Data(await s.Send(HttpMethod.Get, "user/list", null, tok), HttpStatusCode.OK))["data"], z => (long)z["id"] == id);
        Assert.True((bool)(await Data(await s.Send(HttpMethod.Get, $"user/inside-type/{id}", null, tok), HttpStatusCode.OK))["data"]);
        Assert.True((bool)(await Data(await s.Send(HttpMethod.Get, "user/amsu", null, tok), HttpStatusCode.OK))["data"]);

        // the migration plug-in's way: PUT the saved user back with login and password left null
        u["notes"] = "moved";
        u["login"] = null;
        u["password"] = null;
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Put, "user", J(u), tok)).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await s.Send(HttpMethod.Put, "user", J(u), tok)).StatusCode);

        var o = (JObject)(await Data(await s.Send(HttpMethod.Get, $"user-option/{id}", null, tok), HttpStatusCode.OK))["data"];
        o["emailAddress"] = "staff@example.com";
        o["phone1"] = "555-0100";
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Put, $"user-option/{id}", J(o), tok)).StatusCode);
        Assert.Equal("555-0100", (string)(await Data(await s.Send(HttpMethod.Get, $"user-option/{id}", null, tok), HttpStatusCode.OK))["data"]["phone1"]);

        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Delete, $"user/{id}", null, tok)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, $"user/{id}", null, tok)).StatusCode);
    }

    [Fact]
    public async Task UserRulesCapacityContactsAndRoles()
    {
        s.Unlock();
        var tok = await s.Login();
        // the licence with no key has no room for another active staff user
        var e = await Data(await s.Send(HttpMethod.Post, "user", new { name = "Over capacity", userType = 2, active = true }, tok), HttpStatusCode.BadRequest);
        Assert.Equal(2020, (int)e["error"]["details"][0]["error"]);
        e = await Data(await s.Send(HttpMethod.Post, "user", new { name = "No customer", userType = 3, active = true }, tok), HttpStatusCode.BadRequest);
        Assert.Equal("CustomerId", (string)e["error"]["details"][0]["target"]);
        var su = (JObject)(await Data(await s.Send(HttpMethod.Get, "user/1", null, tok), HttpStatusCode.OK))["data"];
        su["name"] = "Renamed";
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Put, "user", J(su), tok)).StatusCode);

        var (id, login) = await Contact(tok);
        var cust = (long)(await Data(await s.Send(HttpMethod.Get, $"user/{id}", null, tok), HttpStatusCode.OK))["data"]["customerId"];
        Assert.Contains((await Data(await s.Send(HttpMethod.Get, $"user/customer-contacts/{cust}", null, tok), HttpStatusCode.OK))["data"], z => (long)z["id"] == id);
        var ctok = await s.Login(login, "pw");
        Assert.False((bool)(await Data(await s.Send(HttpMethod.Get, "user/amsu", null, ctok), HttpStatusCode.OK))["data"]);
        Assert.Equal(HttpStatusCode.Forbidden, (await s.Send(HttpMethod.Get, "user/list", null, ctok)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await s.Send(HttpMethod.Post, "user", new { name = "x", userType = 2 }, ctok)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await s.Send(HttpMethod.Get, "user-option/1", null, ctok)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await s.Send(HttpMethod.Get, "global-biz-setting", null, ctok)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Get, "global-biz-setting/client", null, ctok)).StatusCode);
    }

    [Fact]
    public async Task GlobalSettingsSeedsEnumsRolesAndHello()
    {
        s.Unlock();
        var tok = await s.Login();
        var g = (JObject)(await Data(await s.Send(HttpMethod.Get, "global-biz-setting", null, tok), HttpStatusCode.OK))["data"];
        g["phone1"] = "555-0199";
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Put, "global-biz-setting", J(g), tok)).StatusCode);
        Assert.Equal("555-0199", (string)(await Data(await s.Send(HttpMethod.Get, "global-biz-setting", null, tok), HttpStatusCode.OK))["data"]["phone1"]);

        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Put, "global-biz-setting/seeds/26/700", null, tok)).StatusCode);
        Assert.True((long)(await Data(await s.Send(HttpMethod.Get, "global-biz-setting/seeds", null, tok), HttpStatusCode.OK))["data"]["purchaseOrder"] >= 700);
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Put, "global-biz-setting/seeds/3/700", null, tok)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Put, "global-biz-setting/seeds/26/0", null, tok)).StatusCode);

        var roles = (JArray)(await Data(await s.Send(HttpMethod.Get, "enum-list/list/authorizationroles", null, tok), HttpStatusCode.OK))["data"];
        Assert.Contains(roles, z => (int)z["id"] == 2);
        Assert.Contains((await Data(await s.Send(HttpMethod.Get, "enum-list/listkeys", null, tok), HttpStatusCode.OK))["data"], z => (string)z["key"] == "UserType");
        Assert.Contains("\"User\"", (string)(await Data(await s.Send(HttpMethod.Get, "authorization-roles/list?AsJson=true", null, tok), HttpStatusCode.OK))["data"]);
        Assert.NotNull((await Data(await s.Send(HttpMethod.Get, "notify/hello"), HttpStatusCode.OK))["data"]["suIsDefault"]);
    }

    [Fact]
    public async Task FormCustomisationAndFormUserOptions()
    {
        s.Unlock();
        var tok = await s.Login();
        var fc = (JObject)(await Data(await s.Send(HttpMethod.Get, "form-custom/User", null, tok), HttpStatusCode.OK))["data"];
        fc["template"] = "[{\"fld\":\"Notes\",\"required\":false,\"hide\":true}]";
        Assert.Equal(HttpStatusCode.OK, (await s.Send(HttpMethod.Put, "form-custom/User", J(fc), tok)).StatusCode);
        Assert.Contains("Notes", (string)(await Data(await s.Send(HttpMethod.Get, "form-custom/User", null, tok), HttpStatusCode.OK))["data"]["template"]);
        // stale token, unknown field, unknown form
        Assert.Equal(HttpStatusCode.Conflict, (await s.Send(HttpMethod.Put, "form-custom/User", J(fc), tok)).StatusCode);
        fc = (JObject)(await Data(await s.Send(HttpMethod.Get, "form-custom/User", null, tok), HttpStatusCode.OK))["data"];
        fc["template"] = "[{\"fld\":\"NoSuchField\",\"required\":true}]";
        Assert.Equal(HttpStatusCode.BadRequest, (await s.Send(HttpMethod.Put, "form-custom/User", J(fc), tok)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await s.Send(HttpMethod.Get, "form-custom/NoSuchForm", null, tok)).StatusCode);

        Assert.Equal(HttpStatusCode.Created, (await s.Send(HttpMethod.Post, "form-user-options", new { formKey = "Customer", options = "{\"cols\":2}" }, tok)).StatusCode);
        Assert.Equal("{\"cols\":2}", (string)(await Data(await s.Send(HttpMethod.Get, "form-user-options/Customer", null, tok), HttpStatusCode.OK))["data"]["options"]);
        Assert.Equal(HttpStatusCode.NoContent, (await s.Send(HttpMethod.Delete, "form-user-options/Customer", null, tok)).StatusCode);
        Assert.Equal(JTokenType.Null, (await Data(await s.Send(HttpMethod.Get, "form-user-options/Customer", null, tok), HttpStatusCode.OK))["data"].Type);
    }
}
