/*
 * Exports each task group to the new server with its tasks as numbered items, maps the old id to
 * the new one, and then writes an event log entry with the original creator, modifier and dates.
 * Cancellation is checked before each group.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>Task groups with their tasks in order.</summary>
        private async Task ExportTaskGroups(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start Task group export");
            progress.SubOp("");
            ResetUniqueNames();
            TaskGroups groups = TaskGroups.GetItems();
            progress.Append("Exporting " + groups.Count + " Task groups");
            foreach (TaskGroup g in groups)
            {
                if (!progress.KeepGoing) return;
                if (IsDuplicatev7v8IdMapItem(g.ID, g.Name, progress)) continue;
                dynamic o = new JObject();
                o.name = GetUniqueName(g.Name);
                progress.Op("Task group " + o.name);
                o.active = g.Active;
                o.notes = g.Description;
                var items = new JArray();
                int sequence = 0;
                // Sequence numbers start at 1 and follow the order of g.Tasks; taskGroupId is sent
                // as 0 because the group's new id is known only after the post returns.
                foreach (TaskGroupTask t in g.Tasks)
                    items.Add(new JObject { ["sequence"] = ++sequence, ["task"] = t.Name, ["taskGroupId"] = 0 });
                o.items = items;
                var tags = new List<string>();
                AddImportTag(tags);
                SetTags(o, tags);
                long id = util.IdFromResponse(await util.PostAsync("task-group", o));
                Addv7v8IdMap(g.ID, id);
                // The event log needs the new id, so it follows the post and mapping.
                await util.EventLog(util.AyaType.TaskGroup, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(g.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(g.Modifier), g.Created, g.Modified);
            }
        }
    }
}
