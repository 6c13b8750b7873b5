/*
 * Exports each v7 part inventory adjustment to the v8 server, but only while inventory is in use
 * and progress hasn't been cancelled. For each listed adjustment it loads the full record, maps
 * the part and warehouse ids of each item to v8 ids, and posts the quantity change. For items with
 * serial numbers it then fetches the part's v8 serial list, adds or removes those serials, and
 * writes the whole list back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
	/// <summary>
	/// ImportExport AyaNova BLL Version 8.x data
	/// Named V8 but set up to support AyaNova as far back as V7
	/// </summary>
	internal partial class V8 : IAyaNovaPlugin
	{
		private async Task ExportInventoryAdjustments(ProgressForm progress)
		{
			if (!progress.KeepGoing) return;
			if (!V7UseInventory) return;
			progress.Op("Start inventory adjustments");
			progress.SubOp("");
			PartInventoryAdjustmentList adjustmentList = PartInventoryAdjustmentList.GetList("<?xml version=\"1.0\" encoding=\"utf-16\" standalone=\"yes\"?><GRIDCRITERIA>  <COLUMNITEM CM=\"aPartInventoryAdjustment.aDateAdjusted\" UI=\"LT_PartInventoryAdjustment_Label_DateAdjusted\" PIN=\"0\" WIDTH=\"118\" SORT=\"ASC\" />  <COLUMNITEM CM=\"aPartInventoryAdjustment.AADJUSTMENTNUMBER\" UI=\"LT_PartInventoryAdjustment_Label_AdjustmentNumber\" PIN=\"0\" WIDTH=\"87\" /></GRIDCRITERIA>");
			progress.Append("Exporting " + adjustmentList.Count.ToString() + " inventory adjustments");
			foreach (PartInventoryAdjustmentList.PartInventoryAdjustmentListInfo listInfo in adjustmentList)
			{
				// Cancelling stops the export here, leaving the remaining adjustments unsent.
				if (!progress.KeepGoing) return;
				// The list row's adjustment-number column supplies the key that GetItem uses to
				// load the adjustment with its items.
				PartInventoryAdjustment adjustment = PartInventoryAdjustment.GetItem(listInfo.LT_PartInventoryAdjustment_Label_AdjustmentNumber.Value);
				foreach (PartInventoryAdjustmentItem adjustmentItem in adjustment.Items)
				{
					progress.Op("Adjustment " + adjustment.AdjustmentNumber.ToString());
					dynamic d = new JObject();
					// The v7 number, reason and date are kept only as description text.
					d.description = "v7Adjustment " + adjustment.AdjustmentNumber.ToString() + " " + adjustment.ReasonForAdjustment + " on " + adjustment.DateAdjusted.ToString();
					d.partId = await Getv7v8IdMap(adjustmentItem.PartID, RootObjectTypes.Part, true, true);
					d.partWarehouseId = await Getv7v8IdMap(adjustmentItem.PartWarehouseID, RootObjectTypes.PartWarehouse, true, true);
					d.quantity = adjustmentItem.QuantityAdjustment;
					await util.PostAsync("part-inventory", d);

					if (adjustmentItem.SerialNumbers.Count > 0)
					{
						dynamic serialResponse = await util.GetAsync("part/serials/" + d.partId.ToString());
						dynamic serialData = serialResponse.ObjectResponse["data"];
						JArray serialArray = (JArray)serialData;
						List<string> serials = new List<string>();
						foreach (JValue serialValue in serialArray)
						{
							serials.Add(serialValue.Value<string>());
						}

						// A negative quantity removes serials from stock, and zero or more adds
						// them; e.g. server list [A,B,C] with -2 and serials A,C gives [B]. Remove
						// drops only the first match and ignores serials that aren't found.
						if (adjustmentItem.QuantityAdjustment < 0)
						{
							foreach (PartSerial ps in adjustmentItem.SerialNumbers)
							{
								serials.Remove(ps.SerialNumber);
							}
						}
						else
						{
							foreach (PartSerial ps in adjustmentItem.SerialNumbers)
							{
								serials.Add(ps.SerialNumber);
							}
						}

						foreach (PartSerial ps in adjustmentItem.SerialNumbers)
						{
							dynamic serialItem = new JObject();
							serialItem = ps.SerialNumber;
							serialData.Add(serialItem);
						}

						// The PUT sends the complete recomputed list for the part.
						await util.PutAsync("part/serials/" + d.partId.ToString(), new JArray(serials));
					}
				}
			}
		}
	}
}
