/*
 * Resolves, validates and indexes PM headers and items, and routes events for the records below
 * them. GetPMIdFromRelativeAsync walks any child record up to its item and then to the PM. The
 * notification handlers use it to stamp the PM serial and tags onto a record before
 * NotifyEventHelper processes the event. The validators only queue errors through AddError, and
 * callers check HasErrors afterwards before saving. PMBizActionsAsync must run before a PM is
 * saved, since it sets the contract on create and the GenerateDate on create or modify.
 */
using System;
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
    //PM header members and item checks the other PMBiz files call (in the form of QuoteBiz and WorkOrderBiz)
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region Relations
        /// <summary>
        /// PM id (ParentId) and PM item id (ChildItemId) of a PM or of any record below it
        /// </summary>
        internal static async Task<ParentAndChildItemId> GetPMIdFromRelativeAsync(AyaType ayaType, long id, AyContext ct)
        {
            var ret = new ParentAndChildItemId();
            long itemId;
            switch (ayaType)
            {
                case AyaType.PM:
                    // A PM id is its own parent, so the method returns at once with no query and
                    // only ParentId set.
                    ret.ParentId = id;
                    return ret;
                case AyaType.PMItem:
                    // A PMItem id is already the item id, so the child lookup is skipped and only
                    // the PM query below runs.
                    itemId = id;
                    break;
                case AyaType.PMItemExpense:
                    // Each child lookup reads only its PMItemId column. When no row matches,
                    // FirstOrDefaultAsync yields 0 for the long, so the PM query also finds
                    // nothing and ParentId comes back 0 instead of throwing. Example: deleted
                    // labor id 77 gives itemId 0, then ParentId 0.
                    itemId = await ct.PMItemExpense.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemLabor:
                    itemId = await ct.PMItemLabor.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemLoan:
                    itemId = await ct.PMItemLoan.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemPart:
                    itemId = await ct.PMItemPart.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemScheduledUser:
                    itemId = await ct.PMItemScheduledUser.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemTask:
                    itemId = await ct.PMItemTask.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemTravel:
                    itemId = await ct.PMItemTravel.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemUnit:
                    itemId = await ct.PMItemUnit.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.PMItemOutsideService:
                    itemId = await ct.PMItemOutsideService.AsNoTracking().Where(z => z.Id == id).Select(z => z.PMItemId).FirstOrDefaultAsync();
                    break;
                default:
                    // Any AyaType outside the PM family throws, so callers must pass a PM-related
                    // type.
                    throw new ArgumentOutOfRangeException($"PMBiz.GetPMIdFromRelativeAsync -> AyaType {ayaType} is not a PM type");
            }
            ret.ChildItemId = itemId;
            // This is the second hop, from item to PM. A child costs two queries, an item one, and
            // a PM none.
            ret.ParentId = await ct.PMItem.AsNoTracking().Where(z => z.Id == itemId).Select(z => z.PMId).FirstOrDefaultAsync();
            return ret;
        }
        #endregion relations


        #region PM validation and actions
        private async Task PMValidateAsync(PM proposedObj, PM currentObj)
        {
            //restricted users don't create or change PM headers
            if (UserIsRestrictedType)
            {
                // Restricted users stop here with a single error, and none of the customer or form
                // checks run.
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // CustomerId 0 means unset and is reported as required. A nonzero id must match an
            // existing customer row.
            if (proposedObj.CustomerId == 0)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "CustomerId");
            else if (!await ct.Customer.AnyAsync(x => x.Id == proposedObj.CustomerId))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "CustomerId");

            // With no form row for the PM key, the form-driven required and custom field checks
            // are skipped. SingleOrDefaultAsync throws if more than one row has that key.
            var form = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            if (form != null)
            {
                RequiredFieldsValidator.Validate(this, form, proposedObj);
                CustomFieldsValidator.Validate(this, form, proposedObj.CustomFields, "WorkOrderCustom");
            }
        }

        private async Task PMValidateCanDelete(PM obj)
        {
            // The work order reference query runs only for an authorized user, so an unauthorized
            // user gets just one error.
            if (UserIsRestrictedType || !Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PM))
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
            //a work order generated from this PM keeps it (aworkorder.frompmid)
            else if (await ct.WorkOrder.AnyAsync(z => z.FromPMId == obj.Id))
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", await Translate("WorkOrder"));
        }

        private async Task PMBizActionsAsync(AyaEvent ayaEvent, PM newObj, PM oldObj, IDbContextTransaction transaction)
        {
            //a new PM takes its customer's (or head office's) contract
            if (ayaEvent == AyaEvent.Created)
                await FetchContractIdForNewIfExists(newObj);

            //work orders are generated the lead time before the next service date
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified)
                newObj.GenerateDate = SubtractPMTime(newObj.NextServiceDate, newObj.GenerateBeforeUnit, newObj.GenerateBeforeInterval);
        }

        private static DateTime SubtractPMTime(DateTime dt, PMTimeUnit unit, int interval)
        {
            switch (unit)
            {
                case PMTimeUnit.Minutes: return dt.AddMinutes(-interval);
                case PMTimeUnit.Hours: return dt.AddHours(-interval);
                case PMTimeUnit.Days: return dt.AddDays(-interval);
                // AddMonths clamps to the last day of a shorter month, so the 31st moved back one
                // month into a 30-day month lands on the 30th.
                case PMTimeUnit.Months: return dt.AddMonths(-interval);
                case PMTimeUnit.Years: return dt.AddYears(-interval);
                // Any other unit leaves the date as it is, so work orders would be generated at
                // the service date itself.
                default: return dt;
            }
        }

        //display fields come from the items (the PM header holds none)
        internal async Task PMPopulateVizFields(PM o, bool headerOnly = false, bool populateForReporting = false)
        {
            // Header-only callers get no item display fields filled.
            if (headerOnly) return;
            // Items are awaited one at a time because they share the context ct, and EF Core does
            // not allow concurrent queries on one context.
            foreach (var i in o.Items)
                await ItemPopulateVizFields(i, populateForReporting);
        }
        #endregion pm


        #region Item validation
        private async Task ItemValidateAsync(PMItem proposedObj, PMItem currentObj)
        {
            var isNew = currentObj == null;
            // PMId 0 counts as unset. A nonzero id must point at an existing PM.
            if (proposedObj.PMId == 0)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "PMId");
            else if (!await PMExistsAsync(proposedObj.PMId))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PMId");

            // The PMId checks above still run first. A restricted user creating an item with PMId
            // 0 therefore gets both the required error and the not-authorized error. Edits to
            // existing items pass this check.
            if (isNew && UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // Notes that are null, empty or whitespace are rejected, so every item must carry
            // notes.
            if (String.IsNullOrWhiteSpace(proposedObj.Notes))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Notes");

            var iform = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            if (iform != null)
            {
                RequiredFieldsValidator.Validate(this, iform, proposedObj);
                CustomFieldsValidator.Validate(this, iform, proposedObj.CustomFields, "WorkOrderItemCustom");
            }
        }

        private void ItemValidateCanDelete(PMItem obj)
        {
            // A missing item is reported as not found before any role check, and validation stops
            // there.
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }
            if (UserIsRestrictedType || !Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItem))
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
        }
        #endregion item validation


        #region Search
        private async Task PMSearchIndexAsync(PM obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            // The same digest feeds GetSearchResultSummary, so indexed words and summary text
            // always match.
            PMDigestSearchText(obj, p);
            // New records add keywords, and existing ones replace their previous keywords.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        private static void PMDigestSearchText(PM obj, Search.SearchIndexProcessObjectParameters p)
        {
            p.AddText(obj.Serial)
             .AddText(obj.Notes)
             .AddText(obj.Wiki)
             .AddText(obj.Tags)
             .AddText(obj.InternalReferenceNumber)
             .AddText(obj.CustomerReferenceNumber)
             .AddText(obj.CustomerContactName)
             .AddCustomFields(obj.CustomFields);
        }

        //ISearchAbleObject: the PM and every record below it
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            switch (specificType)
            {
                case AyaType.PM:
                    {
                        var obj = await ct.PM.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
                        var p = new Search.SearchIndexProcessObjectParameters();
                        // A missing PM yields empty parameters rather than null.
                        if (obj != null)
                            PMDigestSearchText(obj, p);
                        return p;
                    }
                case AyaType.PMItem: return await ItemGetSearchResultSummary(id);
                case AyaType.PMItemExpense: return await ExpenseGetSearchResultSummary(id);
                case AyaType.PMItemLabor: return await LaborGetSearchResultSummary(id);
                case AyaType.PMItemLoan: return await LoanGetSearchResultSummary(id);
                case AyaType.PMItemPart: return await PartGetSearchResultSummary(id);
                case AyaType.PMItemTask: return await TaskGetSearchResultSummary(id);
                case AyaType.PMItemTravel: return await TravelGetSearchResultSummary(id);
                case AyaType.PMItemUnit: return await UnitGetSearchResultSummary(id);
                case AyaType.PMItemOutsideService: return await OutsideServiceGetSearchResultSummary(id);
                // PMItemScheduledUser has no case here, so it returns null along with every non-PM
                // type.
                default: return null;
            }
        }
        #endregion search


        #region Notification handlers (in the form of PMBiz.Notification: the record takes its PM's serial and tags)
        internal async Task PartHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            // The boot check runs before the cast, so seeding and migration never touch the
            // record.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            // The part's PMItemId is passed rather than the part id, so the PM lookup starts from
            // the item.
            await ChildHandlePotentialNotificationEvent(ayaEvent, proposedObj, ((PMItemPart)proposedObj).PMItemId);
        }

        internal async Task TaskHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            await ChildHandlePotentialNotificationEvent(ayaEvent, proposedObj, ((PMItemTask)proposedObj).PMItemId);
        }

        internal async Task ScheduledUserHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            await ChildHandlePotentialNotificationEvent(ayaEvent, proposedObj, ((PMItemScheduledUser)proposedObj).PMItemId);
        }

        private async Task ChildHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, long pmItemId)
        {
            var log = AyaNova.Util.ApplicationLogging.CreateLogger<PMBiz>();
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            // Passing AyaType.PMItem skips the child-table query, leaving just one query for the
            // PM id.
            var wid = await GetPMIdFromRelativeAsync(AyaType.PMItem, pmItemId, ct);
            var PMSerial = await ct.PM.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // When no PM matches, the name becomes "??" and the record's own tags are left
            // unchanged, so no exception is raised.
            proposedObj.Name = PMSerial != null ? PMSerial.Serial.ToString() : "??";
            if (PMSerial != null)
                proposedObj.Tags = PMSerial.Tags;
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
        #endregion notification
    }
}
