using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Util;
using AyaNova.Models;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz
{
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        //
        // HANDLE EVENTS / NOTIFICATION
        //

        public async Task PMHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {


            var log = ApplicationLogging.CreateLogger<PMBiz>();


            //don't process audit events that are the result of the server doing seeding or migration (generally only happens during automated testing)
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
            {
                // Seeding and migration write many objects in bulk, so notification work is
                // skipped entirely while either flag is set. No subscriber events are generated
                // for data created that way.
                return;
            }

            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            //Object specific event handling
            //make concrete object of the proposed(current for deletions) and if there is one, the current object (null if it's a create)
            var oProposed = (PM)proposedObj;
            // Standard object events are processed for every event type, including deletions,
            // before the PM-specific stop-date handling below.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            //for easier comparative checking below
            PM oCurrent = null;
            // On a create there is no current object to compare against, so tags count as
            // unchanged. Only the Modified branch looks at this flag.
            var SameTags = true;//start assuming same until prove otherwise
            if (currentObj != null)
            {
                oCurrent = (PM)currentObj;
                //did the tags change?
                SameTags = NotifyEventHelper.TwoObjectsHaveSameTags(proposedObj.Tags, currentObj.Tags);
            }



            //handle created
            if (ayaEvent == AyaEvent.Created)
            {
                // A schedule without a stop date produces no stop-date notification. Subscriptions
                // are only consulted once a date exists.
                if (oProposed.StopGeneratingDate != null)
                {

                    //any notify events this should generate for?
                    var TheEvent = NotifyEventType.PMStopGeneratingDateReached;
                    // Subscriptions are read untracked because they are only read here. The new
                    // NotifyEvent rows added below are the only tracked changes.
                    List<NotifySubscription> ThisEventSubscriptions = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == TheEvent).ToListAsync();

                    foreach (var sub in ThisEventSubscriptions)
                    {
                        //skip deactivated users
                        var bIsUserActive = await UserBiz.UserIsActive(sub.UserId);
                        if (!bIsUserActive)
                            continue;
                        //do any of the tags match the tags of this new creation?
                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(proposedObj.Tags, sub.Tags))
                        {
                            //MATCHES SUBSCRIPTION CRITERIA
                            NotifyEvent n = new NotifyEvent { EventType = TheEvent, UserId = sub.UserId, AyaType = proposedObj.AyaType, ObjectId = proposedObj.Id, NotifySubscriptionId = sub.Id, Name = oProposed.Serial.ToString(), EventDate = oProposed.StopGeneratingDate.Value };
                            await ct.NotifyEvent.AddAsync(n);
                            log.LogDebug("Adding NotifyEvent:  [" + n.ToString() + "]");
                            // Each matching subscription is saved as it is added. Events for
                            // earlier subscribers are already stored if a later iteration throws.
                            await ct.SaveChangesAsync();
                        }
                    }


                }

            }
            else if (ayaEvent == AyaEvent.Modified)
            {
                //STOP GENERATING DATE NOTIFICATIONS
                if (
                    (oProposed.StopGeneratingDate != oCurrent.StopGeneratingDate) ||
                !SameTags)
                {
                    // Existing stop-date events for this object are removed first, so a changed
                    // date or tag set never leaves a stale event alongside the new one. The same
                    // applies when the date is cleared to null: the old events are removed and
                    // none are recreated.
                    await NotifyEventHelper.ClearPriorEventsForObject(ct, proposedObj.AyaType, proposedObj.Id, NotifyEventType.PMStopGeneratingDateReached);

                    //now can just treat this as a new object
                    if (oProposed.StopGeneratingDate != null)
                    {
                        //any notify events this should generate for?
                        var TheEvent = NotifyEventType.PMStopGeneratingDateReached;
                        List<NotifySubscription> ThisEventSubscriptions = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == TheEvent).ToListAsync();

                        foreach (var sub in ThisEventSubscriptions)
                        {
                            //skip deactivated users
                            var bIsUserActive = await UserBiz.UserIsActive(sub.UserId);
                            if (!bIsUserActive)
                                continue;
                            //do any of the tags match the tags of this new creation?
                            if (NotifyEventHelper.ObjectHasAllSubscriptionTags(proposedObj.Tags, sub.Tags))
                            {
                                //MATCHES SUBSCRIPTION CRITERIA
                                NotifyEvent n = new NotifyEvent { EventType = TheEvent, UserId = sub.UserId, AyaType = proposedObj.AyaType, ObjectId = proposedObj.Id, NotifySubscriptionId = sub.Id, Name = oProposed.Serial.ToString(), EventDate = oProposed.StopGeneratingDate.Value };
                                await ct.NotifyEvent.AddAsync(n);
                                log.LogDebug("Adding NotifyEvent:  [" + n.ToString() + "]");
                                await ct.SaveChangesAsync();
                            }
                        }
                    }
                }



            }//end of modified


            //NOTE: nothing to do with deleted yet


        }//eof


        //
        // PUBLIC METHODS
        //

        internal async Task<bool> ItemExistsAsync(long id)
        {
            // Used after a concurrency failure to tell a deleted row apart from a row changed by
            // someone else.
            return await ct.PMItem.AnyAsync(z => z.Id == id);
        }

        internal async Task<PMItem> ItemCreateAsync(PMItem newObject)
        {

            //Validate
            await ItemValidateAsync(newObject, null);
            // Validation errors are collected on the biz object. The caller reads them when null
            // comes back, and nothing has been written at that point.
            if (HasErrors)
                return null;

            //clean up tagtext 
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            //compact json fields for consistency and space
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            //Write it baby...  do it!
            await ct.PMItem.AddAsync(newObject);
            // Saving first assigns the database Id. The event log, search index and notification
            // below all key on that Id.
            await ct.SaveChangesAsync();

            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, AyaType.PMItem, AyaEvent.Created), ct);

            await ItemSearchIndexAsync(newObject, true);

            //Update tag repository
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags);


            //populate friends for biz object response
            await ItemPopulateVizFields(newObject, false);

            // Notification runs last, after the row, log, index and tags are all stored, so
            // subscribers only hear about a committed item.
            await ItemHandlePotentialNotificationEvent(AyaEvent.Created, newObject);


            return newObject;

        }


        internal async Task<PMItem> ItemGetAsync(long id, bool logTheGetEvent = true)
        {

            //If client is restricted skip them
            if (UserIsRestrictedType)
                return null;
            // The nine detail collections are loaded as separate queries. A single joined query
            // would multiply rows by every collection size. The result is untracked and detached
            // from the context.
            PMItem ret = await ct.PMItem.AsSplitQuery().AsNoTracking().Include(wi => wi.Expenses).Include(wi => wi.Labors).Include(wi => wi.Loans).Include(wi => wi.Parts).Include(wi => wi.ScheduledUsers).Include(wi => wi.Tasks).Include(wi => wi.Travels).Include(wi => wi.Units).Include(wi => wi.OutsideServices).SingleOrDefaultAsync(z => z.Id == id);
            // A Retrieved event is logged only when the item exists. Internal callers pass false
            // to avoid polluting the activity log.
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.PMItem, AyaEvent.Retrieved), ct);

            return ret;
        }//eof get


        internal async Task<PMItem> ItemPutAsync(PMItem putObject)
        {

            //get the dbobject
            var dbObject = await ct.PMItem.AsNoTracking().FirstOrDefaultAsync(z => z.Id == putObject.Id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //ORIGINAL VALUE CONCURRENCY HANDLING
            // Check original value of Lastchanged against current object
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }


            //clean up tagtext 
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            //compact json fields for consistency and space
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            //Validate
            await ItemValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            //Write it
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //check for deleted
                var Exists = await ItemExistsAsync(putObject.Id);
                if (!Exists)
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");

                return null;
            }

            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, AyaType.PMItem, AyaEvent.Modified), ct);

            await ItemSearchIndexAsync(putObject, false);

            //Update tag repository
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);


            //populate friends for biz object response
            await ItemPopulateVizFields(putObject, false);

            // The untracked database copy is the "current" object. Its stop date and tags are
            // compared with the new ones to decide on notifications.
            await ItemHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }



        internal async Task<bool> ItemDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // When a parent transaction is supplied, this delete joins it and leaves committing to
            // the parent. Otherwise it opens and owns its own transaction.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //get the object
            var dbObject = await ct.PMItem.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                return false;
            }

            //Validate can delete
            ItemValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            //get the lists of detail object ids for this object
            List<long> ExpenseIds = await ct.PMItemExpense.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> LaborIds = await ct.PMItemLabor.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> LoanIds = await ct.PMItemLoan.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> PartIds = await ct.PMItemPart.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> ScheduledUserIds = await ct.PMItemScheduledUser.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> TaskIds = await ct.PMItemTask.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> TravelIds = await ct.PMItemTravel.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> UnitIds = await ct.PMItemUnit.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();
            List<long> OutsideServiceIds = await ct.PMItemOutsideService.Where(z => z.PMItemId == id).Select(z => z.Id).ToListAsync();

            //delete the object detail objects
            foreach (long detailId in ExpenseIds)
            {
                var r = await ExpenseDeleteAsync(detailId, transaction);
                // A failed detail stops the delete immediately. The error is already recorded by
                // the detail method, and nothing is committed here.
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in LaborIds)
            {
                var r = await LaborDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in LoanIds)
            {
                var r = await LoanDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in PartIds)
            {
                var r = await PartDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in ScheduledUserIds)
            {
                var r = await ScheduledUserDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in TaskIds)
            {
                var r = await TaskDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in TravelIds)
            {
                var r = await TravelDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in UnitIds)
            {
                var r = await UnitDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }

            foreach (long detailId in OutsideServiceIds)
            {
                var r = await OutsideServiceDeleteAsync(detailId, transaction);
                if (!r)
                    return false;//details will take care of their own errors
            }




            // The item row is removed only after every detail has been deleted successfully.
            ct.PMItem.Remove(dbObject);
            await ct.SaveChangesAsync();

            //log it
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "wo:" + dbObject.PMId.ToString(), ct);

            //remove all the indexes to this object
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            // Tag usage counts are reduced for the removed item's tags.
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

            //Purge any related attachments for this object survived the deletion above of actual object
            await FileUtil.DeleteAttachmentsForObjectAsync(dbObject.AyaType, dbObject.Id, ct);



            //If we got here and there is no error then it's worked
            //HOWEVER if there is a parent then IT will do the commit not this child piece
            if (parentTransaction == null)
            {
                // Only the owner of the transaction commits. A parent delete commits once for the
                // whole tree.
                await transaction.CommitAsync();
            }



            //potential new events created?
            await ItemHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }//eof delete



        /// <summary>
        /// Update the search index for a given object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isNew"></param>
        private async Task ItemSearchIndexAsync(PMItem obj, bool isNew)
        {

            // get the text fields
            //concatenate all the text fields of interest into one big string
            //run through the dictionary conversion function
            Search.SearchIndexProcessObjectParameters p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, AyaType.PMItem);
            // This field list must match ItemGetSearchResultSummary, so that search summaries show
            // the same text that was indexed.
            p.AddText(obj.Notes).AddText(obj.TechNotes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            // New objects only add keywords. Updates replace the keyword set already stored for
            // this object.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        /// <summary> 
        /// Used to get specific freindly properties to display with get call             
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Search.SearchIndexProcessObjectParameters> ItemGetSearchResultSummary(long id)
        {
            // A missing id yields empty parameters rather than null.
            var obj = await ct.PMItem.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            Search.SearchIndexProcessObjectParameters p = new Search.SearchIndexProcessObjectParameters();
            //add fields of interest
            if (obj != null)
            {
                p.AddText(obj.Notes).AddText(obj.TechNotes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            }

            return p;
        }


        /// <summary>
        /// Update/populate the internal redundant SYSTEM DEFINED object names for speedy object reporting
        /// </summary>
        /// <param name="o"></param>
        /// <param name="populateForReporting"></param>
        private async Task ItemPopulateVizFields(PMItem o, bool populateForReporting)
        {

            // Name and colour are cached together under the same id. A cached name means the
            // colour entry is also there to be read in the else branch.
            if (o.WorkOrderItemStatusId != null)
            {
                var woiStatName = vc.Get("woistatname", o.WorkOrderItemStatusId);
                if (woiStatName == null)
                {
                    // The database is hit at most once per status id during this biz object's
                    // life; later items reuse the cached values.
                    var vals = await ct.WorkOrderItemStatus.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.WorkOrderItemStatusId);
                    vc.Add(vals.Name, "woistatname", o.WorkOrderItemStatusId);
                    vc.Add(vals.Color, "woistatcolor", o.WorkOrderItemStatusId);
                    o.WorkOrderItemStatusNameViz = vals.Name;
                    o.WorkOrderItemStatusColorViz = vals.Color;
                }
                else
                {
                    o.WorkOrderItemStatusNameViz = woiStatName;
                    o.WorkOrderItemStatusColorViz = vc.Get("woistatcolor", o.WorkOrderItemStatusId);
                }
            }

            // Priority follows the same pattern as status, keeping its name and colour in step in
            // the cache.
            if (o.WorkOrderItemPriorityId != null)
            {
                var woiPriName = vc.Get("woipriorityname", o.WorkOrderItemPriorityId);
                if (woiPriName == null)
                {
                    var vals = await ct.WorkOrderItemPriority.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.WorkOrderItemPriorityId);
                    vc.Add(vals.Name, "woipriorityname", o.WorkOrderItemPriorityId);
                    vc.Add(vals.Color, "woiprioritycolor", o.WorkOrderItemPriorityId);
                    o.WorkOrderItemPriorityNameViz = vals.Name;
                    o.WorkOrderItemPriorityColorViz = vals.Color;
                }
                else
                {
                    o.WorkOrderItemPriorityNameViz = woiPriName;
                    o.WorkOrderItemPriorityColorViz = vc.Get("woiprioritycolor", o.WorkOrderItemPriorityId);
                }
            }

            //Detail objects
            foreach (var oo in o.Expenses)
            {
                await ExpensePopulateVizFields(oo, false);
            }
            foreach (var oo in o.Labors)
            {
                await LaborPopulateVizFields(oo, false);
            }
            foreach (var oo in o.Loans)
            {
                await LoanPopulateVizFields(oo, false);
            }
            foreach (var oo in o.OutsideServices)
            {
                await OutsideServicePopulateVizFields(oo, false);
            }
            foreach (var oo in o.Parts)
            {
                await PartPopulateVizFields(oo, false);
            }
            foreach (var oo in o.ScheduledUsers)
            {
                await ScheduledUserPopulateVizFields(oo);
            }
            foreach (var oo in o.Tasks)
            {
                await TaskPopulateVizFields(oo);
            }
            foreach (var oo in o.Travels)
            {
                await TravelPopulateVizFields(oo, false);
            }
            foreach (var oo in o.Units)
            {
                // Only units receive the reporting flag. All other details are always populated
                // for display only.
                await UnitPopulateVizFields(oo, populateForReporting);
            }



        }

    }//eoc

}//eons
