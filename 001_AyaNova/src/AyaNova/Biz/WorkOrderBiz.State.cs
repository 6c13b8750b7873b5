using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data.SqlTypes;
using System.Data.Common;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using EnumsNET;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using System.Linq.Expressions;

namespace AyaNova.Biz
{

    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Records a new status on a work order, checks that the current user may leave the old
        /// status and enter the new one, and keeps DurationToCompleted in step. Returns null with
        /// errors set on failure.
        /// </summary>
        internal async Task<WorkOrderState> StateCreateAsync(WorkOrderState newObject)
        {
            // Adding the state, updating the work order's LastStatusId and completion duration,
            // and logging the event all commit together or not at all; an early return disposes
            // the transaction uncommitted.
            using var transaction = await ct.Database.BeginTransactionAsync();

            await StatePreliminaryValidateCanAddAsync(newObject);
            if (HasErrors)
                return null;
            // A zero UserId means the caller did not say who set the state, so the current user is
            // recorded.
            if(newObject.UserId == 0) newObject.UserId = UserId;
            //Get the WO we need for roles in next step
            WorkOrder wo = await ct.WorkOrder.FirstOrDefaultAsync(x => x.Id == newObject.WorkOrderId);

            //MUST get "PREVIOUS" status and "NEW" status state roles
            //need them to determine if the user can perform this action based on the roles they have
            WorkOrderStatus NewStatusInfo = await ct.WorkOrderStatus.AsNoTracking().FirstOrDefaultAsync(x => x.Id == newObject.WorkOrderStatusId);
            if (NewStatusInfo == null)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(newObject.WorkOrderStatusId));
                return null;
            }
            // Stays null when the work order has never had a status.
            WorkOrderStatus PreviousStatusInfo = null;
            //Nullable id means that first ever state may not be present so default state, add when we need to
            if (wo.LastStatusId.HasValue)
            {
                // LastStatusId is the status set by the previous state record, so it is the status
                // being left.
                PreviousStatusInfo = await ct.WorkOrderStatus.AsNoTracking().FirstOrDefaultAsync(x => x.Id == wo.LastStatusId);
            }

            //Check for status based legacy roles removal
            //user must have the role to remove from previous status if any
            if (PreviousStatusInfo != null)
            {
                // Leaving the previous status needs any one of its RemoveRoles; with no previous
                // status (first state ever) only SelectRoles of the new status is checked.
                if (!CurrentUserRoles.HasAnyFlags(PreviousStatusInfo.RemoveRoles))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", $"LT:{nameof(WorkOrderStatus)} -> LT:RemoveRoles");
                    return null;
                }
            }
            //Check from TO based on roles
            if (!CurrentUserRoles.HasAnyFlags(NewStatusInfo.SelectRoles))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", $"LT:{nameof(WorkOrderStatus)} -> LT:SelectRoles");
                return null;
            }

            //Completed status set? 
            if (NewStatusInfo.Completed && wo.DurationToCompleted == TimeSpan.Zero)
            {
                //Status is completed and it wasn't previously so record it
                wo.DurationToCompleted = (DateTime.UtcNow - wo.CreatedDate);
            }
            else if ((wo.DurationToCompleted != TimeSpan.Zero) && (!NewStatusInfo.Completed))
            {
                //Status is NOT completed and previously it was so need to remove duration
                wo.DurationToCompleted = TimeSpan.Zero;
            }
            //OK all good, save it
            await ct.WorkOrderState.AddAsync(newObject);

            //This is the new current wo status
            wo.LastStatusId = newObject.WorkOrderStatusId;



            await ct.SaveChangesAsync();
            // The saved work order has a new concurrency value because LastStatusId and possibly
            // DurationToCompleted changed; it is handed back so the client can keep editing the
            // work order without a conflict.
            newObject.NewWOConcurrency = wo.Concurrency;

            //Log event
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, AyaType.WorkOrderStatus, AyaEvent.Created), ct);

            // Commit happens before the notification so a notification is only raised for a state
            // that was actually stored; the notification runs outside the transaction.
            await transaction.CommitAsync();
            await StateHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<WorkOrderState> StateGetAsync(long id, bool logTheGetEvent = true)
        {

            var ret = await ct.WorkOrderState.AsNoTracking()
                .SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.WorkOrderStatus, AyaEvent.Retrieved), ct);
            return ret;
        }
        private async Task StatePopulateVizFields(WorkOrderState o)
        {
            if (o.UserId != 0)
            {
                if (!vc.Has("user", o.UserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
                o.UserViz = vc.Get("user", o.UserId);
            }
            WorkOrderStatus toWOStatus = null;
            // Status rows are cached whole in oc so many states sharing a status cost one query.
            if (!oc.Has("wostatus", o.WorkOrderStatusId))
            {
                toWOStatus = await ct.WorkOrderStatus.AsNoTracking().Where(x => x.Id == o.WorkOrderStatusId).FirstOrDefaultAsync();
                oc.Add(toWOStatus, "wostatus", o.WorkOrderStatusId);
            }
            else
                toWOStatus = (WorkOrderStatus)oc.Get("wostatus", o.WorkOrderStatusId);

            o.NameViz = toWOStatus.Name;
            o.ColorViz = toWOStatus.Color;
            o.CompletedViz = toWOStatus.Completed;
            o.LockedViz = toWOStatus.Locked;
            return;
        }
        /// <summary>
        /// Removes every state record of the given work order; the passed transaction is not used
        /// here, so the caller owns commit or rollback.
        /// </summary>
        internal async Task<bool> StateDeleteAsync(long workOrderId, IDbContextTransaction parentTransaction)
        {
            var _states = await ct.WorkOrderState.AsNoTracking().Where(z => z.WorkOrderId == workOrderId).ToListAsync();
            foreach (WorkOrderState s in _states)
            {
                ct.WorkOrderState.Remove(s);
                // Saves after each removal, so a failure part way leaves the earlier states
                // deleted unless the caller's parentTransaction rolls back.
                await ct.SaveChangesAsync();
            }
            return true;
        }
        private async Task StatePreliminaryValidateCanAddAsync(WorkOrderState proposedObj)
        {
            //Can't add state without a workorder existing, but workorder can be created without state
            //so verify WO is present

            //SUBCONTRACTORS
            if (UserIsSubContractorFull || UserIsSubContractorRestricted)
            {
                // Subcontractors may never set a work order status, and no further checks run for
                // them.
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // A work order can exist without any state, but a state needs an existing work order,
            // so zero and unknown ids are both rejected.
            if (proposedObj.WorkOrderId == 0)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.WorkOrderId));
            else
            {
                if (!await WorkOrderExistsAsync(proposedObj.WorkOrderId))
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.WorkOrderId));
            }
        }

        internal async Task<bool> ItemExistsAsync(long id)
        {
            return await ct.WorkOrderItem.AnyAsync(z => z.Id == id);
        }
        internal async Task<WorkOrderItem> ItemCreateAsync(WorkOrderItem newObject)
        {
            await ItemValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            //Tags
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            //Compact the custom field json
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);
            await ct.WorkOrderItem.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, AyaType.WorkOrderItem, AyaEvent.Created), ct);
            // True marks this as a new item in the search index.
            await ItemSearchIndexAsync(newObject, true);
            //TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            //If this is from CSR then update the CSR as being accepted 
            if (newObject.FromCSRId.HasValue)
            {
                var csrBiz = CustomerServiceRequestBiz.GetBiz(ct);
                //Update CSR as having been accepted, meaning attached to a WO item
                var csr = await csrBiz.GetAsync(newObject.FromCSRId.Value, false);
                // Linking the CSR to the new item and marking it Accepted happens after the item
                // is saved so the item Id exists.
                csr.WorkOrderItemId = newObject.Id;
                csr.Status = CustomerServiceRequestStatus.Accepted;
                await csrBiz.PutAsync(csr);
            }

            await ItemPopulateVizFields(newObject);

            await ItemHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }


        internal async Task<WorkOrderItem> ItemGetAsync(long id, bool logTheGetEvent = true)
        {
            //restricted/subcontract fulls and restricted users cannot work with WOITEMS
            if (UserIsRestrictedType)
                return null;

            // Split query loads each child collection in its own SQL query instead of one wide
            // join across all eleven collections.
            var ret = await ct.WorkOrderItem.AsNoTracking().AsSplitQuery()
                .Include(wi => wi.Expenses)
                .Include(wi => wi.Labors)
                .Include(wi => wi.Loans)
                .Include(wi => wi.Parts)
                .Include(wi => wi.PartRequests)
                .Include(wi => wi.ScheduledUsers)
                .Include(wi => wi.Tasks)
                .Include(wi => wi.Travels)
                .Include(wi => wi.Units)
                .Include(wi => wi.OutsideServices)
                .SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.WorkOrderItem, AyaEvent.Retrieved), ct);

            return ret;
        }

        internal async Task<WorkOrderItem> ItemPutAsync(WorkOrderItem putObject)
        {
            //Get the "ghost" from the db for diff operation

            //CAUTION! If returning this object need to fill in any include properties!
            var dbObject = await ct.WorkOrderItem.AsNoTracking().FirstOrDefaultAsync(z => z.Id == putObject.Id);
            if (dbObject == null)
            {
                //Not found
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //concurrency check
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            //Tags
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            //Compact the custom field json
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);
            await ItemValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception while saving means the row was either deleted or changed
                // by someone else meanwhile; which error is returned depends on whether it still
                // exists.
                if (!await ItemExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, AyaType.WorkOrderItem, AyaEvent.Modified), ct);
            await ItemSearchIndexAsync(putObject, false);
            //TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            await ItemPopulateVizFields(putObject);

            await ItemHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;

        }

    }//eoc

}//eons
