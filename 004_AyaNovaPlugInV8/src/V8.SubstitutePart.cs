/*
 * Creates an inactive placeholder part through the "part" endpoint and caches its id in
 * mSubstitutePartId, so later calls return that id without posting again. When V7UseInventory is
 * set, it also posts one inventory record per warehouse in Allv8WarehouseIds for that part.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using GZTW.AyaNova.BLL;
using System.Security.Cryptography;
using System.Collections.Generic;
using ReverseMarkdown;

#pragma warning disable CS1998, CS1591, RECS0165
namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        // Stand-in part for work order item part records with no (or no valid) selected part,
        // created once and reused.
        async Task<long> migrateMissingDataPart()
        {
            // A zero id means the part has not been created yet; any nonzero value skips all
            // posting.
            if (mSubstitutePartId != 0)
                return mSubstitutePartId;

            dynamic iPart = new JObject();
            iPart.name = MissingDataNamePrefix;
            // Only partNumber goes through GetUniqueName; the name is the bare prefix.
            iPart.partNumber = GetUniqueName(MissingDataNamePrefix);
            iPart.cost = 0;
            iPart.retail = 0;
            iPart.uPC = string.Empty;
            iPart.unitOfMeasure = "each";
            iPart.active = false;
            iPart.notes = "This part created by v8 migrate plugin so work order item part records with no (or no valid) selected part can be migrated to v8\r\n" +
                "v7 allowed work order item part entry without a corresponding Part record but v8 does not\r\n" +
                "This part stands in for those missing parts from v7\r\n";
            var tags = new List<string>();
            AddImportTag(tags);
            SetTags(iPart, tags);

            // The id is stored before the inventory loop because each inventory record refers to
            // it through partId.
            mSubstitutePartId = util.IdFromResponse(await util.PostAsync("part", iPart.ToString()));

            if (V7UseInventory)
            {
                foreach (var warehouse in Allv8WarehouseIds)
                {
                    dynamic inventory = new JObject();
                    inventory.description = "v8 migrate temporary initial inventory to allow migration";
                    inventory.partId = mSubstitutePartId;
                    inventory.partWarehouseId = warehouse;
                    // The same large quantity is posted for every warehouse.
                    inventory.quantity = 1000000000m;

                    await util.PostAsync("part-inventory", inventory.ToString());
                }
            }

            return mSubstitutePartId;
        }
    }
}
