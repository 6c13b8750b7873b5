using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.Util
{
    /// <summary>
    /// Stock data a new database is built with, loaded by the schema builder (AySchema):
    /// the stock translations, the superuser account and the stock report templates.
    /// Data files ship under the content root in resource/.
    /// </summary>
    internal static class PrimeData
    {
        //English first: it must get id 1, the reference translation
        private static readonly string[] STOCK_TRANSLATIONS = { "en", "es", "fr", "de" };

        private static string ResourceFolder(params string[] parts)
        {
            return Path.Combine(new[] { ServerBootConfig.AYANOVA_CONTENT_ROOT_PATH ?? Directory.GetCurrentDirectory(), "resource" }.Concat(parts).ToArray());
        }

        /// <summary>
        /// Loads the stock translations from resource/translations/{en,es,fr,de}.json (the same
        /// format a translation is exported and imported in).
        /// </summary>
        internal static async Task PrimeTranslations()
        {
            using (var conn = new NpgsqlConnection(ServerBootConfig.AYANOVA_DB_CONNECTION))
            {
                await conn.OpenAsync();
                foreach (var name in STOCK_TRANSLATIONS)
                {
                    var o = JObject.Parse(await File.ReadAllTextAsync(ResourceFolder("translations", name + ".json")));
                    long id;
                    using (var cmd = new NpgsqlCommand("INSERT INTO atranslation (name, baselanguage, stock, cjkindex) VALUES (@name, @baselanguage, true, @cjkindex) RETURNING id", conn))
                    {
                        cmd.Parameters.AddWithValue("name", (string)o["Name"]);
                        cmd.Parameters.AddWithValue("baselanguage", (string)o["BaseLanguage"]);
                        cmd.Parameters.AddWithValue("cjkindex", (bool?)o["CjkIndex"] ?? false);
                        id = (long)await cmd.ExecuteScalarAsync();
                    }
                    using (var import = await conn.BeginBinaryImportAsync("COPY atranslationitem (translationid, key, display) FROM STDIN (FORMAT BINARY)"))
                    {
                        foreach (JObject item in (JArray)o["TranslationItems"])
                        {
                            await import.StartRowAsync();
                            await import.WriteAsync(id, NpgsqlDbType.Bigint);
                            await import.WriteAsync((string)item["Key"], NpgsqlDbType.Text);
                            await import.WriteAsync((string)item["Display"], NpgsqlDbType.Text);
                        }
                        await import.CompleteAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Creates user 1, the superuser (login "superuser", password "l3tm3in"; change it after
        /// the first login or set AYANOVA_SET_SUPERUSER_PW).
        /// </summary>
        internal static async Task PrimeSuperUserAccount(AyContext ct)
        {
            long translationId = await ct.Translation.Where(z => z.Name == ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION).Select(z => z.Id).FirstOrDefaultAsync();
            if (translationId == 0) translationId = 1;
            var u = new User
            {
                Active = true,
                AllowLogin = true,
                Name = "SuperUser",
                Login = "superuser",
                Salt = Hasher.GenerateSalt(),
                //every full role: a restricted role would limit what the superuser sees and changes
                Roles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting |
                        AuthorizationRoles.Tech | AuthorizationRoles.OpsAdmin | AuthorizationRoles.Sales,
                UserType = UserType.NotService,
                Tags = new System.Collections.Generic.List<string>(),
                UserOptions = new UserOptions
                {
                    TranslationId = translationId,
                    Hour12 = true,
                    CurrencyName = "USD",
                    UiColor = "#000000FF"
                }
            };
            u.Password = Hasher.hash(u.Salt, "l3tm3in");
            await ct.User.AddAsync(u);
            await ct.SaveChangesAsync();
        }

        /// <summary>
        /// Imports the stock report templates (resource/rpt/stock-report-templates/*.ayrt, report
        /// export files), skipping any already present by name.
        /// </summary>
        internal static async Task PrimeReportTemplates()
        {
            var folder = ResourceFolder("rpt", "stock-report-templates");
            if (!Directory.Exists(folder)) return;
            using (var ct = ServiceProviderProvider.DBContext)
            {
                var biz = ReportBiz.GetBiz(ct);
                foreach (var file in Directory.GetFiles(folder, "*.ayrt").OrderBy(f => f))
                    await biz.ImportAsync(JObject.Parse(await File.ReadAllTextAsync(file)), true);
            }
        }
    }
}
