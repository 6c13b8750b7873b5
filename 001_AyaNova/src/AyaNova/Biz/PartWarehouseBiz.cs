/*
 * Manages part warehouse records for API requests, batch jobs and imports. Each create, update or
 * delete runs validation first, then the database save, then the event log, search index, tag
 * repository and notification steps. Errors build up on the BizObject base instead of being
 * thrown, so write paths check HasErrors and return null or false. Loops over many records clear
 * those errors so one record's failure does not block the next. Reports, exports, imports and
 * batch jobs all go through the same single-record methods, so their rules also hold for every
 * bulk path.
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
    internal class PartWarehouseBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {
        /// <summary>
        /// Display-name cache used while building report rows and cleared once a report finishes;
        /// PopulateVizFields adds nothing to it for warehouses.
        /// </summary>
        VizCache vc = new VizCache();

        /// <summary>
        /// BizType set here tags every event log entry, search keyword, tag cleanup and attachment
        /// cleanup this instance performs.
        /// </summary>
        internal PartWarehouseBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.PartWarehouse;
        }

        internal static PartWarehouseBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            // With a request, user id, translation and roles are read from values held in
            // HttpContext.Items.
            if (httpContext != null)
                return new PartWarehouseBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            //no http context (seeder, jobs): user 1, BizAdmin, server default translation
            return new PartWarehouseBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.PartWarehouse.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Validation sees the incoming object before tags are normalized and custom fields
        /// compacted; the save must happen before the follow-up steps so newObject.Id holds the
        /// database-assigned key they record.
        /// </summary>
        internal async Task<PartWarehouse> CreateAsync(PartWarehouse newObject)
        {
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);
            await ct.PartWarehouse.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            // Passing null as the old tag list makes every tag on the new object count as newly
            // used.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<PartWarehouse> GetAsync(long id, bool logTheGetEvent = true)
        {
            // AsNoTracking returns a copy detached from ct; SingleOrDefault yields null when no
            // row matches, and only a found row with the flag set writes a Retrieved event.
            var ret = await ct.PartWarehouse.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<PartWarehouse> PutAsync(PartWarehouse putObject)
        {
            // Reads with logging off so an update does not also record a Retrieved event.
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // The client must send back the Concurrency value it read; for example it read 5 but
            // another save moved the row to 6, so this fails before any write.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            // Normalizing before validation means the rules check exactly what will be saved.
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure at save time means the row changed or vanished after the
                // read above; ExistsAsync tells the two apart for the caller.
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            // Giving both the new and old tag lists lets the repository account for tags added and
            // tags dropped.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> DeleteAsync(long id)
        {
            // Every early return leaves the transaction uncommitted, and disposing it at the end
            // of the using block rolls it back, so a review deleted before a later failure is
            // restored.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }
                // All in-use checks run and add their errors, so one failed delete reports every
                // blocker at once.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;
                //reviews of this object go with it
                var reviewIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.PartWarehouse && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (reviewIdList.Count > 0)
                {
                    var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var reviewId in reviewIdList)
                    {
                        // The shared transaction keeps review deletions in the same unit as the
                        // warehouse removal.
                        if (!await reviewBiz.DeleteAsync(reviewId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{reviewId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                // Reviews are removed first; the event log, search keywords, tag usage and
                // attachments are then cleaned up inside the transaction before commit.
                ct.PartWarehouse.Remove(dbObject);
                await ct.SaveChangesAsync();
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                await transaction.CommitAsync();
                // Raised only after commit, so a rolled-back delete sends no notification.
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
                return true;
            }
        }

        private async Task SearchIndexAsync(PartWarehouse obj, bool isNew)
        {
            // Keywords are built from the current user's translation; new objects and updates go
            // to different search processors.
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, p);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        /// <summary>
        /// specificType is not used; the parameters are built without translation or id, and a
        /// missing warehouse yields an empty summary because DigestSearchText returns early on
        /// null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, p);
            return p;
        }

        public void DigestSearchText(PartWarehouse obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            // Notes, name, wiki, tags and custom field values are the only text made searchable.
            searchParams.AddText(obj.Notes)
            .AddText(obj.Name)
            .AddText(obj.Wiki)
            .AddText(obj.Tags)
            .AddCustomFields(obj.CustomFields);
        }

        private async Task ValidateAsync(PartWarehouse proposedObj, PartWarehouse currentObj)
        {
            // A blank or whitespace-only name fails here, and that error also skips the uniqueness
            // query below.
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

            //UNIQUE name
            if (!PropertyHasErrors("Name") && await ct.PartWarehouse.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");
            // The key is the enum name, "PartWarehouse"; required-field and custom-field rules
            // apply only when a custom form is stored under that key.
            var customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PartWarehouse.ToString());
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }
        }

        /// <summary>
        /// Each reference check runs separately, so a warehouse still holding inventory and used on
        /// a purchase order gets two errors.
        /// </summary>
        private async Task ValidateCanDeleteAsync(PartWarehouse inObj)
        {
            //warehouse 1 is the built in default warehouse stock goes to when none is chosen
            if (inObj.Id == 1)
                AddError(ApiErrorCode.INVALID_OPERATION, "generalerror", await Translate("PartWarehouse"));
            await AddInUseErrorIfAsync(await ct.PartInventory.AnyAsync(z => z.PartWarehouseId == inObj.Id), "PartInventory");
            await AddInUseErrorIfAsync(await ct.PurchaseOrderItem.AnyAsync(z => z.PartWarehouseId == inObj.Id), "PurchaseOrder");
            await AddInUseErrorIfAsync(await ct.WorkOrderItemPart.AnyAsync(z => z.PartWarehouseId == inObj.Id), "WorkOrderItemPart");
            await AddInUseErrorIfAsync(await ct.WorkOrderItemPartRequest.AnyAsync(z => z.PartWarehouseId == inObj.Id), "WorkOrderItemPartRequest");
            await AddInUseErrorIfAsync(await ct.QuoteItemPart.AnyAsync(z => z.PartWarehouseId == inObj.Id), "QuoteItemPart");
            await AddInUseErrorIfAsync(await ct.PMItemPart.AnyAsync(z => z.PartWarehouseId == inObj.Id), "PMItemPart");
        }

        /// <summary>
        /// The translation key names the kind of record that still refers to the warehouse, and
        /// that translated text goes into the error.
        /// </summary>
        private async Task AddInUseErrorIfAsync(bool inUse, string translationKey)
        {
            if (inUse)
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", await Translate(translationKey));
        }

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Selected ids are loaded 100 at a time; for example 250 ids give batches of 100, 100
            // and 50.
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            while (idList.Any())
            {
                var batch = idList.Take(100);
                // idList is replaced with a new array of the remaining ids, while batch keeps
                // enumerating the array it was taken from.
                idList = idList.Skip(100).ToArray();
                // One query per batch; ids with no matching row are simply missing from the
                // result.
                var batchResult = await ct.PartWarehouse.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                //keep the order of the selection
                var orderedBatchResult = from id in batch join z in batchResult on id equals z.Id select z;
                foreach (var o in orderedBatchResult)
                {
                    // Checked per row, so a cancelled render stops mid-batch and returns null
                    // rather than a partial array.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;
                    await PopulateVizFields(o);
                    var reportRow = JObject.FromObject(o);
                    //custom fields are stored as a json string, embed them as an object
                    if (!JsonUtil.JTokenIsNullOrEmpty(reportRow["CustomFields"]))
                        reportRow["CustomFields"] = JObject.Parse((string)reportRow["CustomFields"]);
                    ReportData.Add(reportRow);
                }
            }
            // Clearing the cache keeps names from one report out of the next run on this instance.
            vc.Clear();
            return ReportData;
        }

        private async Task PopulateVizFields(PartWarehouse o)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Export produces exactly the same rows as the report.
        /// </summary>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        public async Task<List<string>> ImportData(AyImportData importData)
        {
            var ImportResult = new List<string>();
            // Every record in one import run gets the same dated tag, so the run's records can be
            // found together.
            var ImportTag = "imported-" + FileUtil.GetSafeDateFileName();
            var jsetSettings = new JsonSerializerSettings();
            // Concurrency, Id and CustomFields are the names handed to the resolver; custom fields
            // are then copied separately below.
            jsetSettings.ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" });
            var jsset = JsonSerializer.CreateDefault(jsetSettings);
            foreach (JObject rec in importData.Data)
            {
                var incomingData = rec.ToObject<PartWarehouse>(jsset);
                // Custom fields arrive as a JSON object but are stored as text, so the token is
                // copied as its JSON string.
                if (rec["CustomFields"] != null)
                    incomingData.CustomFields = rec["CustomFields"].ToString();
                incomingData.Tags.Add(ImportTag);
                var dbObject = await CreateAsync(incomingData);
                if (dbObject == null)
                {
                    ImportResult.Add("* " + incomingData.Name + " - " + GetErrorsAsString());
                    // Errors accumulate on this instance, so without clearing them every later
                    // record would fail its HasErrors check too.
                    ClearErrors();
                }
                else
                    ImportResult.Add(incomingData.Name + " - ok");
            }
            return ImportResult;
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            // Only the batch core-object operation is handled; any other job type throws.
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("PartWarehouseBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList;
            long FailedObjectCount = 0;
            var jobData = JObject.Parse(job.JobInfo);
            // A job with no idList applies to every warehouse.
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.PartWarehouse.AsNoTracking().Select(z => z.Id).ToListAsync();

            bool SaveIt = false;
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting more than a day in the past makes the first record report progress and
            // check for cancellation right away.
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            // Starts at -1 so the increment at the top of the loop makes it the zero-based index
            // of the current id.
            long CurrentRecord = -1;
            foreach (var id in idList)
            {
                try
                {
                    CurrentRecord++;
                    // Progress updates and cancel checks happen at most once every 5 seconds, not
                    // per record.
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                            break;
                        LastProgressCheck = DateTime.UtcNow;
                    }
                    SaveIt = false;
                    // Cleared per record so one failure does not mark the following records as
                    // failed.
                    ClearErrors();
                    PartWarehouse obj = null;
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // If the id no longer exists, obj is null and reading its tags throws,
                            // which the catch below logs.
                            obj = await GetAsync(id, false);
                            // The tag operation changes obj.Tags in place, and its result decides
                            // whether the object is saved.
                            SaveIt = TagBiz.ProcessBatchTagOperation(obj.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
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
                        obj = await PutAsync(obj);
                        if (obj == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }
                    // A 200 ms pause per record; for example 1000 records take at least 200
                    // seconds.
                    await Task.Delay(200);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged here but not added to FailedObjectCount.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            // After a full run over 3 ids, CurrentRecord is 2, so the pre-increment reports 3/3.
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount : "")}");
            // Any counted failure marks the job CompletedWithErrors instead of Completed.
            await JobsBiz.UpdateJobStatusAsync(job.GId, FailedObjectCount == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);
        }

        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = ApplicationLogging.CreateLogger<PartWarehouseBiz>();
            // Seeding and migration write records in bulk, so notification processing is skipped
            // while either flag is set.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");
            // Only the event and proposed object are forwarded; currentObj is not passed on.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
    }//eoc
}//eons
