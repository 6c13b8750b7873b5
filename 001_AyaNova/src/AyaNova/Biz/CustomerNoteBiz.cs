/*
 * Handles create, read, update and delete for customer notes, and keeps the event log, search
 * keywords, tag repository and attachments in step with the stored rows. Each mutating method
 * writes the row first and then runs the follow-up processors, so those only run after a
 * successful save. Errors build up on the shared BizObject error list, and a null or false return
 * tells the caller to read that list. Reports and exports stream the selected rows in batches and
 * fill in customer and user display names through the vc cache. Batch jobs run tag edits or
 * deletes over a list of ids, reusing PutAsync and DeleteAsync for each id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace AyaNova.Biz
{
    internal class CustomerNoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, INotifiableObject
    {

        /// <summary>
        /// Holds looked-up display names during one GetReportData run; GetReportData clears it when
        /// it finishes.
        /// </summary>
        private AyaNova.Util.VizCache vc = new AyaNova.Util.VizCache();

        /// <summary>
        /// Stores the context, caller identity, translation and roles on the base BizObject fields
        /// that every method here reads.
        /// </summary>
        internal CustomerNoteBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.CustomerNote;
        }

        /// <summary>
        /// With a request, identity comes from the HttpContext items; without one, it falls back to
        /// user id 1, the default translation and BizAdmin roles.
        /// </summary>
        internal static CustomerNoteBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext is not null)
                return new CustomerNoteBiz(ct, UserIdFromContext.Id(httpContext.Items),
                                                UserTranslationIdFromContext.Id(httpContext.Items),
                                                UserRolesFromContext.Roles(httpContext.Items));
            else
                return new CustomerNoteBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.CustomerNote.AnyAsync(z => z.Id == id);
        }
        /// <summary>
        /// Returns null without saving if errors are already recorded on this instance.
        /// </summary>
        internal async Task<CustomerNote> CreateAsync(CustomerNote newObject)
        {
            //NOTE: this is an automatic creation so no validation

            if (HasErrors)
                return null;
            // Tags are normalized before saving so that the stored row and the tag repository
            // update below use the same values.
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags); //TAGS
            await ct.CustomerNote.AddAsync(newObject);
            await ct.SaveChangesAsync();
            // Runs after SaveChangesAsync because newObject.Id is only filled in by the database
            // on save.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null); //TAGS
            return newObject;
        }

        /// <summary>
        /// AsNoTracking means the returned entity is detached, so PutAsync can pass it to
        /// ct.Replace alongside the incoming object. Returns null when the id is missing, and only
        /// logs a Retrieved event when a row was found.
        /// </summary>
        internal async Task<CustomerNote> GetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.CustomerNote.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }
        /// <summary>
        /// Returns the saved object, or null with NOT_FOUND or CONCURRENCY_CONFLICT recorded. The
        /// caller must send back the Concurrency value it last read; any mismatch with the stored
        /// token is rejected before anything is written.
        /// </summary>
        internal async Task<CustomerNote> PutAsync(CustomerNote putObject)
        {
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            //check passed concurrency token against token from database
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            //TAGS
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            //NOTE: this is an automatic creation so no validation, everything should be set correctly already
            if (HasErrors)
                return null;

            //Everything ok, proceed
            ct.Replace(dbObject, putObject);
            // A second check at save time catches a change made between the read above and this
            // write.
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Someone else beat us to it
                var exists = await ExistsAsync(putObject.Id);
                // Re-checks existence so that a row deleted in the meantime reports NOT_FOUND
                // instead of a conflict.
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            //handle event log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            // Passes both the new and the old tags so the repository can account for tags that
            // were added and tags that were removed.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags); //TAGS
            return putObject;
        }//eo update
        /// <summary>
        /// Opens its own transaction only when no parent transaction is given, and commits only in
        /// that case. Returning false before the commit disposes the transaction uncommitted, which
        /// rolls it back.
        /// </summary>
        internal async Task<bool> DeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            await using IDbContextTransaction transaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;

            var dbObject = await GetAsync(id, false); //Not using logging because later log delete
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }

            //VALIDATION
            //check for use in parent biz
            if (HasErrors) return false;


            if (HasErrors)
                return false;


            // The row is removed first; the event log, search keywords, tags and attachments are
            // then cleaned up inside the same transaction before the commit.
            ct.CustomerNote.Remove(dbObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, "CustomerNote", ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags); //TAGS
            await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
            if (parentTransaction == null)
                await transaction.CommitAsync();

            return true;
        }
        //eo delete

        //////////////////////////////////////////////////////////////////
        // S E A R C H 
        private async Task SearchIndexAsync(CustomerNote obj, bool isNew)
        {
            // Keywords are indexed under the current user's translation id.
            var so = new Search.SearchIndexProcessObjectParameters(
                UserTranslationId,
                obj.Id,
                BizType
            );

            //OBJECT BASED KEYWORDS
            DigestSearchText(obj, so);

            // New objects add keywords; existing ones go through the update path, which replaces
            // the keywords for this id.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(so);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(so);
        }

        //////////////////////////////////////////////////////////////////
        #region ISearchableObject
        // V I E W   S E A R C H R E S U L T   ( used for minimal object representation to view in search results )

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // Uses GetAsync with logging on, so viewing a search result records a Retrieved event.
            // If the id is gone, obj is null and an empty summary is returned.
            var obj = await GetAsync(id);
            var so = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, so);
            return so;
        }

        // I N D E X   A B L E

        //Marshalls all the text in the object that needs to be searchable
        public void DigestSearchText(CustomerNote obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            // A null object leaves searchParams unchanged.
            if (obj == null) return;
            searchParams
                .AddText(obj.Notes)
                .AddText(obj.Tags);
            return;
        }

        #endregion ISearchableObject



        //////////////////////////////////////////////////////////////////
        #region IReportableObject

        //R E P O R T A B L E 

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Works through the ids in chunks of 100: for example, 250 ids give batches of 100,
            // 100 and 50. batch keeps reading the array that Take was called on, even after idList
            // is reassigned.
            long[] idList = dataListSelectedRequest.SelectedRowIds;
            JArray ReportData = new JArray();
            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var query = await ct.CustomerNote.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                // The join walks batch in order, so rows come out in the order the ids were
                // selected rather than the order the database returned them. Ids with no matching
                // row are dropped.
                var orderedData = from id in batch
                                  join z in query on id equals z.Id
                                  select z;

                query = null;
                foreach (var row in orderedData)
                {
                    // Checked on every row; a cancelled render returns null instead of partial
                    // data.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;

                    //VIZ STRINGS
                    await PopulateVizFields(row);

                    var extractedRowData = JObject.FromObject(row);
                    ReportData.Add(extractedRowData);
                }
                orderedData = null;
            }
            vc.Clear();
            return ReportData;
        }

        /// <summary>
        /// For both the customer and the user, vc is checked before querying, so rows that share a
        /// customer or user can reuse the name already found. A missing row yields a null name.
        /// </summary>
        private async Task PopulateVizFields(CustomerNote o)
        {

            if (!vc.Has("customer", o.CustomerId))
                vc.Add(
                  await ct.Customer.AsNoTracking().Where(x => x.Id == o.CustomerId).Select(x => x.Name).FirstOrDefaultAsync()
                  , "customer", o.CustomerId);

            o.CustomerViz = vc.Get("customer", o.CustomerId);

            if (!vc.Has("user", o.UserId))
                vc.Add(
                  await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync()
                  , "user", o.UserId);

            o.UserViz = vc.Get("user", o.UserId);

        }

        #endregion IReportableObject

        #region IExportableObject
        //E X P O R T A B L E

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            //It's just a report
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        #endregion

        #region INotifiableObject
        /// <summary>
        /// Skipped entirely while seeding or migrating.
        /// </summary>
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            var Logger = AyaNova.Util.ApplicationLogging.CreateLogger<CustomerNoteBiz>();
            Logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            bool isProposedNew = (currentObj == null);


            // The customer's name is copied into Name, so the standard notification processing
            // labels the note by its customer.
            var oProposed = (CustomerNote)proposedObj;

            //Get any other required references here:
            //viz field - customer
            oProposed.CustomerViz = await ct.Customer.AsNoTracking().Where(x => x.Id == oProposed.CustomerId).Select(x => x.Name).FirstOrDefaultAsync();
            //set viz name field
            proposedObj.Name = oProposed.CustomerViz;

            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
        #endregion INotifiableObject


        #region IJob
        /// <summary>
        /// Only batch core-object operations are supported; any other job type throws.
        /// </summary>
        public async Task HandleJobAsync(OpsJob job)
        {
            //JobType should have been already set before being called 
            switch (job.JobType)
            {

                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("CustomerBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        #region batchjob
        /// <summary>
        /// Each id is processed on its own: an exception is logged and the loop moves on to the
        /// next id. Such exceptions are not added to FailedObjectCount, which counts only failed
        /// deletes and failed saves.
        /// </summary>
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);

            //job log
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");

            // Uses the ids in JobInfo "idList" when present; otherwise every customer note id.
            List<long> idList = new List<long>();
            long FailedObjectCount = 0;

            //Load choices from JobInfo
            JObject jobData = JObject.Parse(job.JobInfo);

            //Load the id's we want to work on
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else//load all job id's
                idList = await ct.CustomerNote.AsNoTracking().Select(z => z.Id).ToListAsync();


            //Define some stuff to use next
            bool SaveIt = false;

            //Don't check every iteration for progress report and cancellation, just periodically
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5); //every 5 seconds might be a reasonable exchange
            // Starts more than a day in the past, so the first loop iteration always reports
            // progress and checks for cancellation.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));//force first check


            long TotalRecords = idList.LongCount();
            // Starts at -1 so the first increment gives 0; progress therefore shows how many
            // records were done before the current one.
            long CurrentRecord = -1;

            //Process list
            foreach (var id in idList)
            {
                try
                {
                    CurrentRecord++;

                    //JOB PROGRESS AND CHECK FOR CANCELLATION
                    if (AyaNova.Util.DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        var js = await JobsBiz.GetJobStatusAsync(job.GId);
                        if (js == JobStatus.CancelRequested)
                        {
                            //JOB WAS CANCELLED
                            break;
                        }
                        // Reset only after a check, so checks happen at most about once every 5
                        // seconds.
                        LastProgressCheck = DateTime.UtcNow;
                    }


                    //the job to do
                    SaveIt = false;
                    // Clears errors left by the previous id, since PutAsync and DeleteAsync return
                    // early whenever HasErrors is set.
                    ClearErrors();
                    CustomerNote oCustomerNote = null;

                    //NOTE: no attachments to purge since it's not one on it's own and is added to the parent Customer where the attachments purge happens
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            oCustomerNote = await GetAsync(id, false);
                            // Returns whether the tags changed, and only then is the note saved.
                            // The concurrency token comes from the fresh GetAsync, so PutAsync's
                            // token check passes unless the row changes in between.
                            SaveIt = TagBiz.ProcessBatchTagOperation(oCustomerNote.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;

                        case JobSubType.Delete:
                            {
                                // Called without a parent transaction, so each delete commits on
                                // its own.
                                bool ok = await DeleteAsync(id);
                                if (!ok)
                                {
                                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()}" + $" id {id}");
                                    FailedObjectCount++;
                                }
                            }
                            break;

                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }//switch subtype
                    if (SaveIt)
                    {
                        oCustomerNote = await PutAsync(oCustomerNote);
                        if (oCustomerNote == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()}" + $" id {id}");
                            FailedObjectCount++;
                        }
                    }//if saveit

                    //Let everyone else have a turn
                    await Task.Delay(200);

                    //release the object
                    oCustomerNote = null;
                }
                catch (Exception ex)
                {
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }

            }//foreach id

            //Finish and clear progress
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");

            // Reports idList.Count as the total, even when the job was cancelled part way.
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? $" - LT:Failed {FailedObjectCount}" : "")}");

            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
            return;
        }//eo ProcessBatchJobAsync
        #endregion batch job

        #endregion run job

    }//eoc
}//eo namespace
