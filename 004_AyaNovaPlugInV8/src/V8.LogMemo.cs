/*
 * Sends the migration log as a memo: it builds a JSON payload with recipient ids and a memo
 * object, then posts it to the "memo" endpoint through util.PostAsync, and any failure is written
 * back to the progress form instead of being thrown.
 */
using System;
using System.Windows.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GZTW.AyaNova.BLL;
using System.Net.Http.Headers;

namespace AyaNova.PlugIn.V8
{
/// <summary>
/// Provides V8 Migrate plug-in
/// </summary>
internal partial class V8 : IAyaNovaPlugin
{
    /// <summary>
    /// The caller must finish appending to the progress form first, because only the text present
    /// at this call is sent.
    /// </summary>
    private async Task PostExportLogToV8(ProgressForm progress)
    {
        //post memo with log to anounce
        try
        {
            // The payload's top level holds two keys: "users" for the recipient ids and "memo" for
            // the message fields.
            var d = new JObject();
            var memo = new JObject();
            JArray users = new JArray();
            memo.Add("fromId", 1);
            memo.Add("toId", 1);
            memo.Add("name", "V8 Migrate - post migrate log and instructions");
            // The body holds three manual links built from util.GuessClientUrl, then
            // progress.AllText between marker lines.
            memo.Add("notes", "Hello, this is an automated memo from the v8 migrate utility.\n\nImportant manual pages related to Migration:\n\nChanges in AyaNova 8 for users:\n"+util.GuessClientUrl+"docs/ay-start-changes-from-v7/\n\nTechnical changes in AyaNova 8 for system administrators:\n"+util.GuessClientUrl+"docs/ops-technical-changes-from-v7/\n\nMigration guide and recommended post migrate steps:\n"+util.GuessClientUrl+"docs/ay-biz-admin-import-v7/\n\n\nLog:\n######## V8 Migrate log ########\n"+progress.AllText+"\n################################\n");
            memo.Add("replied", false);
            // The send time is the current UTC time in round-trip "o" format, converted by
            // util.DateToV8.
            memo.Add("sent", util.DateToV8(DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture), false));
            memo.Add("viewed", false);
            users.Add(-7);
            d.Add("users", users);
            d.Add("memo", memo);
            await util.PostAsync("memo", d);
        }
        catch (Exception ex)
        {
            // Only the exception message is kept, so the migration carries on after a failed post.
            progress.Append("Error attempting to post migrate log to v8 superuser memo:\n" + ex.Message);
        }
    }
}
}
