/*
 * Posts each v7 work order status and work order item status to the v8 server as JSON. Each new v8
 * id is paired with its v7 ID, and an event log entry is written with the original creator,
 * modifier and dates. Two locked statuses, "Closed (v7)" and "Service Completed (v7)", are then
 * created and their ids stored in ClosedWorkOrderStatus and ServiceCompletedWorkOrderStatus. The
 * export returns early whenever progress.KeepGoing turns false, leaving whatever was already
 * posted in place.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net.Http;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReverseMarkdown;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Drawing;

namespace AyaNova.PlugIn.V8
{
    //MIGRATION
    //plugin classes must implement IAyaNovaPlugin and have a Run method and a GetName method and that's it  
    partial class V8 : IAyaNovaPlugin
    {

        private async System.Threading.Tasks.Task ExportWorkorderStatus(ProgressForm progress)
        {
            if (!progress.KeepGoing)
                return;
            progress.Op("Start WorkOrder/Item Status export");
            progress.SubOp("");
            var Yname = "Workorder/Item Status";
            progress.Append("Exporting all  " + Yname);

            // One tag list is built here and applied to every object posted below, including the
            // two added statuses.
            List<String> tags = new List<string>();
            AddImportTag(tags);

            var statuses = WorkorderStatuses.GetItems();

            // Reset before each group, so whatever GetUniqueName tracks does not carry over from
            // another group.
            ResetUniqueNames();

            foreach (WorkorderStatus y in statuses)
            {
                if (!progress.KeepGoing)
                    return;

                dynamic D = new JObject();

                D.name = GetUniqueName(y.Name);
                D.notes = y.Description;
                progress.Op("WorkOrder status " + D.name);
                D.active = y.Active;
                // Imported statuses are never locked or completed; only the added statuses below
                // set these flags.
                D.locked = false;
                D.completed = false;
                D.selectRoles = 1290;
                D.removeRoles = 1290;
                // The ARGB integer becomes an HTML hex color with alpha dropped, e.g. opaque red
                // 0xFFFF0000 gives "#FF0000".
                D.color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(y.ARGB));
                SetTags(D, tags);
                var response = await util.PostAsync("work-order-status", D);
                // The id parsed from the server response is paired with the v7 ID, so v7
                // references to this status can be translated.
                long id = util.IdFromResponse(response);
                Addv7v8IdMap(y.ID, id);

                //eventlog
                util.AyaType V8objectType = util.AyaType.WorkorderStatus;
                long v8id = id;
                // Creator and modifier are v7 user ids and must be translated to v8 user ids
                // before the event log call.
                long v8Creator = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(y.Creator);
                long v8Modifier = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(y.Modifier);
                await util.EventLog(V8objectType, v8id, v8Creator, v8Modifier, y.Created, y.Modified);
            }

            ResetUniqueNames();
            var workorderteminstatuses = WorkorderItemStatuses.GetItems();
            foreach (WorkorderItemStatus y in workorderteminstatuses)
            {
                if (!progress.KeepGoing)
                    return;

                dynamic D = new JObject();

                // Item statuses carry no locked, completed or role fields.
                D.name = GetUniqueName(y.Name);
                D.notes = y.Description;
                progress.Op("WorkOrder ITEM status " + D.name);
                D.active = y.Active;
                D.color = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(y.ARGB));
                SetTags(D, tags);
                var response = await util.PostAsync("work-order-item-status", D);
                long id = util.IdFromResponse(response);
                // Item statuses use their own id map, separate from the work order status map.
                Addv7v8WorkOrderItemStatusIdMap(y.ID, id);
                //eventlog
                util.AyaType V8objectType = util.AyaType.WorkorderItemStatus;
                long v8id = id;
                long v8Creator = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(y.Creator);
                long v8Modifier = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(y.Modifier);
                await util.EventLog(V8objectType, v8id, v8Creator, v8Modifier, y.Created, y.Modified);
            }

            //ADD IN A CUSTOM CLOSED STATUS for use as default if the default is not determinable and when importing older workorders
            ResetUniqueNames();
            // The cancel check is repeated here because the loops above return only from inside an
            // iteration.
            if (!progress.KeepGoing)
                return;


            //CLOSED
            dynamic closed = new JObject();
            closed.name = GetUniqueName("Closed (v7)");
            progress.Op("WorkOrder status " + closed.name);
            closed.active = true;
            closed.locked = true;
            // Closed is the only status here marked completed.
            closed.completed = true;
            closed.selectRoles = 1290;
            // removeRoles is 10 here rather than the 1290 used for imported statuses; selectRoles
            // stays 1290.
            closed.removeRoles = 10;
            closed.color = "#000000";
            closed.notes = "This status automatically created by the v8 migrate process for closed work orders";
            SetTags(closed, tags);
            var closedstatus = await util.PostAsync("work-order-status", closed);
            // Kept in a field, not in the v7-to-v8 map, because this status has no v7 counterpart.
            ClosedWorkOrderStatus = util.IdFromResponse(closedstatus);

            ResetUniqueNames();



            //SERVICE COMPLETED 
            if (!progress.KeepGoing)
                return;
            dynamic servicecompl = new JObject();
            servicecompl.name = GetUniqueName("Service Completed (v7)");
            progress.Op("WorkOrder status " + servicecompl.name);
            servicecompl.active = true;
            servicecompl.locked = true;
            // Locked like Closed but not completed, so the two added statuses differ only in this
            // flag, color, name and notes.
            servicecompl.completed = false;
            servicecompl.selectRoles = 1290;
            servicecompl.removeRoles = 10;
            servicecompl.color = "#BBBBBB";
            servicecompl.notes = "This status automatically created by the v8 migrate process for service completed work orders";
            SetTags(servicecompl, tags);

            var servicecompleted = await util.PostAsync("work-order-status", servicecompl);
            ServiceCompletedWorkOrderStatus = util.IdFromResponse(servicecompleted);

            return;
        }
    } //class
}//ns
