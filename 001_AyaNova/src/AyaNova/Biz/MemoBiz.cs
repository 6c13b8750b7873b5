/*
 * Manages memo records: create, read, update and delete, report and export rows, and batch tag and
 * delete jobs. Create and update both validate, normalize tags and compact custom fields, then
 * save. After a save they log the event, update search keywords and the tag repository, and raise
 * a notification, in that order. Delete runs in one transaction that first removes the memo's
 * reviews through ReviewBiz, then the memo with its event log, keywords, tags and attachments, and
 * commits before notifying. The batch job drives PutAsync and DeleteAsync once per id, clearing
 * the instance's error list between records so one failure does not block the rest.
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
    internal class MemoBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, INotifiableObject
    {
        /// <summary>
        /// Kept for the report run and cleared at the end of each completed GetReportData call.
        /// </summary>
        VizCache vc = new VizCache();

        internal MemoBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Memo;
        }

        internal static MemoBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new MemoBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            //no http context (seeder, jobs): user 1, BizAdmin, server default translation
            return new MemoBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Memo.AnyAsync(z => z.Id == id);
        }

        internal async Task<Memo> CreateAsync(Memo newObject)
        {
            //a memo is from whoever sends it unless given, and is sent now
            if (newObject.FromId == 0)
                newObject.FromId = UserId;
            // A Sent still at default(DateTime), meaning MinValue, is treated as not given and
            // stamped with the current UTC time.
            if (newObject.Sent == default)
                newObject.Sent = DateTime.UtcNow;
            // Passing null as the current object marks this as a new memo for validation. Defaults
            // are filled in first, so the FromId check sees the sender.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);
            await ct.Memo.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            // isNew true adds fresh keywords. A null old-tag list tells the tag repository that
            // every tag is newly used.
            await SearchIndexAsync(newObject, true);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<Memo> GetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.Memo.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<Memo> PutAsync(Memo putObject)
        {
            // Read without logging a Retrieved event. A Concurrency token that differs from the
            // stored one means the client edited a stale copy.
            var dbObject = await GetAsync(putObject.Id, false);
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
            // Here tags and custom fields are normalized before validation, so the validators see
            // the stored form.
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
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            // Both the new and the old tag lists are passed so the repository can account for tags
            // added and removed by this edit.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
            // The notification receives both the saved object and the previous one, so it can
            // compare them.
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> DeleteAsync(long id)
        {
            // Everything up to CommitAsync shares this transaction. Any early return leaves it
            // uncommitted, and EF Core rolls it back when the using block disposes it.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;
                //reviews of this object go with it
                var reviewIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.Memo && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (reviewIdList.Count > 0)
                {
                    // The ReviewBiz instance acts as the same user with the same roles and
                    // translation as this instance.
                    var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var reviewId in reviewIdList)
                    {
                        // Handing over the transaction makes each review delete part of this one.
                        // The first failure copies ReviewBiz's errors into this object as
                        // CHILD_OBJECT_ERROR, and the memo is not removed.
                        if (!await reviewBiz.DeleteAsync(reviewId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{reviewId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                ct.Memo.Remove(dbObject);
                await ct.SaveChangesAsync();
                // Clean-up of the event log, search keywords, tag repository and attachments runs
                // before the commit, inside the same transaction on this context.
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                await transaction.CommitAsync();
                // Notified only after the commit, so no notification goes out for a delete that
                // rolled back.
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
                return true;
            }
        }

        private async Task SearchIndexAsync(Memo obj, bool isNew)
        {
            // Keywords are indexed under the acting user's translation. isNew chooses between
            // adding keywords and replacing a memo's existing ones.
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, p);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // Read without logging a Retrieved event. A missing memo gives empty parameters,
            // because DigestSearchText returns on null.
            var obj = await GetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, p);
            return p;
        }

        public void DigestSearchText(Memo obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            // Notes, name, wiki text, tags and custom field values all feed the same search text.
            searchParams.AddText(obj.Notes)
            .AddText(obj.Name)
            .AddText(obj.Wiki)
            .AddText(obj.Tags)
            .AddCustomFields(obj.CustomFields);
        }

        private async Task ValidateAsync(Memo proposedObj, Memo currentObj)
        {
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

            // A zero id or an id with no matching user both produce VALIDATION_REQUIRED, so a
            // recipient that does not exist is reported the same way as an empty one.
            if (proposedObj.ToId == 0 || !await ct.User.AnyAsync(z => z.Id == proposedObj.ToId))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "ToId");
            if (proposedObj.FromId == 0 || !await ct.User.AnyAsync(z => z.Id == proposedObj.FromId))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "FromId");
            // The custom form is looked up by the type's name. Required-field and custom-field
            // rules only apply when such a form has been set up.
            var customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Memo.ToString());
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }
        }

        private async Task ValidateCanDeleteAsync(Memo inObj)
        {
        }

        private async Task AddInUseErrorIfAsync(bool inUse, string translationKey)
        {
            // The translated text of the key goes into a VALIDATION_REFERENTIAL_INTEGRITY error on
            // "generalerror", and only when inUse is true.
            if (inUse)
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", await Translate(translationKey));
        }

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            // Ids are processed 100 at a time with one query each, so 250 selected ids run as
            // batches of 100, 100 and 50.
            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var batchResult = await ct.Memo.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                //keep the order of the selection
                var orderedBatchResult = from id in batch join z in batchResult on id equals z.Id select z;
                foreach (var o in orderedBatchResult)
                {
                    // When the render is no longer to continue, the whole result is abandoned and
                    // null is returned.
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
            vc.Clear();
            return ReportData;
        }

        private async Task PopulateVizFields(Memo o)
        {
            await Task.CompletedTask;
        }

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Export rows are exactly the report rows, including custom fields embedded as
            // objects.
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            // Only BatchCoreObjectOperation jobs are handled here; every other job type throws.
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("MemoBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList;
            long FailedObjectCount = 0;
            // The job info is JSON. Its optional "idList" names the memos to process; without it,
            // every memo in the table is processed.
            var jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.Memo.AsNoTracking().Select(z => z.Id).ToListAsync();

            bool SaveIt = false;
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting more than a day in the past makes the first record trigger a progress
            // report and cancel check at once. After that, checks happen at most every 5 seconds.
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            // Starting at -1 means the first record is counted as 0, so progress shows how many
            // records came before the current one. With 3 ids the first report is "0/3" and the
            // final one is "3/3".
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
                    SaveIt = false;
                    // ClearErrors runs for every record. Without it, errors left over from an
                    // earlier record would make HasErrors true in PutAsync or DeleteAsync, and
                    // every later record would fail.
                    ClearErrors();
                    Memo obj = null;
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            obj = await GetAsync(id, false);
                            // The tag operation works on obj.Tags, and its result decides whether
                            // the memo is saved. The "toTag" value is passed only when the job
                            // info has one. An id with no memo leaves obj null, and the resulting
                            // exception is logged by the catch below.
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
                    // The 200 ms pause after each record means 1000 records take at least 200
                    // seconds.
                    await Task.Delay(200);
                }
                catch (Exception ex)
                {
                    // An exception only logs the id and its messages; the loop then moves on to
                    // the next id.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount : "")}");
            // CompletedWithErrors is set when at least one PutAsync or DeleteAsync returned a
            // failure.
            await JobsBiz.UpdateJobStatusAsync(job.GId, FailedObjectCount == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);
        }

        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = ApplicationLogging.CreateLogger<MemoBiz>();
            // No notifications are processed while the server is seeding or migrating data.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
    }//eoc
}//eons
