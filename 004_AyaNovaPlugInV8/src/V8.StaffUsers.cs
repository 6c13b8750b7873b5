/*
 * Exports each staff user from the old system as a new user record, then fills in its user
 * options, attachments, wiki and docs. Users are filtered by vendor and user type, and each posted
 * user's old id is mapped to its new id before its options are fetched and rewritten. Scheduleable
 * group membership is read once up front and turned into tags alongside the region, dispatch zone,
 * skill and certification tags. A second PUT of the saved record is sent only when wiki content or
 * docs were added.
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
        /// <summary>
        /// Staff users (administrators, schedulable, non-schedulable and utility users without a vendor); contractors,
        /// client and head-office users follow in ExportExternalUsers, whose last pass writes every user's event log.
        /// Users arrive inactive, without roles and with random credentials, for the administrator to set up.
        /// </summary>
        private async Task ExportStaffUsers(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start staff User export");
            progress.SubOp("");
            ResetUniqueNames();

            var customFieldDataToExport = ObjectHasCustomFieldDataToExport("User");
            // The returned list of custom field ids is passed to CustomFieldData for every user
            // that carries custom field data.
            List<int> dateFields = await ExportCustomFieldSchema(customFieldDataToExport, "User", "User");

            var users = UserPickList.GetList(false);
            //each scheduleable user group with its members, read once for all users
            var groups = new Dictionary<Guid, ScheduleableUserGroupUsersList>();
            foreach (ScheduleableUserGroupPickList.ScheduleableUserGroupPickListInfo g in ScheduleableUserGroupPickList.GetList())
                groups[g.ID] = ScheduleableUserGroupUsersList.GetList(g.ID);
            progress.Append($"Exporting staff Users (step 1/2)");
            foreach (UserPickList.UserPickListInfo pick in users)
            {
                if (!progress.KeepGoing) return;
                if (pick.ID == User.AdministratorID) continue;//already mapped to the server's SuperUser
                var u = User.GetItem(pick.ID);
                if (u.VendorID != Guid.Empty) continue;
                if (u.UserType != UserTypes.Administrator && u.UserType != UserTypes.Schedulable
                    && u.UserType != UserTypes.NonSchedulable && u.UserType != UserTypes.Utility) continue;
                if (IsDuplicatev7v8IdMapItem(u.ID, u.FirstName + " " + u.LastName, progress)) continue;

                var tags = new List<string>();
                AddImportTag(tags);
                var ti = new TypeAndID(RootObjectTypes.User, u.ID);

                dynamic o = new JObject();
                o.name = GetUniqueUserName(u.FirstName + " " + u.LastName);
                progress.Op("User " + o.name);
                // Only Schedulable becomes Service; Administrator, NonSchedulable and Utility
                // users all become NotService.
                o.userType = u.UserType == UserTypes.Schedulable ? RavenUserType.Service : RavenUserType.NotService;
                o.active = false;
                o.roles = 0;
                o.login = util.RandomString();
                o.password = util.RandomString();
                o.employeeNumber = u.EmployeeNumber;
                o.notes = u.Notes;
                TagFromv7Guid(u.RegionID, tags);
                TagFromv7Guid(u.DispatchZoneID, tags);
                foreach (UserSkillAssigned s in u.UserSkills) TagFromv7Guid(s.UserSkillID, tags);
                foreach (UserCertificationAssigned c in u.UserCertifications) TagFromv7Guid(c.UserCertificationID, tags);
                // Every group whose member list contains this user adds one tag, so a user in
                // three groups gets three group tags.
                foreach (var g in groups)
                    if (g.Value.Contains(u.ID)) TagFromv7Guid(g.Key, tags);
                SetTags(o, tags);
                if (customFieldDataToExport != null)
                    o.customFields = CustomFieldData(u, dateFields);

                var created = await util.PostAsync("user", o);
                long id = util.IdFromResponse(created);
                // The mapping is added before the options, attachments and repost, so a failure in
                // those later steps still leaves this user mapped.
                Addv7v8IdMap(u.ID, id);

                //contact details and language live in the user options
                dynamic opt = (await util.GetAsync("user-option/" + id)).ObjectResponse["data"];
                // A blank or whitespace-only email is sent as null rather than as an empty string.
                opt.emailAddress = string.IsNullOrWhiteSpace(u.EmailAddress) ? null : u.EmailAddress;
                opt.phone1 = u.Phone1;
                opt.phone2 = u.Phone2;
                // The old page address is carried into the third phone slot.
                opt.phone3 = u.PageAddress;
                // Any language without an entry in LocaleMap falls back to translation id 1.
                opt.translationId = LocaleMap.ContainsKey(u.DefaultLanguage) ? LocaleMap[u.DefaultLanguage] : 1;
                await util.PutAsync("user-option/" + id, opt);

                await ExportAttachments(ti, progress, util.AyaType.User);

                bool repost = false;
                // The repost body starts from the record the server returned after the POST, not
                // from the locally built object.
                dynamic saved = created.ObjectResponse["data"];
                if (WikiPage.HasWiki(u.ID))
                {
                    saved.wiki = await GetWikiContent(ti);
                    repost = true;
                }
                string docs = await ExportDocs(ti, u.Docs, progress, util.AyaType.User);
                if (!string.IsNullOrEmpty(docs))
                {
                    // Docs are appended to the saved notes below a divider line, keeping the
                    // existing notes.
                    saved.notes = saved.notes + "\n-----------------\n" + docs;
                    repost = true;
                }
                if (repost)
                {
                    // Login and password are nulled in the PUT body, so the random credentials set
                    // at creation are not sent again.
                    saved.login = null;
                    saved.password = null;
                    await util.PutAsync("user", saved);
                }
            }
        }
    }
}
