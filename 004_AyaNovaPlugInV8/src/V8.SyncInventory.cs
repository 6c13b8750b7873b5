using GZTW.AyaNova.BLL;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Forms;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>
        /// Brings each v8 part warehouse to the v7 on-hand figure through adjustment postings,
        /// carries over v7 minimum stock levels, then zeroes the substitute part everywhere.
        /// </summary>
        async Task outSyncInventoryv7Tov8(ProgressForm progress)
        {
            #region inventory 


            //synchronize quantity/min levels in v8 for partWarehouseInventory records
            //This is only important when moving from v7 on-hand inventory management to the v8 numbers if they were not managed before as who knows what their inventory was in v8 terms

            //*note: no "clear extraneous v8 part warehouse inventory records" option is available since we don't know all records in the v7 database
            // because no way of getting all part/wh inventory (not just one part) in v7 so those numbers would need to be checked manually if that scenario happens to the customer...

            if (!progress.KeepGoing) return;

            //if inventory not on, skip this as not needed
            if (!V7UseInventory) return;

            progress.Append("Synchronizing inventory");
            progress.Op("Synchronize inventory");
            progress.SubOp("");

            //get all the v7 parts
            PartPickList parts = PartPickList.GetAllParts();

            //iterate through each part
            foreach (PartPickList.PartPickListInfo ppli in parts)
            {
                progress.SubOp("sync part " + ppli.Name);

                //get a list of part warehouse inventories for this part v7
                PartInventoryList pinvs = PartInventoryList.GetListForSingleItem(ppli.ID);

                //get the v8 ID for this part
                long partV8Id = await Getv7v8IdMap(ppli.ID, RootObjectTypes.Part, true, true);

                //get the v8 info for this part based on v8 part id
                var v8partStockInfo = (await util.GetAsync("part/latest-inventory/" + partV8Id)).ObjectResponse;

                // iterate through each part warehouse inventory
                foreach (JObject v8wh in v8partStockInfo["data"])
                {
                    //was a matching v7 warehouse inventory found
                    bool wasv7whfound = false;
                    //consider it unchanged for now to avoid overwriting
                    decimal postv7OnHandDifference = 0;
                    //set up default 
                    decimal minStockLevel = 0;
                    // This is the v8 balance that the posted adjustment is measured against.
                    decimal v8Balance = (decimal)v8wh["balance"];

                    foreach (PartInventoryList.PartInventoryListInfo pinv in pinvs)
                    {
                        //GET V8 ID OF THIS WH INVENTORY
                        var wh = await Getv7v8IdMap(pinv.LT_O_PartWarehouse.Value, RootObjectTypes.PartWarehouse, true, true);

                        // The v7 warehouse ID is mapped to its v8 ID before comparing, because v8
                        // inventory rows only carry v8 warehouse IDs.
                        if (wh == (long)v8wh["partWarehouseId"])
                        {
                            if (pinv.LT_PartByWarehouseInventory_Label_QuantityOnHand < 0)
                            {
                                progress.Append("NOTE: Negative on hand for " + ppli.Name + " v7 (" + pinv.LT_PartByWarehouseInventory_Label_QuantityOnHand + ") setting as zero in v8");
                                // A negative v7 figure is not carried over; posting minus the v8
                                // balance brings v8 to exactly zero (balance 5 posts -5).
                                postv7OnHandDifference = v8Balance * -1;
                            }
                            else
                            {
                                // Posts a delta, not an absolute figure, so v8 ends at the v7
                                // quantity. Example: v7 on hand 12, v8 balance 5, so 7 is posted
                                // and v8 becomes 12.
                                postv7OnHandDifference = pinv.LT_PartByWarehouseInventory_Label_QuantityOnHand - v8Balance;
                            }

                            minStockLevel = pinv.LT_PartByWarehouseInventory_Label_MinStockLevel;

                            wasv7whfound = true;

                            // Only the first v7 inventory that maps to this v8 warehouse is used;
                            // any later matching rows are ignored.
                            break;
                        }
                    }
                    //no v7 inventory for this warehouse so zero it out in v8
                    if (!wasv7whfound) postv7OnHandDifference = v8Balance * -1;


                    // A single adjustment record per part and warehouse; none when the difference is
                    // zero (the server refuses a zero adjustment).
                    dynamic inv = new JObject();

                    inv.description = "v8 migrate synchronize inventory";
                    inv.partId = partV8Id;
                    inv.partWarehouseId = (long)v8wh["partWarehouseId"];
                    inv.quantity = postv7OnHandDifference;
                    if (postv7OnHandDifference != 0)
                        await util.PostAsync("part-inventory", inv.ToString());

                    // A zero minimum from v7, or no matching v7 warehouse, leaves the v8 stock
                    // levels untouched rather than writing zeros.
                    if (minStockLevel > 0)
                    {
                        //GET MIN STOCK LEVEL INFO
                        var v8partMinStockInfo = (await util.GetAsync("part/stock-levels/" + partV8Id)).ObjectResponse;

                        bool foundMatch = false;
                        JArray data = (JArray)v8partMinStockInfo["data"];
                        foreach (JObject v8MinStockWarehouse in data)
                        {
                            // The whole stock-level list is edited in place and sent back by the
                            // PUT below, so entries for other warehouses are kept as they were.
                            if ((long)v8MinStockWarehouse["partWarehouseId"] == (long)v8wh["partWarehouseId"])
                            {
                                v8MinStockWarehouse["minimumQuantity"] = minStockLevel;
                                foundMatch = true;
                                break;
                            }
                        }

                        // When v8 has no stock-level row for this warehouse, one is added so the
                        // PUT creates it.
                        if (!foundMatch)
                        {
                            dynamic newItem = new JObject();
                            newItem.partWarehouseId = (long)v8wh["partWarehouseId"];
                            newItem.partId = partV8Id;
                            newItem.minimumQuantity = minStockLevel;
                            data.Add(newItem);
                        }

                        //SAVE MIN STOCK LEVEL
                        await util.PutAsync("part/stock-levels/" + partV8Id, data);
                    }
                }

            }

            //ZERO OUT THE SUBSTITUTE PART INVENTORY
            if (mSubstitutePartId != 0)
            {
                //get the v8 info for the substitute part
                var v8splitPartStockInfo = (await util.GetAsync("part/latest-inventory/" + mSubstitutePartId)).ObjectResponse;

                // iterate through each part warehouse inventory
                foreach (JObject v8sp in v8splitPartStockInfo["data"])
                {
                    // This runs after all parts are synchronized, so the substitute part ends at
                    // zero in every warehouse.
                    decimal substituteInventoryQuantity = 0;
                    decimal substituteBalance = (decimal)v8sp["balance"];

                    // Posting the negative of the current balance leaves the substitute part at
                    // zero in each warehouse.
                    substituteInventoryQuantity = substituteBalance * -1;

                    dynamic inv = new JObject();

                    inv.description = "v8 migrate synchronize inventory";
                    inv.partId = mSubstitutePartId;
                    inv.partWarehouseId = (long)v8sp["partWarehouseId"];
                    inv.quantity = substituteInventoryQuantity;
                    if (substituteInventoryQuantity != 0)
                        await util.PostAsync("part-inventory", inv.ToString());
                }

            }

            #endregion inventory
        }
    }
}
