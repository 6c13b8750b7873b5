/*
 * Handles customers for the API, the seeder, imports and jobs: create, read, update and delete,
 * each write validated and then followed by the event log, search index, tag repository and
 * notification steps in a fixed order, plus report and export rows, import and batch jobs. Each
 * instance is bound to one database context and one user's id, translation and roles, and it hands
 * these to the child business objects it makes while deleting. Errors collect on the instance
 * through AddError, so callers check for a null or false result and then read them; the import and
 * batch loops clear them before each record.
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
    internal class CustomerBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {
        /// <summary>
        /// Holds head office and contract names by kind and id while GetReportData builds its rows,
        /// so a name shared by many customers is queried once; a completed GetReportData clears it.
        /// </summary>
        VizCache vc = new VizCache();

        /// <summary>
        /// BizType fixes this object as Customer for every event log, search, tag and attachment
        /// call below.
        /// </summary>
        internal CustomerBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Customer;
        }

        /// <summary>
        /// With a request, the user id, translation and roles are read from httpContext.Items; the
        /// fallback below runs only when no request is given.
        /// </summary>
        internal static CustomerBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new CustomerBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            //no http context (seeder, jobs): user 1, BizAdmin, server default translation
            return new CustomerBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Customer.AnyAsync(z => z.Id == id);
        }

        internal async Task<Customer> CreateAsync(Customer newObject)
        {
            // Validation runs with no current object, so only the proposed values are checked; on
            // any error nothing is saved and null is returned with the errors left on this
            // instance.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);
            await ct.Customer.AddAsync(newObject);
            // The save comes before the event log and search index because both use newObject.Id,
            // which is filled in by the save.
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);
            // Notification handling runs last, after the customer and its keywords and tags are
            // stored.
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<Customer> GetAsync(long id, bool logTheGetEvent = true)
        {
            // AsNoTracking keeps the loaded copy out of the context, so PutAsync and DeleteAsync
            // can load with it and still pass their own objects on. A Retrieved event is logged
            // only when the customer exists and logTheGetEvent is true; internal reads pass false.
            var ret = await ct.Customer.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<Customer> PutAsync(Customer putObject)
        {
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // The client's Concurrency value must match the stored one before anything else runs;
            // for example a put carrying 5 against a stored 6 ends with CONCURRENCY_CONFLICT and
            // nothing saved.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            // Unlike CreateAsync, tags and custom fields are normalized before validation here, so
            // the validators see the cleaned values.
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            // dbObject is untracked, so both the stored and the proposed object go to ct.Replace.
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception at save time means the row changed or vanished after the
                // check above; ExistsAsync tells the two apart so the caller gets NOT_FOUND or
                // CONCURRENCY_CONFLICT.
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            // The old tags come from the stored copy, so the tag repository sees both sides of the
            // change.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> DeleteAsync(long id)
        {
            // Every return false inside this block leaves the transaction uncommitted, so
            // disposing it rolls back any contacts, notes or reviews already deleted.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }
                // The in-use checks run before any child is touched, so a customer still
                // referenced by units, work orders, quotes, PMs, service requests or purchase
                // orders is refused with nothing deleted.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;

                //customer contacts (outside users) and customer notes go with the customer
                var contactIdList = await ct.User.AsNoTracking().Where(z => z.CustomerId == id).Select(z => z.Id).ToListAsync();
                if (contactIdList.Count > 0)
                {
                    // Each child business object gets this user's id, translation and roles and
                    // the open transaction, so its deletes commit or roll back with the customer.
                    var userBiz = new UserBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var contactId in contactIdList)
                    {
                        if (!await userBiz.DeleteAsync(contactId, transaction))
                        {
                            // The first child that fails stops the whole delete; the message names
                            // the child and its id and carries that child's own errors.
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"CustomerContact [{contactId}]: {userBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }
                var noteIdList = await ct.CustomerNote.AsNoTracking().Where(z => z.CustomerId == id).Select(z => z.Id).ToListAsync();
                if (noteIdList.Count > 0)
                {
                    var noteBiz = new CustomerNoteBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var noteId in noteIdList)
                    {
                        if (!await noteBiz.DeleteAsync(noteId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"CustomerNote [{noteId}]: {noteBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }
                //reviews of this object go with it
                var reviewIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.Customer && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (reviewIdList.Count > 0)
                {
                    var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var reviewId in reviewIdList)
                    {
                        if (!await reviewBiz.DeleteAsync(reviewId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{reviewId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                // The customer row is removed only after all its contacts, notes and reviews are
                // gone.
                ct.Customer.Remove(dbObject);
                await ct.SaveChangesAsync();
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                // Event log, keywords, tags and attachments are cleaned up before the commit,
                // inside the same transaction.
                await transaction.CommitAsync();
                // The Deleted notification is raised only after the commit, using the object read
                // before removal.
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
                return true;
            }
        }

        /// <summary>
        /// New objects and changed objects take different keyword paths; CreateAsync passes true
        /// and PutAsync false.
        /// </summary>
        private async Task SearchIndexAsync(Customer obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, p);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        /// <summary>
        /// The parameters carry no id or translation, only the digested text; a customer that no
        /// longer exists gives empty parameters, because DigestSearchText returns at once on null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, p);
            return p;
        }

        /// <summary>
        /// Collects every searchable text field, tags and custom fields into searchParams; the same
        /// digest feeds both indexing and search summaries.
        /// </summary>
        public void DigestSearchText(Customer obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            searchParams.AddText(obj.Notes)
            .AddText(obj.Name)
            .AddText(obj.Wiki)
            .AddText(obj.Tags)
            .AddText(obj.WebAddress)
            .AddText(obj.AlertNotes)
            .AddText(obj.TechNotes)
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

        private async Task ValidateAsync(Customer proposedObj, Customer currentObj)
        {
            // A blank or whitespace-only name fails here, and the uniqueness query below is then
            // skipped because Name already has an error.
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

            //UNIQUE name
            if (!PropertyHasErrors("Name") && await ct.Customer.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");

            //a contract needs an expiry date (the contract expiring notification is built from it)
            if (proposedObj.ContractId != null && proposedObj.ContractExpires == null)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "ContractExpires");
            // Required and custom field rules apply only when a custom form is stored under the
            // Customer key; without one only the checks above run.
            var customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Customer.ToString());
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }
        }

        /// <summary>
        /// Each check adds its own error, so every kind of blocking reference is reported in one
        /// answer rather than only the first; purchase orders count only when they drop-ship to
        /// this customer.
        /// </summary>
        private async Task ValidateCanDeleteAsync(Customer inObj)
        {
            await AddInUseErrorIfAsync(await ct.Unit.AnyAsync(z => z.CustomerId == inObj.Id), "Unit");
            await AddInUseErrorIfAsync(await ct.WorkOrder.AnyAsync(z => z.CustomerId == inObj.Id), "WorkOrder");
            await AddInUseErrorIfAsync(await ct.Quote.AnyAsync(z => z.CustomerId == inObj.Id), "Quote");
            await AddInUseErrorIfAsync(await ct.PM.AnyAsync(z => z.CustomerId == inObj.Id), "PM");
            await AddInUseErrorIfAsync(await ct.CustomerServiceRequest.AnyAsync(z => z.CustomerId == inObj.Id), "CustomerServiceRequest");
            await AddInUseErrorIfAsync(await ct.PurchaseOrder.AnyAsync(z => z.DropShipToCustomerId == inObj.Id), "PurchaseOrder");
        }

        private async Task AddInUseErrorIfAsync(bool inUse, string translationKey)
        {
            // The blocking type's name is translated for the current user and reported under
            // generalerror.
            if (inUse)
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", await Translate(translationKey));
        }

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            // Ids are fetched 100 at a time; a selection of 250 ids runs as queries of 100, 100
            // and 50.
            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var batchResult = await ct.Customer.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                //keep the order of the selection
                var orderedBatchResult = from id in batch join z in batchResult on id equals z.Id select z;
                foreach (var o in orderedBatchResult)
                {
                    // Cancellation is checked before every row, and a cancelled render returns
                    // null instead of partial data.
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

        private async Task PopulateVizFields(Customer o)
        {
            // Names are filled only for set ids, each looked up once per kind and id through vc.
            if (o.HeadOfficeId != null)
            {
                if (!vc.Has("headoffice", o.HeadOfficeId))
                    vc.Add(await ct.HeadOffice.AsNoTracking().Where(x => x.Id == o.HeadOfficeId).Select(x => x.Name).FirstOrDefaultAsync(), "headoffice", o.HeadOfficeId);
                o.HeadOfficeViz = vc.Get("headoffice", o.HeadOfficeId);
            }
            if (o.ContractId != null)
            {
                if (!vc.Has("contract", o.ContractId))
                    vc.Add(await ct.Contract.AsNoTracking().Where(x => x.Id == o.ContractId).Select(x => x.Name).FirstOrDefaultAsync(), "contract", o.ContractId);
                o.ContractViz = vc.Get("contract", o.ContractId);
            }
        }

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Export reuses the report rows as they are, including the null result on
            // cancellation.
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        public async Task<List<string>> ImportData(AyImportData importData)
        {
            var ImportResult = new List<string>();
            // One tag is made per call, so every record of a single import carries the same
            // imported tag.
            var ImportTag = "imported-" + FileUtil.GetSafeDateFileName();
            var jsetSettings = new JsonSerializerSettings();
            jsetSettings.ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" });
            var jsset = JsonSerializer.CreateDefault(jsetSettings);
            foreach (JObject rec in importData.Data)
            {
                var incomingData = rec.ToObject<Customer>(jsset);
                // Custom fields are taken from the raw record as JSON text, matching the string
                // form the customer stores.
                if (rec["CustomFields"] != null)
                    incomingData.CustomFields = rec["CustomFields"].ToString();
                incomingData.Tags.Add(ImportTag);
                // Each record goes through CreateAsync, so it is validated, indexed and tagged
                // like any new customer.
                var dbObject = await CreateAsync(incomingData);
                if (dbObject == null)
                {
                    // A failed record is listed with a leading asterisk and its errors are cleared
                    // so the next record starts clean; successful ones end in ok.
                    ImportResult.Add("* " + incomingData.Name + " - " + GetErrorsAsString());
                    ClearErrors();
                }
                else
                    ImportResult.Add(incomingData.Name + " - ok");
            }
            return ImportResult;
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            // Only batch operations are accepted; any other job type throws.
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("CustomerBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList;
            long FailedObjectCount = 0;
            var jobData = JObject.Parse(job.JobInfo);
            // The job's idList is used when present; without it the batch covers every customer.
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.Customer.AsNoTracking().Select(z => z.Id).ToListAsync();

            bool SaveIt = false;
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting the last check more than a day back makes the first record report progress
            // and check for cancellation at once; after that both happen at most every five
            // seconds.
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            // CurrentRecord starts at -1 and is raised first, so the first progress shown is 0 of
            // the total.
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
                    // Errors are cleared per record so a failure on one customer is not reported
                    // again on the next.
                    ClearErrors();
                    Customer obj = null;
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            obj = await GetAsync(id, false);
                            // SaveIt is set from the tag operation's result, so only customers
                            // whose tags it changed are saved through PutAsync below.
                            SaveIt = TagBiz.ProcessBatchTagOperation(obj.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            if (!await DeleteAsync(id))
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        case JobSubType.DirectSMTP:
                            obj = await GetAsync(id, false);
                            //direct message, not a notification: no subscription or activity rules beyond these
                            if (obj != null && obj.Active && !string.IsNullOrWhiteSpace(obj.EmailAddress))
                            {
                                IMailer m = ServiceProviderProvider.Mailer;
                                try
                                {
                                    await m.SendEmailAsync(obj.EmailAddress, (string)jobData["subject"], (string)jobData["message"], ServerGlobalOpsSettingsCache.Notify);
                                    // With this pause and the 200 ms one below, each sent message
                                    // takes at least 700 ms of the run.
                                    await Task.Delay(500); //don't swamp the mail server
                                }
                                catch (Exception ex)
                                {
                                    FailedObjectCount++;
                                    await NotifyEventHelper.AddOpsProblemEvent("SMTP direct message failed", ex);
                                }
                            }
                            break;
                        default:
                            // This throw is inside the per-record try, so an unknown subtype is
                            // logged against each id in turn rather than ending the job.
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
                    await Task.Delay(200);
                }
                catch (Exception ex)
                {
                    // An exception on one record is logged and the loop goes on to the next id; it
                    // is not added to FailedObjectCount.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            // After a full run the final raise brings the count to the total; with 3 ids the last
            // progress shown is 3/3.
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount : "")}");
            // The job ends Completed only when no record was counted as failed, otherwise
            // CompletedWithErrors.
            await JobsBiz.UpdateJobStatusAsync(job.GId, FailedObjectCount == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);
        }

        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = ApplicationLogging.CreateLogger<CustomerBiz>();
            // Seeding and migration write many customers, so no notification work is done for
            // them.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            var proposed = (Customer)proposedObj;
            // Pending contract expiring events for this customer are cleared on every event,
            // delete included, so a changed expiry date replaces the old event and a deleted
            // customer leaves none.
            await NotifyEventHelper.ClearPriorEventsForObject(ct, AyaType.Customer, proposed.Id, NotifyEventType.ContractExpiring);
            // New events are made only on create or modify, and only when both a contract and its
            // expiry date are set.
            if ((ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified) && proposed.ContractId != null && proposed.ContractExpires != null)
            {
                var subs = await ct.NotifySubscription.Where(z => z.EventType == NotifyEventType.ContractExpiring).ToListAsync();
                foreach (var sub in subs)
                {
                    // A subscriber gets an event only while active and only when the customer
                    // carries all of the subscription's tags.
                    if (await UserBiz.UserIsActive(sub.UserId) && NotifyEventHelper.ObjectHasAllSubscriptionTags(proposed.Tags, sub.Tags))
                    {
                        // The event date is the contract's expiry date, so the event is tied to
                        // when the contract runs out.
                        var n = new NotifyEvent() { EventType = NotifyEventType.ContractExpiring, UserId = sub.UserId, AyaType = proposed.AyaType, ObjectId = proposed.Id, NotifySubscriptionId = sub.Id, Name = proposed.Name, EventDate = (DateTime)proposed.ContractExpires };
                        await ct.NotifyEvent.AddAsync(n);
                        log.LogDebug($"Adding NotifyEvent:  [{n}]");
                        await ct.SaveChangesAsync();
                    }
                }
            }
        }

        //accounting import list
        internal async Task<List<NameIdActiveItem>> GetNameIdActiveItemsAsync()
        {
            // Every customer, active or not, sorted by name, with only id, name and active flag
            // loaded.
            return await ct.Customer.AsNoTracking().OrderBy(z => z.Name).Select(z => new NameIdActiveItem { Id = z.Id, Name = z.Name, Active = z.Active }).ToListAsync();
        }

        //names of the customer's contacts (outside users of this customer)
        internal async Task<List<string>> GetContactNameListAsync(long customerId)
        {
            // Only active users of the customer type are listed, sorted by name.
            return await ct.User.AsNoTracking().Where(z => z.CustomerId == customerId && z.UserType == UserType.Customer && z.Active).OrderBy(z => z.Name).Select(z => z.Name).ToListAsync();
        }
    }//eoc
}//eons
