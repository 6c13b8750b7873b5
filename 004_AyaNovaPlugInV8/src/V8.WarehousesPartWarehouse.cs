/*
 * Copies each v7 part warehouse into v8 through the REST client, recording each v7-to-v8 ID pair
 * and each new v8 ID. The v7 default warehouse maps onto the existing v8 warehouse 1, which is
 * fetched, given the v7 name and description, and put back. Every other warehouse is posted as a
 * new record carrying an import tag and a tag built from its region ID, then gets an event log
 * entry with its creator, modifier and timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


using GZTW.AyaNova.BLL; //part warehouses

using Newtonsoft.Json.Linq;


namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {
        private async Task ExportWarehouses(ProgressForm progress)
        {
            ResetUniqueNames();
            if (!progress.KeepGoing) return;
            progress.Op("Start Part Warehouse export");
            progress.SubOp("");
            var type = "Part Warehouse";

            //ITEMS

            PartWarehouses items = PartWarehouses.GetItems(false);
            progress.Append($"Exporting {items.Count} {type}s");
            foreach (PartWarehouse item in items)
            {
                // Checked per item, so a cancel stops midway and leaves the warehouses already
                // exported in place.
                if (!progress.KeepGoing) return;

                if (item.ID == PartWarehouse.DefaultWarehouseID)
                {
                    //8 creates a default warehouse I can just use that ID
                    Allv8WarehouseIds.Add(1);
                    Addv7v8IdMap(item.ID, 1);
                    // The fetched record is edited in place and sent back whole, so only notes and
                    // name change.
                    var defw = await util.GetAsync($"part-warehouse/{1}");
                    defw.ObjectResponse["data"].notes = item.Description;
                    defw.ObjectResponse["data"].name = GetUniqueName(item.Name);
                    await util.PutAsync("part-warehouse", defw.ObjectResponse["data"]);
                    continue;
                }
                else//create a correct new one
                {
                    List<string> tags = new List<string>();
                    AddImportTag(tags);

                    dynamic newUser = new Newtonsoft.Json.Linq.JObject();
                    newUser.name = GetUniqueName(item.Name);
                    // A rejected item is skipped before anything is posted or mapped.
                    if (IsDuplicatev7v8IdMapItem(item.ID, item.Name, progress))
                        continue;

                    progress.Op($"{type} {newUser.name}");
                    newUser.active = item.Active;
                    newUser.notes = item.Description;
                    TagFromv7Guid(item.RegionID, tags);
                    SetTags(newUser, tags);
                    var response = await util.PostAsync("part-warehouse", newUser);
                    // The new v8 ID is taken from the POST response and used for the map, the ID
                    // list and the event log.
                    long warehouseId = util.IdFromResponse(response);
                    Addv7v8IdMap(item.ID, warehouseId);
                    Allv8WarehouseIds.Add(warehouseId);
                    await util.EventLog(util.AyaType.PartWarehouse, warehouseId, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(item.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(item.Modifier), item.Created, item.Modified);
                }
            }
        }
    }
}
