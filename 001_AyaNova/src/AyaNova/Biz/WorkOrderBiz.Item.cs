using System;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz
    {
        /// <summary>
        /// Deletes one work order item together with every child row under it (expenses, labors,
        /// loans, parts, part requests, scheduled users, tasks, travels, units, outside services).
        /// The caller's transaction is reused when one is passed in, and a transaction is opened
        /// here only when none is given. Only a transaction opened here is committed by this
        /// method.
        /// </summary>
        internal async Task<bool> ItemDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            //WorkOrderItem cannot be deleted through API, it's only deleted when the WorkOrder is deleted
            //It needs to be here for biz functions like backup/restore, job system etc.
            //
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //Get the object with child objects that it OWNS                        
            var dbObject = await ct.WorkOrderItem.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            // A missing item adds NOT_FOUND and returns false. Nothing has been changed yet at
            // this point.
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }

            //Delete validation
            ItemValidateCanDelete(dbObject);
            // Delete validation stops restricted users and users without the delete role before
            // any child row is touched.
            if (HasErrors)
                return false;

            //remove dependent object Expense first
            var ExpenseIds = await ct.WorkOrderItemExpense.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object Labor first
            var LaborIds = await ct.WorkOrderItemLabor.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object Loan first
            var LoanIds = await ct.WorkOrderItemLoan.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object Part first
            var PartIds = await ct.WorkOrderItemPart.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object PartRequest first
            var PartRequestIds = await ct.WorkOrderItemPartRequest.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object ScheduledUser first
            var ScheduledUserIds = await ct.WorkOrderItemScheduledUser.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object Task first
            var TaskIds = await ct.WorkOrderItemTask.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object Travel first
            var TravelIds = await ct.WorkOrderItemTravel.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object Unit first
            var UnitIds = await ct.WorkOrderItemUnit.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();
            //remove dependent object OutsideService first
            var OutsideServiceIds = await ct.WorkOrderItemOutsideService.Where(z => z.WorkOrderItemId == id).Select(z => z.Id).ToListAsync();



            // The child ids are read up front, so each child delete below works from a fixed list.
            // The same transaction is passed down so all the child deletes commit or roll back
            // together with the item. Each child delete can add errors and return false, and the
            // first failure stops the cascade. That early return leaves a transaction opened here
            // uncommitted.
            foreach (var item in ExpenseIds)
            {
                var ret = await ExpenseDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in LaborIds)
            {
                var ret = await LaborDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in LoanIds)
            {
                var ret = await LoanDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in PartIds)
            {
                var ret = await PartDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in PartRequestIds)
            {
                var ret = await PartRequestDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in ScheduledUserIds)
            {
                var ret = await ScheduledUserDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in TaskIds)
            {
                var ret = await TaskDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in TravelIds)
            {
                var ret = await TravelDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in UnitIds)
            {
                var ret = await UnitDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }
            foreach (var item in OutsideServiceIds)
            {
                var ret = await OutsideServiceDeleteAsync(item, transaction);
                if (!ret)
                    return false;
            }


            //a service request this item was made from no longer points at it
            await ct.Database.ExecuteSqlInterpolatedAsync($"update acustomerservicerequest set workorderitemid = null where workorderitemid = {id}");

            //Complex object(s) have been deleted now delete the root object            
            ct.WorkOrderItem.Remove(dbObject);

            //  - do the delete 
            await ct.SaveChangesAsync();

            //Event log 
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, $"wo:{dbObject.WorkOrderId.ToString()}", ct);

            //remove any search index entries                
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //Remove any tags from tag repository
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

            //remove any attachments physical files
            await FileUtil.DeleteAttachmentsForObjectAsync(dbObject.AyaType, dbObject.Id, ct);

            //Complete transaction and commit or rollback
            if (parentTransaction == null)
                await transaction.CommitAsync();

            //HANDLE NOTIFICATION
            //done here after commit
            await ItemHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            // Notification is raised only after the commit, so listeners never see an item that
            // could still be rolled back. When a parent transaction is used, the commit belongs to
            // the caller, so the notification can come before the data is final.
            return true;
        }


        /// <summary>
        /// Search Indexing for this object
        /// isNew = true process as new object (insert elements)
        /// isNew = false process as updated object (update, insert or delete based on what's changed)
        /// </summary>
        /// <param name="isNew"></param>
        private async Task ItemSearchIndexAsync(WorkOrderItem obj, bool isNew)
        {
            // The indexed text is Notes, TechNotes, Wiki, Tags and custom fields.
            // ItemGetSearchResultSummary must add the same fields so that a summary matches what
            // was indexed.
            var words = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, AyaType.WorkOrderItem);
            words.AddText(obj.Notes)
                .AddText(obj.TechNotes)
                .AddText(obj.Wiki)
                .AddText(obj.Tags)
                .AddCustomFields(obj.CustomFields);

            // New objects only insert keywords. Updated objects let the search layer work out
            // which keywords to add or remove.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(words);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(words);


        }

        /// <summary>
        /// A missing id yields an empty parameter set rather than null, so callers always get an
        /// object back.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> ItemGetSearchResultSummary(long id)
        {
            var x = await ct.WorkOrderItem.AsNoTracking().SingleOrDefaultAsync<WorkOrderItem>(z => z.Id == id);
            var words = new Search.SearchIndexProcessObjectParameters();
            if (x != null)
            {
                words.AddText(x.Notes)
                    .AddText(x.TechNotes)
                    .AddText(x.Wiki)
                    .AddText(x.Tags)
                    .AddCustomFields(x.CustomFields);
            }
            return words;
        }



        //Report viz fields
        private async Task ItemPopulateVizFields(WorkOrderItem o, bool populateForReporting = false)
        {
            //Set these up here since it's so common
            if (o.FromCSRId != null)
            {
                // vc caches looked-up names by kind and id, so many items that point at the same
                // request or status cost one query each. A null result from the query is also
                // added to the cache.
                var o2 = vc.Get("csr", o.FromCSRId);
                if (o2 == null)
                {
                    o2 = await ct.CustomerServiceRequest.AsNoTracking().Where(x => x.Id == o.FromCSRId).Select(x => x.Name).FirstOrDefaultAsync();
                    vc.Add(o2, "csr", o.FromCSRId);
                }
                o.FromCSRViz = o2;
            }
            if (o.WorkOrderItemStatusId != null)
            {
                var o2 = vc.Get("woistatname", o.WorkOrderItemStatusId);//will return null if not present
                if (o2 == null)
                {
                    // On a cache miss both name and colour are cached together, and the else
                    // branch depends on that pairing. FirstOrDefaultAsync can return null for a
                    // dangling id, and o3.Name is then dereferenced directly.
                    var o3 = await ct.WorkOrderItemStatus.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.WorkOrderItemStatusId);
                    vc.Add(o3.Name, "woistatname", o.WorkOrderItemStatusId);
                    vc.Add(o3.Color, "woistatcolor", o.WorkOrderItemStatusId);
                    o.WorkOrderItemStatusNameViz = o3.Name;
                    o.WorkOrderItemStatusColorViz = o3.Color;
                }
                else
                {
                    o.WorkOrderItemStatusNameViz = o2;
                    o.WorkOrderItemStatusColorViz = vc.Get("woistatcolor", o.WorkOrderItemStatusId);
                }
            }
            if (o.WorkOrderItemPriorityId != null)
            {
                var o2 = vc.Get("woipriorityname", o.WorkOrderItemPriorityId);//will return null if not present
                if (o2 == null)
                {
                    var o3 = await ct.WorkOrderItemPriority.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.WorkOrderItemPriorityId);
                    vc.Add(o3.Name, "woipriorityname", o.WorkOrderItemPriorityId);
                    vc.Add(o3.Color, "woiprioritycolor", o.WorkOrderItemPriorityId);
                    o.WorkOrderItemPriorityNameViz = o3.Name;
                    o.WorkOrderItemPriorityColorViz = o3.Color;
                }
                else
                {
                    o.WorkOrderItemPriorityNameViz = o2;
                    o.WorkOrderItemPriorityColorViz = vc.Get("woiprioritycolor", o.WorkOrderItemPriorityId);
                }
            }
            //EXPENSE
            foreach (var o2 in o.Expenses)
            {
                // Child collections are walked in turn. Only Units get the caller's
                // populateForReporting flag, and every other child gets false or no flag at all.
                await ExpensePopulateVizFields(o2, false);
            }
            //LABOR
            foreach (var o2 in o.Labors)
            {
                await LaborPopulateVizFields(o2, false);
            }
            //LOAN
            foreach (var o2 in o.Loans)
            {
                await LoanPopulateVizFields(o2, false);
            }
            //OUTSIDESERVICE
            foreach (var o2 in o.OutsideServices)
            {
                await OutsideServicePopulateVizFields(o2, false);
            }
            //PARTREQUEST
            foreach (var o2 in o.PartRequests)
            {
                await PartRequestPopulateVizFields(o2);
            }
            //PART
            foreach (var o2 in o.Parts)
            {
                await PartPopulateVizFields(o2, false);
            }
            //SCHEDULEDUSER
            foreach (var o2 in o.ScheduledUsers)
            {
                await ScheduledUserPopulateVizFields(o2);
            }
            //TASK
            foreach (var o2 in o.Tasks)
            {
                await TaskPopulateVizFields(o2);
            }
            //TRAVEL
            foreach (var o2 in o.Travels)
            {
                await TravelPopulateVizFields(o2, false);
            }
            //UNIT
            foreach (var o2 in o.Units)
            {
                await UnitPopulateVizFields(o2, populateForReporting);
            }

        }


        /// <summary>
        /// Validation adds errors rather than throwing. Callers check HasErrors afterwards, and a
        /// few failures return early so the checks after them are skipped.
        /// </summary>
        private async Task ItemValidateAsync(WorkOrderItem proposedObj, WorkOrderItem currentObj)
        {
            bool isNew = currentObj == null;

            // A WorkOrderId of 0 means the value was not set. Only a non-zero id is checked for
            // existence.
            if (proposedObj.WorkOrderId == 0)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.WorkOrderId));
            else
            {
                var WoExists = await WorkOrderExistsAsync(proposedObj.WorkOrderId);
                if (!WoExists)
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.WorkOrderId));
            }


            //users restricted to event type cannot create WorkOrderItems in the API 
            //(they can only use/view workorders in the biz logic somewhere else and only via the job based biz logic)
            if (isNew && UserIsRestrictedType)
            {
                // Restricted users are refused only on create. Updates by them go on to the lock
                // and field checks.
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            if (!isNew)
            {//existing object, compare if status changed to or from locked
                //get current status locked status of parent
                var CurrentWorkOrderStatus = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                // Edits are refused while the parent work order's current status is locked. The
                // translated message is filed under "generalerror" because no single field is at
                // fault.
                if (CurrentWorkOrderStatus.Locked)
                {
                    var sMess = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", sMess);
                    return;//bail out
                }
            }

            // Notes must hold at least one non-whitespace character.
            if (string.IsNullOrWhiteSpace(proposedObj.Notes))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.Notes));

            //REQUIRED AND CUSTOM FIELDS
            var cfv = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync<FormCustom>(z => z.FormKey == AyaType.WorkOrder.ToString());
            // Required and custom field rules come from the WorkOrder form definition and use the
            // "WorkOrderItemCustom" key. With no form definition stored, both checks are skipped.
            if (cfv != null)
            {
                RequiredFieldsValidator.Validate(this, cfv, proposedObj);
                CustomFieldsValidator.Validate(this, cfv, proposedObj.CustomFields, "WorkOrderItemCustom");
            }

        }






        /// <summary>
        /// A null object gives NOT_FOUND on "id". Each later check returns after its first error,
        /// so only one NOT_AUTHORIZED is ever added.
        /// </summary>
        private void ItemValidateCanDelete(WorkOrderItem obj)
        {
            if (obj == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return; }

            //users restricted to event type cannot delete WorkOrderItems
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }


            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItem))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }
        }
    }
}
