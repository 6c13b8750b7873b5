/*
 * Exports every loan item from the v7 business layer to the v8 server as a loan unit. The custom
 * field schema is exported first, and the field ids it returns drive each item's custom field
 * data. For each item, a JSON object is built with a unique name, rates, notes and a region tag,
 * then posted. The v7-to-v8 id mapping is recorded, attachments are uploaded, and the server's
 * copy is updated with wiki and doc content when present. The progress form's KeepGoing flag is
 * checked before the export and before each item, so cancelling stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GZTW.AyaNova.BLL;

namespace AyaNova.PlugIn.V8
{
    partial class V8
    {

        private async Task ExportLoanItems(ProgressForm progress)
        {
            ResetUniqueNames();
            if (!progress.KeepGoing) return;
            progress.Op("Start Loan item export");
            progress.SubOp("");
            string EXPORTOBJECTNAME = "LoanItem";          //PickListAutoComplete type name
            string AYANOVAOBJECTNAME = "LoanUnit";//AyaNova object name to export to JSON
            ObjectCustomFields customFieldsIDsList = ObjectHasCustomFieldDataToExport(EXPORTOBJECTNAME);
            // A null result means there is no custom field data for this type, so items get no
            // customFields property.
            bool bExportingCustomFields = (customFieldsIDsList != null);
            List<int> customFieldIDs = await ExportCustomFieldSchema(customFieldsIDsList, EXPORTOBJECTNAME, AYANOVAOBJECTNAME);

            //Get all the item names
            GZTW.AyaNova.BLL.PickListAutoComplete items = GZTW.AyaNova.BLL.PickListAutoComplete.GetList("**", "loanitem");
            progress.Append("Exporting " + items.Count.ToString() + " " + EXPORTOBJECTNAME + "s");

            foreach (GZTW.AyaNova.BLL.PickListAutoComplete.PickListAutoCompleteInfo pi in items)
            {
                if (!progress.KeepGoing) return;
                List<string> tags = new List<string>();
                AddImportTag(tags);
                //Export contents
                var d = GZTW.AyaNova.BLL.LoanItem.GetItem(pi.ID);

                // This type-and-id pair identifies the v7 item for the attachment, wiki and docs
                // lookups below.
                var att = new GZTW.AyaNova.BLL.TypeAndID(GZTW.AyaNova.BLL.RootObjectTypes.LoanItem, d.ID);

                //unique name and id mapping
                dynamic J = new JObject();
                J.name = GetUniqueName(d.Name);
                // Items whose v7 id is already mapped are skipped here, before anything is posted.
                if (IsDuplicatev7v8IdMapItem(d.ID, d.Name, progress)) continue;

                //progress
                progress.Op(EXPORTOBJECTNAME + " " + J.name);

                J.active = d.Active;

                J.notes = d.Notes;
                J.serial = d.Serial;
                J.rateHour = d.RateHour;
                J.rateHalfDay = d.RateHalfDay;
                J.rateDay = d.RateDay;
                J.rateWeek = d.RateWeek;
                J.rateMonth = d.RateMonth;
                J.rateYear = d.RateYear;
                J.defaultRate = 1;//units only filter by these two by default

                TagFromv7Guid(d.RegionID, tags);

                SetTags(J, tags);

                if (bExportingCustomFields)
                {
                    J.customFields = CustomFieldData(d, customFieldIDs);
                }

                dynamic r = await util.PostAsync("loan-unit", J);
                // The id from the post response becomes the v8 id mapped to the v7 id, and the
                // event log below uses it too.
                long objectId = util.IdFromResponse(r);
                Addv7v8IdMap(d.ID, objectId);

                await ExportAttachments(att, progress, util.AyaType.LoanUnit);

                bool bUpdateJSONObject = false;
                // J is replaced with the server's returned record, so any later PUT sends that
                // stored version rather than the request object.
                J = r.ObjectResponse["data"];

                //Does it have a wiki page?
                if (WikiPage.HasWiki(d.ID))
                {
                    J.wiki = await GetWikiContent(att);
                    bUpdateJSONObject = true;
                }

                //Does it have "docs" (comments)?
                string extractedNotes = await ExportDocs(att, d.Docs, progress, util.AyaType.LoanUnit);
                if (!string.IsNullOrEmpty(extractedNotes))
                {
                    // Extracted doc text is appended after a separator line, so existing notes are
                    // kept.
                    J.notes = J.notes + "\n-----------------\n" + extractedNotes;
                    bUpdateJSONObject = true;
                }

                // The second request is sent only when wiki or doc content changed the record.
                if (bUpdateJSONObject)
                {
                    await util.PutAsync("loan-unit", J);
                }


                //event log
                await util.EventLog(util.AyaType.LoanUnit, objectId, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(d.Creator),
                                                        await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(d.Modifier), d.Created, d.Modified
                    );

            }//foreach

        }//ExportLoanItemsAsync
    }//class

}//ns
