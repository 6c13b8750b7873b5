using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.Biz
{
    internal class LoanUnitBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {

        #region Construct and destruct
        internal LoanUnitBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.LoanUnit;
        }

        internal static LoanUnitBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                return new LoanUnitBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            }
            else
            {
                // Without an HTTP context, such as a background job, the work runs as user id 1
                // with BizAdmin roles and the server default translation.
                return new LoanUnitBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
            }
        }
        #endregion Construct and destruct


        #region Exists    
        //exists
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.LoanUnit.AnyAsync(z => z.Id == id);
        }
        #endregion Exists

        #region Create
        //create
        internal async Task<LoanUnit> CreateAsync(LoanUnit newObject)
        {
            //Validate
            await ValidateAsync(newObject, null);
            // The caller reads the reason from the errors collected on this instance. Null only
            // signals failure.
            if (HasErrors)
                return null;

            //Normalize all tags
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            // Custom field JSON is stored compacted.
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);
            //all clear, create
            await ct.LoanUnit.AddAsync(newObject);
            await ct.SaveChangesAsync();
            //event log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //Search index
            await SearchIndexAsync(newObject, true);

            //Process tags
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }
        #endregion Create

        #region Get

        //get
        internal async Task<LoanUnit> GetAsync(long id, bool logTheGetEvent = true)
        {
            LoanUnit ret = await ct.LoanUnit.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            //Log it
            if (logTheGetEvent && ret != null)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        #endregion Get

        #region Put

        //put
        internal async Task<LoanUnit> PutAsync(LoanUnit putObject)
        {
            //Get the current record from the database
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // The client's concurrency value must match the stored row. This rejects edits made
            // against an outdated copy before any validation work is done.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //COPY allowed properties from PUT object into DB object or directly validate/update putObject as needed            
            //Object properties

            //Normalize all tags
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            // Tags and custom fields are normalized before validation, so validation sees the
            // values that will be stored.
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            // The stored entity is swapped for the incoming one, so the save writes the client's
            // values.
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception is reported as NOT_FOUND if the row has been deleted
                // since, and as a conflict otherwise.
                var exists = await ExistsAsync(putObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //event log - always do this last AFTER the update is successfully completed, so we don't log changes that didn't actually happen
            //after the update so that the update event appears after the fact if retrieving
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            //Search index
            await SearchIndexAsync(putObject, false);

            //Process tags
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            // The old object is passed too, so notification handling can compare the before and
            // after states.
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }


        #endregion Put

        #region Delete

        internal async Task<bool> DeleteAsync(long id)
        {
            // Review deletions and the loan unit delete share this transaction. Returning early
            // without CommitAsync leaves the transaction uncommitted, so partial deletions do not
            // persist.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }

                ValidateCanDelete(dbObject);
                if (HasErrors)
                    return false;

                //handle child or 1:1 object deletions

                //reviews
                var ReviewIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.LoanUnit && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (ReviewIdList.Count() > 0)
                {
                    var ReviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (long ItemId in ReviewIdList)
                    {
                        // The transaction is handed to the review delete so its work commits or
                        // rolls back with this one.
                        var ReviewBizOk = await ReviewBiz.DeleteAsync(ItemId, transaction);
                        if (!ReviewBizOk)
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {ReviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }



                //do the delete                
                ct.LoanUnit.Remove(dbObject);
                await ct.SaveChangesAsync();
                //event log
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                //prune search index (keywords lingering here could result in fragments of names without them belonging to anything)
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

                //Process tags
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

                //delete any file attachments
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

                // The commit happens before notifications are raised, so no notification goes out
                // for a delete that did not persist.
                await transaction.CommitAsync();

                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

                return true;
            }
        }

        #endregion Delete

        #region Search

        private async Task SearchIndexAsync(LoanUnit obj, bool isNew)
        {
            var searchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, searchParams);

            if (isNew)
            {
                await Search.ProcessNewObjectKeywordsAsync(searchParams);
            }
            else
            {
                await Search.ProcessUpdatedObjectKeywordsAsync(searchParams);
            }
        }

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // A missing record yields empty search parameters, because DigestSearchText returns
            // early on null.
            var obj = await GetAsync(id, false);
            var searchParams = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, searchParams);
            return searchParams;
        }

        public void DigestSearchText(LoanUnit obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            searchParams.AddText(obj.Notes)
                    .AddText(obj.Name)
                    .AddText(obj.Wiki)
                    .AddText(obj.Tags)
                    .AddText(obj.Serial)
                    .AddCustomFields(obj.CustomFields)
                    ;
        }
        #endregion Search

        #region Validation

        //Universal validator can be called from CREATE PUT or VALIDATE
        //Create - Cannot have an ID and concurrency must be 0
        //Put - must have matching ID, and version
        // currentObj will be null on Create
        private async Task ValidateAsync(LoanUnit proposedObj, LoanUnit currentObj)
        {
            bool isNew = currentObj == null;

            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

            //Name unique
            if (!PropertyHasErrors("Name") && await ct.LoanUnit.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");

            //Form required field and custom fields
            var customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.LoanUnit.ToString());
            // With no custom form defined, only the name rules apply.
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }

        }
        #endregion Validation

        #region CanDelete
        //Universal candelete can be called from VALIDATE or DELETE
        //Note: Validate doesn't work for canDelete because Validate doesn't know if it's a new or existing object
        private void ValidateCanDelete(LoanUnit inObj)
        {
        }
        #endregion CanDelete

        #region Report Data
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            long[] idList = dataListSelectedRequest.SelectedRowIds;
            JArray ReportData = new JArray();
            var workorderbiz = WorkOrderBiz.GetBiz(ct);
            //batch it up
            while (idList.Any())
            {
                // Records are fetched 100 ids at a time. For example, 250 selected ids take three
                // queries: 100, 100 and 50.
                var batch = idList.Take(100);
                // The array is rebuilt on each pass, so the loop ends once every id has been
                // taken.
                idList = idList.Skip(100).ToArray();
                var dbresult = await ct.LoanUnit.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                // Joining from the batch keeps rows in the order they were selected in the list.
                // Ids with no matching record are silently dropped.
                var SetInOrder = batch.Join(dbresult, id => id, z => z.Id, (id, z) => z);
                dbresult = null; //Don't need this anymore and for large jobs the memory can add up, try n stay lean here
                foreach (var obj in SetInOrder)
                {
                    // This is checked once per record so a cancelled report stops promptly. Null
                    // is returned instead of partial data.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;

                    await PopulateVizFields(obj, workorderbiz);

                    JObject o = JObject.FromObject(obj);
                    //add in the custom fields as a dynamic object so it nests them
                    if (!JsonUtil.JTokenIsNullOrEmpty(o["CustomFields"]))
                        o["CustomFields"] = JObject.Parse((string)o["CustomFields"]);

                    ReportData.Add(o);
                }
            }
            //Cleanup
            vc.Clear();
            oc.Clear();
            return ReportData;
        }
        //ObjectCache for vizcache report is used to streamline report data population
        //refreshed on each report run but kept during report run of 
        private ObjectCache oc = new ObjectCache();
        private VizCache vc = new VizCache();

        private async Task PopulateVizFields(LoanUnit o, WorkOrderBiz workorderbiz)
        {
            if (o.UnitId != null)
            {
                // A unit serial is fetched only the first time its unit id is seen. A missing unit
                // still caches null.
                if (!vc.Has("unitserial", o.UnitId))
                    vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.UnitId).Select(x => x.Serial).FirstOrDefaultAsync(), "unitserial", o.UnitId);
                o.UnitViz = vc.Get("unitserial", o.UnitId);
            }

            //workorder rate,  workorderitemid
            //workorderworkorderserial
            if (o.WorkOrderItemLoanId != null)
            {
                WorkOrderItemLoan woil;
                // One partial fetch fills three entries under the same loan id, so "woserial" and
                // "wocustomer" are present whenever "woil" is.
                if (!oc.Has("woil", o.WorkOrderItemLoanId))
                {
                    // The null-coalescing -1 is never used, because this branch only runs when the
                    // loan id has a value.
                    var WorkOrder = await workorderbiz.WorkOrderGetPartialAsync(AyaType.WorkOrderItemLoan, o.WorkOrderItemLoanId ?? -1, false, true);
                    // The partial fetch is read as holding the target loan at the first item's
                    // first loan.
                    oc.Add(WorkOrder.Items[0].Loans[0], "woil", o.WorkOrderItemLoanId);
                    vc.Add(WorkOrder.Serial.ToString(), "woserial", o.WorkOrderItemLoanId);
                    vc.Add(WorkOrder.CustomerViz, "wocustomer", o.WorkOrderItemLoanId);

                }
                woil = (WorkOrderItemLoan)oc.Get("woil", o.WorkOrderItemLoanId);

                o.WorkOrderRateViz = woil.UnitOfMeasureViz;
                o.WorkOrderQuantityViz = woil.Quantity;
                o.WorkOrderOutDateViz = woil.OutDate;
                o.WorkOrderDueDateViz = woil.DueDate;
                o.WorkOrderReturnDateViz = woil.ReturnDate;
                o.WorkOrderSerialViz = vc.Get("woserial", o.WorkOrderItemLoanId);
                o.WorkOrderCustomerViz = vc.Get("wocustomer", o.WorkOrderItemLoanId);

            }

        }

        #endregion report data

        #region Export data

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            //reusing the report fetch data here, can always make separate export one later if needed
            //include the ID in export
            return await GetReportData(dataListSelectedRequest, jobId);
        }
        #endregion Export data


        #region Import data

        public async Task<List<string>> ImportData(AyImportData importData)
        {
            List<string> ImportResult = new List<string>();

            // Every imported record gets the same dated tag, so one import run can be found or
            // batch-handled afterwards.
            string ImportTag = "imported-" + FileUtil.GetSafeDateFileName();

            //don't want the readonly or secret stuff
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
            {
                ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" })
            };

            var jsset = JsonSerializer.CreateDefault(jsonSettings);
            foreach (JObject jObj in importData.Data)
            {
                var i = jObj.ToObject<LoanUnit>(jsset);
                //cf
                if (jObj["CustomFields"] != null)
                    i.CustomFields = jObj["CustomFields"].ToString();
                // This runs before CreateAsync, so the import tag is normalized and counted with
                // the other tags.
                i.Tags.Add(ImportTag);
                var result = await CreateAsync(i);
                if (result == null)
                {
                    // Failed rows start with "* " so they stand out from the "ok" lines in the
                    // result list.
                    ImportResult.Add("* " + i.Name + " - " + GetErrorsAsString());
                    // Errors build up on this instance. Clearing them after a failed row stops
                    // them from failing or polluting the rows after it.
                    ClearErrors();
                }
                else
                {
                    ImportResult.Add(i.Name + " - ok");
                }
            }
            return ImportResult;
        }
        #endregion import data

        #region Job processing

        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    // Only batch core-object operations are handled. Any other job type throws to
                    // the caller.
                    throw new ArgumentOutOfRangeException("LoanUnitBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        //tag assign, unassign, rename: LoanUnit (batch operation)
        async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            //get the list of ids and extra batch job data
            List<long> idList = new List<long>();
            long FailedObjectCount = 0;
            var jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
            {
                // An explicit idList limits the job to those records. Without one, every loan unit
                // is processed.
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            }
            else
            {
                //fetch all object ids
                idList = await ct.LoanUnit.AsNoTracking().Select(z => z.Id).ToListAsync();
            }

            bool SaveIt = false;

            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // The start time is set more than a day in the past, so the first record reports
            // progress and checks for cancel straight away.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));

            long TotalRecords = idList.LongCount();
            // The counter starts at -1 and is incremented first, so it is zero-based inside the
            // loop. With 3 ids the last pass shows "2/3" and the final report shows "3/3".
            long CurrentRecord = -1;
            foreach (var id in idList)
            {
                //keep at it
                //get the object
                try
                {
                    CurrentRecord++;
                    //Update progress after every n-second delay to not overwhelm the system db
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        // Progress and cancel are checked at most every 5 seconds, not on every
                        // record, to limit database traffic.
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        var status = await JobsBiz.GetJobStatusAsync(job.GId);
                        if (status == JobStatus.CancelRequested)
                        {
                            // A cancel stops the loop but still falls through to the final
                            // progress, summary and Completed status below.
                            break;
                        }
                        LastProgressCheck = DateTime.UtcNow;
                    }
                    SaveIt = false;
                    // Errors are cleared per record, so each failure log holds only that record's
                    // errors.
                    ClearErrors();
                    LoanUnit obj = null;
                    // Delete does not fetch here because DeleteAsync loads the record itself and
                    // reports NOT_FOUND.
                    if (job.SubType != JobSubType.Delete)
                        obj = await GetAsync(id, false);

                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // SaveIt is true only when the tag operation reports a change, so
                            // records that are unchanged skip the PutAsync round trip.
                            SaveIt = TagBiz.ProcessBatchTagOperation(obj.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            //Handle Child or related objects deletion
                            var deleteSuccess = await DeleteAsync(id);
                            if (!deleteSuccess)
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }
                    //Save it
                    if (SaveIt)
                    {
                        // PutAsync compares concurrency with the stored row. A record edited since
                        // the fetch above is logged as failed rather than overwritten.
                        obj = await PutAsync(obj);
                        if (obj == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }

                    //wait a bit though so we don't overrun small systems
                    await Task.Delay(200);

                    //clear us out for next loop
                    obj = null;

                }
                catch (Exception ex)
                {
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            //always do a 100% at the end, this make's the client grid update to include changes made
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord + 1}/{TotalRecords}");
            // The summary count is the full id list size, even when the job was cancelled part
            // way.
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }


        #endregion Job processing


        #region NotifyEvent Handling
        //evaluate an event to see if it could trigger notifications        
        //note notification prep can throw an applicationexception
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, AyaNova.Models.ICoreBizObjectModel proposedObj, AyaNova.Models.ICoreBizObjectModel currentObj = null)
        {
            // DO NOT CHANGE THIS, the FrontEnd is set up to parse notify events with type and id exactly like they are written in biz objects
            var logger = ApplicationLogging.CreateLogger<LoanUnitBiz>();//<-- change this per business object to the current one

            // No notifications are raised while seeding or migrating.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return; //Hide events emitted during seed for demo data

            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            bool isNewObject = currentObj == null;
            //See if any notifications have been registered for this event and send to all that apply
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
            return;
        }

        #endregion NotifyEvent Handling
    }//eoc

}//eons
