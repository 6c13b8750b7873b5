/*
 * Quote header operations: finding the quote above any quote record, loading its contract and
 * latest status, deleting a quote with everything below it, validating changes, defaulting a new
 * quote's contract, search indexing, notifications, report and export data, and batch jobs. Most
 * paths start from GetQuoteIdFromRelativeAsync, which turns a record id of any quote type into its
 * quote id. The contract and status helpers store their results in the instance fields
 * mContractInEffect and mCurrentQuoteStatus, so one instance is meant to serve one quote.
 * QuoteDeleteAsync runs validation, state removal, item removal, header removal and cleanup inside
 * one transaction, and raises the notification only after it commits.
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
using Newtonsoft.Json.Linq;

namespace AyaNova.Biz
{
    //Quote header members the other QuoteBiz files call, in the form of WorkOrderBiz and PMBiz
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region Relations

        /// <summary>
        /// Quote id (ParentId) and quote item id (ChildItemId) of a quote or of any record below it
        /// </summary>
        internal static async Task<ParentAndChildItemId> GetQuoteIdFromRelativeAsync(AyaType ayaType, long id, AyContext ct)
        {
            // For a quote the id is returned as ParentId alone and ChildItemId is left unset;
            // every other type fills both fields.
            var ret = new ParentAndChildItemId();
            long itemId;
            switch (ayaType)
            {
                case AyaType.Quote:
                    ret.ParentId = id;
                    return ret;
                case AyaType.QuoteItem:
                    // A quote item id is already the item, so no lookup is needed before the quote
                    // query.
                    itemId = id;
                    break;
                case AyaType.QuoteItemExpense:
                    // Each line type is read by its own id to find the quote item it hangs under;
                    // if no row matches, FirstOrDefaultAsync yields 0, the quote item query then
                    // finds nothing and ParentId also ends up 0.
                    itemId = await ct.QuoteItemExpense.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemLabor:
                    itemId = await ct.QuoteItemLabor.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemLoan:
                    itemId = await ct.QuoteItemLoan.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemPart:
                    itemId = await ct.QuoteItemPart.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemScheduledUser:
                    itemId = await ct.QuoteItemScheduledUser.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemTask:
                    itemId = await ct.QuoteItemTask.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemTravel:
                    itemId = await ct.QuoteItemTravel.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemUnit:
                    itemId = await ct.QuoteItemUnit.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                case AyaType.QuoteItemOutsideService:
                    itemId = await ct.QuoteItemOutsideService.AsNoTracking().Where(z => z.Id == id).Select(z => z.QuoteItemId).FirstOrDefaultAsync();
                    break;
                default:
                    // Types outside the quote family throw, so callers such as GetReportData fail
                    // for a selection of any other type.
                    throw new ArgumentOutOfRangeException($"QuoteBiz.GetQuoteIdFromRelativeAsync -> AyaType {ayaType} is not a quote type");
            }
            ret.ChildItemId = itemId;
            ret.ParentId = await ct.QuoteItem.AsNoTracking().Where(z => z.Id == itemId).Select(z => z.QuoteId).FirstOrDefaultAsync();
            return ret;
        }

        //Contract of the quote that holds the record (cached for this instance)
        internal async Task<Contract> GetCurrentQuoteContractFromRelatedAsync(AyaType ayaType, long id)
        {
            // The lookup runs only while mFetchedContractAlready is false; otherwise the stored
            // mContractInEffect is returned untouched, and it may be null.
            if (!mFetchedContractAlready)
            {
                var qid = await GetQuoteIdFromRelativeAsync(ayaType, id, ct);
                // ContractId may be null, meaning the quote has no contract; that null is passed
                // on to the helper as is.
                var localId = await ct.Quote.AsNoTracking().Where(z => z.Id == qid.ParentId).Select(z => z.ContractId).FirstOrDefaultAsync();
                // The return value is not needed here because the helper stores the contract in
                // mContractInEffect, which is returned below.
                await GetCurrentContractFromContractIdAsync(localId);
            }
            return mContractInEffect;
        }

        internal async Task<Contract> GetCurrentContractFromContractIdAsync(long? id)
        {
            // A null id returns null at once and leaves mContractInEffect as it was.
            if (id == null)
                return null;
            if (!mFetchedContractAlready)
                mContractInEffect = await ct.Contract.AsNoTracking()
                    .AsSplitQuery()
                    .Include(z => z.ServiceRateItems)
                    .Include(z => z.TravelRateItems)
                    .Include(z => z.ContractPartOverrideItems)
                    .Include(z => z.ContractTravelRateOverrideItems)
                    .Include(z => z.ContractServiceRateOverrideItems)
                    .FirstOrDefaultAsync(z => z.Id == id);
            return mContractInEffect;
        }

        //Latest status of the quote that holds the record (cached for this instance)
        internal async Task<QuoteStatus> GetCurrentQuoteStatusFromRelatedAsync(AyaType ayaType, long id)
        {
            // The status is stored after the first call, so later calls return it whatever type
            // and id they pass.
            if (mCurrentQuoteStatus == null)
            {
                var qid = await GetQuoteIdFromRelativeAsync(ayaType, id, ct);
                // The state row with the highest Id is taken as the current one, so the most
                // recently inserted state decides the status.
                var stat = await ct.QuoteState.AsNoTracking().Where(z => z.QuoteId == qid.ParentId).OrderByDescending(z => z.Id).Take(1).FirstOrDefaultAsync();
                // A quote with no state rows gets a placeholder status with Id -1 that is neither
                // locked nor completed, so it stays editable and deletable.
                if (stat == null)
                    mCurrentQuoteStatus = new QuoteStatus() { Id = -1, Locked = false, Completed = false };
                else
                    mCurrentQuoteStatus = await ct.QuoteStatus.AsNoTracking().Where(z => z.Id == stat.QuoteStatusId).FirstAsync();
            }
            return mCurrentQuoteStatus;
        }
        #endregion relations


        #region Delete
        internal async Task<bool> QuoteDeleteAsync(long id)
        {
            // Every return false below leaves the transaction uncommitted; disposing it at the end
            // of the method rolls back whatever the state and item deletes had done.
            using var transaction = await ct.Database.BeginTransactionAsync();
            // Read untracked; Remove further down attaches this same instance for deletion.
            var dbObject = await ct.Quote.AsNoTracking().Where(z => z.Id == id).FirstOrDefaultAsync();
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }

            // Validation records errors instead of throwing, so HasErrors has to be checked right
            // after it.
            await QuoteValidateCanDeleteAsync(dbObject);
            if (HasErrors) return false;

            //states
            if (!await StateDeleteAsync(id, transaction))
                return false;

            //items and their descendants
            var itemList = await ct.QuoteItem.AsNoTracking().Where(z => z.QuoteId == id).Select(z => z.Id).ToListAsync();
            // Items are deleted one at a time inside the same transaction; the first failure stops
            // the delete and discards the earlier work.
            foreach (var ItemId in itemList)
            {
                if (!await ItemDeleteAsync(ItemId, transaction))
                    return false;
            }

            // The header goes last, after its states and items are gone.
            ct.Quote.Remove(dbObject);
            await ct.SaveChangesAsync();

            // The cleanup steps use values read from dbObject before removal: the event log entry
            // is named by the serial, and the search keywords, tags and attachments are all keyed
            // by its type and id.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, dbObject.Serial.ToString(), ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
            await FileUtil.DeleteAttachmentsForObjectAsync(dbObject.AyaType, dbObject.Id, ct);

            // Commit happens only after all cleanup has succeeded.
            await transaction.CommitAsync();

            // Notification comes after the commit, so subscribers only hear of deletes that were
            // saved.
            await QuoteHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }
        #endregion delete


        #region Validation and actions
        private async Task QuoteValidateAsync(Quote proposedObj, Quote currentObj)
        {
            bool isNew = currentObj == null;

            //restricted users don't create or change quote headers
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // A CustomerId of 0 means no customer was chosen; any other value must match an
            // existing customer row.
            if (proposedObj.CustomerId == 0)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "CustomerId");
            else if (!await ct.Customer.AnyAsync(x => x.Id == proposedObj.CustomerId))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "CustomerId");

            // The lock is checked only for existing quotes, and a locked quote returns at once, so
            // custom form rules are not applied to it.
            if (!isNew)
            {
                var currentStatus = await GetCurrentQuoteStatusFromRelatedAsync(AyaType.Quote, proposedObj.Id);
                if (currentStatus.Locked)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", await Translate("QuoteErrorLocked"));
                    return;
                }
            }

            // Required and custom field rules come from the custom form stored under the key
            // "Quote"; with no such form, neither check runs.
            var form = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
            if (form != null)
            {
                RequiredFieldsValidator.Validate(this, form, proposedObj);
                CustomFieldsValidator.Validate(this, form, proposedObj.CustomFields, "WorkOrderCustom");
            }
        }

        private async Task QuoteValidateCanDeleteAsync(Quote obj)
        {
            // Restricted users and users without the delete role are stopped here before any
            // database check.
            if (UserIsRestrictedType || !Authorized.HasDeleteRole(CurrentUserRoles, AyaType.Quote))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
            // The lock check and the work order check can both add errors, and the caller sees all
            // of them.
            var currentStatus = await GetCurrentQuoteStatusFromRelatedAsync(AyaType.Quote, obj.Id);
            if (currentStatus.Locked)
                AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", await Translate("QuoteErrorLocked"));
            //a work order made from this quote keeps it (aworkorder.fromquoteid)
            if (await ct.WorkOrder.AnyAsync(z => z.FromQuoteId == obj.Id))
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", await Translate("WorkOrder"));
        }

        private async Task QuoteBizActionsAsync(AyaEvent ayaEvent, Quote newObj, Quote oldObj, IDbContextTransaction transaction)
        {
            //A new quote takes the customer's (or its head office's) contract when none was given
            if (ayaEvent == AyaEvent.Created && newObj.ContractId == null && newObj.CustomerId != 0)
            {
                var cust = await ct.Customer.AsNoTracking().Where(z => z.Id == newObj.CustomerId).Select(z => new { z.HeadOfficeId, z.ContractId, z.ContractExpires }).FirstOrDefaultAsync();
                // A customer id that matches no row leaves the quote with no contract and no
                // error.
                if (cust == null) return;
                if (cust.ContractId != null && cust.ContractExpires > DateTime.UtcNow)
                {
                    newObj.ContractId = cust.ContractId;
                    return;
                }
                if (cust.HeadOfficeId == null) return;
                var head = await ct.HeadOffice.AsNoTracking().Where(z => z.Id == cust.HeadOfficeId).Select(z => new { z.ContractId, z.ContractExpires }).FirstOrDefaultAsync();
                if (head != null && head.ContractId != null && head.ContractExpires > DateTime.UtcNow)
                    newObj.ContractId = head.ContractId;
            }
        }
        #endregion validation


        #region Search
        private async Task QuoteSearchIndexAsync(Quote obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            QuoteDigestSearchText(obj, p);
            // isNew decides whether keywords are added for the first time or replaced.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        private static void QuoteDigestSearchText(Quote obj, Search.SearchIndexProcessObjectParameters p)
        {
            // These header fields and the custom fields are what a keyword search on a quote can
            // match.
            p.AddText(obj.Serial)
             .AddText(obj.Notes)
             .AddText(obj.Wiki)
             .AddText(obj.Tags)
             .AddText(obj.InternalReferenceNumber)
             .AddText(obj.CustomerReferenceNumber)
             .AddText(obj.CustomerContactName)
             .AddText(obj.Introduction)
             .AddCustomFields(obj.CustomFields);
        }

        //ISearchAbleObject: the quote and every record below it
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // Each quote record type goes to its own summary method; types not listed, including
            // QuoteItemScheduledUser, return null.
            switch (specificType)
            {
                case AyaType.Quote:
                    {
                        // A missing quote returns empty parameters rather than null.
                        var obj = await ct.Quote.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
                        var p = new Search.SearchIndexProcessObjectParameters();
                        if (obj != null)
                            QuoteDigestSearchText(obj, p);
                        return p;
                    }
                case AyaType.QuoteItem: return await ItemGetSearchResultSummary(id);
                case AyaType.QuoteItemExpense: return await ExpenseGetSearchResultSummary(id);
                case AyaType.QuoteItemLabor: return await LaborGetSearchResultSummary(id);
                case AyaType.QuoteItemLoan: return await LoanGetSearchResultSummary(id);
                case AyaType.QuoteItemPart: return await PartGetSearchResultSummary(id);
                case AyaType.QuoteItemTask: return await TaskGetSearchResultSummary(id);
                case AyaType.QuoteItemTravel: return await TravelGetSearchResultSummary(id);
                case AyaType.QuoteItemUnit: return await UnitGetSearchResultSummary(id);
                case AyaType.QuoteItemOutsideService: return await OutsideServiceGetSearchResultSummary(id);
                default: return null;
            }
        }
        #endregion search


        #region Notification handlers
        internal async Task QuoteHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            var log = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            var q = (Quote)proposedObj;
            // Name is overwritten with the serial on the object passed in, so events show the
            // quote number; e.g. serial 1042 gives "1042".
            q.Name = q.Serial.ToString();
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

        //labor lines are handled by the shared child handler
        internal async Task LaborHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            // Labor lines go straight to the shared HandlePotentialNotificationEvent with the same
            // arguments.
            await HandlePotentialNotificationEvent(ayaEvent, proposedObj, currentObj);
        }

        //status change: standard events plus QuoteStatusChange subscriptions for the new status
        internal async Task StateHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            var log = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            var oProposed = (QuoteState)proposedObj;
            var quoteInfo = await ct.Quote.AsNoTracking().Where(x => x.Id == oProposed.QuoteId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // If the state's quote can't be found, no notification of any kind is raised.
            if (quoteInfo == null) return;
            // The state takes its quote's serial and tags so standard events and tag filters work
            // on the quote's values.
            oProposed.Name = quoteInfo.Serial.ToString();
            oProposed.Tags = quoteInfo.Tags;
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            // Status change subscriptions fire only for a newly created state row; updates and
            // deletes stop after the standard events.
            if (ayaEvent != AyaEvent.Created) return;
            var statusName = await ct.QuoteStatus.AsNoTracking().Where(x => x.Id == oProposed.QuoteStatusId).Select(x => x.Name).FirstOrDefaultAsync();
            // A subscription matches when its IdValue holds the new status id.
            var subs = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == NotifyEventType.QuoteStatusChange && z.IdValue == oProposed.QuoteStatusId).ToListAsync();
            foreach (var sub in subs)
            {
                // Inactive users are skipped, and a subscriber with tags is notified only if the
                // quote carries all of them.
                if (!await UserBiz.UserIsActive(sub.UserId)) continue;
                if (!NotifyEventHelper.ObjectHasAllSubscriptionTags(quoteInfo.Tags, sub.Tags)) continue;
                var ne = new NotifyEvent()
                {
                    EventType = NotifyEventType.QuoteStatusChange,
                    UserId = sub.UserId,
                    AyaType = AyaType.Quote,
                    ObjectId = oProposed.QuoteId,
                    Name = $"{quoteInfo.Serial} - {statusName}",
                    NotifySubscriptionId = sub.Id
                };
                // Each event is saved as soon as it is added, one save per matching subscriber.
                await ct.NotifyEvent.AddAsync(ne);
                await ct.SaveChangesAsync();
            }
        }
        #endregion notification


        #region Report, export and jobs
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var ReportData = new JArray();
            foreach (var id in dataListSelectedRequest.SelectedRowIds)
            {
                // When the render job reports it should stop, the whole result is dropped and null
                // is returned.
                if (!ReportRenderManager.KeepGoing(jobId))
                    return null;
                //any quote descendant reports on its quote
                var qid = await GetQuoteIdFromRelativeAsync(dataListSelectedRequest.AType, id, ct);
                var q = await QuoteGetAsync(qid.ParentId, true, false, true);
                // Quotes that can't be loaded are skipped without an error.
                if (q == null) continue;
                JObject o = JObject.FromObject(q);
                // CustomFields is held as a JSON string; it is parsed into an object so the report
                // sees fields rather than text, and the same is done for each item and each unit.
                if (!JsonUtil.JTokenIsNullOrEmpty(o["CustomFields"]))
                    o["CustomFields"] = JObject.Parse((string)o["CustomFields"]);
                foreach (JObject z in o["Items"])
                {
                    if (!JsonUtil.JTokenIsNullOrEmpty(z["CustomFields"]))
                        z["CustomFields"] = JObject.Parse((string)z["CustomFields"]);
                    foreach (JObject c in z["Units"])
                        if (!JsonUtil.JTokenIsNullOrEmpty(c["CustomFields"]))
                            c["CustomFields"] = JObject.Parse((string)c["CustomFields"]);
                }
                ReportData.Add(o);
            }
            vc.Clear();
            oc.Clear();
            return ReportData;
        }

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Export returns exactly the report data.
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            // Only batch operations are handled; any other job type throws.
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Quote.HandleJob-> Invalid job type{job.JobType.ToString()}");
            }
        }

        //batch tag and delete operations on quotes (in the form of PMBiz's)
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            JObject jobData = JObject.Parse(job.JobInfo);
            // With no idList in the job info, every quote id is processed.
            List<long> idList = jobData.ContainsKey("idList") ? ((JArray)jobData["idList"]).ToObject<List<long>>() : await ct.Quote.Select(z => z.Id).ToListAsync();
            long FailedObjectCount = 0;
            long CurrentRecord = 0;
            foreach (long id in idList)
            {
                try
                {
                    CurrentRecord++;
                    // Cancellation is checked before each record; breaking out still ends with the
                    // summary log and a Completed status.
                    if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                        break;
                    // Errors from the previous id are cleared so each log line holds only the
                    // current record's errors.
                    ClearErrors();
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            {
                                var o = await ct.Quote.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
                                // QuotePutAsync is called only when the tag operation returns
                                // true; a null result from it counts as a failure.
                                if (o != null && TagBiz.ProcessBatchTagOperation(o.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType))
                                {
                                    if (await QuotePutAsync(o) == null)
                                    {
                                        await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                        FailedObjectCount++;
                                    }
                                }
                                break;
                            }
                        case JobSubType.Delete:
                            // A failed delete has already rolled back, so only this quote is
                            // skipped and the loop goes on.
                            if (!await QuoteDeleteAsync(id))
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }
                    // Progress reads as the current position over the total, e.g. "3/10".
                    await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{idList.Count}");
                }
                catch (Exception ex)
                {
                    // An exception is logged and the loop moves on to the next id, but it is not
                    // added to FailedObjectCount.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            // Example: 10 ids with 2 failed gives "LT:BatchJob Delete 10 - LT:Failed 2"; with no
            // failures the suffix is left off.
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }
        #endregion report
    }
}
