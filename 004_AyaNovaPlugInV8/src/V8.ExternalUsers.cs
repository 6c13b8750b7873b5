/*
 * Copies external users (contractors, client users and head office users) from the AyaNova 7
 * business layer to the v8 server over its REST API. Each qualifying user is built as a JSON
 * object, posted to "user", and its v7-to-v8 ID pair is recorded; then its user options are
 * fetched, edited and put back, attachments are exported, and wiki or document content may be
 * written back with a second put. A later loop over the same pick list writes event log entries,
 * looking up each v8 ID through the map the first loop filled. Progress.KeepGoing is checked
 * before starting and before each user in both loops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json.Linq;



namespace AyaNova.PlugIn.V8
{

    internal partial class V8 : IAyaNovaPlugin
    {


        /// <summary>
        /// Export users
        /// </summary>
        /// <param name="progress">Delegate to handle progress display within the AyaNova main form</param>
        /// <returns></returns>
        public async Task ExportExternalUsers(ProgressForm progress)
        {




            // Returning on cancel does not undo anything already posted; users sent before the
            // cancel stay on the server.
            if (!progress.KeepGoing) return;
            progress.Op("Start external User export");
            progress.SubOp("");

            //Reset caches
            ResetUniqueNames();

            // A null result means User has no custom field data, so hasFieldData is false and
            // customFields is never set; the language IDs from the schema export are passed to
            // CustomFieldData for each user.
            var customFieldDataToExport = ObjectHasCustomFieldDataToExport("User");
            var hasFieldData = customFieldDataToExport != null;
            List<int> LanguageIDs = await ExportCustomFieldSchema(customFieldDataToExport, "User", "User");


            //***************************************************
            //USER
            //***************************************************
            var users = GZTW.AyaNova.BLL.UserPickList.GetList(false);
            progress.Append($"Exporting {users.Count} Users (step 2/2)");
            foreach (GZTW.AyaNova.BLL.UserPickList.UserPickListInfo UserPickListItem in users)
            {
                if (!progress.KeepGoing) return;

                //export tags
                var tags = new List<string>();
                // The tag list is rebuilt for every user so tags never carry over, and the import
                // tag is always its first entry.
                AddImportTag(tags);



                //Skip administrator
                if (UserPickListItem.ID == GZTW.AyaNova.BLL.User.AdministratorID)
                    continue;

                // The full record is loaded because the pick list item gives only the ID and type,
                // while vendor, client, head office, skills and docs come from the full user.
                var u = GZTW.AyaNova.BLL.User.GetItem(UserPickListItem.ID);

                //only contractors, client and head office users
                if ((u.VendorID == System.Guid.Empty))
                {
                    // Without a vendor, only types not listed here get through, for example Client
                    // and HeadOffice; a user with a vendor is kept whatever its type, so a
                    // Schedulable user with a vendor is exported as a contractor.
                    if (UserPickListItem.Type == GZTW.AyaNova.BLL.UserTypes.Administrator) continue;
                    if (UserPickListItem.Type == GZTW.AyaNova.BLL.UserTypes.NonSchedulable) continue;
                    if (UserPickListItem.Type == GZTW.AyaNova.BLL.UserTypes.Schedulable) continue;
                    if (UserPickListItem.Type == GZTW.AyaNova.BLL.UserTypes.Utility) continue;
                }

                var ti = new GZTW.AyaNova.BLL.TypeAndID(GZTW.AyaNova.BLL.RootObjectTypes.User, u.ID);


                //Dynamically build the User object
                dynamic serviceObject = new JObject();
                // The unique name is made first, but the duplicate check uses the raw first and
                // last name.
                serviceObject.name = GetUniqueUserName(u.FirstName + " " + u.LastName);
                //IS THIS A DUPLICATE ITEM? THEN SKIP THE REST
                if (IsDuplicatev7v8IdMapItem(u.ID, u.FirstName + " " + u.LastName, progress))
                    continue;


                progress.Op("User " + serviceObject.name);


                // No case handles Utility, and the Administrator, NonSchedulable and Schedulable
                // cases are only reached for users with a vendor, whose type is then replaced
                // below.
                switch (u.UserType)
                {
                    case GZTW.AyaNova.BLL.UserTypes.Administrator:
                        {
                            serviceObject.userType = RavenUserType.NotService;
                            break;
                        }
                    case GZTW.AyaNova.BLL.UserTypes.NonSchedulable:
                        {
                            serviceObject.userType = RavenUserType.NotService;
                            break;
                        }
                    case GZTW.AyaNova.BLL.UserTypes.Schedulable:
                        {
                            serviceObject.userType = RavenUserType.Service;
                            break;
                        }
                    case GZTW.AyaNova.BLL.UserTypes.Client:
                        {
                            serviceObject.userType = RavenUserType.Customer;
                            break;
                        }
                    case GZTW.AyaNova.BLL.UserTypes.HeadOffice:
                        {
                            serviceObject.userType = RavenUserType.HeadOffice;
                            break;
                        }

                }

                // ServiceContractor overrides whatever the switch chose, and the vendor GUID is
                // translated to its v8 ID.
                if (u.VendorID != System.Guid.Empty)
                {
                    serviceObject.userType = RavenUserType.ServiceContractor;
                    serviceObject.vendorId = await Getv7v8IdMap(u.VendorID, GZTW.AyaNova.BLL.RootObjectTypes.Vendor, true);
                }
                // Customer and head office links are set independently, so a user holding both IDs
                // gets both.
                if (u.ClientID != System.Guid.Empty)
                {
                    serviceObject.customerId = await Getv7v8IdMap(u.ClientID, GZTW.AyaNova.BLL.RootObjectTypes.Client, true);
                }
                if (u.HeadOfficeID != System.Guid.Empty)
                {
                    serviceObject.headOfficeId = await Getv7v8IdMap(u.HeadOfficeID, GZTW.AyaNova.BLL.RootObjectTypes.HeadOffice, true);
                }
                serviceObject.active = false;  //set to inactive, admin will need to configure user further for login and active state
                serviceObject.roles = 0;//remove all roles, admin will need to configre user further to use roles
                // The random login and password are not stored by this method, so nobody can sign
                // in with them.
                serviceObject.login = util.RandomString();
                serviceObject.password = util.RandomString();
                serviceObject.employeeNumber = u.EmployeeNumber;
                serviceObject.notes = u.Notes;

                // Region, dispatch zone, skills and certifications become tags rather than linked
                // records.
                TagFromv7Guid(u.RegionID, tags);

                TagFromv7Guid(u.DispatchZoneID, tags);

                foreach (GZTW.AyaNova.BLL.UserSkillAssigned usa in u.UserSkills)
                {
                    TagFromv7Guid(usa.UserSkillID, tags);
                }
                foreach (GZTW.AyaNova.BLL.UserCertificationAssigned usa in u.UserCertifications)
                {
                    TagFromv7Guid(usa.UserCertificationID, tags);
                }

                SetTags(serviceObject, tags);

                if (hasFieldData)
                    serviceObject.customFields = CustomFieldData(u, LanguageIDs);

                var responseResult = await util.PostAsync("user", serviceObject);

                // The mapping is added right after the post, so later lookups for this user,
                // including in the event log loop, resolve to the new v8 ID.
                long id = util.IdFromResponse(responseResult);
                Addv7v8IdMap(u.ID, id);

                //Set user option
                util.ApiResponse r = await util.GetAsync("user-option/" + id.ToString());
                // Options are read back from the server and changed in place, so fields not set
                // here keep the server's values; a blank email is sent as null, and the v7 page
                // address goes into phone3.
                serviceObject = r.ObjectResponse["data"];
                serviceObject.emailAddress = string.IsNullOrWhiteSpace(u.EmailAddress) ? null : u.EmailAddress;
                serviceObject.phone1 = u.Phone1;
                serviceObject.phone2 = u.Phone2;
                serviceObject.phone3 = u.PageAddress;
                // A DefaultLanguage missing from LocaleMap gets translation 1.
                if (LocaleMap.ContainsKey(u.DefaultLanguage))
                    serviceObject.translationId = LocaleMap[u.DefaultLanguage];
                else
                    serviceObject.translationId = 1; //english fallback

                await util.PutAsync("user-option/" + id.ToString(), serviceObject);

                //Attachments
                await ExportAttachments(ti, progress, util.AyaType.User);

                bool writeWiki = false;
                // The object is reset to the user record returned by the post, not the options
                // object, so the put below goes to "user".
                serviceObject = responseResult.ObjectResponse["data"];

                //WIKI - get latest text content for markdown wiki page, from the "live" ayanova 7 service
                if (GZTW.AyaNova.BLL.WikiPage.HasWiki(u.ID))
                {
                    serviceObject.wiki = await GetWikiContent(ti);
                    writeWiki = true;
                }

                //re-export docs
                var docMD = await ExportDocs(ti, u.Docs, progress, util.AyaType.User);
                if (!string.IsNullOrEmpty(docMD))
                {
                    serviceObject.login = null;
                    serviceObject.password = null;
                    // Document markdown is appended to the notes after a separator line.
                    serviceObject.notes = serviceObject.notes + "\n-----------------\n" + docMD;
                    writeWiki = true;
                }
                // The user is put again only when a wiki page or document text was added.
                if (writeWiki)
                {
                    await util.PutAsync("user", serviceObject);
                }

            }//all


            //User EventLog
            foreach (GZTW.AyaNova.BLL.UserPickList.UserPickListInfo p in users)
            {
                // This loop covers every pick list user, including the administrator and users the
                // first loop skipped; creator and modifier go through a helper that substitutes an
                // ID when needed.
                if (!progress.KeepGoing) return;
                var u = GZTW.AyaNova.BLL.User.GetItem(p.ID);
                var id = await Getv7v8IdMap(u.ID, GZTW.AyaNova.BLL.RootObjectTypes.User, true);
                var creator = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(u.Creator);
                var modifier = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(u.Modifier);
                await util.EventLog(util.AyaType.User, id, creator, modifier, u.Created, u.Modified);
            }

        }





    }


}
