/*
 * Copies each work order item priority into the new system: it posts name, active flag and colour,
 * records the old-to-new ID map, then writes an event log entry with creator and modifier mapped
 * to users.
 */
using System.Drawing;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>Work order item priorities (name, active, colour).</summary>
        private async Task ExportWorkOrderItemPriorities(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start Work order item priority export");
            progress.SubOp("");
            ResetUniqueNames();
            Priorities items = Priorities.GetItems();
            progress.Append("Exporting " + items.Count + " Work order item priorities");
            foreach (Priority p in items)
            {
                if (!progress.KeepGoing) return;
                // The duplicate check comes before GetUniqueName, so a skipped priority does not
                // use up a name.
                if (IsDuplicatev7v8IdMapItem(p.ID, p.Name, progress)) continue;
                dynamic o = new JObject();
                o.name = GetUniqueName(p.Name);
                o.active = p.Active;
                // Alpha is dropped here, so ARGB 0xFF0000FF is sent as "#0000FF".
                o.color = ColorTranslator.ToHtml(Color.FromArgb(p.ARGB));
                long id = util.IdFromResponse(await util.PostAsync("work-order-item-priority", o));
                // The map entry is added only after the post returns an id.
                Addv7v8IdMap(p.ID, id);
                await util.EventLog(util.AyaType.WorkOrderItemPriority, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(p.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(p.Modifier), p.Created, p.Modified);
            }
        }
    }
}
