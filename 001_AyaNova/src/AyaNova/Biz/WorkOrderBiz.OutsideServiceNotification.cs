using Microsoft.EntityFrameworkCore;
using AyaNova.Models;
using Microsoft.Extensions.Logging;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region OutsideService notification
        //HANDLE POTENTIAL NOTIFICATION EVENT OUTSIDESERVICE NOTIFIES
        //
        internal async Task OutsideServiceHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = ApplicationLogging.CreateLogger<WorkOrderBiz>();

            // Seeding and migration write outside-service rows in bulk, so this returns before any
            // alert, standard event or cleanup is produced for them.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            // This runs for both Created and Modified; currentObj is only read in the Modified
            // branch, so on Created it is never dereferenced.
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");


            //get the serial and tags of the parent work order
            var wid = (await WorkOrderBiz.GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, ((WorkOrderItemOutsideService)proposedObj).WorkOrderItemId, ct)).ParentId;
            // Serial and tags come from the parent work order, not the outside service row, so tag
            // matching for every subscription below is against the work order's tags.
            // FirstOrDefaultAsync yields null if no work order has this id, and the reads of
            // ac.Serial and ac.Tags that follow would then throw.
            var ac = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

            //fill in name on item for subscription
            ((WorkOrderItemOutsideService)proposedObj).Name = ac.Serial.ToString();

            //pull tags into the proposedObj so it gets sent to notify
            ((WorkOrderItemOutsideService)proposedObj).Tags = ac.Tags;

            //Send out alerts for object events:
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            // On Created both blocks can run in turn: an overdue alert is scheduled for the ETA,
            // and if a return date is already set the clear in the second block removes those
            // overdue events again before the received alert is added. A row created with both
            // dates therefore ends with only the received alert.
            if (ayaEvent == AyaEvent.Created)
            {
                //If a new outside service added with ETA then make an event for the ETA date
                if (((WorkOrderItemOutsideService)proposedObj).ETADate != null)
                {
                    //get all requests for this event type
                    var requestedNotifies = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == NotifyEventType.OutsideServiceOverdue).ToListAsync();
                    // Each matching subscription gets its own NotifyEvent, so N active,
                    // tag-matching subscribers give N rows for one outside service item.
                    foreach (var eu in requestedNotifies)
                    {
                        // An inactive user's subscription is skipped here, before tag matching, so
                        // no event row is ever stored for that user.
                        if (!await UserBiz.UserIsActive(eu.UserId)) continue;//skip inactive users
                        //ok we have a subscription who wants to know about this event type BUT
                        //it may pertain specifically to a user & tag so we check that too

                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(ac.Tags, eu.Tags))
                        {//The notify request tags are found on the object being checked or there are no tags specified on the notify request, so this is OK

                            // EventDate is set to the ETA so the event waits until the item
                            // becomes overdue rather than firing now; the received event below has
                            // no EventDate for that reason.
                            var overdueEvent = new NotifyEvent
                            {
                                EventType = NotifyEventType.OutsideServiceOverdue,
                                UserId = eu.UserId,
                                EventDate = ((WorkOrderItemOutsideService)proposedObj).ETADate.Value,
                                AyaType = AyaType.WorkOrderItemOutsideService,
                                ObjectId = ((WorkOrderItemOutsideService)proposedObj).Id,
                                NotifySubscriptionId = eu.Id,
                                Name = ac.Serial.ToString() ?? ""
                            };


                            //add the notification to be actioned (or not) by the service
                            await ct.NotifyEvent.AddAsync(overdueEvent);
                            //save it
                            log.LogDebug("Adding NotifyEvent:  [" + overdueEvent.ToString() + "]");
                            // SaveChangesAsync runs once per subscriber, so a failure partway
                            // leaves the events already saved for earlier subscribers in place.
                            await ct.SaveChangesAsync();
                        }
                    }
                }

                //has a return date so it's no longer overdue and is received
                if (((WorkOrderItemOutsideService)proposedObj).ReturnDate != null)
                {
                    //If anything then remove previous event subscriptions for this object
                    await NotifyEventHelper.ClearPriorEventsForObject(ct, proposedObj.AyaType, proposedObj.Id, NotifyEventType.OutsideServiceOverdue);

                    //RECEIVED
                    //get all requests for this event type
                    var requestedNotifies = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == NotifyEventType.OutsideServiceReceived).ToListAsync();
                    // Received alerts are immediate events; a subscriber who is active and
                    // tag-matched gets one per create with a return date.
                    foreach (var eu in requestedNotifies)
                    {
                        // Inactive users are filtered at creation time; reactivating a user later
                        // does not restore alerts skipped here.
                        if (!await UserBiz.UserIsActive(eu.UserId)) continue;//skip inactive users
                        //ok we have a subscription who wants to know about this event type BUT
                        //it may pertain specifically to a user & tag so we check that too

                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(ac.Tags, eu.Tags))
                        {//The notify request tags are found on the object being checked or there are no tags specified on the notify request, so this is OK
                            // No tag or user check beyond the loop guards applies to received
                            // alerts, so every active subscriber whose tags all appear on the work
                            // order is told.
                            var receivedEvent = new NotifyEvent
                            {
                                EventType = NotifyEventType.OutsideServiceReceived,
                                UserId = eu.UserId,
                                AyaType = AyaType.WorkOrderItemOutsideService,
                                ObjectId = ((WorkOrderItemOutsideService)proposedObj).Id,
                                NotifySubscriptionId = eu.Id,
                                Name = ac.Serial.ToString() ?? ""
                            };

                            //add the notification to be actioned (or not) by the service
                            await ct.NotifyEvent.AddAsync(receivedEvent);
                            //save it
                            log.LogDebug("Adding NotifyEvent:  [" + receivedEvent.ToString() + "]");
                            // Per-item save, as in the overdue loop.
                            await ct.SaveChangesAsync();
                        }
                    }
                }
            }

            //MODIFIED
            if (ayaEvent == AyaEvent.Modified)
            {
                //ETADate changed so update any related notifications
                if (((WorkOrderItemOutsideService)proposedObj).ETADate != ((WorkOrderItemOutsideService)currentObj).ETADate)
                {
                    //If anything then remove previous event subscriptions for this OVERDUE object
                    await NotifyEventHelper.ClearPriorEventsForObject(ct, proposedObj.AyaType, proposedObj.Id, NotifyEventType.OutsideServiceOverdue);

                    // Prior overdue events were already cleared above, so an ETA set to null
                    // leaves no overdue alert; only a non-null ETA schedules a new one at the new
                    // date.
                    if (((WorkOrderItemOutsideService)proposedObj).ETADate != null)
                    {
                        //get all requests for this event type
                        var requestedNotifies = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == NotifyEventType.OutsideServiceOverdue).ToListAsync();
                        foreach (var eu in requestedNotifies)
                        {
                            // Same active-user rule as on create, so a ETA change never
                            // reschedules alerts for users who have become inactive.
                            if (!await UserBiz.UserIsActive(eu.UserId)) continue;//skip inactive users
                            //ok we have a subscription who wants to know about this event type BUT
                            //it may pertain specifically to a user & tag so we check that too

                            if (NotifyEventHelper.ObjectHasAllSubscriptionTags(ac.Tags, eu.Tags))
                            {//The notify request tags are found on the object being checked or there are no tags specified on the notify request, so this is OK
                                //add a notify event to the log, but make the event DATE the date it becomes overdue
                                var overdueEvent = new NotifyEvent
                                {
                                    EventType = NotifyEventType.OutsideServiceOverdue,
                                    UserId = eu.UserId,
                                    EventDate = ((WorkOrderItemOutsideService)proposedObj).ETADate.Value,
                                    AyaType = AyaType.WorkOrderItemOutsideService,
                                    ObjectId = ((WorkOrderItemOutsideService)proposedObj).Id,
                                    NotifySubscriptionId = eu.Id,
                                    Name = ac.Serial.ToString() ?? ""
                                };


                                //add the notification to be actioned (or not) by the service
                                await ct.NotifyEvent.AddAsync(overdueEvent);
                                //save it
                                log.LogDebug("Adding NotifyEvent:  [" + overdueEvent.ToString() + "]");
                                // Saved per subscriber, matching the created branch, so partial
                                // results persist if a later save fails.
                                await ct.SaveChangesAsync();
                            }
                        }
                    }
                }

                //RECEIVED
                {
                    //ReturnDate changed so update any related notifications
                    if (((WorkOrderItemOutsideService)proposedObj).ReturnDate != ((WorkOrderItemOutsideService)currentObj).ReturnDate)
                    {
                        // A return date cleared to null sends nothing and leaves any overdue
                        // events untouched; only setting a return date clears overdue alerts and
                        // announces receipt.
                        if (((WorkOrderItemOutsideService)proposedObj).ReturnDate != null)
                        {
                            //has a return date so it's no longer overdue
                            await NotifyEventHelper.ClearPriorEventsForObject(ct, proposedObj.AyaType, proposedObj.Id, NotifyEventType.OutsideServiceOverdue);

                            //get all requests for this event type
                            var requestedNotifies = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == NotifyEventType.OutsideServiceReceived).ToListAsync();
                            // This runs only when ReturnDate actually changed, so saving the row
                            // again with the same return date does not send a second received
                            // alert.
                            foreach (var eu in requestedNotifies)
                            {
                                if (!await UserBiz.UserIsActive(eu.UserId)) continue;//skip inactive users
                                //ok we have a subscription who wants to know about this event type BUT
                                //it may pertain specifically to a user & tag so we check that too

                                if (NotifyEventHelper.ObjectHasAllSubscriptionTags(ac.Tags, eu.Tags))
                                {//The notify request tags are found on the object being checked or there are no tags specified on the notify request, so this is OK
                                    // Name repeats the work order serial so the alert can show
                                    // which work order the returned item belongs to.
                                    var receivedEvent = new NotifyEvent
                                    {
                                        EventType = NotifyEventType.OutsideServiceReceived,
                                        UserId = eu.UserId,
                                        AyaType = AyaType.WorkOrderItemOutsideService,
                                        ObjectId = ((WorkOrderItemOutsideService)proposedObj).Id,
                                        NotifySubscriptionId = eu.Id,
                                        Name = ac.Serial.ToString() ?? ""
                                    };

                                    //add the notification to be actioned (or not) by the service
                                    await ct.NotifyEvent.AddAsync(receivedEvent);
                                    //save it
                                    log.LogDebug("Adding NotifyEvent:  [" + receivedEvent.ToString() + "]");
                                    // Per-item save, as above.
                                    await ct.SaveChangesAsync();
                                }
                            }
                        }
                    }
                }
            }//endevent modified

        }
        //eofunc

        //eo jobs region
        #endregion JOBS
    }//eoc
}//eons
