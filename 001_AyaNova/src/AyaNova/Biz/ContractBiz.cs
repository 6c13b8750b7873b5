/*
 * Business logic for contracts: creating, reading, replacing and deleting them along with their
 * service-rate, travel-rate and override collections, plus search indexing, report and export
 * rows, batch jobs and notifications. Create and replace follow the same order: errors collect in
 * the inherited error list, tags and custom fields are normalized, the record is saved, and then
 * the event log, search keywords, tag repository and notifications are updated. Display ("Viz")
 * fields are filled on demand from a translated enum list and a name cache that the instance
 * holds, so one instance can serve a whole report run. Batch jobs call PutAsync or DeleteAsync for
 * each id, so the single-record rules apply to every record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal class ContractBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, INotifiableObject
    {
        /// <summary>
        /// Name cache keyed by a kind string and an id, filled by PopulateVizFields so a rate
        /// shared by many contracts is looked up once; GetReportData clears it at the end of a run.
        /// </summary>
        VizCache vc = new VizCache();
        /// <summary>
        /// Translated ContractOverrideType names, loaded by the first PopulateVizFields call and
        /// then kept for the life of the instance, in the translation of UserTranslationId.
        /// </summary>
        private List<NameIdItem> overrideTypeEnumList = null;

        //contract with all of its rate and override collections
        private IQueryable<Contract> ContractQuery()
        {
            // No tracking, so the returned graphs are detached; PutAsync passes such a stored copy
            // to ct.Replace together with the proposed object. A split query loads each of the
            // five collections in its own query rather than one wide join.
            return ct.Contract.AsNoTracking()
                .AsSplitQuery()
                .Include(z => z.ServiceRateItems)
                .Include(z => z.TravelRateItems)
                .Include(z => z.ContractPartOverrideItems)
                .Include(z => z.ContractTravelRateOverrideItems)
                .Include(z => z.ContractServiceRateOverrideItems);
        }

        /// <summary>
        /// Identity and roles come in as arguments; GetBiz reads them from the request when there
        /// is one.
        /// </summary>
        internal ContractBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Contract;
        }

        internal static ContractBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new ContractBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            //no http context (seeder, jobs): user 1, BizAdmin, server default translation
            return new ContractBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Contract.AnyAsync(z => z.Id == id);
        }

        internal async Task<Contract> CreateAsync(Contract newObject)
        {
            // Any error stops the create with null before anything is written; the caller reads
            // the reasons from the inherited error list.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            NormalizeOverrideTags(newObject);
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);
            // The record is saved first so that newObject.Id holds its database id before the
            // event log, search index and tag steps use it.
            await ct.Contract.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            // Null is passed as the previous tag list because a new record had no tags.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<Contract> GetAsync(long id, bool populateDisplayFields, bool logTheGetEvent = true)
        {
            // An unknown id gives null, and in that case no Retrieved event is logged and no
            // display fields are filled.
            var ret = await ContractQuery().SingleOrDefaultAsync(z => z.Id == id);
            if (populateDisplayFields && ret != null)
                await PopulateVizFields(ret);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<Contract> PutAsync(Contract putObject)
        {
            // The stored copy is loaded without display fields and without logging a Retrieved
            // event, because it is used only for comparison and replacement.
            var dbObject = await GetAsync(putObject.Id, false, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // Optimistic concurrency: the client must send back the Concurrency value it read. For
            // example, if it read 7 and another save has since changed the stored value to 8, the
            // put is rejected before validation runs.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            NormalizeOverrideTags(putObject);
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            // A DbUpdateConcurrencyException raised while saving is split into NOT_FOUND, when the
            // row has been deleted in the meantime, and CONCURRENCY_CONFLICT, when it still
            // exists.
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            // Both the new and the old tag lists are passed so the tag repository sees which tags
            // were added and which were removed.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> DeleteAsync(long id)
        {
            // If the method returns false before CommitAsync, the transaction is disposed without
            // a commit, which rolls back any reviews already deleted inside it.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }
                // Deletion is blocked if any customer, head office, unit, work order, quote or PM
                // refers to this contract.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;
                //reviews of this object go with it
                var reviewIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.Contract && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (reviewIdList.Count > 0)
                {
                    var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var reviewId in reviewIdList)
                    {
                        // Each review is deleted inside the same transaction, and the first
                        // failure stops the delete with that review's errors attached.
                        if (!await reviewBiz.DeleteAsync(reviewId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{reviewId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                ct.Contract.Remove(dbObject);
                await ct.SaveChangesAsync();
                // The event log, search keywords, tags and attachments are cleaned up before the
                // commit; the notification follows the commit, so it is raised only for a delete
                // that was committed.
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                await transaction.CommitAsync();
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
                return true;
            }
        }

        //override items are matched by tag against the priced object's tags, so they are stored normalized too
        private static void NormalizeOverrideTags(Contract c)
        {
            // Every override item in all three collections gets its own tag list normalized, in
            // the same way as the contract's tags.
            foreach (var i in c.ContractPartOverrideItems)
                i.Tags = TagBiz.NormalizeTags(i.Tags);
            foreach (var i in c.ContractServiceRateOverrideItems)
                i.Tags = TagBiz.NormalizeTags(i.Tags);
            foreach (var i in c.ContractTravelRateOverrideItems)
                i.Tags = TagBiz.NormalizeTags(i.Tags);
        }

        private async Task SearchIndexAsync(Contract obj, bool isNew)
        {
            // Keywords are indexed under the current user's translation id.
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, p);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        /// <summary>
        /// Builds the same text that indexing uses; for an unknown id the parameters come back
        /// empty, because DigestSearchText returns at once on null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, p);
            return p;
        }

        public void DigestSearchText(Contract obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            // Notes, name, wiki, tags, alert notes and custom-field values all become searchable
            // text.
            searchParams.AddText(obj.Notes)
            .AddText(obj.Name)
            .AddText(obj.Wiki)
            .AddText(obj.Tags)
            .AddText(obj.AlertNotes)
            .AddCustomFields(obj.CustomFields);
        }

        /// <summary>
        /// Errors are added without returning early, so the client gets every problem at once;
        /// callers check HasErrors afterwards.
        /// </summary>
        private async Task ValidateAsync(Contract proposedObj, Contract currentObj)
        {
            // Name is required. Only when it passes does the uniqueness check below run, and that
            // check excludes the record's own id so a put that keeps its name is accepted.
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

            //UNIQUE name
            if (!PropertyHasErrors("Name") && await ct.Contract.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");

            //override types must be one of the defined kinds (price discount or cost markup)
            if (!Enum.IsDefined(proposedObj.PartsOverrideType))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PartsOverrideType");
            // Enum.IsDefined accepts only declared members: with PriceDiscount = 1 and CostMarkup
            // = 2, a stored value of 0 or 3 is rejected.
            if (!Enum.IsDefined(proposedObj.ServiceRatesOverrideType))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "ServiceRatesOverrideType");
            if (!Enum.IsDefined(proposedObj.TravelRatesOverrideType))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "TravelRatesOverrideType");
            // A single OverrideType error covers all three item collections and is added once,
            // however many items are invalid.
            if (proposedObj.ContractPartOverrideItems.Any(z => !Enum.IsDefined(z.OverrideType))
                || proposedObj.ContractServiceRateOverrideItems.Any(z => !Enum.IsDefined(z.OverrideType))
                || proposedObj.ContractTravelRateOverrideItems.Any(z => !Enum.IsDefined(z.OverrideType)))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "OverrideType");
            // The custom form is found by the type name as its key; if there is none, no
            // required-field or custom-field rules apply.
            var customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Contract.ToString());
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }
        }

        private async Task ValidateCanDeleteAsync(Contract inObj)
        {
            // Each referring type runs its own query and adds its own error, so a contract used by
            // both customers and work orders reports both.
            await AddInUseErrorIfAsync(await ct.Customer.AnyAsync(z => z.ContractId == inObj.Id), "Customer");
            await AddInUseErrorIfAsync(await ct.HeadOffice.AnyAsync(z => z.ContractId == inObj.Id), "HeadOffice");
            await AddInUseErrorIfAsync(await ct.Unit.AnyAsync(z => z.ContractId == inObj.Id), "Unit");
            await AddInUseErrorIfAsync(await ct.WorkOrder.AnyAsync(z => z.ContractId == inObj.Id), "WorkOrder");
            await AddInUseErrorIfAsync(await ct.Quote.AnyAsync(z => z.ContractId == inObj.Id), "Quote");
            await AddInUseErrorIfAsync(await ct.PM.AnyAsync(z => z.ContractId == inObj.Id), "PM");
        }

        /// <summary>
        /// The error text is the translation of the referring type's key in the user's language.
        /// </summary>
        private async Task AddInUseErrorIfAsync(bool inUse, string translationKey)
        {
            if (inUse)
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", await Translate(translationKey));
        }

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Ids are fetched 100 at a time to keep each query's id list bounded; for example, 250
            // ids give batches of 100, 100 and 50.
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            while (idList.Any())
            {
                var batch = idList.Take(100);
                // ToArray materializes the remaining ids, so each loop takes from a plain array
                // instead of a growing chain of deferred Skip calls.
                idList = idList.Skip(100).ToArray();
                var batchResult = await ContractQuery().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                //keep the order of the selection
                var orderedBatchResult = from id in batch join z in batchResult on id equals z.Id select z;
                // The join walks the batch in selection order, so rows keep the user's order; ids
                // with no matching contract drop out.
                foreach (var o in orderedBatchResult)
                {
                    // Cancellation is checked before every row, and a null result tells the caller
                    // that the run was cancelled.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;
                    await PopulateVizFields(o);
                    // JObject.FromObject serializes the display fields that were just populated
                    // along with the stored fields.
                    var reportRow = JObject.FromObject(o);
                    //custom fields are stored as a json string, embed them as an object
                    if (!JsonUtil.JTokenIsNullOrEmpty(reportRow["CustomFields"]))
                        reportRow["CustomFields"] = JObject.Parse((string)reportRow["CustomFields"]);
                    ReportData.Add(reportRow);
                }
            }
            // The cache is cleared so a later run fetches rate names again.
            vc.Clear();
            return ReportData;
        }

        private async Task PopulateVizFields(Contract o)
        {
            // The translated list is fetched once per instance; later calls reuse it.
            if (overrideTypeEnumList == null)
                overrideTypeEnumList = await Api.Controllers.EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(ContractOverrideType).ToString()), UserTranslationId, CurrentUserRoles);
            // FirstOrDefault gives null when a stored value has no entry in the translated list.
            o.PartsOverrideTypeViz = overrideTypeEnumList.Where(x => x.Id == (long)o.PartsOverrideType).Select(x => x.Name).FirstOrDefault();
            o.ServiceRatesOverrideTypeViz = overrideTypeEnumList.Where(x => x.Id == (long)o.ServiceRatesOverrideType).Select(x => x.Name).FirstOrDefault();
            o.TravelRatesOverrideTypeViz = overrideTypeEnumList.Where(x => x.Id == (long)o.TravelRatesOverrideType).Select(x => x.Name).FirstOrDefault();
            foreach (var i in o.ContractPartOverrideItems)
                i.OverrideTypeViz = overrideTypeEnumList.Where(x => x.Id == (long)i.OverrideType).Select(x => x.Name).FirstOrDefault();
            foreach (var i in o.ContractServiceRateOverrideItems)
                i.OverrideTypeViz = overrideTypeEnumList.Where(x => x.Id == (long)i.OverrideType).Select(x => x.Name).FirstOrDefault();
            foreach (var i in o.ContractTravelRateOverrideItems)
                i.OverrideTypeViz = overrideTypeEnumList.Where(x => x.Id == (long)i.OverrideType).Select(x => x.Name).FirstOrDefault();
            foreach (var i in o.ServiceRateItems)
            {
                // A rate name is queried only when the cache does not have it yet, so repeated
                // rates across contracts and batches cost a single query.
                if (!vc.Has("servicerate", i.ServiceRateId))
                    vc.Add(await ct.ServiceRate.AsNoTracking().Where(x => x.Id == i.ServiceRateId).Select(x => x.Name).FirstOrDefaultAsync(), "servicerate", i.ServiceRateId);
                i.ServiceRateViz = vc.Get("servicerate", i.ServiceRateId);
            }
            foreach (var i in o.TravelRateItems)
            {
                if (!vc.Has("travelrate", i.TravelRateId))
                    vc.Add(await ct.TravelRate.AsNoTracking().Where(x => x.Id == i.TravelRateId).Select(x => x.Name).FirstOrDefaultAsync(), "travelrate", i.TravelRateId);
                i.TravelRateViz = vc.Get("travelrate", i.TravelRateId);
            }
        }

        /// <summary>
        /// Export produces exactly the same rows as the report, including display fields and parsed
        /// custom fields.
        /// </summary>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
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
                    throw new ArgumentOutOfRangeException("ContractBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList;
            long FailedObjectCount = 0;
            // JobInfo must be JSON. An idList limits the job to those records; without one, every
            // contract is processed.
            var jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.Contract.AsNoTracking().Select(z => z.Id).ToListAsync();

            bool SaveIt = false;
            // Progress and cancellation are checked at most every five seconds. The last check
            // starts 1 day, 1 hour, 1 minute, 1 second and 1 ms in the past, so the first record
            // triggers a check at once.
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            // The counter starts at -1 so the first increment gives 0, and the first progress
            // report reads "0/N". After N records the final pre-increment gives "N/N".
            long CurrentRecord = -1;
            foreach (var id in idList)
            {
                try
                {
                    CurrentRecord++;
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                            break;
                        LastProgressCheck = DateTime.UtcNow;
                    }
                    // Flags and errors are reset for each record so results from the previous id
                    // don't carry over.
                    SaveIt = false;
                    ClearErrors();
                    Contract obj = null;
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // Tag operations edit the loaded tag list in place, and SaveIt is set
                            // from the operation's result to decide whether the record is saved.
                            obj = await GetAsync(id, false, false);
                            SaveIt = TagBiz.ProcessBatchTagOperation(obj.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            // A failed delete is logged with its errors and counted, and the loop
                            // moves on to the next id.
                            if (!await DeleteAsync(id))
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }
                    if (SaveIt)
                    {
                        // Changed records go through PutAsync, so validation, tag repository
                        // updates and concurrency checks apply to each one.
                        obj = await PutAsync(obj);
                        if (obj == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }
                    // There is a 200 ms pause between records.
                    await Task.Delay(200);
                }
                catch (Exception ex)
                {
                    // An exception for one id is logged with all of its nested messages, and the
                    // loop continues with the next id.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount : "")}");
            // The job ends as CompletedWithErrors when any delete or save was counted as failed.
            await JobsBiz.UpdateJobStatusAsync(job.GId, FailedObjectCount == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);
        }

        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = ApplicationLogging.CreateLogger<ContractBiz>();
            // No notifications are raised while the server is seeding or migrating.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");
            // Standard object events are raised for the proposed object; currentObj is not passed
            // on here.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
    }//eoc
}//eons
