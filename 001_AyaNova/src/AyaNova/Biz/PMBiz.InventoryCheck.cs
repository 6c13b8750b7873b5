using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text;
using System.Globalization;


namespace AyaNova.Biz
{




    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        //LOGIC:
        // if PM has contract id then return that guy else null

        internal async Task<Contract> GetCurrentPMContractFromRelatedAsync(AyaType ayaType, long id)
        {
            // The contract is fetched only while mFetchedContractAlready is false. Otherwise the
            // cached mContractInEffect is returned as is, whatever the ayaType and id passed in.
            if (!mFetchedContractAlready)
            {
                //use associated PM from whatever that item is
                var pmid = await GetPMIdFromRelativeAsync(ayaType, id, ct);
                // The contract id is read from the PM that is the parent of the related item. A
                // missing PM or an empty ContractId gives null, which means not under contract.
                long? x = await ct.PM.AsNoTracking().Where(z => z.Id == pmid.ParentId).Select(z => z.ContractId).FirstOrDefaultAsync();
                await GetCurrentContractFromContractIdAsync(x);
            }
            return mContractInEffect;
        }

        internal async Task<Contract> GetCurrentContractFromContractIdAsync(long? id)
        {
            //if no id then it's not under contract
            if (!id.HasValue)
            {
                return null;
            }

            // A null id returns null before the cache is read. So a contract cached earlier is not
            // returned for a PM without one.
            if (!mFetchedContractAlready)
            {
                mContractInEffect = await GetFullyPopulatedContractGraphFromIdAsync(id);
            }
            return mContractInEffect;
        }

        internal async Task<Contract> GetFullyPopulatedContractGraphFromIdAsync(long? id)
        {
            //if no id then it's not under contract
            if (!id.HasValue)
            {
                return null;
            }

            // All rate and override collections are loaded in split queries and without tracking.
            // The graph is read-only here and is not saved back.
            var o = await ct.Contract.AsNoTracking().AsSplitQuery()
                .Include(c => c.ServiceRateItems)
                .Include(c => c.TravelRateItems)
                .Include(c => c.ContractPartOverrideItems)
                .Include(c => c.ContractTravelRateOverrideItems)
                .Include(c => c.ContractServiceRateOverrideItems)
                .FirstOrDefaultAsync(z => z.Id == id);
            return o;
        }
        //------------------------------------------------------------------------------
        //Notify processing for PM Insufficient inventory
        internal static async Task ProcessInsufficientInventoryNotificationAsync(AyContext ct, ILogger log)
        {


            // -----------------------------------------------------------
            // first get all the subscriptions for this event type
            var subscriptions = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == NotifyEventType.PMInsufficientInventory)
            .ToListAsync();

            if (!subscriptions.Any()) { return; }


            //iterate through and handle each one based on it's required params
            foreach (NotifySubscription sub in subscriptions)
            {
                //is user active, skip if not
                if (!await UserBiz.UserIsActive(sub.UserId)) continue;
                //Set up the cut off time for PM generation, 
                //it matcheds the trigger time for processing subscriptions due to RUN AHEAD subscriptions
                var checkUpToDate = DateTime.UtcNow + sub.AdvanceNotice;
                //OK, attempt to get a list of PM's that could be processed against this subscription
                //Just generatedate and active
                var pmIdList = (await ct.PM.AsNoTracking().Where(z => z.GenerateDate < checkUpToDate && z.Active == true).Select(z => z.Id).ToListAsync());
                if (pmIdList.Count > 0)
                {
                    log.LogDebug($"Found {pmIdList.Count} inventory checkable PM orders for subscription id {sub.Id}");
                }
                //get the translation
                List<string> RequestedTranslationKeys = new List<string>();
                RequestedTranslationKeys.Add("PartName");
                RequestedTranslationKeys.Add("PartWarehouse");
                RequestedTranslationKeys.Add("QuantityRequired");
                // The labels are translated once per subscriber, so each user gets the message in
                // their own translation.
                var Trans = await TranslationBiz.GetSubsetForUserStaticAsync(RequestedTranslationKeys, sub.UserId);
                //iterate though them one by one checking to see if a notification for the same subscription
                //was already sent, and also check the notification tags against the subscription tags
                foreach (var pmid in pmIdList)
                {
                    log.LogDebug($"processing pm id {pmid}");
                    //was this notification already sent to subscriber?
                    var already = await ct.NotifyDeliveryLog.AnyAsync(z => z.NotifySubscriptionId == sub.Id && z.ObjectId == pmid);
                    if (already) { log.LogDebug($"PM {pmid} insufficient inventory already notified to subscriber within last 90 days, no need to send again, skipping"); continue; }

                    // The PM is loaded with its items in Sequence order and their parts. A PM
                    // deleted after the id list was read comes back null and is skipped.
                    var pm = await ct.PM.AsSplitQuery().Include(w => w.Items.OrderBy(item => item.Sequence)).ThenInclude(wi => wi.Parts)
                        .SingleOrDefaultAsync(z => z.Id == pmid);
                    if (pm == null) { log.LogError($"PM was not fetchable when attempting to process PM id: {pmid}, deleted during processing?"); continue; }
                    //does object tags pass for this subscrition subscription tags? (if @ = all, if empty area all, otherwise matching tags)
                    if (!NotifyEventHelper.ObjectHasAllSubscriptionTags(pm.Tags, sub.Tags))
                    {
                        log.LogDebug($"PM tags don't match subscription required tags PM id: {pmid}, skipping");
                        continue;
                    }

                    //collect required parts

                    var restock = new List<PMRestockListItem>();
                    //get list of parts from the items
                    foreach (var item in pm.Items)
                    {
                        foreach (var part in item.Parts)
                        {
                            //nothing to really check here so....
                            if (part.Quantity <= 0) continue;
                            var rec = new PMRestockListItem()
                            {
                                PartId = part.PartId,
                                WarehouseId = part.PartWarehouseId,
                                QuantityRequired = part.Quantity
                            };
                            restock.Add(rec);
                        }
                    }
                    //If none then no more processing to do
                    if (restock.Count == 0) { continue; }
                    //combine into groups
                    var restockList = restock.GroupBy(x => new { x.WarehouseId, x.PartId }).
                    OrderBy(g => g.Key.PartId).ThenBy(g => g.Key.WarehouseId).Select(cl => new PMRestockListItem
                    {
                        PartId = cl.First().PartId,
                        WarehouseId = cl.First().WarehouseId,
                        QuantityRequired = cl.Sum(c => c.QuantityRequired)
                    });

                    //construct output for notification
                    StringBuilder sb = new StringBuilder();
                    // Each line reports only the shortfall, not the full required quantity.
                    // Example: 5 required and a balance of 2 gives a quantity of 3. "G29" drops
                    // trailing zeros, so 3.000 prints as 3.
                    foreach (PMRestockListItem i in restockList)
                    {
                        //get current inventory at the required warehouse
                        var pi = await ct.PartInventory.AsNoTracking().OrderByDescending(m => m.EntryDate)
                            .FirstOrDefaultAsync(m => m.PartId == i.PartId
                            && m.PartWarehouseId == i.WarehouseId);

                        decimal dBalance = 0;
                        if (pi != null) { dBalance = pi.Balance; }

                        //If not enough inventory in the warehouse
                        if (dBalance < i.QuantityRequired)
                        {
                            var part = await ct.Part.Where(x => x.Id == i.PartId).AsNoTracking().Select(x => x.Name).FirstOrDefaultAsync();
                            var war = await ct.PartWarehouse.Where(x => x.Id == i.WarehouseId).AsNoTracking().Select(x => x.Name).FirstOrDefaultAsync();
                            var dReq = (i.QuantityRequired - dBalance).ToString("G29", CultureInfo.InvariantCulture);

                            sb.Append($"{Trans["PartName"]}: {part}, {Trans["PartWarehouse"]}: {war}, {Trans["QuantityRequired"]}:  {dReq}\n");
                        }
                    }
                    //has it been composed
                    if (sb.Length > 0)
                    {
                        NotifyEvent n = new NotifyEvent()
                        {
                            EventType = NotifyEventType.PMInsufficientInventory,
                            //UserId is notification user ID NOT the wo tech
                            UserId = sub.UserId,
                            AyaType = AyaType.PM,
                            ObjectId = pm.Id,
                            NotifySubscriptionId = sub.Id,
                            Name = pm.Serial.ToString(),
                            Message = sb.ToString()
                        };
                        await ct.NotifyEvent.AddAsync(n);
                        log.LogDebug("Adding NotifyEvent:  [" + n.ToString() + "]");

                        //do NOT log the notification here, it's not the user from here so causes integrity violation
                        //Instead it'll get logged when NotifyEvent for delivery is handled by templated controller class and 
                        //that one has the user.
                        await ct.SaveChangesAsync();
                    }
                }
            }
        }

        /// <summary>
        /// This returns false while the system is locked or in migrate mode, so callers stop
        /// further PM processing. Only migrate mode writes a log entry.
        /// </summary>
        internal static bool KeepOnWorking(ILogger log)
        {
            ApiServerState serverState = ServiceProviderProvider.ServerState;
            if (serverState.IsSystemLocked) return false;
            if (serverState.IsMigrateMode)
            {
                log.LogInformation("Server is in migrate mode, skipping processing further PM's");
                return false;
            }
            return true;
        }


        /// <summary>
        /// This returns null for a null date and otherwise shifts the date by ts.
        /// </summary>
        private static DateTime? addts(DateTime? dt, TimeSpan ts)
        {
            if (!dt.HasValue)
                return null;
            return dt.Value.Add(ts);
        }

    }
}
