/*
 * Copies every memo of every user in the pick list to the remote service, one POST per memo. For
 * each memo it maps the sender and recipient to their new ids, builds a JSON body holding the memo
 * fields, the shared import tags and a users array, posts it, and logs an event against the
 * returned id. The export stops at whichever KeepGoing check first finds it false.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {


        private async Task ExportMemos(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;

            progress.Op("Start Memos export");
            progress.SubOp("");
            const string mt = "Memo";
            progress.Append("Exporting all  " + mt + "s");

            // Built once before the loops, so every memo exported here gets the same tag list.
            List<String> tags = new List<string>();
            AddImportTag(tags);

            var piList = GZTW.AyaNova.BLL.UserPickList.GetList(false);
            foreach (GZTW.AyaNova.BLL.UserPickList.UserPickListInfo pi in piList)
            {
                if (!progress.KeepGoing)
                    return;

                GZTW.AyaNova.BLL.UserPickList.UserPickListInfo piInfo = pi;

                GZTW.AyaNova.BLL.UserMemoIdList idList =
                    GZTW.AyaNova.BLL.UserMemoIdList.GetList(piInfo.ID);

                // Memo ids are listed per user from the pick list, so the export walks each user's
                // memos in turn.
                foreach (GZTW.AyaNova.BLL.UserMemoIdList.UserMemoIdListInfo uid in idList)
                {
                    if (!progress.KeepGoing)
                        return;

                    GZTW.AyaNova.BLL.Memo m = GZTW.AyaNova.BLL.Memo.GetItem(uid.mID, this.PluginID);

                    dynamic obj = new JObject(); 
                    
                    dynamic data = new JObject(); 
                    data.name = m.Subject;
                    data.notes = m.Message;
                    data.viewed = m.Viewed;
                    data.replied = m.Replied;
                    // The mapping is awaited per memo, so both the sender and the recipient must
                    // already have ids on the new side.
                    var fromId = await Getv7v8IdMap(m.FromID, GZTW.AyaNova.BLL.RootObjectTypes.User, true, true, null);//Memo FromID is user 
                    data.fromId = fromId;
                    data.sent = util.DateToV8(m.Created, true);
                    var toId = await Getv7v8IdMap(m.ToID, GZTW.AyaNova.BLL.RootObjectTypes.User, true, true, null);//Memo ToID is user
                    data.toId = toId;

                    //Tags
                    SetTags(data, tags);
                    dynamic tgs = new JArray();
                    tgs.Add(-7);
                    obj.users = tgs;


                    obj.memo = data;
                    progress.Op(mt + " " + m.ID.ToString());

                    // The new id is read from the POST response and is needed for the event log
                    // entry below.
                    long v8Id = util.IdFromResponse(await util.PostAsync("memo", obj));

                    // The sender's mapped id stands as both users of the event, dated with the
                    // memo's created and modified times.
                    await util.EventLog(util.AyaType.Memo, v8Id, fromId, fromId, m.Created, m.Modified);

                }//for each memo

            }//for each picklist

        }//eof























      
    }     
}
