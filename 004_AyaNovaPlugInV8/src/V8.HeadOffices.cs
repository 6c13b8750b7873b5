/*
 * Exports each head office to the new server as a JSON record, then links its attachments, wiki,
 * documents and event log to the created id. ExportHeadOffices first sends the custom field
 * schema, whose returned list is later used to build each record's custom field data. Each head
 * office is posted, its source-to-new id mapping is stored, and the POST reply is passed to
 * WikiAndDocs. WikiAndDocs edits that reply and puts it back only when a wiki page or document
 * notes exist. A cancelled run stops before the next head office, so earlier ones stay created and
 * mapped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>Head offices, before the clients that refer to them.</summary>
        private async Task ExportHeadOffices(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start Head office export");
            progress.SubOp("");
            ResetUniqueNames();
            var customFields = ObjectHasCustomFieldDataToExport("HeadOffice");
            List<int> dateFields = await ExportCustomFieldSchema(customFields, "HeadOffice", "HeadOffice");

            var picks = PickListAutoComplete.GetList("**", "headoffice");
            progress.Append("Exporting " + picks.Count + " Head offices");
            foreach (PickListAutoComplete.PickListAutoCompleteInfo pick in picks)
            {
                if (!progress.KeepGoing) return;
                HeadOffice h = HeadOffice.GetItem(pick.ID);
                var ti = new TypeAndID(RootObjectTypes.HeadOffice, h.ID);
                // A head office whose source id is already mapped is skipped before any object is
                // built or posted.
                if (IsDuplicatev7v8IdMapItem(h.ID, h.Name, progress)) continue;
                var tags = new List<string>();
                AddImportTag(tags);

                dynamic o = new JObject();
                o.name = GetUniqueName(h.Name);
                progress.Op("Head office " + o.name);
                o.active = h.Active;
                o.notes = h.Notes;
                o.webAddress = h.WebAddress;
                o.accountNumber = h.AccountNumber;
                if (h.ContractID != Guid.Empty)
                {
                    // With no patching and doNotFail set, an unmapped contract yields 0, which
                    // becomes null. In that case both the contract id and its expiry are left off
                    // rather than failing the export.
                    long? contractId = await Getv7v8IdMapNullOk(h.ContractID, RootObjectTypes.Contract, false, true);
                    if (contractId != null)
                    {
                        o.contractId = contractId;
                        o.contractExpires = util.DateToV8(h.ContractExpires);
                    }
                }
                o.phone1 = h.Phone1;
                o.phone2 = h.Phone2;
                o.phone3 = h.Phone3;
                o.phone4 = h.Phone4;
                o.phone5 = h.Phone5;
                o.emailAddress = h.Email;
                o.postAddress = h.MailToAddress.DeliveryAddress;
                o.postCity = h.MailToAddress.City;
                o.postRegion = h.MailToAddress.StateProv;
                o.postCountry = h.MailToAddress.Country;
                o.postCode = h.MailToAddress.Postal;
                o.address = h.GoToAddress.DeliveryAddress;
                o.city = h.GoToAddress.City;
                o.region = h.GoToAddress.StateProv;
                o.country = h.GoToAddress.Country;
                o.addressPostal = h.GoToAddress.Postal;
                o.latitude = h.GoToAddress.Latitude;
                o.longitude = h.GoToAddress.Longitude;
                TagFromv7Guid(h.RegionID, tags);
                SetTags(o, tags);
                // Custom field data is added only when the type has custom fields to export;
                // otherwise the property is never set.
                if (customFields != null)
                    o.customFields = CustomFieldData(h, dateFields);

                var r = await util.PostAsync("head-office", o);
                long id = util.IdFromResponse(r);
                // Stored right after creation, so later exports that refer to this head office can
                // find its new id.
                Addv7v8IdMap(h.ID, id);
                await ExportAttachments(ti, progress, util.AyaType.HeadOffice);
                await WikiAndDocs("head-office", r, ti, h.ID, h.Docs, progress, util.AyaType.HeadOffice);
                // An empty creator or modifier maps to one shared substitute user, and an unknown
                // one gets its own substitute, so the log call always receives a user id.
                await util.EventLog(util.AyaType.HeadOffice, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(h.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(h.Modifier), h.Created, h.Modified);
            }
        }

        /// <summary>
        /// Adds the record's wiki page and its assigned-document notes to the server's copy (the POST reply) and puts
        /// it back, when there is either.
        /// </summary>
        private async Task WikiAndDocs(string route, util.ApiResponse posted, TypeAndID ti, Guid id, AssignedDocs docs, ProgressForm progress, util.AyaType type)
        {
            bool repost = false;
            // This edits the server's POST reply, not the locally built object, so the PUT sends
            // back the whole created record with only the wiki and notes changed.
            dynamic saved = posted.ObjectResponse["data"];
            if (WikiPage.HasWiki(id))
            {
                saved.wiki = await GetWikiContent(ti);
                repost = true;
            }
            string docNote = await ExportDocs(ti, docs, progress, type);
            if (!string.IsNullOrEmpty(docNote))
            {
                // Document notes are appended to the existing notes below a separator line.
                saved.notes = saved.notes + "\n-----------------\n" + docNote;
                repost = true;
            }
            // When there is neither a wiki nor document notes, no PUT is sent.
            if (repost)
                await util.PutAsync(route, saved);
        }
    }
}
