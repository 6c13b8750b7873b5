using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using AyaNova.PlugIn;

using GZTW.AyaNova.BLL;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8:IAyaNovaPlugin
    {
#if LOCALES_TRANSLATION_ITEMS // repeat of V8.IdMap's TranslationItem/UpdateTranslationItem: V8.IdMap's copy builds
        /// <summary>
        /// Shape of one item in the server's translation data; only Key is matched, Id and
        /// Concurrency are sent back unchanged.
        /// </summary>
        public class TranslationItem
        {
            public long Id { get; set; }
            public uint Concurrency { get; set; }
            public string Key { get; set; }
            public string DisplayText { get; set; }
        }
        public class UpdateTranslationItem
        {
            public long Id { get; set; }
            public uint Concurrency { get; set; }
            public string NewText { get; set; }
        }
#endif

        async Task ExportLocales(ProgressForm progress)
        {
            
            // Checked before the work starts and again at each locale, so a cancel stops between
            // locales, never partway through one.
            if (!progress.KeepGoing) return;
            progress.Op("Start Locales export");
            progress.SubOp("");
            progress.Append("Exporting customized Locales");

            LocaleList locales = LocaleList.GetList();
            foreach (LocaleList.LocaleListInfo li in locales)
            {
                // Unique names are reset for every locale, so GetUniqueName only avoids clashes
                // within this one locale's naming.
                ResetUniqueNames();

                if (!progress.KeepGoing) return;

                //Load the locale to EXPORT, might be a customized locale or a base one
                LocalizedTextTable ltable = LocalizedTextTable.Load(li.Locale);

                progress.Op("Checking if locale " + li.Locale + " is customized");
                // Stock locales are skipped; only customised ones are copied to the server.
                if (!util.LocaleIsCustomized(li.Locale, ltable, progress))
                    continue;


                //Determine closest base one and use it for our import into the customized locale
                string sourcebase = GuessCustomLocaleSourceLanguage(ltable);
                List<UpdateTranslationItem> update = new List<UpdateTranslationItem>();
                string uniquename = GetUniqueName(li.Locale + " (" + sourcebase + ")");
                
                progress.Append(
                    "ACTION REQUIRED: migrating a custom locale '" + li.Locale + "' to v8 as '" + uniquename
                    + "'. We do not recommend using migrated locales, see the Migration guide 'Localized Text' section for guidance."
                    );

                progress.SubOp("Is custom and closest match to " + sourcebase);

                progress.Op("Exporting " + li.Locale + " to " + uniquename);
                // Maps the guessed stock language to the server's translation id to duplicate; any
                // other value, including "en", falls back to 1.
                int cjk = 1;
                switch (sourcebase)
                {
                    case "fr":
                        cjk = 3;
                        break;
                    case "de":
                        cjk = 4;
                        break;
                    case "es":
                        cjk = 2;
                        break;
                }

                //Post a duplicate translation
                util.ApiResponse r = await util.PostAsync("translation/duplicate/" + cjk.ToString(), null);
                //Extract the new ID
                long newid = util.IdFromResponse(r);

                //Update the name (do it as separate op so we do not need to make another call
                // to get the new concurrency value of the object
                dynamic j = new JObject();
                // The rename reuses the id and concurrency returned by the duplicate call, so the
                // PUT must follow it directly; baseLanguage and cjkIndex are copied through so the
                // rename leaves them unchanged.
                j.id = r.ObjectResponse["data"]["id"];
                j.concurrency = r.ObjectResponse["data"]["concurrency"];
                j.name = uniquename;
                j.stock = false;
                j.baseLanguage = r.ObjectResponse["data"]["baseLanguage"];
                j.cjkIndex = r.ObjectResponse["data"]["cjkIndex"];
                dynamic rUpdated = await util.PutAsync("translation", j);
                util.CTokenFromResponse(rUpdated);

                //Move the ID into the locale map
                if (!LocaleMap.ContainsKey(li.Locale))
                    LocaleMap.Add(li.Locale, newid);


                // The item ids and concurrency values come from the duplicate response, which
                // saves a separate fetch before the update.
                List<TranslationItem> translationItems = ((JArray)r.ObjectResponse["data"]["translationItems"]).ToObject<List<TranslationItem>>();

                //Compile a list of translation items to update in v8
                List<string> AlreadySeenKeys = new List<string>();



                foreach (var a in ltable.LT)
                {

                    progress.SubOp("Processing key: " + a.Key);

                    string v8key = Translatev7TranslationKey(a.Key);

                    //skip translations we don't want to bring over
                    if (v8key == "**SKIP**")
                        continue;

                    //No dupes, maps multiple v7 translations sometimes to a single translation in v8 (stockticket/ticket issue for example)
                    if (AlreadySeenKeys.Contains(v8key))
                        continue;

                    AlreadySeenKeys.Add(v8key);


                    // Only keys that exist in the duplicated translation get an update; v7 texts
                    // with no matching v8 key are dropped without notice.
                    TranslationItem t7 = translationItems.FirstOrDefault(m => m.Key == v8key);

                    if (t7 != null)
                        update.Add(new UpdateTranslationItem()
                        {
                            Id = t7.Id,
                            Concurrency = t7.Concurrency,
                            NewText = a.Value
                        });

                }

                //Post it
                progress.SubOp("Posting translation " + uniquename + " to server ");
                // All changed items go up in a single call; if no key matched, an empty array is
                // still sent.
                await util.PutAsync("translation/updatetranslationitemsdisplaytext", JArray.FromObject(update));

                progress.Op("");
                progress.SubOp("");
            }

            progress.Op("");
            progress.SubOp("");

        }


    }
}
