/*
 * Handles the work order header: updating and deleting it, finding the work order that owns any
 * child record, totalling its billable lines, search indexing, notification helpers for items and
 * states, part requests, and the stock movements behind part lines. An update runs in this order:
 * concurrency check, tag and custom-field normalising, validation, business actions, replace and
 * save, then the event log, search index, tag repository, display fields and notification, all
 * using the saved state. A delete runs inside one transaction that its reviews, states and items
 * join, removes the header last and sends its notification only after the commit. The part-request
 * methods form a similar create/get/put/delete cycle that can join a caller's transaction.
 * Inventory adjustment first returns the old line's stock and serials, then takes out the new
 * line's, and records failures on this object's error list rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz
{
    //Work order header members, part requests and inventory the other WorkOrderBiz files call
    //(in the form of PMBiz.cs and QuoteBiz)
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region Relations

        /// <summary>
        /// Work order id (ParentId) and work order item id (ChildItemId) of a work order or of any record below it
        /// </summary>
        internal static async Task<ParentAndChildItemId> GetWorkOrderIdFromRelativeAsync(AyaType ayaType, long id, AyContext ct)
        {
            // Both ids start at their default values; a WorkOrder id is its own parent, so
            // ChildItemId stays 0 for that case.
            var ret = new ParentAndChildItemId();
            long itemId;
            // Each child type resolves first to its work order item id, and one shared query after
            // the switch maps that item to its work order. Example: a labor record 40 on item 7 of
            // work order 3 gives ChildItemId 7 and ParentId 3.
            switch (ayaType)
            {
                case AyaType.WorkOrder:
                    ret.ParentId = id;
                    return ret;
                case AyaType.WorkOrderItem:
                    itemId = id;
                    break;
                case AyaType.WorkOrderItemExpense:
                    // FirstOrDefaultAsync yields 0 for an id with no row, so an unknown child id
                    // gives itemId 0 instead of an error, and the final lookup then returns
                    // ParentId 0 unless an item with id 0 exists.
                    itemId = await ct.WorkOrderItemExpense.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemLabor:
                    itemId = await ct.WorkOrderItemLabor.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemLoan:
                    itemId = await ct.WorkOrderItemLoan.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemPart:
                    itemId = await ct.WorkOrderItemPart.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemPartRequest:
                    itemId = await ct.WorkOrderItemPartRequest.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemScheduledUser:
                    itemId = await ct.WorkOrderItemScheduledUser.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemTask:
                    itemId = await ct.WorkOrderItemTask.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemTravel:
                    itemId = await ct.WorkOrderItemTravel.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemUnit:
                    itemId = await ct.WorkOrderItemUnit.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.WorkOrderItemOutsideService:
                    itemId = await ct.WorkOrderItemOutsideService.AsNoTracking().Where(z => z.Id == id).Select(z => z.WorkOrderItemId).FirstOrDefaultAsync();
                    break;
                default:
                    // Quote, PM and other types fall here and throw, so callers must pass only
                    // work order family types.
                    throw new ArgumentOutOfRangeException($"WorkOrderBiz.GetWorkOrderIdFromRelativeAsync -> AyaType {ayaType} is not a work order type");
            }
            ret.ChildItemId = itemId;
            // ParentId is 0 when the item row is missing, because FirstOrDefaultAsync returns the
            // default long.
            ret.ParentId = await ct.WorkOrderItem.AsNoTracking().Where(z => z.Id == itemId).Select(z => z.WorkOrderId).FirstOrDefaultAsync();
            return ret;
        }

        //Serial of the work order that holds the record
        internal static async Task<long> GetWorkOrderSerialFromRelativeAsync(AyaType ayaType, long id, AyContext ct)
        {
            var wid = await GetWorkOrderIdFromRelativeAsync(ayaType, id, ct);
            // A missing work order gives serial 0 rather than an exception.
            return await ct.WorkOrder.AsNoTracking().Where(z => z.Id == wid.ParentId).Select(z => z.Serial).FirstOrDefaultAsync();
        }

        //Sum of the line totals of every billable line of the work order
        internal async Task<decimal> WorkorderGrandTotalAsync(long workOrderId, AyContext ct)
        {
            // When the work order is not found, the total is 0 instead of an error.
            var wo = await WorkOrderGetAsync(workOrderId, true, false);
            if (wo == null) return 0;
            decimal total = 0;
            foreach (var wi in wo.Items)
            {
                // Only expenses are filtered, on ChargeToCustomer; every labor, loan, part, travel
                // and outside service line counts. Example: expenses of 10 (charged) and 5 (not
                // charged) plus labor of 100 give 110. The sum uses the LineTotalViz values on the
                // fetched lines.
                total += wi.Expenses.Where(z => z.ChargeToCustomer).Sum(z => z.LineTotalViz);
                total += wi.Labors.Sum(z => z.LineTotalViz);
                total += wi.Loans.Sum(z => z.LineTotalViz);
                total += wi.Parts.Sum(z => z.LineTotalViz);
                total += wi.Travels.Sum(z => z.LineTotalViz);
                total += wi.OutsideServices.Sum(z => z.LineTotalViz);
            }
            return total;
        }
        #endregion relations


        #region Put and delete
        internal async Task<WorkOrder> WorkOrderPutAsync(WorkOrder putObject)
        {
            // The stored row is read untracked and kept as the old state for the concurrency
            // check, validation, business actions, tag update and notification.
            var dbObject = await ct.WorkOrder.AsNoTracking().FirstOrDefaultAsync(z => z.Id == putObject.Id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // The client must send back the concurrency token it read; a stale token rejects the
            // update before anything is changed.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            // Tags and custom fields are normalised before validation, so validation, the save and
            // the tag repository all see the stored form.
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            // Passing dbObject makes validation treat this as an update, which adds the
            // locked-status check.
            await WorkOrderValidateAsync(putObject, dbObject);
            if (HasErrors) return null;

            // The business actions only act on Created, so for Modified this call leaves putObject
            // unchanged.
            await WorkOrderBizActionsAsync(AyaEvent.Modified, putObject, dbObject);

            // The contract lookup runs only when the contract id differs from the stored one.
            if (putObject.ContractId != dbObject.ContractId)
                await GetCurrentContractFromContractIdAsync(putObject.ContractId);

            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure during save is split in two: NOT_FOUND if the row is gone,
                // CONCURRENCY_CONFLICT if it still exists.
                if (!await WorkOrderExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            // These steps run only after a successful save; the old tags are passed along with the
            // new ones so the tag repository gets both sets.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await WorkOrderSearchIndexAsync(putObject, false);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
            await WorkOrderPopulateVizFields(putObject, true);
            await WorkOrderHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> WorkOrderDeleteAsync(long id)
        {
            // All child deletes receive this transaction, so the reviews, states, items and header
            // are committed together at the end.
            using var transaction = await ct.Database.BeginTransactionAsync();
            var dbObject = await ct.WorkOrder.AsNoTracking().Where(z => z.Id == id).FirstOrDefaultAsync();
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }

            // Authorisation and lock checks run before any child record is touched.
            await WorkOrderValidateCanDeleteAsync(dbObject);
            if (HasErrors) return false;

            //reviews of this work order
            var reviewIds = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.WorkOrder && x.ObjectId == id).Select(x => x.Id).ToListAsync();
            if (reviewIds.Count > 0)
            {
                var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                foreach (var ItemId in reviewIds)
                {
                    // The first failing review stops the delete, and its errors are copied into
                    // this object's error list with the review id.
                    if (!await reviewBiz.DeleteAsync(ItemId, transaction))
                    {
                        AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {reviewBiz.GetErrorsAsString()}");
                        return false;
                    }
                }
            }

            // State records are deleted before the items, and a failure there stops the delete.
            if (!await StateDeleteAsync(id, transaction))
                return false;

            //items and their descendants (parts give their stock back)
            var itemList = await ct.WorkOrderItem.AsNoTracking().Where(z => z.WorkOrderId == id).Select(z => z.Id).ToListAsync();
            foreach (var ItemId in itemList)
            {
                // Each item delete gets the shared transaction, and the first failure ends the
                // whole delete.
                if (!await ItemDeleteAsync(ItemId, transaction))
                    return false;
            }

            // The header row is removed only after every child delete has succeeded.
            ct.WorkOrder.Remove(dbObject);
            await ct.SaveChangesAsync();

            // The serial is logged as text so the deleted object can still be named in the event
            // log.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, dbObject.Serial.ToString(), ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
            await FileUtil.DeleteAttachmentsForObjectAsync(dbObject.AyaType, dbObject.Id, ct);

            // The commit comes after the log, search, tag and attachment cleanup, and the
            // notification goes out only after the commit.
            await transaction.CommitAsync();

            await WorkOrderHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }
        #endregion put and delete


        #region Validation and actions
        /// <summary>
        /// A null currentObj marks a new work order.
        /// </summary>
        private async Task WorkOrderValidateAsync(WorkOrder proposedObj, WorkOrder currentObj = null)
        {
            bool isNew = currentObj == null;

            //restricted users don't create or change work order headers
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // A CustomerId of 0 counts as not supplied; any other value must match an existing
            // customer.
            if (proposedObj.CustomerId == 0)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "CustomerId");
            else if (!await ct.Customer.AnyAsync(x => x.Id == proposedObj.CustomerId))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "CustomerId");

            if (!isNew)
            {
                // Only existing work orders are checked for a lock. A locked status ends
                // validation here, so the form rules below are not applied.
                var currentStatus = await GetCurrentWorkOrderStatusFromRelatedAsync(AyaType.WorkOrder, proposedObj.Id);
                if (currentStatus.Locked)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", await Translate("WorkOrderErrorLocked"));
                    return;
                }
            }

            // Required-field and custom-field rules come from the custom form row keyed by the
            // type name; with no row, both checks are skipped. SingleOrDefaultAsync throws if more
            // than one row has that key.
            var form = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (form != null)
            {
                RequiredFieldsValidator.Validate(this, form, proposedObj);
                CustomFieldsValidator.Validate(this, form, proposedObj.CustomFields, "WorkOrderCustom");
            }
        }

        private async Task WorkOrderValidateCanDeleteAsync(WorkOrder obj)
        {
            // Restricted users and users without the delete role for work orders are refused
            // before the lock check.
            if (UserIsRestrictedType || !Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrder))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
            // A locked work order cannot be deleted, even by a user who has the delete role.
            var currentStatus = await GetCurrentWorkOrderStatusFromRelatedAsync(AyaType.WorkOrder, obj.Id);
            if (currentStatus.Locked)
                AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", await Translate("WorkOrderErrorLocked"));
        }

        /// <summary>
        /// Only a newly created work order that has a customer but no contract is changed; updates
        /// pass through untouched.
        /// </summary>
        private async Task WorkOrderBizActionsAsync(AyaEvent ayaEvent, WorkOrder newObj, WorkOrder oldObj = null, IDbContextTransaction transaction = null)
        {
            //A new work order takes the customer's (or its head office's) contract when none was given
            if (ayaEvent == AyaEvent.Created && newObj.ContractId == null && newObj.CustomerId != 0)
            {
                // The customer's own unexpired contract takes priority. Example: a customer
                // contract that expired yesterday is skipped, and a head office contract expiring
                // next year is used instead.
                var cust = await ct.Customer.AsNoTracking().Where(z => z.Id == newObj.CustomerId).Select(z => new { z.HeadOfficeId, z.ContractId, z.ContractExpires }).FirstOrDefaultAsync();
                // With no customer row, the contract stays null.
                if (cust == null) return;
                if (cust.ContractId != null && cust.ContractExpires > DateTime.UtcNow)
                {
                    newObj.ContractId = cust.ContractId;
                    return;
                }
                // A customer without a head office keeps no contract.
                if (cust.HeadOfficeId == null) return;
                var head = await ct.HeadOffice.AsNoTracking().Where(z => z.Id == cust.HeadOfficeId).Select(z => new { z.ContractId, z.ContractExpires }).FirstOrDefaultAsync();
                if (head != null && head.ContractId != null && head.ContractExpires > DateTime.UtcNow)
                    newObj.ContractId = head.ContractId;
            }
        }
        #endregion validation


        #region Search
        private async Task WorkOrderSearchIndexAsync(WorkOrder obj, bool isNew)
        {
            // The same digest feeds both new and updated indexing; isNew only chooses which
            // keyword processing runs.
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            WorkOrderDigestSearchText(obj, p);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        private static void WorkOrderDigestSearchText(WorkOrder obj, Search.SearchIndexProcessObjectParameters p)
        {
            // These are the header fields that become searchable; the result summary below reuses
            // this method, so the indexed text and the summary text stay consistent.
            p.AddText(obj.Serial)
             .AddText(obj.Notes)
             .AddText(obj.Wiki)
             .AddText(obj.Tags)
             .AddText(obj.InternalReferenceNumber)
             .AddText(obj.CustomerReferenceNumber)
             .AddText(obj.CustomerContactName)
             .AddText(obj.InvoiceNumber)
             .AddCustomFields(obj.CustomFields);
        }

        //ISearchAbleObject: the work order and every record below it
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // The header is summarised here, child types are passed to their own summary methods,
            // and any other type returns null.
            switch (specificType)
            {
                case AyaType.WorkOrder:
                    {
                        var obj = await ct.WorkOrder.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
                        // A missing work order returns empty parameters rather than null.
                        var p = new Search.SearchIndexProcessObjectParameters();
                        if (obj != null)
                            WorkOrderDigestSearchText(obj, p);
                        return p;
                    }
                case AyaType.WorkOrderItem: return await ItemGetSearchResultSummary(id);
                case AyaType.WorkOrderItemExpense: return await ExpenseGetSearchResultSummary(id);
                case AyaType.WorkOrderItemLabor: return await LaborGetSearchResultSummary(id);
                case AyaType.WorkOrderItemLoan: return await LoanGetSearchResultSummary(id);
                case AyaType.WorkOrderItemPart: return await PartGetSearchResultSummary(id);
                case AyaType.WorkOrderItemTask: return await TaskGetSearchResultSummary(id);
                case AyaType.WorkOrderItemTravel: return await TravelGetSearchResultSummary(id);
                case AyaType.WorkOrderItemUnit: return await UnitGetSearchResultSummary(id);
                case AyaType.WorkOrderItemOutsideService: return await OutsideServiceGetSearchResultSummary(id);
                default: return null;
            }
        }
        #endregion search


        #region Notification handlers
        //items take the serial and tags of their work order (in the form of WorkOrderBiz.LaborLoanNotification)
        internal async Task ItemHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            // Notifications are skipped entirely while seeding or migrating.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            var log = AyaNova.Util.ApplicationLogging.CreateLogger<WorkOrderBiz>();
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            // The hard cast throws InvalidCastException if proposedObj is not a WorkOrderItem.
            var o = (WorkOrderItem)proposedObj;
            var WorkorderInfo = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == o.WorkOrderId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // The item takes its work order's serial as its name, or "??" when the work order is
            // not found; tags are copied only when it is found.
            o.Name = WorkorderInfo != null ? WorkorderInfo.Serial.ToString() : "??";
            if (WorkorderInfo != null)
                o.Tags = WorkorderInfo.Tags;
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

        //status changes go to the state handler (WorkOrderBiz.StateNotification)
        internal async Task StateHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            // State events use the common notification handler with no extra preparation.
            await HandlePotentialNotificationEvent(ayaEvent, proposedObj, currentObj);
        }
        #endregion notification


        #region Part requests
        internal async Task<bool> PartRequestExistsAsync(long id)
        {
            return await ct.WorkOrderItemPartRequest.AnyAsync(z => z.Id == id);
        }

        internal async Task<WorkOrderItemPartRequest> PartRequestCreateAsync(WorkOrderItemPartRequest newObject)
        {
            // Validation with no current object treats the request as a create.
            await PartRequestValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            // The save comes before the event log so that the new row's generated Id is available.
            await ct.WorkOrderItemPartRequest.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
            await PartRequestPopulateVizFields(newObject);
            await PartRequestHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<WorkOrderItemPartRequest> PartRequestGetAsync(long id, bool logTheGetEvent = true)
        {
            // Subcontractor users get null, the same result as a missing row, so their put
            // attempts report NOT_FOUND.
            if (UserIsSubContractorRestricted || UserIsSubContractorFull) return null;
            var ret = await ct.WorkOrderItemPartRequest.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            // Internal callers pass false so their reads do not add Retrieved entries to the event
            // log.
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<WorkOrderItemPartRequest> PartRequestPutAsync(WorkOrderItemPartRequest putObject)
        {
            // The stored copy is read without logging a retrieval, and subcontractor users are
            // refused here through PartRequestGetAsync.
            var dbObject = await PartRequestGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await PartRequestValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // As in the header update, a failed save reports NOT_FOUND if the row is gone and
                // otherwise reports a concurrency conflict.
                if (!await PartRequestExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            await PartRequestPopulateVizFields(putObject);
            await PartRequestHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> PartRequestDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // A transaction is opened only when the caller supplies none; `await using` on a null
            // value is allowed, so a parent's transaction is never disposed or committed here.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;
            var dbObject = await PartRequestGetAsync(id, false);
            // Any validation error stops the delete before the row is removed.
            PartRequestValidateCanDelete(dbObject);
            if (HasErrors)
                return false;
            ct.WorkOrderItemPartRequest.Remove(dbObject);
            await ct.SaveChangesAsync();
            // The deleted log entry is named after the owning item id with a "woitem:" prefix.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId.ToString(), ct);
            // Only a transaction opened here is committed; inside a parent transaction the commit
            // is left to the caller.
            if (parentTransaction == null)
                await transaction.CommitAsync();
            await PartRequestHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }

        private async Task PartRequestPopulateVizFields(WorkOrderItemPartRequest o)
        {
            // The query runs only when vc has no "partname" entry for this PartId. For a missing
            // part, null is passed for the name, description and UPC.
            if (!vc.Has("partname", o.PartId))
            {
                var partinfo = await ct.Part.AsNoTracking().Where(x => x.Id == o.PartId).Select(x => new { x.Name, x.Description, x.UPC }).FirstOrDefaultAsync();
                vc.Add(partinfo?.Name, "partname", o.PartId);
                vc.Add(partinfo?.Description, "partdescription", o.PartId);
                vc.Add(partinfo?.UPC, "partupc", o.PartId);
            }
            o.PartNameViz = vc.Get("partname", o.PartId);
            o.PartDescriptionViz = vc.Get("partdescription", o.PartId);
            o.UpcViz = vc.Get("partupc", o.PartId);

            // The warehouse name is looked up the same way, keyed by warehouse id.
            if (!vc.Has("partwarehouse", o.PartWarehouseId))
                vc.Add(await ct.PartWarehouse.AsNoTracking().Where(x => x.Id == o.PartWarehouseId).Select(x => x.Name).FirstOrDefaultAsync(), "partwarehouse", o.PartWarehouseId);
            o.PartWarehouseViz = vc.Get("partwarehouse", o.PartWarehouseId);

            // The requester is optional; with no RequestedByUserId, RequestedByUserViz is left
            // unset.
            if (o.RequestedByUserId != null)
            {
                if (!vc.Has("user", o.RequestedByUserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.RequestedByUserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.RequestedByUserId);
                o.RequestedByUserViz = vc.Get("user", o.RequestedByUserId);
            }

            // Purchase order fields are filled only when the request is linked to a purchase order
            // item that still exists.
            if (o.PurchaseOrderItemId != null)
            {
                var po = await ct.PurchaseOrderItem.AsNoTracking().Where(x => x.Id == o.PurchaseOrderItemId)
                    .Select(x => new { x.PurchaseOrderId, x.PurchaseOrder.Serial, x.PurchaseOrder.OrderedDate, x.PurchaseOrder.ExpectedReceiveDate }).FirstOrDefaultAsync();
                if (po != null)
                {
                    o.PurchaseOrderIdViz = po.PurchaseOrderId;
                    o.PurchaseOrderViz = po.Serial.ToString();
                    o.PurchaseOrderDateViz = po.OrderedDate;
                    o.PurchaseOrderExpectedDateViz = po.ExpectedReceiveDate;
                }
            }
        }
        #endregion part requests


        #region Inventory
        /// <summary>
        /// Takes a used part out of stock and gives a removed one back (in the form of PurchaseOrderBiz's
        /// receipts, opposite sign). Serials used go out of the part's serial list and come back on removal.
        /// </summary>
        private async Task PartInventoryAdjustmentAsync(AyaEvent ayaEvent, WorkOrderItemPart newObj, WorkOrderItemPart oldObj, IDbContextTransaction transaction)
        {
            var pib = new PartInventoryBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
            // On delete newObj can be absent, so the item id comes from whichever object is
            // present; the serial is used only in the ledger description.
            long serial = await GetWorkOrderSerialFromRelativeAsync(AyaType.WorkOrderItem, (newObj ?? oldObj).WorkOrderItemId, ct);
            var woText = await Translate("WorkOrder") + $" {serial} ";

            //give the old line's stock back
            if (oldObj != null && (ayaEvent == AyaEvent.Deleted || oldObj.PartId != newObj.PartId || oldObj.PartWarehouseId != newObj.PartWarehouseId || oldObj.Quantity != newObj.Quantity))
            {
                // A change to the part, warehouse or quantity returns the whole old quantity and
                // then takes out the whole new one. Example: quantity 5 changed to 3 in the same
                // warehouse gives +5 then -3, a net of -2. A zero old quantity writes no entry,
                // but its serials still go back.
                if (oldObj.Quantity != 0)
                {
                    // The positive quantity puts stock back; on delete the source is cleared
                    // because the line will no longer exist.
                    var i = new dtInternalPartInventory
                    {
                        PartId = oldObj.PartId,
                        PartWarehouseId = oldObj.PartWarehouseId,
                        Quantity = oldObj.Quantity,
                        SourceType = ayaEvent == AyaEvent.Deleted ? null : AyaType.WorkOrderItemPart,
                        SourceId = ayaEvent == AyaEvent.Deleted ? null : oldObj.Id,
                        Description = woText + await Translate(ayaEvent == AyaEvent.Deleted ? "EventDeleted" : "EventModified")
                    };
                    // A null result from CreateAsync means the ledger entry failed; its errors are
                    // copied and the rest of the adjustment is skipped.
                    if (await pib.CreateAsync(i) == null)
                    {
                        AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                        return;
                    }
                }
                await PartBiz.AppendSerialsAsync(oldObj.PartId, oldObj.Serials, ct, UserId);
                // A delete ends after the stock is returned, since there is no new line to take
                // out.
                if (ayaEvent == AyaEvent.Deleted)
                    return;
            }
            else if (oldObj != null && oldObj.Serials != newObj.Serials)
            {
                //same stock, only the serials changed
                await PartBiz.AppendSerialsAsync(oldObj.PartId, oldObj.Serials, ct, UserId);
                // Old serials go back before the new ones are removed, so a serial on both lists
                // ends up out of the part's list.
                await PartBiz.RemoveSerialsAsync(newObj.PartId, newObj.Serials, ct, UserId);
                return;
            }
            else if (oldObj != null)
                return;//nothing that touches stock changed

            //take the new line's stock out
            if (newObj.Quantity != 0)
            {
                // The available stock is the Balance of the latest entry by EntryDate for this
                // part and warehouse; with no entries it is 0, so any positive quantity fails.
                // Example: balance 4 and quantity 5 give INSUFFICIENT_INVENTORY.
                var balance = await ct.PartInventory.AsNoTracking().Where(m => m.PartId == newObj.PartId && m.PartWarehouseId == newObj.PartWarehouseId).OrderByDescending(m => m.EntryDate).Select(m => m.Balance).FirstOrDefaultAsync();
                if (balance < newObj.Quantity)
                {
                    AddError(ApiErrorCode.INSUFFICIENT_INVENTORY, "Quantity");
                    return;
                }
                // Multiplying by decimal.MinusOne records the used quantity as a withdrawal, the
                // opposite sign of the return above.
                var i = new dtInternalPartInventory
                {
                    PartId = newObj.PartId,
                    PartWarehouseId = newObj.PartWarehouseId,
                    Quantity = newObj.Quantity * decimal.MinusOne,
                    SourceType = AyaType.WorkOrderItemPart,
                    SourceId = newObj.Id,
                    Description = woText + await Translate(ayaEvent == AyaEvent.Created ? "EventCreated" : "EventModified")
                };
                if (await pib.CreateAsync(i) == null)
                {
                    AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                    return;
                }
            }
            // The new line's serials are removed even when its quantity is 0, since only the
            // ledger entry depends on the quantity.
            await PartBiz.RemoveSerialsAsync(newObj.PartId, newObj.Serials, ct, UserId);
        }
        #endregion inventory
    }
}
