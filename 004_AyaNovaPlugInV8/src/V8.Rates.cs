/*
 * Exports v7 rates to the v8 server as service or travel rates and records each v7-to-v8 ID
 * mapping in TravelRateMap or ServiceRateMap. ExportRates clears both maps and the unique-name
 * state, then for each rate builds a tagged JSON object, posts it, maps the returned ID and writes
 * an event log entry. Rates already mapped, or flagged by IsDuplicatev7v8IdMapItem, are skipped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;

namespace AyaNova.PlugIn.V8
{
	partial class V8
	{
		public async Task ExportRates(ProgressForm progress)
		{
			ResetUniqueNames();
			// Because the maps are cleared here, the ContainsKey skips below only catch repeats
			// within this run.
			TravelRateMap.Clear();
			ServiceRateMap.Clear();

			if (!progress.KeepGoing) return;
			progress.Op("Start Rates export");
			progress.SubOp("");

			const string strItemType = "Rate";
			Rates items = Rates.GetItems(false);
			progress.Append("Exporting " + items.Count.ToString() + " " + strItemType + "s");
			RateUnitChargeDescriptions rateUnits= RateUnitChargeDescriptions.GetItems();

			//Iterate
			foreach (Rate it in items)
			{
				if (!progress.KeepGoing) break;
				List<string> lstTags = new List<string>();
				AddImportTag(lstTags);

				dynamic o = new Newtonsoft.Json.Linq.JObject();
				o.name = GetUniqueName(it.Name);
				bool bTravelRate = it.RateType == RateTypes.Travel;
				if (bTravelRate)
				{
					if (TravelRateMap.ContainsKey(it.ID))
					{
						continue;
					}
				}
				else
				{
					if (ServiceRateMap.ContainsKey(it.ID))
					{
						continue;
					}
				}
				if (IsDuplicatev7v8IdMapItem(it.ID, it.Name, progress))
				{
					continue;
				}
				progress.Op("Exporting " + strItemType + " " + o.name);



				o.active = it.Active;

				o.notes = it.Description;
				o.accountNumber = it.AccountNumber;

				// When the lookup returns null, unit is left off the object rather than failing
				// the export.
				var rateUnit = rateUnits[it.RateUnitChargeDescriptionID];
				if (rateUnit != null)
					o.unit = rateUnit.Name;

				o.cost = it.Cost;
				o.charge = it.Charge;
				o.contractOnly = it.ContractRate;

				TagFromv7Guid(it.RegionID, lstTags);
				TagFromv7Guid(it.ClientGroupID, lstTags);
				SetTags(o, lstTags);

				//Array sub folder differ by type
				string folderName = "service-rate";
				util.AyaType type = util.AyaType.ServiceRate;
				// The folder and event type switch together, so a Travel rate posts to
				// "travel-rate" and logs as TravelRate.
				if (it.RateType == RateTypes.Travel)
				{
					folderName = "travel-rate";
					type = util.AyaType.TravelRate;
				}




				//POST record and get inserted ID
				long insertedId = util.IdFromResponse(await util.PostAsync(folderName, o));

				if (bTravelRate)
				{
					// The ContainsKey checks above keep Add from throwing on a repeated v7 ID.
					TravelRateMap.Add(it.ID, insertedId);
				}
				else
				{
					ServiceRateMap.Add(it.ID, insertedId);
				}

				// Creator and Modifier are turned into v8 user IDs, with a substitute if needed,
				// so the log keeps the v7 timestamps.
				await util.EventLog(type, insertedId, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(it.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(it.Modifier), it.Created, it.Modified);
			}
		}// FUNCTION RatesAsync
    }
}
