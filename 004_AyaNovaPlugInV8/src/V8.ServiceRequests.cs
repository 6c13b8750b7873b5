/*
 * Exports each client service request as a customer service request. The customer, unit, work
 * order item and requester are mapped to new ids, and the record is posted with tags and any
 * custom field data. The ID map is then stored, followed by attachments, wiki and docs, and an
 * event log entry. The custom field schema is sent once, before the loop, under the v7 name
 * ClientServiceRequest and the new name CustomerServiceRequest.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>Client service requests, after the work orders some of them became.</summary>
        private async Task ExportClientServiceRequests(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start Customer service request export");
            progress.SubOp("");
            var customFields = ObjectHasCustomFieldDataToExport("ClientServiceRequest");
            List<int> dateFields = await ExportCustomFieldSchema(customFields, "ClientServiceRequest", "CustomerServiceRequest");
            ClientServiceRequests items = ClientServiceRequests.GetItems();
            progress.Append("Exporting " + items.Count + " Customer service requests");
            foreach (ClientServiceRequest c in items)
            {
                if (!progress.KeepGoing) return;
                if (IsDuplicatev7v8IdMapItem(c.ID, c.Title, progress)) continue;
                var ti = new TypeAndID(RootObjectTypes.ClientServiceRequest, c.ID);
                progress.Op("Customer service request " + c.Title);
                dynamic o = new JObject();
                // The title is used as-is for the name, with no GetUniqueName call, so duplicate
                // titles post unchanged.
                o.name = c.Title;
                o.notes = c.Details;
                // The request date is taken from the record's creation time.
                o.dateRequested = util.DateToV8(c.Created);
                // The customer lookup is strict, while the unit and work order item below are
                // optional and may stay null. A work order item can only be mapped if work orders
                // were exported first.
                o.customerId = await Getv7v8IdMap(c.ClientID, RootObjectTypes.Client, true);
                o.unitId = await Getv7v8IdMapNullOk(c.UnitID, RootObjectTypes.Unit, false, true);
                o.workOrderItemId = await Getv7v8IdMapNullOk(c.WorkorderItemID, RootObjectTypes.WorkorderItem, false, true);
                // The requester always resolves to some user, with a substitute used when the v7
                // user is unmapped.
                o.requestedByUserId = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(c.RequestedBy);
                o.customerReferenceNumber = c.ClientRef;
                o.status = c.Status;
                o.priority = c.Priority;
                var tags = new List<string>();
                AddImportTag(tags);
                SetTags(o, tags);
                if (customFields != null)
                    o.customFields = CustomFieldData(c, dateFields);
                var r = await util.PostAsync("csr", o);
                long id = util.IdFromResponse(r);
                Addv7v8IdMap(c.ID, id);
                await ExportAttachments(ti, progress, util.AyaType.CustomerServiceRequest);
                await WikiAndDocs("csr", r, ti, c.ID, c.Docs, progress, util.AyaType.CustomerServiceRequest);
                await util.EventLog(util.AyaType.CustomerServiceRequest, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(c.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(c.Modifier), c.Created, c.Modified);
            }
        }
    }
}
