using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Util;
using AyaNova.DataList;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using PuppeteerSharp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Ayanotify code for the object for staff, customer notifications and desktop notifications
        /// </summary>
        /// <param name="ayaEvent">What was the actual event is it new, updated, deleted etc</param>
        /// <param name="currentObj">Current if any</param>
        /// <param name="proposedObj">Proposed if any</param>
        /// <returns></returns>
        public override async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            //NOTE: This will use the PROPOSED "proposedObj" object if it's available and the current object if it is not
            //Depending on the event type
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            var logger = AyaNova.Util.ApplicationLogging.CreateLogger<WorkOrderBiz>();
            // proposedObj is dereferenced here and below, so the handler needs a proposed object
            // even though the summary says the current one is used when it is absent.
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            //----------------------------------------------------
            //NOTIFY - STAFF ONLY SUBSCRIPTIONS

            //grab some items needed
            bool isNew = currentObj == null;

            // The cast assumes this handler is only ever called with a WorkOrderState as the
            // proposed object; any other model type throws an InvalidCastException before any
            // notification is recorded.
            var oProposed = (WorkOrderState)proposedObj;

            // WorkorderInfo is used below without a null check, so a state whose WorkOrderId
            // matches no work order throws here rather than skipping notifications; a state row is
            // expected to always point at an existing work order.
            var WorkorderInfo = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == oProposed.WorkOrderId).Select(x => new { x.Serial, x.Tags, x.CustomerId }).FirstOrDefaultAsync();

            //fetch required stuff that notifications will always need
            var oWoStatus = await ct.WorkOrderStatus.AsNoTracking().Where(x => x.Id == oProposed.WorkOrderStatusId).FirstOrDefaultAsync();

            // Name and Tags are copied onto the proposed state from its parent work order because
            // the state itself carries neither, and the subscription tag checks and event names
            // are built from the work order's values.
            oProposed.Name = WorkorderInfo.Serial.ToString();
            oProposed.Tags = WorkorderInfo.Tags;

            //-------------------start of WO assigned staff to NotifyEvents table targets
            //get list of all notify subscriptions for the active event types that we might be called to do
            //so we don't go any further than necessary!
            var staffNotifySubscriptionTargets = await ct.NotifySubscription.AsNoTracking().Where(z =>
                    (int)z.EventType == (int)NotifyEventType.WorkorderStatusChange && z.IdValue == oProposed.WorkOrderStatusId
                    ).ToListAsync();

            // A status change event is only recorded when the subscription targets this exact
            // status id, the subscribed user is active, and every subscription tag is on the work
            // order; a subscription with no tags matches any work order.
            foreach (var sub in staffNotifySubscriptionTargets)
            {
                //is the user active?
                if (await UserBiz.UserIsActive(sub.UserId))
                {
                    //does the sub have all the same tags as the object
                    if (NotifyEventHelper.ObjectHasAllSubscriptionTags(WorkorderInfo.Tags, sub.Tags))
                    {
                        NotifyEvent ne = new NotifyEvent()
                        {
                            EventType = NotifyEventType.WorkorderStatusChange,
                            UserId = sub.UserId,
                            AyaType = AyaType.WorkOrder,
                            ObjectId = oProposed.WorkOrderId,
                            Name = $"{WorkorderInfo.Serial} - {oWoStatus.Name}",
                            NotifySubscriptionId = sub.Id
                        };

                        await ct.NotifyEvent.AddAsync(ne);
                        logger.LogDebug($"Adding NotifyEvent:  [{ne}]");
                        // Saving after each added event means events already written stay in the
                        // database if a later subscription or query in this handler throws.
                        await ct.SaveChangesAsync();
                    }
                }
            }


            // #XX Work Order - status age  (WO's stuck at a given status)
            //First clear out all the events for this object and this notification type
            await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.WorkOrder, oProposed.WorkOrderId, NotifyEventType.WorkorderStatusAge);

            //--------------
            var staffAllSubscribedTargets = await ct.NotifySubscription.AsNoTracking().Where(z =>
             (int)z.EventType == (int)NotifyEventType.WorkorderStatusAge && z.IdValue == oProposed.WorkOrderStatusId).ToListAsync();

            // Status age events were cleared just above before being re-added, so on each state
            // change only events tied to the current status remain; a work order moving off a
            // status stops any pending age notice for the old one.
            foreach (var sub in staffAllSubscribedTargets)
            {
                //is the user active?
                if (await UserBiz.UserIsActive(sub.UserId))
                {
                    //does the sub have all the same tags as the object
                    if (NotifyEventHelper.ObjectHasAllSubscriptionTags(WorkorderInfo.Tags, sub.Tags))
                    {
                        NotifyEvent ne = new NotifyEvent()
                        {
                            EventType = NotifyEventType.WorkorderStatusAge,
                            UserId = sub.UserId,
                            AyaType = AyaType.WorkOrder,
                            ObjectId = oProposed.WorkOrderId,
                            Name = $"{WorkorderInfo.Serial} - {oWoStatus.Name}",
                            NotifySubscriptionId = sub.Id
                        };

                        await ct.NotifyEvent.AddAsync(ne);
                        logger.LogDebug($"Adding NotifyEvent:  [{ne}]");
                        await ct.SaveChangesAsync();
                    }
                }
            }


            // #2 Work Order - completed by status
            if (oWoStatus.Completed)
            {
                //First clear out all the events for this object and this date overdue notification type
                await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.WorkOrder, oProposed.WorkOrderId, NotifyEventType.WorkorderCompletedStatusOverdue);
            }



            // #3
            //Work Order total reaches threshold
            if (oWoStatus.Completed)
            {
                //get list of all notify subscriptions for all users that are subed to this event type
                var staffTotalExceedssubs = await ct.NotifySubscription.AsNoTracking().Where(z =>
               (int)z.EventType == (int)NotifyEventType.WorkorderTotalExceedsThreshold
               ).ToListAsync();

                //look through them to see which ones match the user/values/tags conditions
                //as soon as we can determine that we need to do this for this event we fetch the WO Grand total
                bool bFetchedWoGrandTotalForTest = false;
                // The grand total is computed lazily and only once, on the first subscription that
                // passes the active and tag checks, so a completed work order with no matching
                // threshold subscribers never pays for the total calculation.
                decimal tWoGrandTotalForTest = 0;

                foreach (var sub in staffTotalExceedssubs)
                {
                    //is the user active?
                    if (await UserBiz.UserIsActive(sub.UserId))
                    {
                        //does the sub have all the same tags as the object
                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(WorkorderInfo.Tags, sub.Tags))
                        {
                            if (!bFetchedWoGrandTotalForTest)
                            {
                                // Prior threshold events are cleared only after a matching
                                // subscriber exists, so completing a work order with no qualifying
                                // subscribers leaves any earlier threshold events untouched.
                                tWoGrandTotalForTest = await WorkorderGrandTotalAsync(oProposed.WorkOrderId, ct);
                                bFetchedWoGrandTotalForTest = true;
                                //First clear out all the events for this object and this notification type
                                //but only bother if we're actually going to have to deal with this event
                                await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.WorkOrder, oProposed.WorkOrderId, NotifyEventType.WorkorderTotalExceedsThreshold);
                            }

                            // The comparison is strict: with a threshold of 500 and a grand total
                            // of exactly 500 no event is added, while a total of 500.01 adds one
                            // carrying the total in DecValue.
                            if (sub.DecValue < tWoGrandTotalForTest)
                            {
                                //Add this one
                                NotifyEvent ne = new NotifyEvent()
                                {
                                    EventType = NotifyEventType.WorkorderTotalExceedsThreshold,
                                    UserId = sub.UserId,
                                    AyaType = AyaType.WorkOrder,
                                    ObjectId = oProposed.WorkOrderId,
                                    Name = WorkorderInfo.Serial.ToString() ?? "",
                                    DecValue = tWoGrandTotalForTest,
                                    NotifySubscriptionId = sub.Id
                                };

                                await ct.NotifyEvent.AddAsync(ne);
                                logger.LogDebug($"Adding NotifyEvent:  [{ne}]");
                                await ct.SaveChangesAsync();
                            }
                        }
                    }
                }
            }


            // #4 Work Order - completed status
            if (oWoStatus.Completed)
            {
                //get list of all notify subscriptions for all users that are subed to this event type
                var staffWorkOrderCompletedsubs = await ct.NotifySubscription.AsNoTracking().Where(z =>
               (int)z.EventType == (int)NotifyEventType.WorkorderCompleted
               ).ToListAsync();

                //look through them to see which ones match the user/values/tags conditions
                foreach (var sub in staffWorkOrderCompletedsubs)
                {
                    //is the user active?
                    if (await UserBiz.UserIsActive(sub.UserId))
                    {
                        // subUserInfo is used without a null check, so an active user id that has
                        // no User row would throw here.
                        var subUserInfo = await ct.User.AsNoTracking().Where(x => x.Id == sub.UserId).Select(x => new { x.CustomerId, x.UserType, x.HeadOfficeId }).FirstOrDefaultAsync();
                        // Customer and head office users skip the tag check and are filtered
                        // instead by the customer rights setting and by their link to the work
                        // order's customer; staff users are filtered by subscription tags only.
                        if (subUserInfo.UserType == UserType.Customer || subUserInfo.UserType == UserType.HeadOffice)
                        {
                            //for customers kick it out if they are not involved in this workorder
                            if (WorkorderInfo.CustomerId == 0)
                                continue;
                            // Rights are checked before the customer match so a customer user who
                            // is not allowed completion notices is skipped regardless of which
                            // customer the work order belongs to.
                            var rights = await UserBiz.CustomerUserEffectiveRightsAsync(sub.UserId);
                            if (!rights.NotifyWOCompleted)
                                continue;
                            if (subUserInfo.CustomerId != WorkorderInfo.CustomerId)
                            {
                                //if not matching to the customer check for a headoffice match
                                if (subUserInfo.HeadOfficeId != null)
                                {
                                    // A head office user matches only when the work order's
                                    // customer bills its head office and that head office is the
                                    // user's own; a customer that does not bill its head office
                                    // never notifies head office users.
                                    var targetInfo = await ct.Customer
                                       .AsNoTracking().Where(x => x.Id == WorkorderInfo.CustomerId)
                                    .Select(x => new { x.HeadOfficeId, x.BillHeadOffice }).FirstOrDefaultAsync();
                                    // targetInfo is not null checked; WorkorderInfo.CustomerId was
                                    // already shown to be non-zero, so a missing customer row for
                                    // that id would throw here.
                                    if (!targetInfo.BillHeadOffice || subUserInfo.HeadOfficeId != targetInfo.HeadOfficeId)
                                        continue;
                                }
                                else
                                {
                                    // A customer user whose customer differs from the work order's
                                    // and who has no head office gets nothing.
                                    continue; //not a match to them and not a headoffice
                                }
                            }
                        }
                        else
                        {
                            //sub can have no tags, if they do then the subscription tags have to match the object
                            if (!NotifyEventHelper.ObjectHasAllSubscriptionTags(WorkorderInfo.Tags, sub.Tags))
                                continue; //get to the next if there's a mismatch on tags
                        }

                        //Add this one
                        NotifyEvent ne = new NotifyEvent()
                        {
                            EventType = NotifyEventType.WorkorderCompleted,
                            UserId = sub.UserId,
                            AyaType = AyaType.WorkOrder,
                            ObjectId = oProposed.WorkOrderId,
                            Name = WorkorderInfo.Serial.ToString() ?? "",
                            NotifySubscriptionId = sub.Id
                        };

                        await ct.NotifyEvent.AddAsync(ne);
                        logger.LogDebug($"Adding NotifyEvent:  [{ne}]");
                        await ct.SaveChangesAsync();
                    }
                }
            }
            //------NOTIFYCUST Notifications
            //get target customer's info first since it's needed for customer notifications both public and head office agreegate
            var targetCustomerInfo = await ct.Customer.AsNoTracking().Where(x => x.Id == WorkorderInfo.CustomerId).Select(x => new { x.Active, x.Tags, x.EmailAddress }).FirstOrDefaultAsync();


            //if customer is inactive or there's no EmailAddress for them to go to skip them all
            if (targetCustomerInfo != null && targetCustomerInfo.Active && !string.IsNullOrWhiteSpace(targetCustomerInfo.EmailAddress))
            {
                //-------------------start of WO assigned customer to NotifyEventCust table targets


                //get list of all notify subscriptions for the active event types that we might be called to do
                var customerNotifySubscriptionTargets = await ct.CustomerNotifySubscription.AsNoTracking().Where(z =>
                        (int)z.EventType == (int)NotifyEventType.WorkorderStatusChange
                        && z.IdValue == oProposed.WorkOrderStatusId)
                        .OrderBy(z => z.Id)
                        .ToListAsync();

                // Customer subscriptions are ordered by id so that when several match, the lowest
                // id is the one that produces the single event.
                foreach (var sub in customerNotifySubscriptionTargets)
                {
                    {
                        //does the subscription have all the same tags as the object AND
                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(WorkorderInfo.Tags, sub.Tags)
                        &&
                        //does the sub have all the same tags as the customer
                        NotifyEventHelper.ObjectHasAllSubscriptionTags(targetCustomerInfo.Tags, sub.CustomerTags))
                        {
                            // The customer event is addressed to the work order's customer rather
                            // than to a user, and only runs when that customer is active and has a
                            // non-blank email address.
                            CustomerNotifyEvent cne = new CustomerNotifyEvent()
                            {
                                EventType = NotifyEventType.WorkorderStatusChange,
                                CustomerId = WorkorderInfo.CustomerId,
                                AyaType = AyaType.WorkOrder,
                                ObjectId = oProposed.WorkOrderId,
                                Name = $"{WorkorderInfo.Serial}",
                                CustomerNotifySubscriptionId = sub.Id
                            };

                            await ct.CustomerNotifyEvent.AddAsync(cne);
                            logger.LogDebug($"Adding CustomerNotifyEvent:  [{cne}]");
                            await ct.SaveChangesAsync();
                            // Only one customer event is written per event type because all of
                            // them target the same customer, so several matching subscriptions
                            // would otherwise send duplicate notices.
                            break; //we can only ever get one of these so we can stop looking now
                        }
                    }
                }

                // #XX Work Order - status age  (WO's stuck at a given status)
                //First clear out all the events for this object and this notification type
                await NotifyEventHelper.ClearPriorCustomerNotifyEventsForObject(ct, AyaType.WorkOrder, oProposed.WorkOrderId, NotifyEventType.WorkorderStatusAge);

                //--------------
                var customerAllSubscribedTargets = await ct.CustomerNotifySubscription.AsNoTracking().Where(z =>
                 (int)z.EventType == (int)NotifyEventType.WorkorderStatusAge && z.IdValue == oProposed.WorkOrderStatusId)
                 .OrderBy(z => z.Id)
                 .ToListAsync();

                // Prior customer status age events were cleared just above, keyed by the work
                // order's type and id, and at most one new one is added for the lowest matching
                // subscription id.
                foreach (var sub in customerAllSubscribedTargets)
                {
                    //does the subscription have all the same tags as the object AND
                    if (NotifyEventHelper.ObjectHasAllSubscriptionTags(WorkorderInfo.Tags, sub.Tags)
                    &&
                    //does the sub have all the same tags as the customer
                    NotifyEventHelper.ObjectHasAllSubscriptionTags(targetCustomerInfo.Tags, sub.CustomerTags))
                    {
                        CustomerNotifyEvent cne = new CustomerNotifyEvent()
                        {
                            EventType = NotifyEventType.WorkorderStatusAge,
                            CustomerId = WorkorderInfo.CustomerId,
                            AyaType = AyaType.WorkOrder,
                            ObjectId = oProposed.WorkOrderId,
                            Name = $"{WorkorderInfo.Serial}",
                            CustomerNotifySubscriptionId = sub.Id
                        };

                        await ct.CustomerNotifyEvent.AddAsync(cne);
                        logger.LogDebug($"Adding CustomerNotifyEvent:  [{cne}]");
                        await ct.SaveChangesAsync();
                        break;
                    }
                }


                // #XX Work Order completed

                if (oWoStatus.Completed)
                {
                    // Completion subscriptions are not filtered by status id, only by event type,
                    // since any status flagged Completed qualifies.
                    var customerCompleteSubscribedTargets = await ct.CustomerNotifySubscription.AsNoTracking().Where(z =>
                                (int)z.EventType == (int)NotifyEventType.WorkorderCompleted)
                                .OrderBy(z => z.Id)
                                .ToListAsync();

                    foreach (var sub in customerCompleteSubscribedTargets)
                    {
                        //does the subscription have all the same tags as the object AND
                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(WorkorderInfo.Tags, sub.Tags)
                        &&
                        //does the sub have all the same tags as the customer
                        NotifyEventHelper.ObjectHasAllSubscriptionTags(targetCustomerInfo.Tags, sub.CustomerTags))
                        {
                            // Both the work order tags and the customer tags must contain all the
                            // subscription's respective tags; empty tag lists on a subscription
                            // match any work order or customer.
                            CustomerNotifyEvent cne = new CustomerNotifyEvent()
                            {
                                EventType = NotifyEventType.WorkorderCompleted,
                                CustomerId = WorkorderInfo.CustomerId,
                                AyaType = AyaType.WorkOrder,
                                ObjectId = oProposed.WorkOrderId,
                                Name = $"{WorkorderInfo.Serial}",
                                CustomerNotifySubscriptionId = sub.Id
                            };

                            await ct.CustomerNotifyEvent.AddAsync(cne);
                            logger.LogDebug($"Adding CustomerNotifyEvent:  [{cne}]");
                            await ct.SaveChangesAsync();
                            break;
                        }
                    }
                }
            }
        }//eof
    }//eoc
}//eons
