/*
 * Copies each unit's meter readings to the server as new records tagged as imported, each followed
 * by an event log entry with its old creator, modifier and dates. Units are found through the
 * old-to-new id map, so units must be exported first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>The meter readings of every migrated unit.</summary>
        private async Task ExportUnitMeterReadings(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;
            progress.Op("Start Unit meter reading export");
            progress.SubOp("");
            int count = 0;
            foreach (UnitPickList.UnitPickListInfo unit in UnitPickList.GetListOfAll())
            {
                if (!progress.KeepGoing) return;
                // A null result means the unit has no mapping, so its readings are skipped instead
                // of failing the run.
                long? unitId = await Getv7v8IdMapNullOk(unit.ID, RootObjectTypes.Unit, false, true);
                if (unitId == null) continue;
                foreach (UnitMeterReading m in UnitMeterReadings.GetItems(unit.ID))
                {
                    // A cancel returns here before the summary line, so a stopped run never
                    // reports its count.
                    if (!progress.KeepGoing) return;
                    progress.SubOp("Meter reading " + m.Meter + " of unit " + unit.Serial);
                    dynamic o = new JObject();
                    o.unitId = unitId;
                    o.meter = m.Meter;
                    o.meterDate = util.DateToV8(m.MeterDate);
                    // The old description is kept as the reading's notes.
                    o.notes = m.Description;
                    var tags = new List<string>();
                    AddImportTag(tags);
                    SetTags(o, tags);
                    long id = util.IdFromResponse(await util.PostAsync("unit/meter-reading", o));
                    await util.EventLog(util.AyaType.UnitMeterReading, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(m.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(m.Modifier), m.Created, m.Modified);
                    // Counts only posted readings; skipped units add nothing.
                    count++;
                }
            }
            progress.Append("Exported " + count + " Unit meter readings");
        }
    }
}
