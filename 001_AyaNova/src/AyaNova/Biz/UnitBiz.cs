using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace AyaNova.Biz
{
    internal partial class UnitBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {

        /// <summary>
        /// The cache lives as long as this UnitBiz instance and is cleared at the end of
        /// GetReportData, so one name lookup serves every row of a run that shares the same related
        /// record.
        /// </summary>
        private VizCache vc = new VizCache();//only created once per report run so a readonly so is thread safe in theory


        internal UnitBiz(AyContext dbcontext, long currentUserId, long userTranslationId,
            AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Unit;
        }

        internal static UnitBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new UnitBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));

            //Running in host mode - service or unit tests most likely or console
            return new UnitBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        // EXISTS
        /// <summary>
        /// Check if exists
        /// </summary>
        /// <param name="id"></param>
        /// <returns>true if found</returns>
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Unit.AnyAsync(z => z.Id == id);
        }


        //CREATE
        //
        internal async Task<Unit> CreateAsync(Unit newObject)
        {
            //VALIDATE
            await ValidateAsync(newObject, null);
            if (HasErrors)
            {
                // Null tells the caller to read the errors collected by ValidateAsync; nothing has
                // been saved at this point.
                return null;
            }

            // Tags are normalized before saving so that the stored tags and the tag repository
            // update below see the same values.
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            //JSON MINIFY
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            //SAVE THE OBJECT
            await ct.Unit.AddAsync(newObject);
            // The save must come before logging and indexing because those need the
            // database-generated Id.
            await ct.SaveChangesAsync();

            //LOG IT
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //INDEXING
            await SearchIndexAsync(newObject, true);
            // The old tag list is null on create, so every tag counts as newly added to the
            // repository.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }


        //CustomerCreate
        // create a unit as a customer based on a CSR being opened, a very stripped down tiny amount of information received newly created Id returned
        internal async Task<long?> CustomerCreateAsync(CustomerPostUnit postObject)
        {
            //scaffold a unit and copy over the required members from the CustomerPostServiceRequest
            //customerPostServiceRequest already prepass with validation for unit required fields for the current form, so don't validate again
            var newObject = new Unit();

            //defaults
            newObject.Active = true;
            // This fixed note marks the unit as created from a customer service request rather
            // than by staff.
            newObject.Notes = "This unit was added by a Customer";

            //copy from posted customerPostServiceRequest
            newObject.Serial = postObject.Serial;
            newObject.Description = postObject.Description;
            newObject.CustomerId = postObject.CustomerId;

            newObject.UnitModelId = postObject.UnitModelId;

            //
            //VALIDATE
            //
            await ValidateAsync(newObject, null);
            if (HasErrors)
            {
                return null;
            }

            //TAG normalization
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            //JSON MINIFY
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);


            //
            //SAVE IT
            //
            await ct.Unit.AddAsync(newObject);
            await ct.SaveChangesAsync();

            //LOG IT
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //INDEXING
            await SearchIndexAsync(newObject, true);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject.Id;
        }


        //GET
        //
        //
        internal async Task<Unit> GetAsync(long id, bool logTheGetEvent = true)
        {
            // AsNoTracking means the returned unit is detached, so edits to it are not saved
            // unless it is attached or replaced again.
            Unit ret = await ct.Unit.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            // Only found units are logged; a miss returns null with no event.
            if (logTheGetEvent && ret != null)            
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            
            return ret;
        }



        //PUT (UPDATE)
        //
        internal async Task<Unit> PutAsync(Unit putObject)
        {

            //GET THE DB OBJECT
            //NOTE: No need to log retrieval here since it's a PUT (lot of PUTS in the log is silly)
            var dbObject = await GetAsync(putObject.Id, false);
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

            //TAG normalization
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            
            //JSON MINIFY
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            //VALIDATE
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
            {
                return null;
            }


            //FIELD COPY OVER PUT ON TOP OF DB OBJECT
            ct.Replace(dbObject, putObject);


            try
            {
                //SAVE
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception on save means the row changed or vanished after it was
                // read; checking existence picks the right error code.
                bool itemExists = await ExistsAsync(putObject.Id);
                if (!itemExists)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                }
                return null;
            }

            //LOG IT
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            //
            //handle search index
            //
            await SearchIndexAsync(putObject, false);

            //push TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            //Notify
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }

        //DELETE
        //
        internal async Task<bool> DeleteAsync(long id)
        {
            // Review deletes, the unit delete, log, index and attachment cleanup share one
            // transaction; any early return disposes it without a commit, so the work is rolled
            // back.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                //GET THE DB OBJECT
                //NOTE: No need to log retrieval here since it's a DELETE (logging deleted event instead)
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;

                }

                // Deletion is refused while other units, loan units or customer service requests
                // still point at this unit.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;

                //don't need full review because we can only get a list of Id's which is all we need, full review would get evertying
                //so db hit for nothing, better here to grab list of ID's and delete them that way
                var ReviewIds = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.Unit && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (ReviewIds.Count() > 0)
                {
                    ReviewBiz reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var ItemId in ReviewIds)
                    {
                        // Each review delete joins the outer transaction, so one failing review
                        // aborts the whole unit delete.
                        if (!await reviewBiz.DeleteAsync(ItemId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                //DELETE THE OBJECT 
                ct.Unit.Remove(dbObject);

                //SAVE THE CHANGES
                await ct.SaveChangesAsync();

                //LOG IT!
                //Immediately log the delete event that we are gonna do so no db stuff happens on a deleted worker object which caused problems before
                //and we need to log the delete first to satisfy referential integrity for event logging foreign key which can be to this object id
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Serial, ct);

                //remove from search index
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

                //delete any file attachments
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                //COMMIT
                await transaction.CommitAsync();
                // Notification runs only after the commit, so it never reports a delete that was
                // rolled back.
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

                return true;
            }//END USING TRANSACTION        
        }//end delete




        //SEARCH INDEX
        //
        private async Task SearchIndexAsync(Unit obj, bool isNew)
        {
            //BizType
            //Id
            //defaultName
            //notes
            //accountItemNumber
            //description
            var searchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, searchParams);
            // New objects get fresh keywords; updates replace the existing keyword set for this
            // object.
            if (isNew) await Search.ProcessNewObjectKeywordsAsync(searchParams);
            else await Search.ProcessUpdatedObjectKeywordsAsync(searchParams);
        }

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // A missing unit yields empty summary parameters because DigestSearchText ignores
            // null.
            Unit obj = await GetAsync(id, false);
            var searchParams = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, searchParams);
            return searchParams;
        }

        public void DigestSearchText(Unit obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            // A null unit adds no text and does not throw.
            if (obj == null)
                return;
            searchParams
            .AddText(obj.Notes)
            .AddText(obj.Serial)
            .AddText(obj.Wiki)
            .AddText(obj.Tags) //privileged
            .AddText(obj.Receipt)
            .AddText(obj.Description)
            .AddText(obj.WarrantyTerms)
            .AddText(obj.Text1).AddText(obj.Text2).AddText(obj.Text3).AddText(obj.Text4)
            .AddText(obj.Address).AddText(obj.City).AddText(obj.Region).AddText(obj.Country).AddText(obj.AddressPostal)
            .AddCustomFields(obj.CustomFields);

        }



        //VALIDATE
        //
        //
        private async Task ValidateAsync(Unit proposedObj, Unit currentObj)
        {
            //Note if currentObj is null then this is validation for a new object
            bool isNew = currentObj == null;

            //
            //Validate object
            //
            if (string.IsNullOrWhiteSpace(proposedObj.Serial))
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.Serial));
            }

            //properties
            if (!PropertyHasErrors(nameof(proposedObj.Serial)))
            {
                // Uniqueness is on serial plus unit model, and the unit's own Id is excluded so an
                // update does not clash with itself. Two units with the same serial and no model
                // also clash.
                if (await ct.Unit.AnyAsync(z => z.Serial == proposedObj.Serial && z.UnitModelId == proposedObj.UnitModelId && z.Id != proposedObj.Id))
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(proposedObj.Serial), "no two units can have the same serial and same unitmodel");
                }
            }


            // A unit on a contract must have a contract expiry date; the contract-expiring
            // notification depends on it.
            if (proposedObj.ContractId.HasValue)
            {
                if (!proposedObj.ContractExpires.HasValue)
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, "ContractExpires");
            }

            //validate required or invalid fields (form editor) and Custom Fields
            var customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Unit.ToString());
            // With no custom form saved for units, only the built-in rules above apply.
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }

        }//eoc


        //VALIDATE CAN DELETE
        //
        //
        private async Task ValidateCanDeleteAsync(Unit inObj)
        {
            //Check referential integrity, does anything here depend on this?
            //USE HARDCODED TYPE NAMES IF THIS IS A XLATE ONE : )

            if (await ct.Unit.AnyAsync(m => m.ParentUnitId == inObj.Id))
            {
                // The blocking object is named through a translation key so the error text is
                // shown in the user's language.
                var blockingObjectName = await Translate("UnitParentUnitID");//Name of object that is blocking this from being deleted
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", blockingObjectName);
            }

            if (await ct.Unit.AnyAsync(m => m.ReplacedByUnitId == inObj.Id))
            {
                var blockingObjectName = await Translate("UnitReplacedByUnitID");//Name of object that is blocking this from being deleted
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", blockingObjectName);
            }

            if (await ct.LoanUnit.AnyAsync(z => z.UnitId == inObj.Id))
            {
                var blockingObjectName = await Translate("LoanUnit");//Name of object that is blocking this from being deleted
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", blockingObjectName);
            }

            if (await ct.CustomerServiceRequest.AnyAsync(z => z.UnitId == inObj.Id))
            {
                var blockingObjectName = await Translate("CustomerServiceRequest");//Name of object that is blocking this from being deleted
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", blockingObjectName);
            }
        }//eoc




        //REPORT RENDERING
        //
        //Generates the data set for a report to render and caches the vizzes for it
        //


        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, System.Guid jobId)
        {
            long[] idList = dataListSelectedRequest.SelectedRowIds;
            JArray ReportData = new JArray();

            // Ids are read 100 at a time to keep each IN query small. For example, 250 selected
            // ids run as batches of 100, 100 and 50.
            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var items = await ct.Unit.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                // The join puts the rows back into the order of the selected ids; ids with no
                // matching unit are dropped from the output.
                var itemsResorted = batch.Join(
                        items,
                        id => id,
                        z => z.Id,
                        (id, z) => z
                    );
                //clear this as now evaluated and executed
                items = null;

                foreach (var o in itemsResorted)
                {
                    //kill if cancelled
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;

                    //VIZ POPULATION
                    await PopulateVizFields(o);
                    //PROPERY RESOLVE e.g. fieldname => [TFIELDFIELDNAME]
                    JObject j = JObject.FromObject(o);
                    // CustomFields is stored as a JSON string; it is parsed into an object so
                    // report templates can reach its fields directly.
                    if (!JsonUtil.JTokenIsNullOrEmpty(j["CustomFields"]))
                        j["CustomFields"] = JObject.Parse((string)j["CustomFields"]);

                    ReportData.Add(j);
                }
            }
            //clear viz cache
            vc.Clear();
            //finished
            return ReportData;
        }

        /// <summary>
        /// Populate report viz fields if required
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private async Task PopulateVizFields(Unit o)
        {
            //CUSTOMER         
            if (!vc.Has("customer", o.CustomerId))
                vc.Add(await ct.Customer.AsNoTracking().Where(x => x.Id == o.CustomerId).Select(x => x.Name).FirstOrDefaultAsync(), "customer", o.CustomerId);
            // A unit with no matching customer caches and gets a null name.
            o.CustomerViz = vc.Get("customer", o.CustomerId);

            //UNITMODEL
            if (o.UnitModelId.HasValue)
            {
                if (!vc.Has("unitmodel", o.UnitModelId))
                    vc.Add(await ct.UnitModel.AsNoTracking().Where(x => x.Id == o.UnitModelId).Select(x => x.Name).FirstOrDefaultAsync(), "unitmodel", o.UnitModelId);
                o.UnitModelNameViz = vc.Get("unitmodel", o.UnitModelId);
            }

            //PARENT UNIT            
            if (o.ParentUnitId.HasValue)
            {
                // Parent and replacement units share the "unitserial" cache key, so a unit seen in
                // either role is looked up only once.
                if (!vc.Has("unitserial", o.ParentUnitId))
                    vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.ParentUnitId).Select(x => x.Serial).FirstOrDefaultAsync(), "unitserial", o.ParentUnitId);
                o.ParentUnitViz = vc.Get("unitserial", o.ParentUnitId);
            }

            //REPLACED BY UNIT          
            if (o.ReplacedByUnitId.HasValue)
            {
                if (!vc.Has("unitserial", o.ReplacedByUnitId))
                    vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.ReplacedByUnitId).Select(x => x.Serial).FirstOrDefaultAsync(), "unitserial", o.ReplacedByUnitId);
                o.ReplacedByUnitViz = vc.Get("unitserial", o.ReplacedByUnitId);
            }


            //VENDOR           
            if (o.PurchasedFromVendorId.HasValue)
            {
                if (!vc.Has("vendorname", o.PurchasedFromVendorId))
                    vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.PurchasedFromVendorId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.PurchasedFromVendorId);
                o.PurchasedFromVendorViz = vc.Get("vendorname", o.PurchasedFromVendorId);
            }


            //CONTRACT
            if (o.ContractId.HasValue)
            {
                if (!vc.Has("contract", o.ContractId))
                    vc.Add(await ct.Contract.AsNoTracking().Where(x => x.Id == o.ContractId).Select(x => x.Name).FirstOrDefaultAsync(), "contract", o.ContractId);
                o.ContractViz = vc.Get("contract", o.ContractId);
            }

            //LAST METER READING
            //find the last one
            if(o.Metered)
            {
                // The newest reading is found by MeterDate; units that are not metered skip this
                // query entirely.
                var lastMeterReading = await ct.UnitMeterReading.AsNoTracking().Where(x=>x.UnitId==o.Id).OrderByDescending(m => m.MeterDate).FirstOrDefaultAsync();
                if (lastMeterReading != null)
                {
                o.LastMeterViz=lastMeterReading.Meter;
                o.LastMeterDateViz=lastMeterReading.MeterDate;
                o.LastMeterNotesViz=lastMeterReading.Notes;
                }
            }

            //Work Order Data
            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {
                // The connection is opened explicitly so both raw commands below run on it, and it
                // is closed at the end.
                await ct.Database.OpenConnectionAsync();
                var unitIdParameter = command.CreateParameter();
                unitIdParameter.ParameterName = "unitid";
                unitIdParameter.Value = o.Id;
                command.Parameters.Add(unitIdParameter);

                //Last work order performed on this unit
                command.CommandText = @"SELECT serial AS LASTWORKORDERSERIAL,
			SERVICEDATE AS LASTWORKORDERSERVICEDATE
		FROM AWORKORDER
		LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
		LEFT JOIN AWORKORDERITEMUNIT ON AWORKORDERITEM.ID = AWORKORDERITEMUNIT.WORKORDERITEMID
		WHERE AWORKORDERITEMUNIT.UNITID = @unitid
		ORDER BY AWORKORDER.ID DESC 
		LIMIT 1";
                using (var dr = await command.ExecuteReaderAsync())
                {
                    if (await dr.ReadAsync())
                    {
                        // Column 0 is the work order serial, read as a 64-bit integer; the service
                        // date may be null and is then left unset.
                        o.LastWorkOrderViz = dr.GetInt64(0);
                        if (!await dr.IsDBNullAsync(1))
                            o.LastServiceDateViz = dr.GetDateTime(1);
                    }
                }

                // The same query as above, but limited to work orders whose last status is marked
                // completed.
                command.CommandText = @"SELECT serial AS LASTWORKORDERSERIAL,
			SERVICEDATE AS LASTWORKORDERSERVICEDATE
		FROM AWORKORDER
		LEFT JOIN AWORKORDERITEM ON AWORKORDER.ID = AWORKORDERITEM.WORKORDERID
		LEFT JOIN AWORKORDERSTATUS ON AWORKORDER.LASTSTATUSID = AWORKORDERSTATUS.ID
		LEFT JOIN AWORKORDERITEMUNIT ON AWORKORDERITEM.ID = AWORKORDERITEMUNIT.WORKORDERITEMID
		WHERE AWORKORDERITEMUNIT.UNITID = @unitid
			AND AWORKORDERSTATUS.COMPLETED = TRUE
		ORDER BY AWORKORDER.ID DESC 
		LIMIT 1";
                using (var dr = await command.ExecuteReaderAsync())
                {
                    if (await dr.ReadAsync())
                    {
                        o.LastWorkOrderCompletedViz = dr.GetInt64(0);
                        if (!await dr.IsDBNullAsync(1))
                            o.LastServiceDateCompletedViz = dr.GetDateTime(1);
                    }
                }

                await ct.Database.CloseConnectionAsync();
            }
        }





        //Export Rendering
        /// <summary>
        /// Just generates the data for a given export
        /// </summary>
        /// <param name="dataListSelectedRequest"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, System.Guid jobId)
        {
            //SHARE THE CODE THAT ASSEMBLES THE RESULTSET DATA
            JArray ReportData = await GetReportData(dataListSelectedRequest, jobId);
            return ReportData;
        }




        //
        // JOB PROCESSING
        //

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
                var i = jObj.ToObject<Unit>(jsset);
                if (jObj["CustomFields"] != null)
                    i.CustomFields = jObj["CustomFields"].ToString();
                i.Tags.Add(ImportTag);
                if (await CreateAsync(i) == null)
                {
                    ImportResult.Add("* " + i.Serial + " - " + GetErrorsAsString());
                    ClearErrors();
                }
                else
                    ImportResult.Add(i.Serial + " - ok");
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
                    // Only batch operations are handled; any other job type is a programming error
                    // and throws.
                    throw new System.ArgumentOutOfRangeException("UnitBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");


            List<long> idList = new List<long>();
            long FailedObjectCount = 0;
            JObject jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
            {
                // A job with an explicit idList works on those units only; otherwise it works on
                // every unit.
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            }
            else
            {
                idList = await ct.Unit.AsNoTracking().Select(z => z.Id).ToListAsync();
            }

            //SAVE CHANGES BOOL
            bool SaveIt = false;

            //LOG STATUS UPDATE FREQUENCY PROPERTIES
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);//5 seconds
            // The start time is pushed back more than a day so the first record immediately
            // reports progress and checks for cancellation.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));

            //TRACK OVERALL IMPORT COUNTS
            long TotalRecords = idList.LongCount();
            // Starting at -1 makes the first increment give 0, so progress shows records already
            // finished. For example, 3 ids report 0/3, 1/3, 2/3 and then 3/3 at the end.
            long CurrentRecord = -1;//record is +1 because this is pre-log

            foreach (var id in idList)
            {
                try
                {
                    CurrentRecord++;

                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        //CHECK FOR CANCEL REQUEST
                        var status = await JobsBiz.GetJobStatusAsync(job.GId);
                        // On a cancel request the loop stops, but the job still goes on to be
                        // marked Completed below.
                        if (status == JobStatus.CancelRequested)
                            break;
                        LastProgressCheck = DateTime.UtcNow;
                    }

                    SaveIt = false;

                    //GET THE DATA
                    Unit o = null;
                    // Delete does not load the unit first because DeleteAsync loads it itself.
                    if (job.SubType != JobSubType.Delete)
                    {
                        o = await GetAsync(id, false);
                    }
                    //ACTION

                    ClearErrors();

                    switch (job.SubType)
                    {
                        //logic for specific batch type
                        //I chose to make functions in the consolidated biz object but for bulk ops they should be customized per object type methinks
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // The tag operation edits o.Tags in place and returns true only when
                            // something changed, so unchanged units are not saved.
                            SaveIt = TagBiz.ProcessBatchTagOperation(o.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            if (!await DeleteAsync(id))
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        default:
                            throw new System.ArgumentOutOfRangeException("ProcessBatchJobAsync -> Invalid job Subtype" + job.SubType);
                    }

                    //PUT IT
                    if (SaveIt)
                    {
                        // PutAsync checks concurrency against the Concurrency value just read, so
                        // a change by someone else in the meantime shows up as a failure for this
                        // id.
                        o = await PutAsync(o);
                        if (o == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }

                    //Artificial slow down
                    await Task.Delay(200);

                    //Clear the object
                    o = null;
                }
                catch (Exception ex)
                {
                    // An exception is logged for this id, and the loop continues with the next
                    // one.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }//end of for each

            //update to finished progress
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);

        }//end job






        //NOTIFY
        //
        //
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = ApplicationLogging.CreateLogger<UnitBiz>();
            // No notifications are raised while seeding or migrating data.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;

            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            bool isnew = currentObj == null;

            var pobj = (Unit)proposedObj;
            //required for notify event to have Name full text search

            //CUSTOM BEHAVIOUR:
            //Unit override the standard name getter since that doesn't work here because this has no "name" per se but there is a serial number property we'll use instead!
            pobj.Name = pobj.Serial;

            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            //clear any prior own custom events for this object
            await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.Unit, pobj.Id, NotifyEventType.UnitWarrantyExpiry);
            await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.Unit, pobj.Id, NotifyEventType.ContractExpiring);

            //OWN CUSTOM NOTIFY EVENTS
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified)
            {
                //WARRANTY EXPIRY
                //Do work to figure out the warranty expiry date for this unit

                int effectiveWarrantyMonths = 0;
                // The unit's own warranty length is used only when it overrides the model, is not
                // lifetime and is positive; otherwise the model's warranty applies.
                if (pobj.OverrideModelWarranty && !pobj.LifeTimeWarranty && pobj.WarrantyLength != null && pobj.WarrantyLength > 0)
                {
                    effectiveWarrantyMonths = (int)pobj.WarrantyLength;
                }
                else if (pobj.UnitModelId.HasValue)
                {
                    var um = await ct.UnitModel.AsNoTracking().FirstOrDefaultAsync(z => z.Id == pobj.UnitModelId);
                    if (!um.LifeTimeWarranty && um.WarrantyLength != null && um.WarrantyLength > 0)
                    {
                        effectiveWarrantyMonths = (int)um.WarrantyLength;
                    }
                }
                // Zero months, meaning no warranty or a lifetime warranty, raises no warranty
                // event.
                if (effectiveWarrantyMonths > 0)
                {
                    // The expiry date is counted from now. For example, a 12-month warranty saved
                    // today gives a date one year ahead. AddMonths clamps the day to the end of a
                    // shorter month.
                    var WarrantyExpirydate = DateTime.UtcNow.AddMonths(effectiveWarrantyMonths);

                    var subscriptions = await ct.NotifySubscription.Where(z => z.EventType == NotifyEventType.UnitWarrantyExpiry).ToListAsync();
                    foreach (var sub in subscriptions)
                    {
                        //Is user with this subscription active?
                        if (!await UserBiz.UserIsActive(sub.UserId))
                            continue;

                        //Does this object have the right tags?
                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(pobj.Tags, sub.Tags))
                        {

                            var n = new NotifyEvent
                            {
                                EventType = NotifyEventType.UnitWarrantyExpiry,
                                UserId = sub.UserId,
                                AyaType = pobj.AyaType,
                                ObjectId = pobj.Id,
                                NotifySubscriptionId = sub.Id,
                                Name = pobj.Serial,
                                EventDate = WarrantyExpirydate
                            };
                            await ct.NotifyEvent.AddAsync(n);
                            log.LogDebug($"Adding NotifyEvent:  [{n.ToString()}]");
                            // Each event is saved as it is added, so the events written before a
                            // failure remain stored.
                            await ct.SaveChangesAsync();
                        }

                    }//end of foreach subscription to see if one fires or not
                }//end if wexpiry exists for this unit






                //CONTRACTEXPIRING
                //Is there a contract
                if (pobj.ContractId.HasValue)
                {
                    //Does contract expiring have a value?
                    if (pobj.ContractExpires.HasValue)
                    {
                        //grab the contract expiry date that exists
                        var WarrantyExpirydate = pobj.ContractExpires.Value;

                        var subscriptions = await ct.NotifySubscription.Where(z => z.EventType == NotifyEventType.ContractExpiring).ToListAsync();
                        foreach (var sub in subscriptions)
                        {
                            //Is user with this subscription active?
                            if (!await UserBiz.UserIsActive(sub.UserId))
                                continue;

                            //Does this object have the right tags?
                            if (NotifyEventHelper.ObjectHasAllSubscriptionTags(pobj.Tags, sub.Tags))
                            {

                                var n = new NotifyEvent
                                {
                                    EventType = NotifyEventType.ContractExpiring,
                                    UserId = sub.UserId,
                                    AyaType = pobj.AyaType,
                                    ObjectId = pobj.Id,
                                    NotifySubscriptionId = sub.Id,
                                    Name = pobj.Serial,
                                    EventDate = WarrantyExpirydate
                                };
                                await ct.NotifyEvent.AddAsync(n);
                                log.LogDebug($"Adding NotifyEvent:  [{n.ToString()}]");
                                await ct.SaveChangesAsync();
                            }

                        }//end of foreach subscription to see if one fires or not
                    }//end if contract expiry exists for this unit
                }

            }


        }//end of potential notify event

    }//eoc

}//eons
