/*
 * Exports contracts from the v7 business layer to the v8 server. Each contract in the pick list
 * becomes a JSON object with a unique name, flags, a parts discount and its service and travel
 * rate references. That object is posted, the v7-to-v8 id mapping is recorded and attachments are
 * exported. Wiki content and any document export errors are applied to the server's returned copy,
 * which is put back only if one of them changed it. The custom field schema is exported once
 * before the loop, and its map is reused for every contract.
 */
using System;
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        private async Task ExportContracts(ProgressForm progress)
        {
            ResetUniqueNames();
            if (!progress.KeepGoing)
                return;

            progress.Op("Start Contract export");
            progress.SubOp("");

            string objectName = "Contract";

            var customFieldSource = V8.ObjectHasCustomFieldDataToExport(objectName);
            bool exportCustomFields = customFieldSource != null;
            // The map is built even when there is no custom field source, but it is only used
            // further down when exportCustomFields is true.
            List<int> customFieldMap = await ExportCustomFieldSchema(customFieldSource, objectName, objectName);

            //Export pickit
            PickListAutoComplete pickitList = PickListAutoComplete.GetList("**", "contract");

            progress.Append("Exporting " + pickitList.Count.ToString() + " " + objectName + "s");

            // Loaded once for the whole loop; it is used both to skip contract rates whose rate no
            // longer exists and to decide whether a rate is service or travel.
            RatePickList CRI = RatePickList.GetList(false);

            foreach (PickListAutoComplete.PickListAutoCompleteInfo i in pickitList)
            {
                if (!progress.KeepGoing)
                    return;

                List<string> tags = new List<string>();
                AddImportTag(tags);
                PickListAutoComplete.PickListAutoCompleteInfo t = i;

                Contract C = Contract.GetItem(t.ID);

                TypeAndID objTypeAndID = new TypeAndID(RootObjectTypes.Contract, C.ID);

                dynamic N = new JObject();

                // Blank or whitespace-only names get a placeholder, which still goes through
                // GetUniqueName like real names so repeats are kept distinct.
                if (string.IsNullOrWhiteSpace(C.Name))
                {
                    N.name = GetUniqueName("No name contract");
                }
                else
                {
                    N.name = GetUniqueName(C.Name);
                }

                //Check if has been imported - has to be done after getting name 
                if (IsDuplicatev7v8IdMapItem(C.ID, C.Name, progress))
                    continue;

                progress.Op(objectName + " " + N.name);

                N.active = C.Active;
                N.notes = C.Notes;
                // Apart from the v7 contract-rates-only flag and the parts discount, these fields
                // are fixed values that are the same for every exported contract.
                N.responseTime = "00:00:00";
                N.contractServiceRatesOnly = C.ContractRatesOnly;
                N.contractTravelRatesOnly = false;
                // DiscountParts is scaled by 100, so a value of 0.15 is sent as 15.
                N.partsOverridePct = C.DiscountParts * 100;
                N.partsOverrideType = 1;
                N.serviceRatesOverridePct = 0;
                N.serviceRatesOverrideType = 1;
                N.travelRatesOverridePct = 0;
                N.travelRatesOverrideType = 1;

                dynamic serviceRateItems = new JArray();
                dynamic travelRateItems = new JArray();

                foreach (ContractRate R in C.Rates)
                {
                    //handle rates that may have ended up null do to rate having been deleted etc...
                    if (!CRI.Contains(R.RateID))
                        continue; //retate not found, skip over this one

                    dynamic rat = new JObject();

                    RatePickList.RatePickListInfo v7rate = CRI[R.RateID];
                    if (v7rate.RateType == RateTypes.Service)
                    {
                        // The first argument to GetRate is false here for a service rate and true
                        // in the travel branch below.
                        rat.serviceRateId = await GetRate(false, R.RateID, true);
                        serviceRateItems.Add(rat);
                    }
                    else
                    {
                        rat.travelRateId = await GetRate(true, R.RateID, true);
                        travelRateItems.Add(rat);
                    }
                }

                N.serviceRateItems = serviceRateItems;
                N.travelRateItems = travelRateItems;

                TagFromv7Guid(C.RegionID, tags);
                SetTags(N, tags);

                if (exportCustomFields)
                {
                    N.customFields = CustomFieldData(C, customFieldMap);
                }

                dynamic contractPOST = await util.PostAsync("contract", N);
                long ID = util.IdFromResponse(contractPOST);
                // The mapping is recorded from the id in the POST response, immediately after the
                // contract is created.
                Addv7v8IdMap(C.ID, ID);

                await ExportAttachments(objTypeAndID, progress, util.AyaType.Contract);

                bool repost = false;
                // N is swapped for the server's returned data, so a later PUT sends the server's
                // copy with only the wiki and notes changes layered on.
                N = contractPOST.ObjectResponse["data"];

                //check for wiki
                if (WikiPage.HasWiki(C.ID))
                {
                    N.wiki = await GetWikiContent(objTypeAndID);
                    repost = true;
                }

                //export docs
                string docErrorListing = await ExportDocs(objTypeAndID, C.Docs, progress, util.AyaType.Contract);
                if (!string.IsNullOrEmpty(docErrorListing))
                {
                    // Document export errors are appended to the existing notes after a dashed
                    // separator line, so the original notes are kept.
                    N.notes = N.notes + "\n-----------------\n" + docErrorListing;
                    repost = true;
                }

                // A single PUT covers both the wiki and the notes change, and nothing is sent when
                // neither happened.
                if (repost)
                {
                    await util.PutAsync("contract", N);
                }

                //Create Event log entry
                await util.EventLog(util.AyaType.Contract, ID, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(C.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(C.Modifier), C.Created, C.Modified);
            }
        }//eom
    }//eoc
}//eons
