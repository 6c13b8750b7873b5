/*
 * Turns each schedule marker into a reminder posted with its name, notes, dates and colour. It
 * then maps the marker id to the new reminder id and logs the creator and modifier. Names are not
 * passed through GetUniqueName here, so two markers can post the same name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>
        /// Schedule markers become reminders. A reminder belongs to one user: a marker of a user goes to that user, a
        /// marker of a region, zone, group or everyone goes to the SuperUser, with its scope in the notes.
        /// </summary>
        private async Task ExportScheduleMarkers(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start Schedule marker export");
            progress.SubOp("");
            ScheduleMarkers markers = ScheduleMarkers.GetItems();
            progress.Append("Exporting " + markers.Count + " Schedule markers as Reminders");
            foreach (ScheduleMarker m in markers)
            {
                if (!progress.KeepGoing) return;
                if (IsDuplicatev7v8IdMapItem(m.ID, m.Name, progress)) continue;
                progress.Op("Schedule marker " + m.Name);
                dynamic o = new JObject();
                o.name = m.Name;
                o.notes = m.Notes;
                o.startDate = util.DateToV8(m.StartDate);
                o.stopDate = util.DateToV8(m.StopDate);
                o.color = ColorTranslator.ToHtml(Color.FromArgb(m.ARGB));
                var tags = new List<string>();
                AddImportTag(tags);
                // A user marker is mapped with the strict lookup, so its source id has to resolve
                // to a new user.
                if (m.ScheduleMarkerSourceType == RootObjectTypes.User)
                    o.userId = await Getv7v8IdMap(m.SourceID, RootObjectTypes.User, true);
                else
                {
                    // Any other source type falls back to user id 1. Its scope is kept by
                    // appending the source type to the notes and by tagging from the source id, so
                    // the source type's name appears after "(v8Migrate: v7 schedule marker for" in
                    // the notes.
                    o.userId = 1;
                    o.notes = m.Notes + "\n(v8Migrate: v7 schedule marker for " + m.ScheduleMarkerSourceType + ")";
                    TagFromv7Guid(m.SourceID, tags);
                }
                SetTags(o, tags);
                long id = util.IdFromResponse(await util.PostAsync("reminder", o));
                Addv7v8IdMap(m.ID, id);
                await util.EventLog(util.AyaType.Reminder, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(m.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(m.Modifier), m.Created, m.Modified);
            }
        }
    }
}
