/*
 * Exports every project from the project pick list. Each one is loaded in full and posted with its
 * fields, tags and any custom field data. Its old ID is then mapped to the new one, and its
 * attachments, wiki and docs, and an event log entry follow. The custom field schema is sent once,
 * before the loop, and the date field list it returns is reused for every project.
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
        private async Task ExportProjects(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start Project export");
            progress.SubOp("");
            ResetUniqueNames();
            var customFields = ObjectHasCustomFieldDataToExport("Project");
            List<int> dateFields = await ExportCustomFieldSchema(customFields, "Project", "Project");

            var picks = PickListAutoComplete.GetList("**", "project");
            progress.Append("Exporting " + picks.Count + " Projects");
            foreach (PickListAutoComplete.PickListAutoCompleteInfo pick in picks)
            {
                if (!progress.KeepGoing) return;
                // The pick list only supplies IDs, so the full record is read for each project.
                Project p = Project.GetItem(pick.ID);
                var ti = new TypeAndID(RootObjectTypes.Project, p.ID);
                if (IsDuplicatev7v8IdMapItem(p.ID, p.Name, progress)) continue;
                var tags = new List<string>();
                AddImportTag(tags);

                dynamic o = new JObject();
                o.name = GetUniqueName(p.Name);
                progress.Op("Project " + o.name);
                o.active = p.Active;
                o.notes = p.Notes;
                o.accountNumber = p.AccountNumber;
                o.dateStarted = util.DateToV8(p.DateStarted);
                o.dateCompleted = util.DateToV8(p.DateCompleted);
                // The overseer may be empty or unmapped, so the null-tolerant lookup is used and
                // the field can stay null.
                o.projectOverseerId = await Getv7v8IdMapNullOk(p.ProjectOverseerID, RootObjectTypes.User, true);
                TagFromv7Guid(p.RegionID, tags);
                SetTags(o, tags);
                // A null custom field request means there is no custom field data, so the
                // customFields property is left off the posted object.
                if (customFields != null)
                    o.customFields = CustomFieldData(p, dateFields);

                var r = await util.PostAsync("project", o);
                long id = util.IdFromResponse(r);
                // The map entry is stored before the attachment, wiki and event log steps, which
                // use the new id.
                Addv7v8IdMap(p.ID, id);
                await ExportAttachments(ti, progress, util.AyaType.Project);
                await WikiAndDocs("project", r, ti, p.ID, p.Docs, progress, util.AyaType.Project);
                await util.EventLog(util.AyaType.Project, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(p.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(p.Modifier), p.Created, p.Modified);
            }
        }
    }
}
