using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Util;
using AyaNova.Api.ControllerHelpers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace AyaNova.Biz
{
    internal partial class HeadOfficeBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {

        VizCache vc = new VizCache();

        internal HeadOfficeBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;

            BizType = AyaType.HeadOffice;
        }
        internal static HeadOfficeBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                return new HeadOfficeBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            }
            else
            {
                // With no HTTP context, for example in background jobs, work runs as user id 1
                // with BizAdmin roles and the server default translation.
                return new HeadOfficeBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
            }
        }


        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.HeadOffice.AnyAsync(z => z.Id == id);
        }

        internal async Task<HeadOffice> CreateAsync(HeadOffice newObject)
        {
            // Validation runs before tags are normalized and JSON compacted here, whereas PutAsync
            // normalizes first and then validates.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            //EXAMPLES OF COMMON PRE-SAVE TASKS:
            //Anything to precalculate here want to store for querying?
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            //COMPACT JSON for storage
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            //SAVE NEW OBJECT
            await ct.HeadOffice.AddAsync(newObject);
            // Saving first is what gives the new object its Id, which the event log, search index
            // and notifications all need.
            await ct.SaveChangesAsync();
            //LOG EVENT & PROCESS NOTIFICATIONS
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            //SEARCH INDEX
            await SearchIndexAsync(newObject, true);
            //PROCESS TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags);

            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }




        //GET FULL OBJECT
        internal async Task<HeadOffice> GetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.HeadOffice.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }


        internal async Task<HeadOffice> PutAsync(HeadOffice putObject)
        {
            //FETCH
            HeadOffice dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }


            //CONCURRENCY CHECK
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }


            //EXAMPLES OF COMMON PRE-SAVE TASKS:
            //Anything to precalculate here want to store for querying?
            //COMPACT JSON for storage
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            //VALIDATE THE PUT
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;


            //SAVE PUT
            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();

            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception here means either the row was deleted or it was changed
                // by someone else in the meantime; re-checking existence tells the two apart.
                var exists = await ExistsAsync(putObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;

        }

        internal async Task<bool> DeleteAsync(long id)
        {
            // Child users, reviews and the head office itself are removed in one transaction, so a
            // failing child delete leaves nothing committed. An early return disposes the
            // transaction without committing, which rolls it back.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {                    //FETCH, must have for delete event log
                HeadOffice dbObject = await GetAsync(id, false);

                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }

                // This check fails while any customer, or any user other than the head office's own
                // contacts (deleted with it below), still points at this head office.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;

            var UserIdList = await ct.User.AsNoTracking().Where(z => z.HeadOfficeId == id).Select(z => z.Id).ToListAsync();
            if (UserIdList.Count() > 0)
            {
                var childBiz = new UserBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                foreach (var ItemId in UserIdList)
                {
                    // The same transaction is passed to child deletes so they commit or roll back
                    // with this delete.
                    var ok = await childBiz.DeleteAsync(ItemId, transaction);
                    if (!ok)
                    {
                        AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"HeadOfficeContact [{ItemId}]: {childBiz.GetErrorsAsString()}");
                        return false;
                    }
                }
            }

            var systemGuideIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.HeadOffice && x.ObjectId == id).Select(x => x.Id).ToListAsync();
            if (systemGuideIdList.Count() > 0)
            {
                var childBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                foreach (var ItemId in systemGuideIdList)
                {
                    var ok = await childBiz.DeleteAsync(ItemId, transaction);
                    if (!ok)
                    {
                        AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {childBiz.GetErrorsAsString()}");
                        return false;
                    }
                }
            }

            //DELETE OBJECT
            ct.HeadOffice.Remove(dbObject);
            await ct.SaveChangesAsync();

                //EVENT LOGGING

                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

                //COMMIT TRANSACTION
                await transaction.CommitAsync();

                //NOTIFY
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

                return true;
            }
        }



        private async Task SearchIndexAsync(HeadOffice obj, bool isNew)
        {
            Search.SearchIndexProcessObjectParameters p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);

            DigestSearchText(obj, p);


            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }


        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            HeadOffice obj = await GetAsync(id, false);
            //Comma seperated specific property values
            var txt = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, txt);
            return txt;
        }


        /// <summary>
        /// Breaks apart an object into a text blob that can be consumed by the search indexer
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="txt"></param>
        public void DigestSearchText(HeadOffice obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            // GetSearchResultSummary passes null when the id does not exist; that yields an empty
            // summary rather than an exception.
            if (obj == null) return;

            //NOTE: Only add fields to search that it makes SENSE to I.E. would a user ever search for "true" or "false"? if not don't include it
            searchParams.AddText(obj.Notes)
            .AddText(obj.Name)
            .AddText(obj.Wiki)
            .AddText(obj.Tags)
            .AddText(obj.WebAddress)
            .AddText(obj.AccountNumber)
            .AddText(obj.Phone1)
            .AddText(obj.Phone2)
            .AddText(obj.Phone3)
            .AddText(obj.Phone4)
            .AddText(obj.Phone5)
            .AddText(obj.EmailAddress)
            .AddText(obj.PostAddress)
            .AddText(obj.PostCity)
            .AddText(obj.PostRegion)
            .AddText(obj.PostCountry)
            .AddText(obj.PostCode)
            .AddText(obj.Address)
            .AddText(obj.City)
            .AddText(obj.Region)
            .AddText(obj.Country)
            .AddText(obj.AddressPostal)
            .AddCustomFields(obj.CustomFields);

        }

        private async Task ValidateAsync(HeadOffice proposedObj, HeadOffice currentObj)
        {
            // Validation is skipped entirely while seeding, including the unique-name and
            // contract-expiry rules.
            if (ServerBootConfig.SEEDING)
                return;

            //MASTER RECORD?
            bool IsNew = currentObj == null;


            //REQUIRED and SIMILAR
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.Name));

            // The uniqueness query is skipped when the name is already missing, so an empty name
            // gets one error, not two. Excluding its own Id lets an update keep its own name.
            if (!PropertyHasErrors(nameof(proposedObj.Name)))
            {
                //UNIQUE? i.e. no other Name with the same name
                if (await ct.HeadOffice.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(proposedObj.Name));
            }

            //CONTRACT: if a contract is set there must be a contract expiry date
            if (proposedObj.ContractId != null)
            {
                // A contract without an expiry date is rejected because the contract-expiring
                // notification is built from that date.
                if (proposedObj.ContractExpires == null)
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.ContractExpires));

            }

            //REQUIRED BY AREA FORM
            var af = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.HeadOffice.ToString());
            // Required and custom field rules apply only when a custom form definition exists for
            // head offices.
            if (af != null)
            {
                //Required fields
                //verify the object has required fields from the area form filled in
                Biz.RequiredFieldsValidator.Validate(this, af, proposedObj);
                //CUSTOM FIELDS
                //Verify custom fields
                Biz.CustomFieldsValidator.Validate(this, af, proposedObj.CustomFields, null);
            }


        }  //EO async Task Validate




        /// <summary>
        /// Is the object in a condition to be deleted?
        /// </summary>
        /// <param name="inObj"></param>
        /// <returns></returns>
        private async Task ValidateCanDeleteAsync(HeadOffice inObj)
        {
            //REFERENTIAL INTEGRITY

            if (await ct.User.AnyAsync(m => m.HeadOfficeId == inObj.Id && m.UserType != UserType.HeadOffice))
            {
                var tmpName = await Translate("User");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{tmpName}");
            }

            if (await ct.Customer.AnyAsync(z => z.HeadOfficeId == inObj.Id))
            {
                var tmpName = await Translate("Customer");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{tmpName}");
            }

        }//eof can delete






        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            JArray ReportData = new JArray();
            // SelectedRowIds is consumed in slices of 100 so each database query carries a bounded
            // IN list; for 250 ids this gives three queries of 100, 100 and 50. An empty selection
            // skips the loop and returns an empty array.
            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var batchResult = await ct.HeadOffice.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();

                // The database returns rows in no particular order, so the batch ids are joined
                // back to the results to keep the caller's selection order. Ids with no matching
                // row drop out silently.
                var orderedBatchResult = from id in batch
                                         join z in batchResult on id equals z.Id
                                         select z;

                foreach (var o in orderedBatchResult)
                {
                    // Cancellation is checked per row, so a cancelled report stops mid-batch and
                    // returns null rather than a partial array.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;//report has been cancelled

                    await PopulateVizFields(o);

                    //VALUE OBJECT CONVERSION
                    JObject ReportRow = JObject.FromObject(o);

                    //CUSTOM FIELDS
                    //Object was serialized to JSON before storage so must read it as an unescaped json token
                    //to include in the JObject otherwise will be a quote encapsulated string in report output
                    if (!JsonUtil.JTokenIsNullOrEmpty(ReportRow["CustomFields"]))
                        ReportRow["CustomFields"] = JObject.Parse((string)ReportRow["CustomFields"]);

                    ReportData.Add(ReportRow);
                }
            }//while
            // The viz cache is cleared at the end so contract names looked up for this report are
            // not reused by a later call on the same instance. On the cancel path it is not
            // cleared.
            vc.Clear();
            return ReportData;
        }

        /// <summary>
        /// Populate viz for report or export
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private async Task PopulateVizFields(HeadOffice o)
        {
            if (o.ContractId != null)
            {
                // Contract names are cached by id so many head offices sharing one contract cost
                // one query. A missing contract caches a null name.
                if (!vc.Has("contract", o.ContractId))
                {
                    vc.Add(await ct.Contract.AsNoTracking().Where(x => x.Id == o.ContractId).Select(x => x.Name).FirstOrDefaultAsync(), "contract", o.ContractId);
                }
                o.ContractViz = vc.Get("contract", o.ContractId);
            }
        }



        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            return await GetReportData(dataListSelectedRequest, jobId);
        }



        /// <summary>
        /// JOB (for start up jobs invoked from jobs biz)
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        #region Import data

        public async Task<List<string>> ImportData(AyImportData importData)
        {
            List<string> ImportResult = new List<string>();
            string ImportTag = "imported-" + FileUtil.GetSafeDateFileName();
            //don't want the readonly or secret stuff
            var jsset = JsonSerializer.CreateDefault(new JsonSerializerSettings()
            {
                ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" })
            });
            foreach (JObject jObj in importData.Data)
            {
                var i = jObj.ToObject<HeadOffice>(jsset);
                if (jObj["CustomFields"] != null)
                    i.CustomFields = jObj["CustomFields"].ToString();
                i.Tags.Add(ImportTag);
                if (await CreateAsync(i) == null)
                {
                    ImportResult.Add("* " + i.Name + " - " + GetErrorsAsString());
                    ClearErrors();
                }
                else
                    ImportResult.Add(i.Name + " - ok");
            }
            return ImportResult;
        }
        #endregion import data

        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;

                default:

                    // Only batch operations are handled; any other job type is rejected so it is
                    // not silently ignored.
                    throw new ArgumentOutOfRangeException("HeadOfficeBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }


        //PROCESS BATCH OPERATIONS BY JOB
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            //this unpacks the JSON in job.JobInfo and performs the actual operation
            //This is usually done as a job because it is a batch operation so can be a long running operation
            //Given the nature operations are generic enough that they can be performed in a batch or on a single item
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            var idList = new List<long>();
            long FailedObjectCount = 0;
            var jobData = JObject.Parse(job.JobInfo);//we know it's valid because it's validated when created in BizServices
            if (jobData.ContainsKey("idList"))
            {
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            }
            else
            {
                idList = await ct.HeadOffice.AsNoTracking().Select(z => z.Id).ToListAsync();
            }

            //BATCH JOB PROCESSING
            bool SaveIt = false;
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starts the last check more than a day in the past so the first record always
            // triggers a progress update and cancel check.
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            var TotalRecords = idList.LongCount();
            // Starts at -1 because it is incremented before use, so the first record reports as 0
            // of the total.
            long CurrentRecord = -1;
            foreach (var id in idList)
            {
                //CHECK PROGRESS AND CANCEL
                try
                {
                    CurrentRecord++;
                    // Progress is written and cancellation polled at most every 5 seconds, not per
                    // record, to limit job-table traffic.
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        var status = await JobsBiz.GetJobStatusAsync(job.GId);
                        if (status == JobStatus.CancelRequested)
                            break;
                        else
                            LastProgressCheck = DateTime.UtcNow;
                    }
                    SaveIt = false;
                    // Errors accumulate on this biz instance, so they are cleared per record;
                    // otherwise one failure would make every later PutAsync or DeleteAsync see
                    // HasErrors and fail.
                    ClearErrors();
                    AyaNova.Models.HeadOffice obj = null;
                    switch (job.SubType)
                    {
                        //tag operations
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            //Fetch object to be modified
                            obj = await GetAsync(id, false);
                            // Returns true only when the tag list changed, so unchanged records
                            // are not saved. The tag list is edited in place on obj, which
                            // PutAsync then saves.
                            SaveIt = TagBiz.ProcessBatchTagOperation(obj.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;

                        case JobSubType.Delete:
                            var ok = await DeleteAsync(id);
                            if (!ok)
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;

                        case JobSubType.DirectSMTP:
                            obj = await GetAsync(id, false);
                            // Inactive head offices and those without an e-mail address are
                            // skipped without counting as failures.
                            if (obj != null && obj.Active && !string.IsNullOrWhiteSpace(obj.EmailAddress))
                            {//use IMailer directly here since NotifyEventHandlerBiz is for notifications not direct smtp from broadcast
                             //it needs ignore activity checks for instance
                                IMailer m = ServiceProviderProvider.Mailer;
                                try
                                {
                                    await m.SendEmailAsync(obj.EmailAddress, (string)jobData["subject"], (string)jobData["message"], ServerGlobalOpsSettingsCache.Notify);
                                    // A fixed half-second pause after each successful send
                                    // throttles the batch; 1,000 recipients take at least about 8
                                    // minutes.
                                    await Task.Delay(500); //slow down sending so as not to swamp the email server
                                }
                                catch (Exception ex)
                                {
                                    FailedObjectCount++;
                                    await NotifyEventHelper.AddOpsProblemEvent("SMTP direct message failed", ex);
                                }
                            }
                            break;

                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");

                    }//eof switch

                    //SAVE INDIVIDUAL
                    if (SaveIt)
                    {
                        obj = await PutAsync(obj);
                        if (obj == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }

                    // Every record waits 200 ms whether or not it changed, so 1,000 records take
                    // at least about 3.3 minutes.
                    await Task.Delay(200);//start or continue progress

                }//eof try around each item in batch
                catch (Exception ex)
                {
                    // An exception on one record is logged and the loop moves on, but it is not
                    // added to FailedObjectCount, so such a job can still end as Completed.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, Util.ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }//foreach id
                             //complete progress bar
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");

            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, FailedObjectCount == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);

        }


        //NOTIFICATION EVENTS BELOW

        /// <summary>
        /// Fetch object and handle notification if needed
        /// Make this object type specific, since it adds extra context info about the object that is being examined I.E. invoice serial for invoice etc.
        /// </summary>
        /// <param name="ayaEvent"></param>
        /// <param name="proposedObj"></param>
        /// <param name="currentObj"></param>
        /// <returns></returns>
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = Util.ApplicationLogging.CreateLogger<HeadOfficeBiz>();
            // No notifications are raised while seeding or migrating.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");
            var IsNew = currentObj == null;

            //HANDLE STANDARD ONES
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            HeadOffice proposed = (HeadOffice)proposedObj;
            //NOW PROCESS THIS OBJECT TYPE'S SPECIFIC NOTIFY TYPE EVENTS
            await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.HeadOffice, proposed.Id, NotifyEventType.ContractExpiring);


            switch (ayaEvent)
            {
                case AyaEvent.Created:
                case AyaEvent.Modified:
                    {

                        // HANDLE CONTRACT EXPIRING
                        if (proposed.ContractId != null)
                        {
                            if (proposed.ContractExpires != null)
                            {

                                var ContractExpirydate = (DateTime)proposed.ContractExpires;

                                List<NotifySubscription> subscriptions = await ct.NotifySubscription.Where(z => z.EventType == NotifyEventType.ContractExpiring).ToListAsync();
                                foreach (NotifySubscription sub in subscriptions)
                                {
                                    var userActiveAndCleared = await UserBiz.UserIsActive(sub.UserId);
                                    // A subscriber gets an event only when active and the head
                                    // office carries every tag the subscription requires.
                                    if (userActiveAndCleared && NotifyEventHelper.ObjectHasAllSubscriptionTags(proposed.Tags, sub.Tags))
                                    {
                                        // EventDate is the contract expiry date itself, so the
                                        // notice is keyed to when the contract runs out, not to
                                        // when it was saved.
                                        var nsObj = new NotifyEvent() { EventType = NotifyEventType.ContractExpiring, UserId = sub.UserId, AyaType = proposed.AyaType, ObjectId = proposed.Id, NotifySubscriptionId = sub.Id, Name = proposed.Name, EventDate = ContractExpirydate };
                                        await ct.NotifyEvent.AddAsync(nsObj);
                                        log.LogDebug("Adding NotifyEvent:  [" + nsObj.ToString() + "]");
                                        await ct.SaveChangesAsync();
                                    }
                                }
                            }
                        }

                    }
                    break;
            }//eof switch for more specific events than simple created, modified, deleted
             //no deleted event here
        }















    }//eoc
}//eons
