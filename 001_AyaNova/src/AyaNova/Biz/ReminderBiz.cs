using AyaNova.Util;
using AyaNova.Models;
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Linq;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    internal class ReminderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {
        private VizCache vc = new VizCache();

        //constructor
        internal ReminderBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Reminder;
        }


        //IMPORTANT security feature, if constructing biz object internally from an API call use this as it will assign the user translation id from the API context
        //rather than defaulting to server default language.  Not important for most things but if generating any kind of API response error this is essential...
        internal static ReminderBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                return new ReminderBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            }
            else
            {
                return new ReminderBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
            }
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Reminder.AnyAsync(z => z.Id == id);
        }

        //CORE CRUD
        internal async Task<Reminder> CreateAsync(Reminder newObject)
        {
            ////////////////////////////////////////////////////////
            //validate
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            /////////////////////////////////////////////////
            //PROCESS TAGS AND JSON
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            newObject.CustomFields = newObject.CustomFields.CompactJson();
            ///////////////////////////////////////////////

            //Write the new object out
            await ct.Reminder.AddAsync(newObject);
            await ct.SaveChangesAsync();
            //note no request context here because api not involved
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //Search Index processing 
            await SearchIndexAsync(newObject, true);

            //Tag index processing
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            //Check for notification events and process
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }


        internal async Task<Reminder> GetAsync(long id, bool logTheGetEvent = true)
        {
            Reminder ret = await ct.Reminder.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);
            if (ret != null && ret.UserId != UserId)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", "A User may only retrieve their own reminders");
                return null;
            }
            if (logTheGetEvent && ret != null)
            {
                //pass null biz object reference, no client request object
                //here because API not involved in internal things like this.
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        internal async Task<Reminder> PutAsync(Reminder putObject)
        {
            Reminder dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            //Handle a concurrency error when the reminder changes
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            /////////////////////////////////////////////////
            //PROCESS TAGS AND JSON
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            putObject.CustomFields = putObject.CustomFields.CompactJson();
            /////////////////////////////////////////////////

            /////////////////////////////////////////////////
            //VALIDATE
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            /////////////////////////////////////////////

            //concurrency token handling
            ct.Replace(dbObject, putObject);
            //Handle a concurrency error when the reminder changes
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                bool exists = await ExistsAsync(putObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            //Search Index processing 
            await SearchIndexAsync(putObject, false);

            //Tag index processing
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
            //Check for notification events and process
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }


        //Simple put handles adjust incidents via gantt or schedule control
        internal async Task<bool> PutNewScheduleTimeAsync(ScheduleItemAdjustParams p)
        {
            Reminder dbObject = await ct.Reminder.SingleOrDefaultAsync(z => z.Id == p.Id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return false;
            }

            dbObject.StartDate = p.Start;
            dbObject.StopDate = p.End;

            //VALIDATE -- lighter than PUT
            await ValidateAsync(dbObject, dbObject);
            if (HasErrors)
                return false;

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                bool exists = await ExistsAsync(dbObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return false;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, dbObject.AyaType, AyaEvent.Modified), ct);
            //Check for notification events and process
            await HandlePotentialNotificationEvent(AyaEvent.Modified, dbObject, dbObject);
            return true;
        }

        internal async Task<bool> DeleteAsync(long id)
        {
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                Reminder dbObject = await ct.Reminder.SingleOrDefaultAsync(m => m.Id == id);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                    return false;
                }

                ValidateCanDelete(dbObject);
                if (HasErrors)
                    return false;

                //go thru all Reviews for this object and delete them manually via ReviewBiz
                //effectively canceling the delete if any Review is locked
                List<long> RevIdList;
                var ReviewIdQ = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.Reminder && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                RevIdList = ReviewIdQ;
                if (RevIdList.Count() > 0)
                {
                    var bizReview = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (long ItemId in RevIdList)
                    {
                        if (!await bizReview.DeleteAsync(ItemId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {bizReview.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }


                ct.Reminder.Remove(dbObject);
                await ct.SaveChangesAsync();
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

                //Tag index processing
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

                //Process Attachment sinc eno automation
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                await transaction.CommitAsync();
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
                return true;
            }//end using        
        }

        //Search 
        //
        private async Task SearchIndexAsync(Reminder obj, bool isNew)
        {
            //setup
            Search.SearchIndexProcessObjectParameters parms = new Search.SearchIndexProcessObjectParameters(this.UserTranslationId, obj.Id, this.BizType);
            //now do object type specific task of digesting object to the keyword fields
            DigestSearchText(obj, parms);
            //and pass it off for background processing
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(parms);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(parms);
        }

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var dbObject = await GetAsync(id, false);
            var rVal = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(dbObject, rVal);
            return rVal;
        }

        public void DigestSearchText(AyaNova.Models.Reminder obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
            {
                searchParams.AddText(obj.Notes).AddText(obj.Name).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            }
        }
        // //##################################################################
        // //VALIDATE
        private async Task ValidateAsync(Reminder proposedObj, Reminder currentObj)
        {
            bool isNew = currentObj == null;
            //NOT EMPTY and NOT WHITESPACE
            if (String.IsNullOrWhiteSpace(proposedObj.Name))
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");
            }
            //it's a hex color starting with # and 4 to 12 chars long
            if (proposedObj.Color.Length > 12 || proposedObj.Color.Length < 4 || proposedObj.Color[0] != '#')
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UiColor", "UiColor must be valid HEX color value");
            }


            //Client form customized validation
            FormCustom customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(x => x.FormKey == AyaType.Reminder.ToString());
            if (customForm != null)
            {
                //REQUIRED
                //
                //Process JSON to check required field conditions
                //if is custom required
                //check that it is not empty / whitespace or null -> error code 
                //
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                //CUSTOM FIELDS DETAIL VALIDATION
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }
        }

        private void ValidateCanDelete(Reminder inObj)
        {
        }


        //--------------------------------------------------------------
        //REPORTS
        //--------------------------------------------------------------

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            long[] idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            while (idList.Any())
            {
                //Get a batch
                IEnumerable<long> batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var records =
                    await ct.Reminder.AsNoTracking()
                    .Where(z => batch.Contains(z.Id))
                    .ToArrayAsync()
                    ;
                //iterate in order of returned ids to maintain order
                var orderedRecords = batch.Join(records, id => id, z => z.Id, (id, z) => z);
                foreach (var reminder in orderedRecords)
                {
                    if (!ReportRenderManager.KeepGoing(jobId)) return null;
                    await PopulateVizFields(reminder);
                    JObject jo = JObject.FromObject(reminder);
                    if (!jo["CustomFields"].JTokenIsNullOrEmpty())
                        jo["CustomFields"] = JObject.Parse((string)jo["CustomFields"]);
                    ReportData.Add(jo);
                }
            }
            vc.Clear();
            return ReportData;
        }

        private async Task PopulateVizFields(Reminder o)
        {
            if (!vc.Has("user", o.UserId))
                vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
            o.UserViz = vc.Get("user", o.UserId);
        }

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            return await GetReportData(dataListSelectedRequest, jobId);
        }


        //--------------------------------------------------------------
        //IMPORT
        //--------------------------------------------------------------
        public async Task<List<string>> ImportData(AyImportData importData)
        {
            List<string> ImportResult = new List<string>();
            string ImportTag = "imported-" + FileUtil.GetSafeDateFileName();
            var settings = new JsonSerializerSettings { ContractResolver = new AyaNova.Util.JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" }) };
            var jsset = JsonSerializer.CreateDefault(settings);
            foreach (JObject o in importData.Data)
            {
                var newItem = o.ToObject<Reminder>(jsset);
                if (o["CustomFields"] != null)
                    newItem.CustomFields = o["CustomFields"].ToString();
                //Add a tag to show it was imported
                newItem.Tags.Add(ImportTag);
                var newObj = await CreateAsync(newItem);

                if (newObj == null)
                {
                    ImportResult.Add("* " + newItem.Name + " - " + GetErrorsAsString());
                    ClearErrors();
                }
                else
                {
                    ImportResult.Add(newItem.Name + " - ok");
                }
            }
            return ImportResult;
        }


        //--------------------------------------------------------------
        //                          JOBS
        //--------------------------------------------------------------

        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("ReminderBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        //BATCH PROCESSING
        //Called by scheduler process
        //Called from HandleJob which is called from LongRunningJobHostedService BackGroundTaskQueue
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList = new List<long>();
            long FailedObjectCount = 0;

            //determine what to work on
            JObject jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
            {
                var IdQ = await ct.Reminder.AsNoTracking().Select(z => z.Id).ToListAsync();
                idList = IdQ;
            }


            //do this here for speed - all operations NOT concerned with ASS or audit fields.
            bool SaveIt = false;

            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);//seconds used to be 6
            DateTime LastProgressCheck = DateTime.UtcNow;
            LastProgressCheck = LastProgressCheck.Subtract(new TimeSpan(1, 1, 1, 1, 1));//guarantee first progress hit

            //LT quote records
            long TotalRecords = idList.LongCount();
            long CurrentRecord = -1;

            foreach (long id in idList)
            {
                try
                {
                    CurrentRecord++;
                    //update job progress if needed
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        //Abort if requested
                        JobStatus js = await JobsBiz.GetJobStatusAsync(job.GId);
                        if (js == JobStatus.CancelRequested)
                        {
                            break;//break out of foreach loop                  
                        }

                        LastProgressCheck = DateTime.UtcNow;//last progress is now
                    }

                    //Reset to prepare for next iteration
                    SaveIt = false;
                    ClearErrors();

                    //Get dbOject unless this is a delete
                    Reminder dbObject = null;
                    if (job.SubType != JobSubType.Delete)
                        dbObject = await GetAsync(id, false);

                    //handle job by subtype
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            SaveIt = TagBiz.ProcessBatchTagOperation(dbObject.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            //call biz object
                            if (!await DeleteAsync(id))
                            {//some problem like dependents etc, just haul off and log it and keep moving                    
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }

                    if (SaveIt)
                    {
                        dbObject = await PutAsync(dbObject);
                        //some error, haul it off
                        if (dbObject == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }

                    await Task.Delay(200);//slow the batch...

                    dbObject = null;//clear the reference so GC can collect it
                }
                catch (Exception ex)
                {
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ex.ExtractAllExceptionMessages());
                }

            }//loop per item

            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            //Okay, job is done, write out the final log line and job status        
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }



        //Check for notification event and process them
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = AyaNova.Util.ApplicationLogging.CreateLogger<ReminderBiz>();

            //QUIT IF SEEDING OR MIGRATING!
            if (AyaNova.Util.ServerBootConfig.SEEDING || AyaNova.Util.ServerBootConfig.MIGRATING)
                return;

            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            //translate properties - move uper if needed to other code locations
            bool currentIsNull = currentObj == null;
            Reminder proposed = (Reminder)proposedObj;

            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            //For operations like this that have special cases we first clear prior events
            //with kinds of situations like this all stale stuff needs to be cleared...
            await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.Reminder, proposed.Id, NotifyEventType.ReminderImminent);

            //THIS KIND OF EVENT ONLY LOOPS THROUGH THE SUBSCRIPTIONS LOOKING FOR REMINDERIMMINENT DEFINITIONS WHERE THE USERS ARE ACTIVE
            //IF FOUND CHECK IF THIS OBJECT HAS TAGS THAT THE USER WANTS TO BE NOTIFIED ON AND IF SO CREATE NOTIFY EVENT FOR NOTIFIER

            //not deletes...must be created or modified:
            if ((ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified))
            {

                //Any subscription definitions?
                var Subs = await ct.NotifySubscription.Where(z => z.EventType == NotifyEventType.ReminderImminent && z.UserId == proposed.UserId).ToListAsync();
                foreach (var sub in Subs)
                {
                    //Check that user is active as well
                    if (await UserBiz.UserIsActive(sub.UserId) && NotifyEventHelper.ObjectHasAllSubscriptionTags(proposed.Tags, sub.Tags))
                    {
                        var newNotifyEvent = new NotifyEvent
                        {
                            EventType = NotifyEventType.ReminderImminent,
                            UserId = sub.UserId,
                            AyaType = proposed.AyaType,
                            ObjectId = proposed.Id,
                            NotifySubscriptionId = sub.Id,
                            Name = proposed.Name,
                            EventDate = proposed.StartDate
                        };
                        await ct.NotifyEvent.AddAsync(newNotifyEvent);
                        log.LogDebug($"Adding NotifyEvent:  [{newNotifyEvent.ToString()}]");
                        await ct.SaveChangesAsync();
                    }
                }
            }//end if change type

        }

    }

    [AttributeUsage(AttributeTargets.All)]
    public class ReportableBizObjectAttribute : Attribute
    {
        public ReportableBizObjectAttribute()
        { }
    }

}
