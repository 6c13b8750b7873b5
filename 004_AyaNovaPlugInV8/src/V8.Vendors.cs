/*
 * Exports each vendor in the local pick list to the remote API, one record at a time, while the
 * progress form reports status and can stop the loop. For each vendor it builds a JSON object with
 * a unique name, contact fields, two address blocks and a vendor-type tag, then posts it. The id
 * in the response goes into the old-to-new id map before attachments are sent. The server's copy
 * of the record is then updated with wiki content and document text, and put back only if either
 * exists. Last, the creator and modifier are resolved to new user ids and an event log entry is
 * written.
 */
using System.Threading.Tasks;
using System;
using GZTW.AyaNova.BLL;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows.Forms;
namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        private async Task ExportVendors(ProgressForm progress)
        {
            ResetUniqueNames();
            if (progress.KeepGoing)
            {
                progress.Op("Start Vendors export");
                progress.SubOp("");
                string objectType = "Vendor";

                //object custom fields
                var optionData = ObjectHasCustomFieldDataToExport(objectType);



                // This flag decides, for every vendor in the loop below, whether custom field
                // values are attached.
                bool vendorCustomFieldsAvailable = (optionData != null);
                // The schema is exported once, before the loop; the returned ids are passed to
                // CustomFieldData for each vendor.
                List<int> vendorIds = await ExportCustomFieldSchema(optionData, objectType, objectType);


                // Each pick supplies only an ID, and the full vendor is loaded from it with
                // Vendor.GetItem.
                PickListAutoComplete picks = PickListAutoComplete.GetList("**", "vendor");
                progress.Append("Exporting " + picks.Count.ToString() + " " + objectType + "s");
                foreach (PickListAutoComplete.PickListAutoCompleteInfo pick in picks)
                {
                    // Checked at the top of each pass, so a stop request takes effect between
                    // vendors and never part-way through one.
                    if (!progress.KeepGoing) break;
                    var tags = new List<string>();

                    AddImportTag(tags);

                    Vendor vendor = Vendor.GetItem(pick.ID);

                    TypeAndID tid = new TypeAndID(RootObjectTypes.Vendor, vendor.ID);
                    dynamic o = new JObject();
                    // GetUniqueName runs before the duplicate check, so a vendor that is skipped
                    // still passes its name through it.
                    o.name = GetUniqueName(vendor.Name);

                    //Check if this vendor has been imported
                    if (IsDuplicatev7v8IdMapItem(vendor.ID, vendor.Name, progress))
                    {
                        // A skipped vendor gets no post, no id map entry, no attachments and no
                        // event log entry.
                        continue;
                    }

                    progress.Op(objectType + " " + o.name);
                    o.active = vendor.Active;
                    o.notes = vendor.Notes;
                    o.contact = vendor.Contact;
                    o.contactNotes = vendor.ContactNotes;
                    o.webAddress = vendor.WebAddress;
                    o.accountNumber = vendor.AccountNumber;
                    o.phone1 = vendor.Phone1;
                    o.phone2 = vendor.Phone2;
                    o.phone3 = vendor.Phone3;
                    o.phone4 = vendor.Phone4;
                    o.phone5 = vendor.Phone5;
                    o.emailAddress = vendor.Email;

                    // MailToAddress fills the post-prefixed fields, and GoToAddress fills the
                    // plain address fields plus the coordinates.
                    o.postAddress = vendor.MailToAddress.DeliveryAddress;
                    o.postCity = vendor.MailToAddress.City;
                    o.postRegion = vendor.MailToAddress.StateProv;
                    o.postCountry = vendor.MailToAddress.Country;
                    o.postCode = vendor.MailToAddress.Postal;

                    o.address = vendor.GoToAddress.DeliveryAddress;
                    o.city = vendor.GoToAddress.City;
                    o.region = vendor.GoToAddress.StateProv;
                    o.country = vendor.GoToAddress.Country;
                    o.addressPostal = vendor.GoToAddress.Postal;
                    o.latitude = vendor.GoToAddress.Latitude;
                    o.longitude = vendor.GoToAddress.Longitude;


                    // Vendor types not listed here add no type tag, so the tags list holds only
                    // what AddImportTag put there.
                    switch (vendor.VendorType)
                    {
                        case VendorTypes.Manufacturer:
                            tags.Add("manufacturer.vendortype");
                            break;
                        case VendorTypes.Shipper:
                            tags.Add("shipper.vendortype");
                            break;
                        case VendorTypes.Subcontractor:
                            tags.Add("subcontractor.vendortype");
                            break;
                        case VendorTypes.ThirdPartyRepair:
                            tags.Add("thirdpartyrepair.vendortype");
                            break;
                        case VendorTypes.Wholesaler:
                            tags.Add("wholesaler.vendortype");
                            break;
                    }
                    // Called after the switch so that the vendor-type tag is part of the tags that
                    // are set.
                    SetTags(o, tags);
                    if (vendorCustomFieldsAvailable)
                        o.customFields = CustomFieldData(vendor, vendorIds);

                    //POST TO API
                    var r = await util.PostAsync("vendor", o);

                    long apiId = 0;
                    // This new id is used both for the id map and for the event log entry below.
                    apiId = util.IdFromResponse(r);
                    Addv7v8IdMap(vendor.ID, apiId);
                    await ExportAttachments(tid, progress, util.AyaType.Vendor);

                    bool repost = false;
                    // o is replaced by the server's returned data, so a later PUT sends the stored
                    // record with only the wiki and notes changed.
                    o = r.ObjectResponse["data"];

                    //wiki content?
                    if (WikiPage.HasWiki(vendor.ID))
                    {
                        o.wiki = await GetWikiContent(tid);
                        repost = true;
                    }

                    string docs = await ExportDocs(tid, vendor.Docs, progress, util.AyaType.Vendor);
                    if (!string.IsNullOrEmpty(docs))
                    {
                        // For example, notes "Call first" and docs "X" become "Call first", a
                        // newline, the dashed line, a newline, then "X".
                        o.notes = o.notes + "\n-----------------\n" + docs;
                        repost = true;
                    }

                    // The second request is made only when wiki content or document text was
                    // added.
                    if (repost)
                        await util.PutAsync("vendor", o);

                    //Log in event log
                    long createdById = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(vendor.Creator);
                    long modifiedById = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(vendor.Modifier);
                    // The event log entry keeps the vendor's original created and modified times,
                    // paired with the resolved user ids.
                    await util.EventLog(util.AyaType.Vendor, apiId, createdById, modifiedById, vendor.Created, vendor.Modified);
                }

            }




        }



    }
}
