/*
 * Copies serial numbers from the part inventory list to the matching parts on the server, then
 * moves on to the next inventory step. For each inventory row that has serials, it looks up the
 * part's mapped id and fetches that part's serial array. It appends any serial the array lacks and
 * writes the array back only when something was added. The progress form's KeepGoing flag is
 * checked before and inside the loop, so cancelling stops the run early.
 */
using System;
using System.Windows.Forms;
using GZTW.AyaNova.BLL;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        #region Begin
        public async Task SynchronizeInventory(ProgressForm progress)
        {
            if (!progress.KeepGoing) return;

            progress.Append("Synchronizing serial numbers");
            progress.Op("Start synch serials");
            progress.SubOp("");

            long pv7PartID;

            // These grid criteria select inventory rows sorted by warehouse name. Each row carries
            // its part's serial list.
            PartInventoryList pList = PartInventoryList.GetList(
                @"<?xml version=""1.0"" encoding=""utf-16"" standalone=""yes""?><GRIDCRITERIA> <COLUMNITEM CM=""aPartWarehouse.aName"" UI=""LT_O_PartWarehouse"" PIN=""0"" WIDTH=""144"" SORT=""ASC"" />  <COLUMNITEM CM=""aPart.aPartNumber"" UI=""LT_O_Part"" PIN=""0"" WIDTH=""172"" />  <COLUMNITEM CM=""aPartByWarehouseInventory.aQuantityOnHand"" UI=""LT_PartByWarehouseInventory_Label_QuantityOnHand"" PIN=""0"" WIDTH=""81"" />  <COLUMNITEM CM=""aPartByWarehouseInventory.aMinStockLevel"" UI=""LT_PartByWarehouseInventory_Label_MinStockLevel"" PIN=""0"" WIDTH=""76"" />  <COLUMNITEM CM=""AREORDERQUANTITY"" UI=""LT_PartByWarehouseInventory_Label_ReorderQuantity"" PIN=""0"" WIDTH=""100"" />  <COLUMNITEM CM=""aPartByWarehouseInventory.aQuantityOnOrder"" UI=""LT_PartByWarehouseInventory_Label_QuantityOnOrder"" PIN=""0"" WIDTH=""179"" />  <COLUMNITEM CM=""AVENDWHOLE.ANAME"" UI=""LT_Part_Label_WholesalerID"" PIN=""0"" WIDTH=""104"" />  <COLUMNITEM CM=""aPartCategory.aName"" UI=""LT_O_PartCategory"" PIN=""0"" WIDTH=""139"" />  <COLUMNITEM CM=""aPart.aActive"" UI=""LT_Part_Label_Active"" PIN=""0"" WIDTH=""78"" />  <COLUMNITEM CM=""aPart.aRetail"" UI=""LT_Part_Label_Retail"" PIN=""0"" WIDTH=""79"" />  <COLUMNITEM CM=""aPart.aCost"" UI=""LT_Part_Label_Cost"" PIN=""0"" WIDTH=""79"" /></GRIDCRITERIA>");
            foreach (PartInventoryList.PartInventoryListInfo info in pList)
            {
                if (!progress.KeepGoing) return;
                // Rows without serials are skipped before any server call is made.
                if (!(info.LT_PartSerial_Label_List.Count > 0)) continue;
                //get serial list on v8 part

                pv7PartID = await Getv7v8IdMap(info.LT_O_Part.Value, RootObjectTypes.Part);
                // A zero from the id lookup means the part has no mapping, so the row is logged
                // and skipped.
                if (pv7PartID == 0)
                {
                    progress.Append($"Part inventory part missing; skipping serial number synchronization: PartID {info.LT_O_Part.Value}");
                    continue;
                }
                util.ApiResponse response = await util.GetAsync($"part/serials/{pv7PartID}");
                // jData is the same JArray that jv8serials points to, so serials added through it
                // are also seen by later comparisons and sent by the put.
                dynamic jData = response.ObjectResponse["data"];
                var jv8serials = (JArray)jData;
                bool putv8 = false;
                foreach (PartSerialPickList.PartSerialPickListInfo ser in info.LT_PartSerial_Label_List)
                {
                    bool serialMissing = true;
                    // The match is an exact string match. Example: server has ["A1","B2"] and the
                    // row has A1 and C3, so C3 is appended. A second C3 would then match and not
                    // be added again.
                    foreach (JValue v8Serial in jv8serials)
                    {
                        if (v8Serial.Value<string>() == ser.SerialNumber)
                        {
                            serialMissing = false;
                        }
                    }
                    if (serialMissing)
                    {
                        putv8 = true;
                        jData.Add(ser.SerialNumber);
                    }
                }
                // Server serials that are not in this row are kept, never removed.
                if (putv8)
                {
                    await util.PutAsync($"part/serials/{pv7PartID}", jData);
                }
            }
            // Reached only when the loop finishes, because a cancel returns before this line.
            await outSyncInventoryv7Tov8(progress);
        }
        #endregion
    }
}
