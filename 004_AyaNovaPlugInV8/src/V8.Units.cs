/*
 * Exports every Unit to the v8 API in two passes over the same pick list. The first pass builds a
 * JSON object for each unit, posts it and records the v7-to-v8 id mapping. It then exports
 * attachments, wiki and docs, and puts the object back if the wiki or notes changed. Parent and
 * replaced-by links point at other units that may not exist in v8 yet, so they are posted as null
 * and filled in by a second pass that reads each linked unit back and puts it again. Each unit
 * gets its event log entry once: unlinked units in pass one, linked units in pass two.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;
// for wiki and docs export  
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO.Compression;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {


        async Task ExportUnits(ProgressForm progress)
        {
            // Runs before any GetUniqueName call below, so serial de-duplication for units starts
            // from the state this call sets.
            ResetUniqueNames();
            if (progress.KeepGoing == false) return;

            progress.Op("Start Units export");
            progress.SubOp("");

            var objectExportName = "Unit";
            var customFieldsExportData = ObjectHasCustomFieldDataToExport(objectExportName);
            bool exportCustomFields = customFieldsExportData != null;
            // The returned id list is only read when exportCustomFields is true.
            List<int> customFieldIdList = await ExportCustomFieldSchema(customFieldsExportData, objectExportName, objectExportName);


            var pl = UnitPickList.GetListOfAll();

            progress.Append("Exporting " + pl.Count + " " + objectExportName + "s (step 1/2)");

            foreach (UnitPickList.UnitPickListInfo pliust in pl)
            {
                if (progress.KeepGoing == false) return;
                //Add export tag
                List<string> exportTags = new List<string>();
                AddImportTag(exportTags);
                UnitPickList.UnitPickListInfo pli = (UnitPickList.UnitPickListInfo)pliust;
                Unit unit = Unit.GetItem(pli.ID);

                TypeAndID taid = new TypeAndID(RootObjectTypes.Unit, unit.ID);

                dynamic jsonItem = new JObject();
                string serial = unit.Serial;
                if (string.IsNullOrWhiteSpace(serial))
                    serial = "0";//serial number can't be null, because the combination of Unit.ModelID and Serial# must be unique
                // The model id is prefixed so uniqueness is judged on the model-and-serial pair,
                // then removed again with Replace. For example, model 12 with a blank serial gives
                // "0", then "120", and after Replace the serial is "0".
                jsonItem.serial = GetUniqueName(unit.UnitModelID.ToString() + (serial)).Replace(unit.UnitModelID.ToString(), "");
                // This check runs before anything is posted and uses the raw unit.Serial, not the
                // adjusted serial.
                if (IsDuplicatev7v8IdMapItem(unit.ID, unit.Serial, progress)) continue;
                progress.Op(objectExportName + " " + jsonItem.serial);
                jsonItem.active = unit.Active;
                jsonItem.notes = unit.Notes;


                jsonItem.customerId = await Getv7v8IdMap(unit.ClientID, RootObjectTypes.Client, true, true);
                // The NullOk variant is used for links that may be empty in v7, such as the model
                // and vendor.
                jsonItem.unitModelId = await Getv7v8IdMapNullOk(unit.UnitModelID, RootObjectTypes.UnitModel, true, false);
                jsonItem.unitHasOwnAddress = unit.UnitHasOwnAddress;
                jsonItem.boughtHere = unit.BoughtHere;
                jsonItem.purchasedFromVendorId = await Getv7v8IdMapNullOk(unit.PurchasedFromID, RootObjectTypes.Vendor, true, false);

                jsonItem.receipt = unit.Receipt;
                jsonItem.purchasedDate = util.DateToV8(unit.PurchasedDate);

                jsonItem.description = unit.Description;

                //This is going to have to be a NULL as we can't "reserve" it before export
                //since ids aren't issued until import
                jsonItem.replacedByUnitId = null;

                // Both links stay null in pass one and are resolved in the second loop, once every
                // unit has a v8 id.
                jsonItem.parentUnitId = null;//  Can't set this during import, parent must be created first, then the replaced unit.








                jsonItem.overrideModelWarranty = unit.OverrideModelWarranty;
                // A zero length leaves warrantyLength out of the JSON rather than sending 0.
                if (unit.WarrantyLength != 0)
                    jsonItem.warrantyLength = unit.WarrantyLength;
                jsonItem.warrantyTerms = unit.WarrantyTerms;



                jsonItem.usesBanking = unit.UsesBanking;
                jsonItem.metered = unit.Metered;
                jsonItem.lifeTimeWarranty = unit.LifeTimeWarranty;

                jsonItem.text1 = unit.Text1;
                jsonItem.text2 = unit.Text2;
                jsonItem.text3 = unit.Text3;
                jsonItem.text4 = unit.Text4;

                // Without its own address, a unit sends no address or coordinate fields at all.
                if (unit.UnitHasOwnAddress)
                {
                    jsonItem.address = unit.GoToAddress.DeliveryAddress;
                    jsonItem.city = unit.GoToAddress.City;
                    jsonItem.region = unit.GoToAddress.StateProv;
                    jsonItem.country = unit.GoToAddress.Country;
                    jsonItem.addressPostal = unit.GoToAddress.Postal;
                    jsonItem.latitude = unit.GoToAddress.Latitude;
                    jsonItem.longitude = unit.GoToAddress.Longitude;
                }


                //do tag last
                SetTags(jsonItem, exportTags);

                // Custom fields are only sent when ExportCustomFieldSchema was given data to
                // export for Unit.
                if (exportCustomFields)
                    jsonItem.customFields = CustomFieldData(unit, customFieldIdList);
                //Post json to v8 api object
                dynamic jsonResult = await util.PostAsync("unit", jsonItem);
                long newid = util.IdFromResponse(jsonResult);
                // The mapping must exist before pass two, which looks up this unit's v8 id and
                // resolves parent and replaced-by links through it.
                Addv7v8IdMap(unit.ID, newid);

                //attachments
                await ExportAttachments(taid, progress, util.AyaType.Unit);//files and images

                //if there's a wiki, get that, we must do it after unit has been established in v8
                bool wroteWiki = false;
                // The "data" object from the post response is the base for any later PUT, so the
                // PUT sends back the object as v8 returned it, with only the wiki or notes
                // changed.
                dynamic jsonResultAfterAttachments = jsonResult.ObjectResponse["data"];
                if (WikiPage.HasWiki(unit.ID))
                {
                    jsonResultAfterAttachments.wiki = await GetWikiContent(taid);
                    wroteWiki = true;
                }
                // A non-empty result from ExportDocs is error text, which is appended to the
                // unit's notes. wroteWiki then also marks that the notes changed, so one PUT
                // covers both cases.
                string aftererror = await ExportDocs(taid, unit.Docs, progress, util.AyaType.Unit);
                if (!string.IsNullOrEmpty(aftererror))
                {
                    jsonResultAfterAttachments.notes = jsonResultAfterAttachments.notes + "\n-----------------\n" + aftererror;
                    wroteWiki = true;
                }
                if (wroteWiki)
                {
                    await util.PutAsync("unit", jsonResultAfterAttachments);
                }


                //do event log for unit last after docs written etc
                if (unit.ParentID == Guid.Empty && unit.ReplacedByUnitID == Guid.Empty)
                {
                    util.AyaType ayatypeev = util.AyaType.Unit;
                    long parentunitid = newid;
                    long authorid = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(unit.Creator);
                    long modifierid = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(unit.Modifier);
                    await util.EventLog(ayatypeev, parentunitid, authorid, modifierid, unit.Created, unit.Modified);
                }
            }

            progress.Append("Exporting " + pl.Count + " " + objectExportName + "s (step 2/2)");
            //Do it again to update parent and replaced by (since they weren't yet inserted and may not have been known when first inserted)
            foreach (UnitPickList.UnitPickListInfo pliust in pl)
            {
                if (progress.KeepGoing == false) return;
                //
                UnitPickList.UnitPickListInfo pli = (UnitPickList.UnitPickListInfo)pliust;
                Unit unit = Unit.GetItem(pli.ID);
                // Only units with a parent or replacement are revisited; all others were finished
                // and logged in pass one.
                if (unit.ParentID == Guid.Empty && unit.ReplacedByUnitID == Guid.Empty) continue;//only if it must
                TypeAndID taid = new TypeAndID(RootObjectTypes.Unit, unit.ID);
                long unitid = await Getv7v8IdMap(unit.ID, RootObjectTypes.Unit, true, true);

                // The unit is fetched again from v8 so that the PUT includes any wiki or notes
                // written in pass one.
                dynamic jsonItem = (await util.GetAsync("unit/" + unitid)).ObjectResponse["data"];

                progress.Op(objectExportName + " " + jsonItem.serial);


                jsonItem.replacedByUnitId = await Getv7v8IdMapNullOk(unit.ReplacedByUnitID, RootObjectTypes.Unit, true, false);

                jsonItem.parentUnitId = await Getv7v8IdMapNullOk(unit.ParentID, RootObjectTypes.Unit, true, false);

                // The PUT is sent only if at least one link resolved to a v8 id.
                if (jsonItem.parentUnitId != null || jsonItem.replacedByUnitId != null)
                    await util.PutAsync("unit", jsonItem);

                //do event log for unit last
                util.AyaType ayatypeev = util.AyaType.Unit;
                long parentunitid = unitid;
                long authorid = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(unit.Creator);
                long modifierid = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(unit.Modifier);
                // The event log entry is written even when no PUT was sent because neither link
                // resolved.
                await util.EventLog(ayatypeev, parentunitid, authorid, modifierid, unit.Created, unit.Modified);

            }




        }//end Units


    }
}
