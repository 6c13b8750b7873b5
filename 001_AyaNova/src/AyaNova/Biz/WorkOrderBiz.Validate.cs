/*
 * Validates work order item parts and tasks before they are saved or deleted, recording each
 * problem with AddError. Callers then check HasErrors. Both parts and tasks need an existing
 * parent item, cannot change once their work order's status is locked, and must pass the WorkOrder
 * form's custom required-field rules. Restricted users may edit an existing task only within
 * limits tied to who completed it. Most checks return at the first error, but the restricted-user
 * task checks can add several.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace AyaNova.Biz
{
    //Work order item part and task validation (in the form of QuoteBiz.Task)
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Checks run in this order: restricted users are refused, the parent item id must be set
        /// and must exist, existing parts must not be locked, the part must exist, then the
        /// required-field rules apply.
        /// </summary>
        private async Task PartValidateAsync(WorkOrderItemPart proposedObj, WorkOrderItemPart currentObj)
        {
            var isNew = currentObj == null;

            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            // A value of 0 is treated as an unset parent item id.
            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.WorkOrderItemId));
                return;
            }
            else
            {
                var exists = await ItemExistsAsync(proposedObj.WorkOrderItemId);
                if (!exists)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.WorkOrderItemId));
                    return;
                }
            }

            if (!isNew)
            {
                // Only existing parts are checked for a lock, by finding the work order from this
                // part's own type and id. New parts skip this check.
                var ces = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (ces.Locked)
                {
                    var msg = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", msg);
                    return;
                }
            }

            if (!await BizObjectExistsInDatabase.ExistsAsync(AyaType.Part, proposedObj.PartId, ct))
            {
                AddError(ApiErrorCode.NOT_FOUND, nameof(proposedObj.PartId));
                return;
            }

            // The required-field rules are read from the form customization keyed by the WorkOrder
            // type name, not by the part's own type. If none is stored, no extra checks apply.
            var fc = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (fc != null)
            {
                RequiredFieldsValidator.Validate(this, fc, proposedObj);
            }

        }//validate

        /// <summary>
        /// Checks run in this order: restricted status, a missing object, then the delete role for
        /// WorkOrderItemPart.
        /// </summary>
        private void PartValidateCanDelete(WorkOrderItemPart obj)
        {
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }

            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemPart))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

        }//validate can delete

        /// <summary>
        /// Unlike parts, tasks let restricted users update an existing task, within the limits set
        /// below.
        /// </summary>
        private async Task TaskValidateAsync(WorkOrderItemTask proposedObj, WorkOrderItemTask currentObj)
        {
            var isNew = currentObj == null;

            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.WorkOrderItemId));
                return;
            }
            else
            {
                var exists = await ItemExistsAsync(proposedObj.WorkOrderItemId);
                if (!exists)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.WorkOrderItemId));
                    return;
                }
            }

            if (!isNew)
            {
                var ces = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (ces.Locked)
                {
                    var msg = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", msg);
                    return;
                }
            }

            if (isNew && UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            // For a restricted user, the task text and Sequence must stay the same, and the stored
            // CompletedByUserId must be this user. For example, if the task was completed by user
            // 7 and user 9 changes its Status, errors are added for CompletedByUserId and Status.
            // None of these checks return, so all of them apply.
            if (!isNew && UserIsRestrictedType)
            {
                if (currentObj.Task != proposedObj.Task)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.Task));
                }

                if (currentObj.CompletedByUserId != UserId)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.CompletedByUserId));
                }

                if (currentObj.Sequence != proposedObj.Sequence)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.Sequence));
                }

                if (currentObj.CompletedDate != proposedObj.CompletedDate)
                {
                    if (currentObj.CompletedByUserId != UserId)
                    {
                        AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.CompletedDate));
                    }

                }

                if (currentObj.Status != proposedObj.Status)
                {
                    if (currentObj.CompletedByUserId != UserId)
                    {
                        AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.Status));
                    }
                }

            }

            // This check runs for every user and does not return, so its error adds to any errors
            // above.
            if (String.IsNullOrWhiteSpace(proposedObj.Task)) AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.Task));

            var fc = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (fc != null)
            {
                RequiredFieldsValidator.Validate(this, fc, proposedObj);
            }

        }//validate

        /// <summary>
        /// The null check comes before the restricted check, the reverse of part deletion, so a
        /// missing task reports NOT_FOUND even to a restricted user.
        /// </summary>
        private void TaskValidateCanDelete(WorkOrderItemTask obj)
        {
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }

            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemTask))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }

        }//validate can delete
    }//eoc
}//eons
