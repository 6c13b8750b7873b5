using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Models;
using AyaNova.Util;
using ControllerHelpers = AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    /// <summary>
    /// The business object for core UnitModel object
    /// handles all interaction with the outside world
    /// and database for this business object type
    /// </summary>        
    internal partial class UnitModelBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {
        //Virtual field cache
        private AyaNova.Util.VizCache vc = new AyaNova.Util.VizCache();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbcontext"></param>
        /// <param name="UserId"></param>
        /// <param name="UserTranslationId"></param>
        /// <returns></returns>
        internal UnitModelBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.UnitModel;
        }

        internal static UnitModelBiz GetBiz(AyContext ct, HttpContext? httpContext = null)
        {
            if (httpContext != null)
            {
                return new UnitModelBiz(ct, ControllerHelpers.UserIdFromContext.Id(httpContext.Items), ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items), ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items));
            }
            //No context user is NOT known/authenticated
            return new UnitModelBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        /// <summary>
        /// Returns true if a UnitModel with this db key exists
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.UnitModel.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// CREATE
        /// </summary>
        /// <param name="newObject"></param>
        /// <returns></returns>
        internal async Task<UnitModel?> CreateAsync(UnitModel newObject)
        {
            // Validation runs against the raw incoming object; tag normalization and JSON
            // compaction happen only after it passes.
            await ValidateAsync(newObject, null);
            if (HasErrors)
            {
                return null;
            }

            //NOTE HERE:  if any child collections are present they are processed here

            //Setup default values and new object needs
            //created in database

            //Tags
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            //Write it
            await ct.UnitModel.AddAsync(newObject);
            // Saved first so the generated Id exists for the event log, search index and
            // notification that follow.
            await ct.SaveChangesAsync();

            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            // search indexing. Can't be in a transaction with the above so attempts reindex if it fails to make sure it is caught up.
            await SearchIndexAsync(newObject, true);

            //Tags
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags);

            //Handle notify events
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        /// <summary>
        /// GET 
        /// </summary>
        /// <param name="logTheGetEvent">usually this is true to record the event but for
        /// internal use it may be necessary to not log it for instance when doing a checksum on concurrency check,
        /// defaults true</param>
        /// <returns> object or null if not found</returns>
        internal async Task<UnitModel?> GetAsync(long id, bool logTheGetEvent = true)
        {
            //Get the full object
            var ret = await ct.UnitModel
                .AsNoTracking()
                .SingleOrDefaultAsync(z => z.Id == id);
            if (ret == null) return null;//not found, not an error, return null


            if (logTheGetEvent)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        /// <summary>
        /// PUT (Update)
        /// </summary>
        /// <param name="putObject"></param>
        /// <returns>updated object or null if any error</returns>
        internal async Task<UnitModel?> PutAsync(UnitModel putObject)
        {
            //Get the object from the database
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            //Validate the update
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //NOTE HERE:  if any child collections are present they are processed here BEFORE parent object

            //Tags
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            //Validate any other changes

            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
            {
                return null;
            }

            //copy the changes over to the retrieved original (so things like createdDate don't get whacked)
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                bool exists = await ExistsAsync(putObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            // search indexing. Can't be in a transaction with the above so attempts reindex if it fails to make sure it is caught up.
            await SearchIndexAsync(putObject, false);

            //Tags
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            //Handle notify events
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }

        /// <summary>
        /// DELETE
        /// </summary>
        /// <param name="id"></param>
        /// <returns>true if successful</returns>
        internal async Task<bool> DeleteAsync(long id)
        {
            // One transaction covers child review deletes, the row removal, event log, search
            // keywords, tags and attachments so an early return rolls all of them back.
            using var transaction = await ct.Database.BeginTransactionAsync();
            //Get the full object
            var dbObject = await GetAsync(id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }

            // A model still used by any Unit cannot be deleted; that check runs before children
            // are touched so nothing is removed when it fails.
            await ValidateCanDeleteAsync(dbObject);
            if (HasErrors)
            {
                return false;
            }

            //NOTE: Handling of child objects, these may generate errors back to the caller

            //REVIEW CHILDREN
            var childIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.UnitModel && x.ObjectId == id).Select(x => x.Id).ToListAsync();
            if (childIdList.Count() > 0)
            {
                ReviewBiz childBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                // Reviews are removed one at a time through their own business object inside this
                // transaction; the first failure aborts the whole delete and reports that review's
                // errors.
                foreach (var ItemId in childIdList)
                {
                    var result = await childBiz.DeleteAsync(ItemId, transaction);
                    if (!result)
                    {
                        AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, "Review [" + ItemId + "]: " + childBiz.GetErrorsAsString());
                        //Get out of here, delete failed!
                        return false;
                    }
                }
            }

            //Remove the object
            ct.UnitModel.Remove(dbObject);
            await ct.SaveChangesAsync();

            //Event Log
            await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);

            // search indexing
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

            //Tags
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

            //Attachments
            await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

            // Notification is raised only after commit so no notice goes out for a delete that was
            // rolled back.
            await transaction.CommitAsync();
            //Handle notify events
            await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }

        // ██████   ██████  ██    ██ ██      ██████
        // ██   ██ ██    ██ ██    ██ ██      ██   ██
        // ██████  ██    ██ ██    ██ ██      ██   ██
        // ██   ██ ██    ██ ██    ██ ██      ██   ██
        // ██████   ██████   ██████  ███████ ██████
        #region PRIVATE HELPERS

        /// <summary>
        /// Reindexes after new or update
        /// new forces index even if object hasn't changed
        /// </summary>
        private async Task SearchIndexAsync(UnitModel obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, p);
            if (isNew) await Search.ProcessNewObjectKeywordsAsync(p);
            else await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        //Get summary for this object
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var p = new Search.SearchIndexProcessObjectParameters();
            var obj = await GetAsync(id, false);
            DigestSearchText(obj, p);
            return p;
        }

        //Digest object for search
        public void DigestSearchText(UnitModel obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            //bizobject, add any property you want to be searchable as text here, simple types only
            if (obj != null)
                searchParams
                    .AddText(obj.Notes)
                    .AddText(obj.Name)
                    .AddText(obj.UPC)
                    .AddText(obj.WarrantyTerms)
                    .AddText(obj.Wiki)
                    .AddText(obj.Tags)
                    .AddCustomFields(obj.CustomFields);
        }

        /// <summary>
        /// Validates a new object or changes to an existing one
        /// </summary>
        /// <param name="proposedObj"></param>
        /// <param name="currentObj">original object, if this is a new object being created this is null</param>        
        private async Task ValidateAsync(UnitModel proposedObj, UnitModel? currentObj)
        {
            bool isNew = currentObj == null;

            //-----------------------------------------------
            //FIELDS

            //Name required
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(UnitModel.Name));
            }

            //No further validation if any required are missing or voilations
            if (!PropertyHasErrors(nameof(UnitModel.Name)))
            {
                //Name must be unique            
                if (await ct.UnitModel.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(UnitModel.Name));
                }
            }

            //-----------------------------------------------
            //CUSTOM FIELDS
            //required test and valid fields only are present
            //valid values for a dropdown type
            var cf = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.UnitModel.ToString());
            // Custom field rules apply only if a form customization exists for this type;
            // otherwise any custom field content is accepted.
            if (cf != null)
            {
                RequiredFieldsValidator.Validate(this, cf, proposedObj);
                CustomFieldsValidator.Validate(this, cf, proposedObj.CustomFields);
            }
        }//eoc

        //Any child object or other 'softer' reason not to allow deletion
        private async Task ValidateCanDeleteAsync(UnitModel inObj)
        {
            if (await ct.Unit.AnyAsync(m => m.UnitModelId == inObj.Id))
            {
                // The blocking type name is translated for the current user's language before
                // being returned in the error.
                string localName = await Translate("Unit");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, null, localName);
            }
        }

        //
        // REPORTING
        //
        public async Task<JArray?> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            //process in batches of 100
            long[] idList = dataListSelectedRequest.SelectedRowIds;
            JArray ReportData = new JArray();
            while (idList.Any())
            {
                // Takes 100 ids per query; with 250 selected ids the loop runs three times,
                // loading 100, 100 and 50 rows.
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var baseObjects = await ct.UnitModel.Where(z => batch.Contains(z.Id)).AsNoTracking().ToArrayAsync();
                // Joins the batch ids to the loaded rows so output follows the caller's selection
                // order rather than database order; ids with no matching row are dropped from the
                // result.
                var sortedInPageOrder = from id in batch join z in baseObjects on id equals z.Id select z;
                baseObjects = null;//free up some memory if possible
                //NOTE: this is using the ordering trick to sort in the order of the batch so the report matches the client display
                foreach (var o in sortedInPageOrder)
                {
                    // Checked per object so a cancelled report stops mid-batch; null tells the
                    // caller the job was abandoned rather than finished with no rows.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;
                    //populate VIZ fields
                    await PopulateVizFields(o);

                    JObject jo = JObject.FromObject(o);

                    //SPECIAL CASE:  CUSTOM FIELDS
                    //serializer doesn't know that customfields is supposed to be json in this case:
                    //USE sparingly!
                    if (!JsonUtil.JTokenIsNullOrEmpty(jo["CustomFields"])) jo["CustomFields"] = JObject.Parse((string)jo["CustomFields"]);
                    ReportData.Add(jo);
                }
                sortedInPageOrder = null;
            }
            //free up cache memory
            vc.Clear();
            return ReportData;
        }

        //Self report viz fields
        private async Task PopulateVizFields(UnitModel o)
        {
            //__viz field     
            //if not otherwise provided in _viz class it's just the ID, otherwise add extra fields for secondary viz lookup            
            if (o.VendorId != null)
            {
                // Caches by vendor id, so a model sharing a vendor with an earlier row costs no
                // extra query; a missing vendor caches whatever the query returned for that id.
                if (!vc.Has("vendorname", o.VendorId))
                    vc.Add(await ct.Vendor.Where(x => x.Id == o.VendorId).AsNoTracking().Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.VendorId);
                o.VendorViz = vc.Get("vendorname", o.VendorId);
            }
        }

        //
        // EXPORT DATA
        //
        public async Task<JArray?> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            return await GetReportData(dataListSelectedRequest, jobId);
        }


        //
        // JOB 
        //
        //This is core business logic that operates against one or more objects at once 
        //using various parameters in the jobs table that an instance of this object will work through
        //this is used for batch processing objects within very limited scopes, tread carefully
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
                var i = jObj.ToObject<UnitModel>(jsset);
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
                    throw new System.ArgumentOutOfRangeException("UnitModelBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
            return;
        }

        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            //JOB Status
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, "LT:StartJob " + job.SubType);

            //object ide list
            List<long> idList = new List<long>();
            long FailedObjectCount = 0;

            //BATCH job 
            var jobData = JObject.Parse(job.JobInfo);
            // An explicit idList limits the job to those ids; without one the job runs against
            // every UnitModel in the database.
            if (jobData.ContainsKey("idList"))
            {
                //This operation has a specific list of id's to work on 
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            }
            else
            {
                //all id's in the db are the object list
                idList = await ct.UnitModel.AsNoTracking().Select(z => z.Id).ToListAsync();
            }

            //Process the batch list of objects
            //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
            bool SaveIt = false;
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starts more than a day in the past so the first record always triggers a progress
            // update and cancel check before any work is done.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            // Starts at -1 because it is incremented at the top of each pass; the first record
            // reports as 0 of the total, and the final report adds one back.
            long CurrentRecord = -1;
            foreach (long id in idList)
            {
                try
                {
                    CurrentRecord++;
                    //Update progress every 5 seconds
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, CurrentRecord + "/" + TotalRecords);
                        var jobStatus = await JobsBiz.GetJobStatusAsync(job.GId);
                        if (jobStatus == JobStatus.CancelRequested)
                        {
                            break;
                        }
                        LastProgressCheck = DateTime.UtcNow;
                    }
                    // Reset and errors cleared each pass so one object's outcome cannot leak into
                    // the next object's save decision or error log.
                    SaveIt = false;

                    ClearErrors();

                    UnitModel obj = null;

                    //Get object: skip for delete which doesn't need the object
                    if (job.SubType != JobSubType.Delete)
                    {
                        obj = await GetAsync(id, false);
                    }


                    //
                    //Switch off of the operation sub type and perform the actual work to be one the object and decide if it needs saving
                    //NOTE: it's assumed the op may generate errors here, if there is a center area where that's not true just remove
                    //the error check and associated code

                    //--------------------------------------
                    //NOTE: these do not generate 'audit' events for the individual object changed
                    //This is intentional as this type of object must handle discrete batch work.
                    //What does generate audit events is the batch job itself which can be seen by, along with its errors, the summary
                    //of what happened and exactly how it went in the FULL LOG, so no worries.
                    //--------------------------------------
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // The tag helper edits the list in place and returns whether anything
                            // changed, so unchanged objects are not saved.
                            SaveIt = TagBiz.ProcessBatchTagOperation(obj.Tags, jobData["tag"].ToString(), jobData.ContainsKey("toTag") ? jobData["toTag"].ToString() : null, job.SubType);
                            break;


                        case JobSubType.Delete:
                            var deleteSuccess = await DeleteAsync(id);
                            if (!deleteSuccess)
                            {
                                await JobsBiz.LogJobAsync(job.GId, "LT:Errors " + GetErrorsAsString() + " id " + id);
                                FailedObjectCount++;
                            }
                            break;

                        default:
                            throw new System.ArgumentOutOfRangeException("ProcessBatchJobAsync -> Invalid job Subtype" + job.SubType);

                    }//end switch of actual job work


                    //Save the changes
                    if (SaveIt)
                    {
                        obj = await PutAsync(obj);
                        if (obj == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, "LT:Errors " + GetErrorsAsString() + " id " + id);
                            FailedObjectCount++;
                        }
                    }

                    //Delay for next object bit, to let other requests through
                    await Task.Delay(200);

                    obj = null;//free resources

                }
                catch (Exception ex)
                {
                    //Log to file
                    await JobsBiz.LogJobAsync(job.GId, "LT:Errors id(" + id + ")");
                    //Log the exception
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }

            //Final update of progress
            await JobsBiz.UpdateJobProgressAsync(job.GId, (CurrentRecord + 1) + "/" + TotalRecords);
            // Reports the full id list count as processed even when the loop stopped early on a
            // cancel request.
            await JobsBiz.LogJobAsync(job.GId, "LT:BatchJob " + job.SubType + " " + idList.Count + ((FailedObjectCount > 0) ? " - LT:Failed " + FailedObjectCount : ""));
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }//eoc


        //
        // NOTIFICATIONS
        //
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var logger = ApplicationLogging.CreateLogger<UnitModelBiz>();//passing the logger leaves it unable to log to database and to console without additional copies added here

            //Don't process potential events if we're starting up and seeding/migrating
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");


            bool isNew = currentObj == null;

            //
            // Standard events like  new/update/delete
            //       
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

        }
        #endregion PRIVATE HELPERS
    }//eoc
}//eons
