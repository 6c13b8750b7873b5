/*
 * Migrates each part into the v8 server. For every part it builds a JSON record, posts it, and
 * records the old-to-new id mapping. It then exports attachments, wiki and docs, writes the event
 * log, and can seed opening inventory. The custom field schema is exported once before the loop,
 * and its options are reused for every part. Cancellation is checked before each part, so a stop
 * takes effect between parts rather than partway through one.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using GZTW.AyaNova.BLL;

namespace AyaNova.PlugIn.V8
{
	internal partial class V8 : IAyaNovaPlugin
	{
		internal async System.Threading.Tasks.Task ExportParts(ProgressForm progress)
		{
			// Clears the name tracking used by GetUniqueName, so collisions are only counted among
			// the parts exported in this run.
			ResetUniqueNames();

			if (!progress.KeepGoing)
			{
				return;
			}

			progress.Op("Start Parts export");
			progress.SubOp("");

			//CUSTOM FIELD OPTIONAL---------------------------
			String objName = null;
			String treeName = null;
			objName = "Part";
			treeName = "Part";
			bool exportCf = false;
			ObjectCustomFields objCustomFieldSchema = ObjectHasCustomFieldDataToExport(objName);
			exportCf = (objCustomFieldSchema != null);
			// These options are handed to CustomFieldData for each part; they are only used when
			// exportCf is true.
			List<int> customFieldOptions = await ExportCustomFieldSchema(objCustomFieldSchema, objName, treeName);

			{
				PartPickList all = PartPickList.GetAllParts();
				progress.Append("Exporting " + all.Count + " " + objName + "s");
				// Loaded once, outside the loop, so each part can turn its unit id into a name
				// without another fetch.
				UnitOfMeasurePickList unitOfMeasuresById = UnitOfMeasurePickList.GetList(false);
				foreach (PartPickList.PartPickListInfo small in all)
				{
					if (!progress.KeepGoing)
					{
						return;
					}
					List<String> tags = new List<string>();
					AddImportTag(tags);
					Part full = Part.GetItem(small.ID);
					TypeAndID parentObject = new TypeAndID(RootObjectTypes.Part, full.ID);
					dynamic jObj = new JObject();

					//DUPLICATE CHECK FROM WAY BACK:
					if (IsDuplicatev7v8IdMapItem(full.ID, full.PartNumber, progress))
					{
						// A flagged part is skipped entirely: nothing is posted, mapped, logged or
						// stocked for it.
						continue;
					}

					//HANDLE IF NOT UNIQUE partnumber!
					if (PartNumberNameCombined)
					{
						if (String.IsNullOrWhiteSpace(full.Name))
						{
							// With no name, only the part number is used; for example, "A100"
							// stays "A100".
							jObj.name = GetUniqueName(full.PartNumber);
						}
						else
						{
							// For example, part number "A100" and name "Bolt" become "A100 Bolt",
							// made unique by GetUniqueName.
							jObj.name = GetUniqueName(full.PartNumber + " " + full.Name);
						}
					}
					else
					{
						jObj.name = GetUniqueName(full.PartNumber);
						jObj.description = full.Name;
					}
					// Covers a blank part number, and a blank number combined with a blank name,
					// so the record is never posted without a name.
					if (String.IsNullOrWhiteSpace(jObj.name.ToString()))
					{
						jObj.name = GetUniqueName("No name Part");
					}

					//DATA
					progress.SubOp("");
					progress.Op(objName + " " + jObj.partNumber + " " + jObj.name);

					// manufacturerId
					jObj.manufacturerId = await Getv7v8IdMapNullOk(full.ManufacturerID, RootObjectTypes.Vendor);

					// manufacturerNumber
					jObj.manufacturerNumber = full.ManufacturerNumber;

					// wholesalerId
					jObj.wholeSalerId = await Getv7v8IdMapNullOk(full.WholesalerID, RootObjectTypes.Vendor);

					// wholesalerNumber
					jObj.wholeSalerNumber = full.WholesalerNumber;

					// alternativeWholesalerId
					jObj.alternativeWholeSalerId = await Getv7v8IdMapNullOk(full.AlternativeWholesalerID, RootObjectTypes.Vendor);

					// alternativeWholesalerNumber
					jObj.alternativeWholeSalerNumber = full.AlternativeWholesalerNumber;

					// cost
					jObj.cost = full.Cost;

					// retail
					jObj.retail = full.Retail;

					// upc 
					jObj.uPC = full.UPC;

					// unitOfMeasure (it's not an id, it's a string!)
					if (full.UnitOfMeasureID != Guid.Empty && unitOfMeasuresById.Contains(full.UnitOfMeasureID))
					{
						// The server takes the unit as text, so the name is copied. An empty or
						// unknown id leaves the field unset.
						jObj.unitOfMeasure = unitOfMeasuresById[full.UnitOfMeasureID].Name;
					}

					// active
					jObj.active = full.Active;

					// notes
					jObj.notes = full.Notes;

					//CATEGORY TAG
					TagFromv7Guid(full.PartCategoryID, tags);

					// The tag list holds the import tag plus the category tag, if TagFromv7Guid
					// added one.
					SetTags(jObj, tags);

					//CUSTOM FIELD DATA
					if (exportCf)
					{
						jObj.customFields = CustomFieldData(full, customFieldOptions);
					}

					//SAVE
					var response = await util.PostAsync("part", jObj);

					// This new id is reused for the mapping entry, the event log and the inventory
					// records below.
					long id = util.IdFromResponse(response);

					//SAVE IN MAPPING TABLE
					Addv7v8IdMap(full.ID, id);

					//export ATTACHMENTS
					await ExportAttachments(parentObject, progress, util.AyaType.Part);

					//WIKI
					bool noteHandled = false;
					// Later edits go onto the record returned by the server, so the PUT sends the
					// stored record rather than the original post body.
					jObj = response.ObjectResponse["data"];
					//look for WikiPage for this part
					if (WikiPage.HasWiki(full.ID))
					{
						jObj.wiki = await GetWikiContent(parentObject);
						noteHandled = true;
					}

					//DOCS
					string docs = await ExportDocs(parentObject, full.Docs, progress, util.AyaType.Part);
					if (!string.IsNullOrEmpty(docs))
					{
						// Docs are appended below a separator line, keeping any existing notes
						// above them.
						jObj.notes = jObj.notes + "\n-----------------\n" + docs;
						noteHandled = true;
					}

					//Write notes
					if (noteHandled)
					{
						// The record is written a second time only when wiki or docs changed it.
						await util.PutAsync("part", jObj);
					}


					//######################
					//LOG IT
					//######################
					long eventAuthor = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(full.Creator);
					// As the method name says, an unmapped creator or modifier gets a substitute
					// user, so the log call still gets ids.
					long eventModifier = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(full.Modifier);
					await util.EventLog(util.AyaType.Part, id, eventAuthor, eventModifier, full.Created, full.Modified);

					//##########################
					//INVENTORY OPTIONAL for parts if user opted and server is available
					//##########################
					if (V7UseInventory)
					{
						progress.SubOp("Creating temp opening inventory for part in all warehouses");

						foreach (long a8WarehouseId in Allv8WarehouseIds)
						{
							//create inventory for this
							dynamic jInventory = new JObject();
							jInventory.description = "v8 migrate temporary initial inventory to allow migration";
							jInventory.partId = id;
							jInventory.partWarehouseId = a8WarehouseId;
							// Posted once per v8 warehouse; the description marks this large
							// quantity as temporary stock that lets migration proceed.
							jInventory.quantity = 1000000000m;
							await util.PostAsync("part-inventory", jInventory.ToString());
						}
					}
				}
			}
		}
	}
}
