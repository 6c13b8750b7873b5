/*
 * Moves the AyaNova 7 global wiki and each regional wiki, none of which has a place in v8, onto
 * inactive placeholder user accounts. Each source that has a wiki goes through the same steps:
 * post a new user, map the v7 id to the new user id, export the source's attachments as User
 * attachments, then put the user back with its wiki text filled in. The global wiki is handled
 * first, then regions in list order.
 */
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {

        private async Task ExportGlobalRegionalWiki(ProgressForm progress)
        {
            progress.Append("Export Global / Regional WIKI");
            // Stopping here returns before any user is created, so a cancelled run leaves nothing
            // half-migrated for this step.
            if (!progress.KeepGoing)
                return;

            progress.Op("Start Global / Regional WIKI page export");
            progress.SubOp("Global WIKI check");
            if (WikiPage.HasWiki(Address.GlobalAddressID))
            {
                progress.SubOp("Global WIKI exists, migrating to special User account");

                //Get userid for generated special user account
                dynamic migrationUser = new JObject();
                migrationUser.name = "zV8Migrate GLOBAL_WIKI_REPOSITORY";
                migrationUser.active = false;
                migrationUser.userType = 2;
                migrationUser.roles = 0;
                // Both login and password are random on every run, so running the export again
                // creates another placeholder user rather than reusing one.
                migrationUser.login = util.RandomString();//new login every time because no future syncs will ever be performed
                migrationUser.password = util.RandomString();
                migrationUser.notes = "This record created by V8Migrate utility to contain the AyaNova 7 Global WIKI which has no corresponding place in v8";
                var response = await util.PostAsync("user", migrationUser);
                // The new v8 user id becomes the target that the global address id maps to.
                Int64 addgloabluser = util.IdFromResponse(response);

                //put this users Wiki
                Addv7v8IdMap(Address.GlobalAddressID, addgloabluser);
                //load attachments
                TypeAndID tid = new TypeAndID(GZTW.AyaNova.BLL.RootObjectTypes.Global, Address.GlobalAddressID);
                // Attachments are exported after the id map entry is added and before the wiki
                // content is set.
                await ExportAttachments(tid, progress, util.AyaType.User);

                //get and add the wiki page
                dynamic wiki = response.ObjectResponse["data"];
                // The record returned by the post is reused, so the put sends the created user
                // back with only the wiki field added.
                wiki.wiki = await GetWikiContent(tid);
                await util.PutAsync("user", wiki);
            }

            RegionList rl = RegionList.GetList(string.Empty);
            progress.SubOp("Regional WIKI checks");
            foreach (RegionList.RegionListInfo r in rl)
            {
                // Regions without a wiki get no placeholder user.
                if (!WikiPage.HasWiki(r.LT_Region_Label_Name.Value))
                    continue;
                progress.SubOp("Region " + r.LT_Region_Label_Name.Display + " WIKI exists, migrating to special User account");

                //Get userid for generated special user account
                dynamic migrationUser = new JObject();
                // Appending the region's display name gives each regional placeholder account its
                // own name.
                migrationUser.name = "zV8Migrate REGION_WIKI_REPOSITORY_" + r.LT_Region_Label_Name.Display;
                migrationUser.active = false;
                migrationUser.userType = 2;
                migrationUser.roles = 0;
                migrationUser.login = util.RandomString();//new login every time because no future syncs will ever be performed
                migrationUser.password = util.RandomString();
                migrationUser.notes = "This record created by V8Migrate utility to contain the AyaNova 7 Regional WIKI which has no corresponding place in v8";
                var response = await util.PostAsync("user", migrationUser);
                Int64 addgloabluser = util.IdFromResponse(response);

                //put this users Wiki
                Addv7v8IdMap(r.LT_Region_Label_Name.Value, addgloabluser);
                //load attachments
                TypeAndID tid = new TypeAndID(GZTW.AyaNova.BLL.RootObjectTypes.Region, r.LT_Region_Label_Name.Value);
                await ExportAttachments(tid, progress, util.AyaType.User);

                //get and add the wiki page
                dynamic wiki = response.ObjectResponse["data"];
                // Same post-then-put sequence as the global wiki, keyed by the region id.
                wiki.wiki = await GetWikiContent(tid);
                await util.PutAsync("user", wiki);
            }
        }
    }
}
