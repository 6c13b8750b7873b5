using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal class TaxCodeBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject
    , INotifiableObject
    {
        internal TaxCodeBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.TaxCode;
        }

        //STANDARD METHODS GET/GETLIST/PUT/POST/DELETE/ETC
        /// <summary>
        /// Biz object instantiation
        /// </summary>
        internal static TaxCodeBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            //need to be able to call from seeder etc
            if (httpContext != null)
                return new TaxCodeBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            // With no HTTP context, as from the seeder, work is attributed to user 1 with BizAdmin
            // roles and the default translation.
            return new TaxCodeBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }



        /// <summary>
        /// Determine if an id exists on file
        /// </summary>
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.TaxCode.AnyAsync(z => z.Id == id);
        }



        /// <summary>
        /// Create a TaxCode
        /// Performs validation and returns a populated object for the client
        /// or null on failure
        ///</summary>
        internal async Task<TaxCode> CreateAsync(TaxCode newObject)
        {
            //VALIDATE
            await ValidateAsync(newObject, null);
            // Nothing is saved, logged or indexed when validation fails; the caller gets null and
            // reads the errors.
            if (HasErrors)
                return null;

            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            //NEW TAGS, COMPACT JSON FIELDS
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            // PROCESS
            await ct.TaxCode.AddAsync(newObject);
            // Saved first so the new Id exists before event log, search index and notification use
            // it.
            await ct.SaveChangesAsync();

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //SEARCH INDEXING
            await SearchIndexAsync(newObject, true);

            //TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            //NOTIFICATION EVENT
            await HandlePotentialNotificationEvent(ayaEvent: AyaEvent.Created, proposedObj: newObject);
            return newObject;
        }



        /// <summary>
        /// Get a single object
        /// </summary>
        internal async Task<TaxCode> GetAsync(long id, bool logTheGetEvent = true)
        {
            // AsNoTracking keeps this copy detached, so PutAsync can hand it to Replace together
            // with the incoming object.
            var ret = await ct.TaxCode.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);
            //EVENT LOG
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        /// <summary>
        /// Update a TaxCode
        /// Performs validation and returns a populated object for the client
        /// or null on failure
        /// </summary>
        internal async Task<TaxCode> PutAsync(TaxCode putObject)
        {
            //Get the full object from disk
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            //Check concurrency
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            // Tags and custom fields are normalized before validation, so validators and
            // uniqueness checks see stored form.
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            //COMPACT JSON
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            //PROCESS PUT
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Check if still exists or was deleted
                if (!await ExistsAsync(putObject.Id))
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                }
                return null;
            }

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            //SEARCH INDEXING
            await SearchIndexAsync(putObject, false);

            //TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            //NOTIFICATION EVENT
            await HandlePotentialNotificationEvent(ayaEvent: AyaEvent.Modified, proposedObj: putObject, currentObj: dbObject);

            return putObject;
        }

        /// <summary>
        /// Delete a TaxCode
        /// </summary>
        internal async Task<bool> DeleteAsync(long id)
        {
            // Reviews, the tax code, the event log, search keywords, tags and attachments are all
            // removed under one transaction.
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

                //remove dependencies if any (reviews)
                var deps = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.TaxCode && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (deps.Count() > 0)
                {
                    var bizDep = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var ItemId in deps)
                    {
                        // Each dependent review is deleted inside this transaction. The first
                        // failure stops the delete and reports which review failed.
                        if (!await bizDep.DeleteAsync(ItemId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, "Review [" + ItemId + "]: " + bizDep.GetErrorsAsString());
                            return false;
                        }
                    }
                }

                //DELETE THE OBJECT
                ct.TaxCode.Remove(dbObject);

                // Saved before the log, search, tag and attachment cleanup, which all expect the
                // row to be gone already.
                await ct.SaveChangesAsync();//save now in case called by handler that expects it but can't call it because wants to decouple
                //EVENT PRE LOG after all operations because it's an attributed owned entity and normal handler can't handle it being deleted first
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);

                //DELETE SEARCH INDEX
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

                //REMOVE FROM TAGS
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

                //remove attachments
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

                // Commit comes only after every cleanup step has succeeded.
                await transaction.CommitAsync();

                //NOTIFICATION EVENT
                await HandlePotentialNotificationEvent(ayaEvent: AyaEvent.Deleted, proposedObj: dbObject);
                return true;
            }
        }

        /// <summary>
        /// Add or update search index
        /// </summary>
        private async Task SearchIndexAsync(TaxCode obj, bool isNew)
        {
            var so = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);

            DigestSearchText(obj, so);

            if (isNew)
            {
                await Search.ProcessNewObjectKeywordsAsync(so);
            }
            else
            {
                await Search.ProcessUpdatedObjectKeywordsAsync(so);
            }
        }//eo SearchIndex



        /// <summary>
        /// Return a search result summary for this object based on passed in search fields in IBizSearchResult format
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var full = await GetAsync(id, false);
            var z = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(full, z);
            return z;
        }//eofunc

        /// <summary>
        /// Digest an object for the search index by populating the SearchParams with the relevant fields converted to strings
        /// </summary>
        public void DigestSearchText(TaxCode obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            // GetAsync returns null for an unknown id, so the summary stays empty instead of
            // throwing.
            if (obj == null)
                return;

            // Notes, name, wiki, tags and custom fields are the only text indexed for search.
            searchParams.AddText(obj.Notes).AddText(obj.Name).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
        }



        /// <summary>
        /// Validate the proposed object
        ///
        /// There are two levels of validation
        /// 1. Insuring the properties coming from the client are valid
        /// 2. Business logic that makes sure it's ok to do the operation
        ///  this is usually things like deleting that mess up references, etc
        ///
        /// </summary>
        private async Task ValidateAsync(TaxCode proposedObj, TaxCode currentObj)
        {
            bool isNew = currentObj == null;
            //special circumstance here
            //default tax code cannot be deleted or made inactive, if it's one of the three Ids, only can change the tax rates
            bool isGlobalDefault = (!isNew && ServerGlobalBizSettings.Cache.TaxPartPurchaseId == proposedObj.Id) || ServerGlobalBizSettings.Cache.TaxPartSaleId == proposedObj.Id || ServerGlobalBizSettings.Cache.TaxRateSaleId == proposedObj.Id;
            if (!isNew)
            {
                //can't change the rates if in use
                if (proposedObj.TaxAPct != currentObj.TaxAPct || proposedObj.TaxBPct != currentObj.TaxBPct || proposedObj.TaxOnTax != currentObj.TaxOnTax)
                {

                    if (isGlobalDefault)
                    {
                        string t1 = await Translate("AdministrationGlobalSettings");
                        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t1);
                    }


                    // Referential checks run only when a rate or TaxOnTax changes. Name, notes and
                    // tags can still be edited on codes that are in use.
                    if (await ct.PurchaseOrderItem.AnyAsync(x => x.PurchaseTaxCodeId == proposedObj.Id))
                    {
                        string t = await Translate("PurchaseOrder");
                        // Every check runs without stopping early, so the client sees every kind
                        // of record using this code at once.
                        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
                    }


                    if (await ct.WorkOrderItemTravel.AnyAsync(x => x.TaxCodeSaleId == proposedObj.Id))
                    {
                        string t = await Translate("WorkOrderItemTravel");
                        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
                    }
                    if (await ct.WorkOrderItemPart.AnyAsync(x => x.TaxPartSaleId == proposedObj.Id))
                    {
                        string t = await Translate("WorkOrderItemPart");
                        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
                    }
                    if (await ct.WorkOrderItemLoan.AnyAsync(x => x.TaxCodeId == proposedObj.Id))
                    {
                        string t = await Translate("WorkOrderItemLoan");
                        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
                    }
                    if (await ct.WorkOrderItemLabor.AnyAsync(x => x.TaxCodeSaleId == proposedObj.Id))
                    {
                        string t = await Translate("WorkOrderItemLabor");
                        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
                    }
                    if (await ct.WorkOrderItemExpense.AnyAsync(x => x.ChargeTaxCodeId == proposedObj.Id))
                    {
                        string t = await Translate("WorkOrderItemExpense");
                        AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
                    }
                }//eof can't change if in use
            }

            // Any default tax code must stay active; only its rates can be changed, subject to the
            // checks above.
            if (isGlobalDefault && !proposedObj.Active)
            {
                string t1 = await Translate("TaxCodeDefault");
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Active", t1);
            }



            //REQUIRED PROPERTY CHECKS
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");



            //CHECK UNIQUE
            if (!PropertyHasErrors("Name") && await ct.TaxCode.AnyAsync(m => m.Name == proposedObj.Name && m.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");

            //CUSTOM FIELDS - check for required and that the data is valid
            FormCustom customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(x => x.FormKey == AyaType.TaxCode.ToString());
            // Custom field rules apply only when a custom form has been defined for tax codes.
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }

        }//eofunc validate


        /// <summary>
        /// Validate if it's ok to delete this object
        /// Here we are removing the small set of objects that don't officially participate in the biz rules
        /// but which should not be removed if they exist and the admin tries to delete the object
        /// </summary>
        private async Task ValidateCanDeleteAsync(TaxCode inObj)
        {
            //can't delete defaults
            if (ServerGlobalBizSettings.Cache.TaxPartPurchaseId == inObj.Id || ServerGlobalBizSettings.Cache.TaxPartSaleId == inObj.Id || ServerGlobalBizSettings.Cache.TaxRateSaleId == inObj.Id)
            {
                // Any of the three global default ids blocks deletion, whether or not records also
                // use the code.
                var t1 = await Translate("TaxCodeDefault");
                AddError(ApiErrorCode.INVALID_OPERATION, "generalerror", t1);
            }

            // These checks mirror the in-use checks in ValidateAsync, so any referencing line item
            // blocks deletion.
            if (await ct.PurchaseOrderItem.AnyAsync(x => x.PurchaseTaxCodeId == inObj.Id))
            {
                string t = await Translate("PurchaseOrder");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
            }


            if (await ct.WorkOrderItemTravel.AnyAsync(x => x.TaxCodeSaleId == inObj.Id))
            {
                string t = await Translate("WorkOrderItemTravel");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
            }
            if (await ct.WorkOrderItemPart.AnyAsync(x => x.TaxPartSaleId == inObj.Id))
            {
                string t = await Translate("WorkOrderItemPart");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
            }
            if (await ct.WorkOrderItemLoan.AnyAsync(x => x.TaxCodeId == inObj.Id))
            {
                string t = await Translate("WorkOrderItemLoan");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
            }
            if (await ct.WorkOrderItemLabor.AnyAsync(x => x.TaxCodeSaleId == inObj.Id))
            {
                string t = await Translate("WorkOrderItemLabor");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
            }
            if (await ct.WorkOrderItemExpense.AnyAsync(x => x.ChargeTaxCodeId == inObj.Id))
            {
                string t = await Translate("WorkOrderItemExpense");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", t);
            }

        }//eo ValidateCanDeleteAsync




        //BATCH JOB SUPPORT METHODS
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, System.Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();

            while (idList.Any())
            {
                // Ids are fetched in pages of 100 to keep each IN query bounded. For example, 250
                // ids run as 100, 100, then 50.
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();

                var recordQuery = ct.TaxCode.AsNoTracking().Where(z => batch.Contains(z.Id));

                // Joining from the batch ids, not from the query result, keeps the rows in the
                // order the user selected them. Ids with no matching row drop out.
                var pageQueryResult = from id in batch
                                      join o in await recordQuery.ToArrayAsync() on id equals o.Id
                                      select o;

                foreach (var rec in pageQueryResult)
                {
                    // A cancelled report render returns null instead of partial data.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;

                    // CustomFields is stored as a JSON string. It is parsed into a real object so
                    // report templates can reach its fields instead of seeing an escaped string.
                    var itemWithFixedFields = JObject.FromObject(rec);

                    //CustomFIELDS- have to add them not embed as string
                    if (!JsonUtil.JTokenIsNullOrEmpty(itemWithFixedFields["CustomFields"]))
                        itemWithFixedFields["CustomFields"] = JObject.Parse((string)itemWithFixedFields["CustomFields"]);

                    ReportData.Add(itemWithFixedFields);
                }


            }

            return ReportData;
        }

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, System.Guid jobId)
        {
            // Export uses exactly the same shape as report data.
            return await GetReportData(dataListSelectedRequest, jobId);
        }//eofunc exporttojObject

        public async Task<List<string>> ImportData(AyImportData importData)
        {
            //A place to put the results
            List<string> ImportResult = new List<string>();

            //Need to know what tag identifies these as being part of that import
            var ImportTag = "imported-" + AyaNova.Util.FileUtil.GetSafeDateFileName();

            //go through the import data records one by one
            var jsetSettings = new JsonSerializerSettings();
            jsetSettings.ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" });
            var jsset = JsonSerializer.CreateDefault(jsetSettings);
            foreach (JObject rec in importData.Data)
            {
                // The serializer is configured with Concurrency, Id and CustomFields. CustomFields
                // is then copied raw from the record, and each record goes through CreateAsync as
                // a new object.
                var incomingData = rec.ToObject<TaxCode>(jsset);

                //workaround custom fields serialize bug
                if (rec["CustomFields"] != null)
                    incomingData.CustomFields = rec["CustomFields"].ToString();

                //Tag it
                incomingData.Tags.Add(ImportTag);

                var dbObject = await CreateAsync(incomingData);
                if (dbObject == null)
                {
                    // A failed record is reported with a leading "*". Errors are cleared so the
                    // next record is not rejected by HasErrors carried over from this one.
                    ImportResult.Add("* " + incomingData.Name + " - " + GetErrorsAsString());
                    ClearErrors();
                }
                else
                {
                    ImportResult.Add(incomingData.Name + " - ok");
                }

            }//end of all records


            return ImportResult;
        }//eofunc

        /// <summary>
        /// Handle a job
        ///  
        /// </summary>
        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;

                default:
                    // Only batch core object operations are handled; any other job type throws.
                    throw new ArgumentOutOfRangeException("TaxCodeBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }//eoHandleJobAsync


        /// <summary>
        /// Process a batch job
        /// </summary>
        private async Task ProcessBatchJobAsync(OpsJob job)
        {

            //Mark job as in progress
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);

            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");

            //Get total count for progress monitoring
            List<long> idList = new List<long>();
            long FailedObjectCount = 0;
            JObject jobData = JObject.Parse(job.JobInfo);
            //Specific IDs: 
            if (jobData.ContainsKey("idList"))
            {
                // An explicit idList in the job info limits the job to those ids; without it,
                // every tax code is processed.
                idList = (jobData["idList"] as JArray).ToObject<List<long>>();
            }
            else
            {
                //all
                idList = await ct.TaxCode.AsNoTracking().Select(z => z.Id).ToListAsync();
            }



            //Monitor progress so job can be cancelled
            bool SaveIt = false;
            // A progress write and cancel check runs at most once every 5 seconds, not on every
            // record.
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting more than a day in the past makes the first pass of the loop always trigger
            // a progress and cancel check, which then sets the timer properly.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));// so it runs right at the start and sets the timer properly
            long TotalRecords = idList.LongCount();
            // Starts at -1 because it is incremented before use, so the first record reports as 0.
            // The final report adds one more, so with 3 ids the last pass leaves 2 and the job
            // ends at "3/3".
            long CurrentRecord = -1;
            foreach (long id in idList)
            {
                try
                {
                    CurrentRecord++;
                    //progress and cancel
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        var status = await JobsBiz.GetJobStatusAsync(job.GId);
                        // Cancelling stops at the next check, so up to about 5 seconds of records
                        // may still be processed after the request.
                        if (status == JobStatus.CancelRequested)
                        {
                            //EXIT NOW!
                            break;
                        }
                        else
                        {
                            LastProgressCheck = DateTime.UtcNow;
                        }
                    }
                    SaveIt = false;
                    // Errors pile up on this object across calls, so they must be cleared per
                    // record. Otherwise one failure would make every later PutAsync or DeleteAsync
                    // report failure.
                    ClearErrors();
                    //Execute operation
                    TaxCode tagYesDoSomethingObject = null;
                    // Delete loads nothing here, because DeleteAsync does its own lookup and
                    // validation.
                    if (job.SubType != JobSubType.Delete)
                        tagYesDoSomethingObject = await GetAsync(id, false);    //exception for delete to avoid validation problems

                    switch (job.SubType)
                    {
                        case JobSubType.TagAddAny:
                        case JobSubType.TagAdd:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagReplaceAny:
                        case JobSubType.TagReplace:
                            // SaveIt is true only when the tag operation changed the tag list, so
                            // unchanged records skip a write and its event log.
                            SaveIt = TagBiz.ProcessBatchTagOperation(tagYesDoSomethingObject.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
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
                    }//eo switch

                    //if object updated send it back to the DB
                    if (SaveIt)
                    {
                        // PutAsync runs full validation again, including the concurrency check
                        // against the copy just read.
                        tagYesDoSomethingObject = await PutAsync(tagYesDoSomethingObject);
                        if (tagYesDoSomethingObject == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }

                    // A 200 ms pause per record, so a run of 1,000 records takes at least 200
                    // seconds.
                    await Task.Delay(200);//slow it down so other processes have a chance to operate and job isn't so intensive

                    tagYesDoSomethingObject = null;
                }
                catch (Exception ex)
                {
                    // An exception on one record is logged and the loop moves on to the next id.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }//eofor



            //Finished
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");

            // The summary gives the total ids requested and adds the failed count only when it is
            // above zero.
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount : "")}");

            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);

        }//eofunc




        /// <summary>
        /// Client app has made a change to an object
        /// </summary>
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var logger = ApplicationLogging.CreateLogger<TaxCodeBiz>();

            // Seeding and migration create or change many objects, and notifying on each of them
            // is skipped.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            //Log it
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            bool isNew = currentObj == null;

            //fire off a notifications if needed
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);


            //The business logic already handles the default tax code's built-in behaviors (not allowing delete, rate change or active change etc)
            //so there is no special case handling here

        }//eofunc


    }//eoc
}//eons
