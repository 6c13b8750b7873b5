/*
 * Manages task group records and their ordered task items: create, read, update and delete, search
 * indexing, report and export rows, and a batch job that only deletes. Wherever a group is read,
 * its Items are loaded with it, sorted by Sequence, and their task text is indexed together with
 * the group's name and notes. Writes follow the same pattern as ServiceRateBiz: validate and stop
 * on HasErrors, save, log the event, then refresh search. There is no tag repository, import or
 * notification step, and deletion has no in-use check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    /// <summary>
    /// Task groups: a named, ordered list of tasks copied onto work order, quote and PM items.
    /// The table has no tags, wiki or custom fields, so none are handled here.
    /// </summary>
    internal class TaskGroupBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// BizType fixes the type used for events, search entries and attachment cleanup.
        /// </summary>
        internal TaskGroupBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.TaskGroup;
        }

        /// <summary>
        /// Without an HTTP context, the object runs as user 1 with BizAdmin roles and the server's
        /// default translation.
        /// </summary>
        internal static TaskGroupBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new TaskGroupBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            return new TaskGroupBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.TaskGroup.AnyAsync(z => z.Id == id);
        }

        internal async Task<TaskGroup> CreateAsync(TaskGroup newObject)
        {
            await ValidateAsync(newObject);
            if (HasErrors)
                return null;
            await ct.TaskGroup.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            return newObject;
        }

        internal async Task<TaskGroup> GetAsync(long id, bool logTheGetEvent = true)
        {
            // The filtered Include sorts items by Sequence, so editors, search text and report
            // rows all see tasks in order.
            var ret = await ct.TaskGroup.AsNoTracking().Include(z => z.Items.OrderBy(i => i.Sequence)).SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        /// <summary>
        /// The Concurrency token is compared on the group before anything is saved.
        /// </summary>
        internal async Task<TaskGroup> PutAsync(TaskGroup putObject)
        {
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
            await ValidateAsync(putObject);
            if (HasErrors)
                return null;
            //items left out of the put are removed, new ones added
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Re-checks existence to choose between NOT_FOUND and a concurrency conflict.
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            return putObject;
        }

        /// <summary>
        /// Removes the group with no referential check. An early return or exception leaves the
        /// transaction uncommitted, so it rolls back.
        /// </summary>
        internal async Task<bool> DeleteAsync(long id)
        {
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }
                //items cascade in the database
                ct.TaskGroup.Remove(dbObject);
                await ct.SaveChangesAsync();
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                // Commits only after log, search and attachment cleanup have succeeded.
                await transaction.CommitAsync();
                return true;
            }
        }

        private async Task SearchIndexAsync(TaskGroup obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, p);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, p);
            return p;
        }

        /// <summary>
        /// Each item's task text is indexed under the group, so a search for a task finds the group
        /// it belongs to.
        /// </summary>
        public void DigestSearchText(TaskGroup obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            searchParams.AddText(obj.Name).AddText(obj.Notes);
            foreach (var item in obj.Items)
                searchParams.AddText(item.Task);
        }

        /// <summary>
        /// Only one Task error is added however many items are blank; two blank items among five
        /// still give a single error.
        /// </summary>
        private async Task ValidateAsync(TaskGroup proposedObj)
        {
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");
            if (!PropertyHasErrors("Name") && await ct.TaskGroup.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");
            if (proposedObj.Items.Any(z => string.IsNullOrWhiteSpace(z.Task)))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Task");
        }

        /// <summary>
        /// Uses the same 100-id batching and order-preserving join as service rates. Rows include
        /// the sorted Items array and have no custom fields to unpack.
        /// </summary>
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var batchResult = await ct.TaskGroup.AsNoTracking().Include(z => z.Items.OrderBy(i => i.Sequence)).Where(z => batch.Contains(z.Id)).ToArrayAsync();
                foreach (var o in from id in batch join z in batchResult on id equals z.Id select z)
                {
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;
                    ReportData.Add(JObject.FromObject(o));
                }
            }
            return ReportData;
        }

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        /// <summary>
        /// Only batch operations are handled; any other job type throws.
        /// </summary>
        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("TaskGroupBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        //task groups have no tags, so delete is the only batch operation
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            // Deletes each listed id, or every task group when no idList is given, reporting
            // progress and honoring cancellation.
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList;
            long FailedObjectCount = 0;
            var jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.TaskGroup.AsNoTracking().Select(z => z.Id).ToListAsync();
            // This check sits outside the per-record try, so an unsupported subtype ends the job
            // with an exception after it was marked Running and before any record is touched.
            if (job.SubType != JobSubType.Delete)
                throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting more than a day back forces a progress report and cancellation check on the
            // first record; after that, checks are at least 5 seconds apart.
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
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
                    // Cleared for each record, since DeleteAsync stops on errors left from an
                    // earlier id.
                    ClearErrors();
                    if (!await DeleteAsync(id))
                    {
                        await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                        FailedObjectCount++;
                    }
                    // Pauses 200 ms between deletes, so 50 groups take at least 10 seconds.
                    await Task.Delay(200);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged with the id and don't stop the loop or add to
                    // FailedObjectCount.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount : "")}");
            // Any failed delete marks the whole job CompletedWithErrors.
            await JobsBiz.UpdateJobStatusAsync(job.GId, FailedObjectCount == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);
        }
    }//eoc
}//eons
