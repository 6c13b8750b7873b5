/*
 * Copies each v7 client to the v8 server as a customer. Each client is posted once, and the new id
 * is then used to add attachments, wiki content, document notes and event log entries. A client
 * with a contact name also gets an inactive customer user, whose phone numbers and email are set
 * through its user options. Each client note becomes a customer note. Addv7v8IdMap records every
 * new customer id; head office and contract ids are read from that same map, so they resolve only
 * if those objects were mapped first.
 */
using System;
using System.Collections.Generic;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Linq;
using ReverseMarkdown;
using System.Net.Http;
using System.Net.Http.Headers;



namespace AyaNova.PlugIn.V8
{
    internal partial class V8
    {
        private async Task ExportClients(ProgressForm progress)
        {
            if (!progress.KeepGoing)
                return;
            // The progress form's KeepGoing flag is checked here and again before each client, so
            // a cancel stops the export between clients, not in the middle of one.
            progress.Op("Start Client export");
            progress.SubOp("");
            //Customers are unique on their name
            ResetUniqueNames();
            const string clientTableName = "Client";
            // A null table name means clients have no custom field data; hascustomfields then
            // skips building customFields for every client.
            var tn = ObjectHasCustomFieldDataToExport(clientTableName);
            bool hascustomfields = tn != null;
            List<int> customFieldsToExport = await ExportCustomFieldSchema(tn, clientTableName, "Customer");

            //CUSTOMER
            //
            ClientPickList clientItems = ClientPickList.GetList();
            progress.Append("Exporting " + clientItems.Count.ToString() + " " + clientTableName + "s");
            foreach (ClientPickList.ClientPickListInfo c in clientItems)
            {
                if (!progress.KeepGoing)
                    return;

                var tags = new List<string>();
                AddImportTag(tags);//everything gets an import tag
                GZTW.AyaNova.BLL.Client ayaClient = GZTW.AyaNova.BLL.Client.GetItem(c.ID);
                TypeAndID v7_sourceID = new TypeAndID(RootObjectTypes.Client, ayaClient.ID);

                dynamic obj = new JObject();
                // The name is made unique before the duplicate check below runs.
                obj.name = GetUniqueName(ayaClient.Name);//NOTE:Customers are unique on their NAME

                //skip dupes
                if (IsDuplicatev7v8IdMapItem(ayaClient.ID, ayaClient.Name, progress))
                    continue;

                // Progress shows the unique name, which may differ from the v7 name.
                progress.Op(clientTableName + " " + obj.name);

                obj.active = ayaClient.Active;

                //NOTES
                obj.notes = ayaClient.Notes;

                // Contact notes are appended under a header line. If Notes is null, string
                // concatenation treats it as empty, so only the header and contact notes remain.
                if (!string.IsNullOrWhiteSpace(ayaClient.ContactNotes))
                {
                    //They go at the end of the notes
                    obj.notes = ayaClient.Notes + "\nCONTACT NOTES:\n" + ayaClient.ContactNotes;
                }



                obj.webAddress = ayaClient.WebAddress;
                obj.alertNotes = ayaClient.PopUpNotes;

                obj.billHeadOffice = ayaClient.BillHeadOffice;
                // Guid.Empty means the client has no head office, so headOfficeId is left off the
                // payload.
                if (ayaClient.HeadOfficeID != Guid.Empty)
                    obj.headOfficeId = await Getv7v8IdMap(ayaClient.HeadOfficeID, RootObjectTypes.HeadOffice);

                obj.techNotes = ayaClient.TechNotes;
                obj.accountNumber = ayaClient.AccountNumber;

                obj.usesBanking = ayaClient.UsesBanking;

                if (ayaClient.ContractID != Guid.Empty)
                {
                    // The false argument and the null-or-zero check let an unmapped contract be
                    // skipped. contractExpires is sent only when a contract id is sent.
                    long? customerContractId = await Getv7v8IdMapNullOk(ayaClient.ContractID, RootObjectTypes.Contract, false);
                    if (customerContractId != null && ((long)customerContractId) != 0)
                    {
                        obj.contractId = customerContractId;
                        obj.contractExpires = ayaClient.ContractExpires;
                    }
                }

                obj.phone1 = ayaClient.Phone1;
                obj.phone2 = ayaClient.Phone2;
                obj.phone3 = ayaClient.Phone3;
                obj.phone4 = ayaClient.Phone4;
                obj.phone5 = ayaClient.Phone5;
                obj.emailAddress = ayaClient.Email;

                //addresses
                obj.postAddress = ayaClient.MailToAddress.DeliveryAddress;
                // The post fields come from the mailing address; the plain address fields below
                // come from the go-to address.
                obj.postCity = ayaClient.MailToAddress.City;
                obj.postRegion = ayaClient.MailToAddress.StateProv;
                obj.postCountry = ayaClient.MailToAddress.Country;
                obj.postCode = ayaClient.MailToAddress.Postal;

                obj.address = ayaClient.GoToAddress.DeliveryAddress;
                obj.city = ayaClient.GoToAddress.City;
                obj.region = ayaClient.GoToAddress.StateProv;
                obj.country = ayaClient.GoToAddress.Country;
                obj.addressPostal = ayaClient.GoToAddress.Postal;

                // Coordinates are taken from the go-to address only.
                obj.latitude = ayaClient.GoToAddress.Latitude;
                obj.longitude = ayaClient.GoToAddress.Longitude;



                //TAGS
                //Client *Region (to tag)
                TagFromv7Guid(ayaClient.RegionID, tags);

                //Client *Service Area (to tags)
                TagFromv7Guid(ayaClient.DispatchZoneID, tags);

                //Client *Client Group*  (TAGS)
                TagFromv7Guid(ayaClient.ClientGroupID, tags);

                //Apply collected tags
                SetTags(obj, tags);

                //Custom fields
                if (hascustomfields)
                    obj.customFields = CustomFieldData(ayaClient, customFieldsToExport);

                //POST
                dynamic clientResponse = await util.PostAsync("customer", obj);
                // The map is keyed on the v7 client id, which later steps such as
                // IsDuplicatev7v8IdMapItem can consult.
                long newAyaClientID = util.IdFromResponse(clientResponse);
                Addv7v8IdMap(ayaClient.ID, newAyaClientID);

                //Attachments
                await ExportAttachments(v7_sourceID, progress, util.AyaType.Customer);

                //Wiki and doc attachments are added to the saved object and put back if there are any
                bool repost = false;
                // obj is replaced by the record the server saved, so any PUT below sends that
                // record with the wiki or notes changes, not the original payload.
                obj = clientResponse.ObjectResponse["data"];

                if (WikiPage.HasWiki(ayaClient.ID))
                {
                    obj.wiki = await GetWikiContent(v7_sourceID);
                    repost = true;
                }

                //Doc attachments
                string docNoteForThisClient = await ExportDocs(v7_sourceID, ayaClient.Docs, progress, util.AyaType.Customer);
                // An empty result means there is no doc note, and the notes are left unchanged.
                if (!String.IsNullOrEmpty(docNoteForThisClient))
                {
                    obj.notes = obj.notes + "\n-----------------\n" + docNoteForThisClient;
                    repost = true;
                }

                // The PUT is made only when the wiki or doc notes changed the record; otherwise
                // the POST already holds everything.
                if (repost)
                    await util.PutAsync("customer", obj);

                //EVENT LOG
                await util.EventLog(util.AyaType.Customer, newAyaClientID, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(ayaClient.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(ayaClient.Modifier), ayaClient.Created, ayaClient.Modified);


                //CONTACT becomes a customer user
                if (!string.IsNullOrWhiteSpace(ayaClient.Contact))
                {
                    // obj is reused for the contact user, and the customer record is no longer
                    // needed.
                    obj = new JObject();
                    obj.name = GetUniqueUserName(ayaClient.Contact);
                    progress.Op("Contact " + obj.name);

                    // As a customer-type user with zero roles and active set to false, the contact
                    // cannot sign in until someone enables it.
                    obj.userType = RavenUserType.Customer;
                    obj.customerId = newAyaClientID;

                    //ACTIVE
                    obj.active = false;
                    obj.roles = 0;

                    //login and password are required but not available so set random
                    obj.login = util.RandomString();
                    // The random login and password only satisfy required fields.
                    obj.password = util.RandomString();
                    // The contact user gets the same tags as its customer: the import tag plus any
                    // region, service area and client group tags.
                    SetTags(obj, tags);

                    dynamic userResponse = await util.PostAsync("user", obj);
                    long newAyaClientUserID = util.IdFromResponse(userResponse);

                    //phone numbers and email are in the user options
                    util.ApiResponse userObjResponse = await util.GetAsync("user-option/" + newAyaClientUserID.ToString());
                    // The user options record that exists for the new user is read back, changed
                    // and put back. Only phones 1 to 3 and the email are copied, because the
                    // option fields stop there.
                    obj = userObjResponse.ObjectResponse["data"];
                    obj.phone1 = ayaClient.Phone1;
                    obj.phone2 = ayaClient.Phone2;
                    obj.phone3 = ayaClient.Phone3;
                    obj.emailAddress = ayaClient.Email;

                    //update it with the data
                    await util.PutAsync("user-option/" + newAyaClientUserID.ToString(), obj);

                    //EVENT LOG
                    await util.EventLog(util.AyaType.User, newAyaClientUserID, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(ayaClient.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(ayaClient.Modifier), ayaClient.Created, ayaClient.Modified);
                }

                //CUSTOMER NOTES
                ClientNotes cnote_collection = ClientNotes.GetItems(ayaClient.ID);
                // Tags are cleared for each note, so a note carries only its note type tag and not
                // the client's tags or the import tag.
                foreach (ClientNote cn in cnote_collection)
                {
                    tags.Clear();
                    obj = new JObject();
                    obj.customerId = newAyaClientID;
                    // The note's author is resolved through the id map; event log users go through
                    // the substitute-if-necessary lookup instead.
                    obj.userId = await Getv7v8IdMap(cn.Creator, RootObjectTypes.User);
                    obj.noteDate = util.DateToV8(cn.Created, true);
                    obj.notes = cn.Notes;

                    //note type becomes a tag
                    TagFromv7Guid(cn.ClientNoteTypeID, tags);
                    SetTags(obj, tags);

                    // obj is posted as a JSON string here, not as the dynamic object the other
                    // posts in this method pass.
                    dynamic newNoteID = util.IdFromResponse(await util.PostAsync("customer-note", obj.ToString()));

                    //EVENT LOG
                    await util.EventLog(util.AyaType.CustomerNote, newNoteID, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(cn.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(cn.Modifier), cn.Created, cn.Modified);
                }

            }//foreach customer

        }//Customer export

    }//Partial V8
}
