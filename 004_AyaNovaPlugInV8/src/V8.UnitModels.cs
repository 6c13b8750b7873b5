/*
 * Copies each unit model from the v7 business layer to the v8 server over its REST API, one record
 * at a time. Unique-name tracking is reset first. The custom field schema is exported before any
 * record, and the field ids it returns select each record's custom field values. Each record is
 * posted, mapped from its v7 id to the new v8 id, then given attachments, wiki and documents, with
 * a second PUT only when wiki or documents add content. The progress form's KeepGoing flag is
 * checked before the run and before each record, so a cancel stops between records.
 */
using System;
using System.Net.Http;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http.Headers;
using AyaNova.PlugIn;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using GZTW.AyaNova.BLL;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        public async Task ExportUnitModels(ProgressForm progress)
        {
            //ClearUniqueNameNames
            ResetUniqueNames();

            if (!progress.KeepGoing)
                return;

            progress.Op("Start Unit models export");
            progress.SubOp("");
            string objName = "UnitModel";

            var ObjectCustomFieldData = ObjectHasCustomFieldDataToExport(objName);
            // Custom field values are added to records only when a custom field data object was
            // found for this type.
            bool haveCustFields = ObjectCustomFieldData != null;
            List<int> customFields = await ExportCustomFieldSchema(ObjectCustomFieldData, objName, objName);

            List<int> customFieldIds = customFields;

            // The pick list only supplies IDs; each full record is loaded separately with
            // UnitModel.GetItem.
            var sql = GZTW.AyaNova.BLL.PickListAutoComplete.GetList("**", "unitmodel");
            progress.Append("Exporting " + sql.Count.ToString() + " " + objName + "s");

            foreach (GZTW.AyaNova.BLL.PickListAutoComplete.PickListAutoCompleteInfo Thing in sql)
            {
                //cancellation token
                if (!progress.KeepGoing)
                    return;

                List<string> tags = new List<string>();
                AddImportTag(tags);

                UnitModel X = UnitModel.GetItem(Thing.ID);

                var TAID = new TypeAndID(RootObjectTypes.UnitModel, X.ID);

                //create
                dynamic theThingie = new JObject();
                string tmpName = X.ModelNumber + " " + X.Name;
                tmpName = tmpName.Trim();
                progress.Op(objName + " " + tmpName);
                if (string.IsNullOrWhiteSpace(tmpName))
                    tmpName = "0";
                theThingie.name = GetUniqueName(tmpName);

                theThingie.active = X.Active;
                theThingie.notes = X.Notes;
                // An empty vendor Guid means no vendor, so vendorId is left off the JSON rather
                // than mapped.
                if (X.VendorID != Guid.Empty)
                    theThingie.vendorId = await Getv7v8IdMap(X.VendorID, RootObjectTypes.Vendor, true);

                theThingie.upc = X.UPC;
                theThingie.lifeTimeWarranty = X.LifeTimeWarranty;
                theThingie.introducedDate = util.DateToV8(X.IntroducedDate);
                theThingie.discontinued = X.Discontinued;
                theThingie.discontinuedDate = util.DateToV8(X.DiscontinuedDate);
                theThingie.warrantyLength = X.WarrantyLength;
                theThingie.warrantyTerms = X.WarrantyTerms;

                // The v7 category is carried over as a tag, not as a field.
                TagFromv7Guid(X.UnitModelCategoryID, tags);

                SetTags(theThingie, tags);

                //Custom fields
                if (haveCustFields)
                    theThingie.customFields = CustomFieldData(X, customFieldIds);

                //Post the thing
                var RESULT = await util.PostAsync("unit-model", theThingie);
                //get the new v8 id
                long v8NewId = util.IdFromResponse(RESULT);
                //add v8v7 map item
                Addv7v8IdMap(X.ID, v8NewId);

                await ExportAttachments(TAID, progress, util.AyaType.UnitModel);

                //work from the saved object so the update carries the current concurrency data
                bool repost = false;
                theThingie = RESULT.ObjectResponse["data"];
                //Wiki
                if (WikiPage.HasWiki(X.ID))
                {
                    theThingie.wiki = await GetWikiContent(TAID);
                    // Setting repost here means a record with no wiki and no documents needs only
                    // the original POST.
                    repost = true;
                }
                //Docs
                string newnotes = await ExportDocs(TAID, X.Docs, progress, util.AyaType.UnitModel);
                if (!string.IsNullOrEmpty(newnotes))
                {
                    // The document text goes after a dashed separator on the saved object's notes,
                    // so the existing notes stay in place.
                    theThingie.notes += "\n-----------------\n" + newnotes;
                    repost = true;
                }
                //Now do an update with any changes from document or wiki attachments
                if (repost)
                    await util.PutAsync("unit-model", theThingie);

                //Get v8 user ids for original created and modified user
                long v7createdByUserId = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(X.Creator);
                // Creator and modifier are resolved to v8 user ids, substituting one if needed,
                // and then logged with the original v7 created and modified times.
                long v7modifiedByUserId = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(X.Modifier);
                //Event log
                await util.EventLog(util.AyaType.UnitModel, v8NewId, v7createdByUserId, v7modifiedByUserId, X.Created, X.Modified);
            }

        }
    }
}
