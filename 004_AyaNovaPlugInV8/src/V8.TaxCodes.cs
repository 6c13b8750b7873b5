/*
 * Copies every tax code from the v7 business layer to the v8 server, one POST to the tax-code
 * endpoint per code. For each code it builds a JSON object, records the v7-to-v8 id mapping and
 * writes an event-log entry carrying the original creator, modifier and timestamps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {
        #region Export Taxcodes


        async Task ExportTaxCodes(ProgressForm progress)
        {
            ResetUniqueNames();
            if (!progress.KeepGoing)
                return;
            progress.Op("Start Tax codes export");
            progress.SubOp("");
            string dataname = "TaxCode";
            GZTW.AyaNova.BLL.TaxCodes TaxCodes;
            TaxCodes = GZTW.AyaNova.BLL.TaxCodes.GetItems();
            progress.Append("Exporting " + TaxCodes.Count + " " + dataname + "s");
            foreach (GZTW.AyaNova.BLL.TaxCode one in TaxCodes)
            {
                // Checked per item, so a cancel stops between posts; codes already posted stay on
                // the server.
                if (!progress.KeepGoing)
                    return;
                List<string> Tags = new List<string>();
                AddImportTag(Tags);
                dynamic oApiObject = new JObject();
                oApiObject.name = GetUniqueName(one.Name);
                // Runs after GetUniqueName, so a skipped duplicate still went through name
                // uniquing.
                if(IsDuplicatev7v8IdMapItem(one.ID, one.Name, progress)) continue;
                progress.Op(dataname + " " + oApiObject.name);
                oApiObject.active = one.Active;
                // Fractional rates become percentages, e.g. 0.07 becomes 7.
                oApiObject.taxAPct = one.TaxA * 100;
                oApiObject.taxBPct = one.TaxB * 100;
                oApiObject.taxOnTax = one.TaxOnTax;
                SetTags(oApiObject, Tags);

                var a = await util.PostAsync("tax-code", oApiObject);
                long v8id = util.IdFromResponse(a);
                // The v8 id comes from the POST response and is stored against the v7 id.
                Addv7v8IdMap(one.ID, v8id);

                await util.EventLog(util.AyaType.TaxCode, v8id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(one.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(one.Modifier), one.Created, one.Modified);

            }
        }


        #endregion Export TaxCodes


    }
}
