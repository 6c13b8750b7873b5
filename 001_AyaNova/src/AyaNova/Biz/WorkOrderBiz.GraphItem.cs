using System;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Data.Common;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        /// <summary>
        /// Validations that apply always
        /// </summary>
        /// <param name="proposedObj"></param>
        /// <param name="currentObj"></param>
        /// <returns></returns>
        private async Task UnitValidateAsync(WorkOrderItemUnit proposedObj, WorkOrderItemUnit currentObj)
        {
            //is new or existing object?
            var isNew = currentObj == null;

            // Restricted users are refused before any lookup, so they learn nothing about whether
            // the item or unit exists.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
            //.
            //BASIC INTEGRITY CHECKS
            //
            //check for required fields, field lengths, and other required errors
            if (proposedObj.WorkOrderItemId == 0)
            {
                // Zero means the parent item was not set. Returning here skips the existence
                // query, which could never match.
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "WorkOrderItemId");
                return;
            }


            //Parent relationship integrity validation
            if (!(await ItemExistsAsync(proposedObj.WorkOrderItemId)))
            {
                // A missing parent ends validation here, because the lock check below resolves the
                // work order through this parent.
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "WorkOrderItemId");
                return;
            }

            // Only existing records are checked against the lock. A new unit is not blocked by a
            // locked work order at this point.
            if (!isNew)
            {
                //need to check the WorkOrder status, if it's locked, error message and no go
                var currentWorkOrderID = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                // This holds the status record, not an id. The result is cached per instance, so
                // later calls on the same object reuse the first status found.
                if (currentWorkOrderID.Locked)
                {
                    var txt = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", txt);
                    return;
                }
            }

            // A bad UnitId adds an error but does not return, so required and custom field errors
            // are still collected in the same pass.
            if (proposedObj.UnitId < 1
                ||
                !(await ct.Unit.AnyAsync(x => x.Id == proposedObj.UnitId))
            )
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UnitId");
            }

            //Always get customform in case it has required fields
            var cf = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());

            //
            //FIELDS
            if (cf != null)
            {
                // The custom form is looked up under the WorkOrder key, not a unit-specific key.
                // Unit rules are therefore defined on the work order form.
                RequiredFieldsValidator.Validate(this, cf, proposedObj);                                
                // Unit custom field rules are keyed by the "WorkOrderItemUnitCustom" prefix within
                // that shared form.
                CustomFieldsValidator.Validate(this, cf, proposedObj.CustomFields, AyaType.WorkOrderItemUnit.ToString()+"Custom");
            }

        }//eof validate

        /// <summary>
        /// Check if can delete item
        /// </summary>
        /// <param name="obj"></param>
        private void UnitValidateCanDelete(WorkOrderItemUnit obj)
        {
            // Checked before the null test, so a restricted user gets NOT_AUTHORIZED even for an
            // id that does not exist.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }


            // Runs only after the record is known to exist, so a caller without the delete role
            // gets NOT_AUTHORIZED rather than NOT_FOUND.
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemUnit))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
        }



#if AY_OUT // repeat: WorkOrderBiz.TaskTravelUnitNotification UnitHandlePotentialNotificationEvent serves
        public async Task UnitHandlePotentialNotificationEvent(AyaEvent ayaEvent, Models.ICoreBizObjectModel proposedObj, Models.ICoreBizObjectModel currentObj = null)
        {
            // A null proposed object raises no notification.
            if(proposedObj != null)        
            {
                // The stored graph item is re-read by type and id, so the handler receives the
                // saved state rather than the object passed in.
                var proposed= await GetWorkOrderGraphItem(proposedObj.AyaType, proposedObj.Id);
                await WorkOrderHandlePotentialNotificationEvent(ayaEvent, proposed, currentObj);
            }
        }//eof unit subscription handler
#endif





        //================================================
        //Used to get object by type from current context (WorkOrder)
        //
        public async Task<ICoreBizObjectModel> GetWorkOrderGraphItem(AyaType ayaType, long id)
        {
            // Maps each work order graph type to its own fetch method. Any other type throws
            // ArgumentOutOfRangeException.
            switch (ayaType)
            {
                case AyaType.WorkOrder:
                    {
                        // The three flags after the id pick the WorkOrderGetAsync load options.
                        // The item fetches below pass their own flags.
                        return await WorkOrderGetAsync(id, false, true, false);
                    }
                case AyaType.WorkOrderItem:
                    {
                        return await ItemGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemExpense:
                    {
                        return await ExpenseGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemLabor:
                    {
                        return await LaborGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemLoan:
                    {
                        return await LoanGetAsync(id, false, false);
                    }
                case AyaType.WorkOrderItemPart:
                    {
                        return await PartGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemPartRequest:
                    {
                        return await PartRequestGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemScheduledUser:
                    {
                        return await ScheduledUserGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemTask:
                    {
                        return await TaskGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemTravel:
                    {
                        return await TravelGetAsync(id, false);
                    }
               
                case AyaType.WorkOrderItemUnit:
                    {
                        return await UnitGetAsync(id, false);
                    }
                case AyaType.WorkOrderItemOutsideService:
                    {
                        return await OutsideServiceGetAsync(id, false);
                    }
                default:
                    throw new ArgumentOutOfRangeException($"WorkOrder::GetWorkOrderGraphItem -> Invalid ayaType{ayaType}");
            }
        }


        //
        //this method is called from core
        //
        public async Task<Models.ICoreBizObjectModel> PutWorkOrderGraphItem(AyaType ayaType, Models.ICoreBizObjectModel o)
        {


            // Clears errors from earlier calls on this instance, so only errors from this save are
            // reported.
            ClearErrors();
            switch (ayaType)
            {
                case AyaType.WorkOrder:
                    {
                        // A WorkOrder instance is copied into a fresh object before saving,
                        // passing "Name" to CopyObject.Copy.
                        if (o is WorkOrder)
                        {
                            var WorkOrder = new WorkOrder();
                            CopyObject.Copy(o, WorkOrder, "Name");
                            return await WorkOrderPutAsync(WorkOrder);
                        }
                        else
                            return await WorkOrderPutAsync((WorkOrder)o);
                    }
                case AyaType.WorkOrderItem:
                    {
                        if (o is WorkOrderItem)
                        {
                            var WorkOrderItem = new WorkOrderItem();
                            CopyObject.Copy(o, WorkOrderItem, "");
                            return await ItemPutAsync(WorkOrderItem);
                        }
                        else
                            return await ItemPutAsync((WorkOrderItem)o);
                    }
                case AyaType.WorkOrderItemExpense:
                    {
                        // The direct cast throws InvalidCastException if o is not the type that
                        // matches ayaType.
                        return await ExpensePutAsync((WorkOrderItemExpense)o);
                    }
                case AyaType.WorkOrderItemLabor:
                    {
                        return await LaborPutAsync((WorkOrderItemLabor)o);
                    }
                case AyaType.WorkOrderItemLoan:
                    {
                        return await LoanPutAsync((WorkOrderItemLoan)o);
                    }
                case AyaType.WorkOrderItemPart:
                    {
                        return await PartPutAsync((WorkOrderItemPart)o);
                    }
                case AyaType.WorkOrderItemPartRequest:
                    {
                        return await PartRequestPutAsync((WorkOrderItemPartRequest)o);
                    }
                case AyaType.WorkOrderItemScheduledUser:
                    {
                        return await ScheduledUserPutAsync((WorkOrderItemScheduledUser)o);
                    }
                case AyaType.WorkOrderItemTask:
                    {
                        return await TaskPutAsync((WorkOrderItemTask)o);
                    }
                case AyaType.WorkOrderItemTravel:
                    {
                        return await TravelPutAsync((WorkOrderItemTravel)o);
                    }
                case AyaType.WorkOrderItemUnit:
                    {
                        return await UnitPutAsync((WorkOrderItemUnit)o);
                    }
                case AyaType.WorkOrderItemOutsideService:
                    {
                        return await OutsideServicePutAsync((WorkOrderItemOutsideService)o);
                    }
                default:
                    throw new ArgumentOutOfRangeException($"WorkOrder::PutWorkOrderGraphItem -> Invalid ayaType{ayaType}");
            }
        }

        //
        //this method is called from core
        //
        public async Task<bool> DeleteWorkOrderGraphItem(AyaType ayaType, long id)
        {
            // Each type goes to its own delete method, and the bool it returns is passed back as
            // is. Unknown types throw.
            switch (ayaType)
            {
                case AyaType.WorkOrder:
                    {
                        return await WorkOrderDeleteAsync(id);
                    }
                case AyaType.WorkOrderItem:
                    {
                        return await ItemDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemExpense:
                    {
                        return await ExpenseDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemLabor:
                    {
                        return await LaborDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemLoan:
                    {
                        return await LoanDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemPart:
                    {
                        return await PartDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemPartRequest:
                    {
                        return await PartRequestDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemScheduledUser:
                    {
                        return await ScheduledUserDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemTask:
                    {
                        return await TaskDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemTravel:
                    {
                        return await TravelDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemUnit:
                    {
                        return await UnitDeleteAsync(id);
                    }
                case AyaType.WorkOrderItemOutsideService:
                    {
                        return await OutsideServiceDeleteAsync(id);
                    }
                default:
                    throw new ArgumentOutOfRangeException($"WorkOrder::GetWorkOrderGraphItem -> Invalid ayaType{ayaType}");
            }
        }


        /// <summary>
        /// Pass with type and id of an object and it will fire back with the parent service contract
        /// This one is used for a workorder item or sub item and will determine the item and so account for any parent wo relation
        /// as well as get the current contract, used by the virtuals mostly
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<Contract> GetCurrentWorkOrderContractFromRelatedAsync(AyaType ayaType, long id)
        {
            // Once a contract has been fetched on this instance, the cached value is returned and
            // ayaType and id are ignored.
            if (!mFetchedContractAlready)
            {
                //GET THE ID FROM THE ITEM, ACCOUNTING FOR ANY INDIRECT RELATIONSHIPS
                var wid = await GetWorkOrderIdFromRelativeAsync(ayaType, id, ct);
                // Yields null when the work order has no contract or no row matches. That null
                // makes the next call return null.
                var localId = await ct.WorkOrder.AsNoTracking().Where(z => z.Id == wid.ParentId).Select(z => z.ContractId).FirstOrDefaultAsync();
                await GetCurrentContractFromContractIdAsync(localId);
            }
            return mContractInEffect;
        }




        /// <summary>
        /// Pass with type and id of an object and it will fire back with the parent service contract
        /// This one is used for when you already have the contract id like for a workorder
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<Contract> GetCurrentContractFromContractIdAsync(long? id)
        {
            // A null id returns null without touching the cache.
            if (id == null)
                return null;
            //has to be fetched or get it
            if (!mFetchedContractAlready)
                mContractInEffect = await GetFullyPopulatedContractGraphFromIdAsync(id);
            return mContractInEffect;
        }


        /// <summary>
        /// Loads the contract with all rate and override collections, always bypassing the instance
        /// cache. Returns null for a null id or when no contract matches.
        /// </summary>
        internal async Task<Contract> GetFullyPopulatedContractGraphFromIdAsync(long? id)
        {
            if (id == null)
                return null;
            // Split query runs each Include as its own SQL statement. This avoids the row blow-up
            // of joining five collections at once.
            var contractItem = await ct.Contract.AsNoTracking()
            .AsSplitQuery()
            .Include(z => z.ServiceRateItems)
            .Include(z => z.TravelRateItems)
            .Include(z => z.ContractPartOverrideItems)
            .Include(z => z.ContractTravelRateOverrideItems)
            .Include(z => z.ContractServiceRateOverrideItems)
           .FirstOrDefaultAsync(z => z.Id == id);

            return contractItem;
        }


        /// <summary>
        /// From children or direct WorkOrder
        /// </summary>
        /// <param name="ayaType"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<WorkOrderStatus> GetCurrentWorkOrderStatusFromRelatedAsync(AyaType ayaType, long id)
        {
            // Cached per instance. Calls for a different item on the same object get the first
            // work order's status.
            if (mCurrentWorkOrderStatus == null)
            {
                //GET THE WO ID FROM THE WO OR ITEM, ACCOUNTING FOR ANY INDIRECT RELATIONSHIPS AND GET THE LATEST STATUS RECORD
                var wid = await GetWorkOrderIdFromRelativeAsync(ayaType, id, ct);
                // The newest state is taken to be the one with the highest Id.
                var stat = await ct.WorkOrderState.AsNoTracking().Where(z => z.WorkOrderId == wid.ParentId).OrderByDescending(z => z.Id).Take(1).FirstOrDefaultAsync();
                // A work order with no state history is treated as unlocked and not completed, and
                // given the placeholder Id -1.
                if (stat == null)
                    mCurrentWorkOrderStatus = new WorkOrderStatus() { Id = -1, Locked = false, Completed = false };
                else
                    mCurrentWorkOrderStatus = await ct.WorkOrderStatus.AsNoTracking().Where(z => z.Id == stat.WorkOrderStatusId).FirstAsync();
            }
            return mCurrentWorkOrderStatus;
        }

    }//eof biz
}//eof ns
