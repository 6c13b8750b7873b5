/*
 * Handles customer service requests: creating, reading, updating and deleting them, and feeding
 * them to search, reports, exports, batch jobs and notifications. Each write runs validation, a
 * database save, then the event log, search index, tag repository and notification steps in that
 * order. Errors are gathered on the BizObject base rather than thrown, and a null or false result
 * tells the caller to read them. Deletion runs inside a transaction that first removes the
 * request's reviews. Reports and exports share one path that fills display-name fields through a
 * per-instance name cache and lazily loaded enum lists, while batch jobs reuse GetAsync, PutAsync
 * and DeleteAsync for each id.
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
    internal class CustomerServiceRequestBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, INotifiableObject
    {
        /// <summary>
        /// Name cache keyed by kind and id, kept for the life of this instance so a customer, user
        /// or unit repeated across one report's rows costs one query; GetReportData clears it at
        /// the end.
        /// </summary>
        VizCache vc = new VizCache();
        /// <summary>
        /// Translated enum name lists, loaded on first use by PopulateVizFields and reused for
        /// every later row handled by this instance.
        /// </summary>
        private List<NameIdItem> statusEnumList = null;
        private List<NameIdItem> priorityEnumList = null;

        internal CustomerServiceRequestBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.CustomerServiceRequest;
        }

        internal static CustomerServiceRequestBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new CustomerServiceRequestBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            //no http context (seeder, jobs): user 1, BizAdmin, server default translation
            return new CustomerServiceRequestBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.CustomerServiceRequest.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Returns null when an authorization or validation error was recorded, otherwise the saved
        /// object whose Id the database assigned in SaveChangesAsync; the event log, search index
        /// and notification steps after the save all rely on that Id.
        /// </summary>
        internal async Task<CustomerServiceRequest> CreateAsync(CustomerServiceRequest newObject)
        {
            //a request is made by the user posting it unless the poster names someone else
            if (newObject.RequestedByUserId == 0)
                newObject.RequestedByUserId = UserId;
            //a customer contact can only make requests for their own customer
            var poster = await ct.User.AsNoTracking().Where(z => z.Id == UserId).Select(z => new { z.UserType, z.CustomerId, z.HeadOfficeId }).FirstOrDefaultAsync();
            // Customer-type users get the customer from their own account, overriding any posted
            // CustomerId; if the poster row is missing, neither this rule nor the head-office rule
            // applies.
            if (poster != null && poster.UserType == UserType.Customer && poster.CustomerId != null)
                newObject.CustomerId = (long)poster.CustomerId;
            // Head-office users may post only for a customer whose HeadOfficeId matches theirs; a
            // poster under head office 7 naming a customer under head office 9 gets NOT_AUTHORIZED
            // and nothing is saved.
            if (poster != null && poster.UserType == UserType.HeadOffice && !await ct.Customer.AnyAsync(z => z.Id == newObject.CustomerId && z.HeadOfficeId == poster.HeadOfficeId))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "CustomerId");
                return null;
            }
            // Validation only adds errors, so several field errors can be reported at once;
            // HasErrors after the call is what stops the save.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);
            await ct.CustomerServiceRequest.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            // Passing true indexes the keywords as a new object rather than as an update.
            await SearchIndexAsync(newObject, true);
            // Null as the previous tag list means every tag on the new object counts as newly
            // used.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        /// <summary>
        /// The Retrieved event is written only when a row was found and logTheGetEvent is true;
        /// callers in this class pass false so updates, deletes, summaries and batch jobs do not
        /// log reads.
        /// </summary>
        internal async Task<CustomerServiceRequest> GetAsync(long id, bool logTheGetEvent = true)
        {
            // AsNoTracking leaves the returned object detached from the context, so changes to it
            // are not saved unless it is passed to a later write.
            var ret = await ct.CustomerServiceRequest.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<CustomerServiceRequest> PutAsync(CustomerServiceRequest putObject)
        {
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // If the client's copy was read before another save, its concurrency token differs and
            // the update is refused before validation runs.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            // Tags and custom fields are normalized before validation so the validators see the
            // form that will be stored.
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            // Replace is given both the stored copy and the incoming object; the save below can
            // still raise a concurrency exception if the row changed after the check above.
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on save becomes NOT_FOUND when the row has since been
                // deleted, otherwise CONCURRENCY_CONFLICT.
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            await SearchIndexAsync(putObject, false);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
            // The stored copy goes along as currentObj so HandlePotentialNotificationEvent can
            // compare the old and new Status.
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> DeleteAsync(long id)
        {
            // Every database step up to CommitAsync shares this transaction, including the review
            // deletions; any early return leaves it uncommitted, so disposing it rolls those
            // deletions back.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }
                // Deletion is refused when any work order item was created from this request.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;
                //reviews of this object go with it
                var reviewIdList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.CustomerServiceRequest && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                if (reviewIdList.Count > 0)
                {
                    var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var reviewId in reviewIdList)
                    {
                        // Each review is deleted through ReviewBiz in the same transaction; the
                        // first failure stops the loop and its errors are copied into this
                        // object's errors.
                        if (!await reviewBiz.DeleteAsync(reviewId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{reviewId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                ct.CustomerServiceRequest.Remove(dbObject);
                await ct.SaveChangesAsync();
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                // Commit comes only after the event log, search keywords, tags and attachments are
                // cleared, so an exception in any of those steps leaves the database transaction
                // uncommitted.
                await transaction.CommitAsync();
                // Notification runs after the commit, using the deleted object's last stored
                // values.
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
                return true;
            }
        }

        private async Task SearchIndexAsync(CustomerServiceRequest obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, p);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        /// <summary>
        /// Builds the same keyword set as indexing without logging a read; an id with no row yields
        /// empty parameters because DigestSearchText returns early on null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, p);
            return p;
        }

        public void DigestSearchText(CustomerServiceRequest obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            searchParams.AddText(obj.Notes)
            .AddText(obj.Name)
            .AddText(obj.Wiki)
            .AddText(obj.Tags)
            .AddText(obj.CustomerReferenceNumber)
            .AddCustomFields(obj.CustomFields);
        }

        private async Task ValidateAsync(CustomerServiceRequest proposedObj, CustomerServiceRequest currentObj)
        {
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

            // A CustomerId of 0 fails without a query; any other value must match an existing
            // customer.
            if (proposedObj.CustomerId == 0 || !await ct.Customer.AnyAsync(z => z.Id == proposedObj.CustomerId))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "CustomerId");
            if (proposedObj.RequestedByUserId == 0 || !await ct.User.AnyAsync(z => z.Id == proposedObj.RequestedByUserId))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "RequestedByUserId");
            // A unit is optional, but when set it must belong to the request's own customer: unit
            // 5 owned by customer 3 is rejected on a request for customer 4.
            if (proposedObj.UnitId != null && !await ct.Unit.AnyAsync(z => z.Id == proposedObj.UnitId && z.CustomerId == proposedObj.CustomerId))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UnitId");
            // The custom form is looked up with the type name as its key; when none exists, no
            // required-field or custom-field rules apply.
            var customForm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.CustomerServiceRequest.ToString());
            if (customForm != null)
            {
                RequiredFieldsValidator.Validate(this, customForm, proposedObj);
                CustomFieldsValidator.Validate(this, customForm, proposedObj.CustomFields);
            }
        }

        private async Task ValidateCanDeleteAsync(CustomerServiceRequest inObj)
        {
            await AddInUseErrorIfAsync(await ct.WorkOrderItem.AnyAsync(z => z.FromCSRId == inObj.Id), "WorkOrderItem");
        }

        /// <summary>
        /// The error text is the translation of the key, so the message names the kind of record
        /// that still refers to this one.
        /// </summary>
        private async Task AddInUseErrorIfAsync(bool inUse, string translationKey)
        {
            if (inUse)
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", await Translate(translationKey));
        }

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            // Ids are handled in batches so each query's id list holds at most 100 values; 250
            // selected ids run as batches of 100, 100 and 50.
            while (idList.Any())
            {
                var batch = idList.Take(100);
                // Take is deferred but keeps the array it was called on, so reassigning idList
                // here does not change the current batch.
                idList = idList.Skip(100).ToArray();
                var batchResult = await ct.CustomerServiceRequest.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                //keep the order of the selection
                var orderedBatchResult = from id in batch join z in batchResult on id equals z.Id select z;
                foreach (var o in orderedBatchResult)
                {
                    // A cancelled render makes the whole result null rather than a partial array.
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

        private async Task PopulateVizFields(CustomerServiceRequest o)
        {
            // Each lookup checks the cache first, so a customer shared by many rows is queried
            // once per instance; a missing customer caches a null name.
            if (!vc.Has("customer", o.CustomerId))
                vc.Add(await ct.Customer.AsNoTracking().Where(x => x.Id == o.CustomerId).Select(x => x.Name).FirstOrDefaultAsync(), "customer", o.CustomerId);
            o.CustomerViz = vc.Get("customer", o.CustomerId);
            if (!vc.Has("user", o.RequestedByUserId))
                vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.RequestedByUserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.RequestedByUserId);
            o.RequestedByUserViz = vc.Get("user", o.RequestedByUserId);
            if (o.UnitId != null)
            {
                if (!vc.Has("unit", o.UnitId))
                    vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.UnitId).Select(x => x.Serial).FirstOrDefaultAsync(), "unit", o.UnitId);
                o.UnitViz = vc.Get("unit", o.UnitId);
            }
            if (o.WorkOrderItemId != null)
            {
                // The work order serial takes two queries, from item to work order id and then to
                // the serial; if the item row is missing, wid is 0 and the second query looks for
                // work order 0.
                var wid = await ct.WorkOrderItem.AsNoTracking().Where(x => x.Id == o.WorkOrderItemId).Select(x => x.WorkOrderId).FirstOrDefaultAsync();
                o.WorkOrderSerialViz = (await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid).Select(x => x.Serial).FirstOrDefaultAsync()).ToString();
            }
            // Enum names are fetched in the current user's translation the first time any row
            // needs them.
            if (statusEnumList == null)
                statusEnumList = await Api.Controllers.EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(CustomerServiceRequestStatus).ToString()), UserTranslationId, CurrentUserRoles);
            if (priorityEnumList == null)
                priorityEnumList = await Api.Controllers.EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(CustomerServiceRequestPriority).ToString()), UserTranslationId, CurrentUserRoles);
            // Status and priority are matched by integer value, so Priority ASAP (1) takes the
            // name whose Id is 1; no match leaves the field null.
            o.StatusViz = statusEnumList.Where(x => x.Id == (long)o.Status).Select(x => x.Name).FirstOrDefault();
            o.PriorityViz = priorityEnumList.Where(x => x.Id == (long)o.Priority).Select(x => x.Name).FirstOrDefault();
        }

        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Export returns exactly the report rows, including display fields and parsed custom
            // fields.
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            // Only batch operations are handled; any other job type throws.
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("CustomerServiceRequestBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList;
            long FailedObjectCount = 0;
            var jobData = JObject.Parse(job.JobInfo);
            // An idList in the job info limits the job to those ids; without one, every request in
            // the table is processed.
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.CustomerServiceRequest.AsNoTracking().Select(z => z.Id).ToListAsync();

            bool SaveIt = false;
            // Progress is written and cancellation checked at most once every five seconds.
            var ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Setting the last check more than a day back means the first id always reports
            // progress and checks for cancellation.
            var LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            // Starting at -1 makes the first increment give 0, so progress counts the records
            // finished before the current one, e.g. "0/40" for the first of 40.
            long CurrentRecord = -1;
            foreach (var id in idList)
            {
                try
                {
                    CurrentRecord++;
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        // A cancel request stops the loop before the current id is handled.
                        if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                            break;
                        LastProgressCheck = DateTime.UtcNow;
                    }
                    SaveIt = false;
                    // Errors are cleared for each id because PutAsync and DeleteAsync stop on
                    // HasErrors; without this, one failed id would fail every id after it.
                    ClearErrors();
                    CustomerServiceRequest obj = null;
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // A missing row leaves obj null, so reading obj.Tags throws and the
                            // catch below logs that id.
                            obj = await GetAsync(id, false);
                            // The tag helper edits obj.Tags in place and returns whether the
                            // object needs saving; toTag is read only when the job info contains
                            // it.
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
                        // Saving goes through PutAsync with the token just read, so validation,
                        // indexing, tag counts and notifications run as for any normal update.
                        obj = await PutAsync(obj);
                        if (obj == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }
                    // Each id is followed by a 200 ms pause, so 100 ids take at least 20 seconds.
                    await Task.Delay(200);
                }
                catch (Exception ex)
                {
                    // An exception for one id is logged and the loop moves on; it does not raise
                    // FailedObjectCount, so it alone does not make the job CompletedWithErrors.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }
            // After a full run CurrentRecord holds the last index, so the pre-increment reports
            // "40/40" for 40 ids.
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, FailedObjectCount == 0 ? JobStatus.Completed : JobStatus.CompletedWithErrors);
        }

        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var log = ApplicationLogging.CreateLogger<CustomerServiceRequestBiz>();
            // Seeding and migration skip all notification processing, both standard and customer.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

            //the customer hears when their request is accepted or declined
            var proposed = (CustomerServiceRequest)proposedObj;
            var current = (CustomerServiceRequest)currentObj;
            // Customer notices go out only on an update that moves Status to Accepted or Declined
            // from a different value; creation, deletion and a save that keeps the status send
            // none.
            if (ayaEvent == AyaEvent.Modified && current != null && current.Status != proposed.Status
                && (proposed.Status == CustomerServiceRequestStatus.Accepted || proposed.Status == CustomerServiceRequestStatus.Declined))
            {
                // Declined maps to the CSRRejected event type.
                var eventType = proposed.Status == CustomerServiceRequestStatus.Accepted ? NotifyEventType.CSRAccepted : NotifyEventType.CSRRejected;
                var cust = await ct.Customer.AsNoTracking().Where(x => x.Id == proposed.CustomerId).Select(x => new { x.Active, x.Tags, x.EmailAddress }).FirstOrDefaultAsync();
                // The customer must be active and have an email address, otherwise no notice is
                // queued.
                if (cust != null && cust.Active && !string.IsNullOrWhiteSpace(cust.EmailAddress))
                {
                    // Subscriptions are scanned in Id order and the first whose object tags and
                    // customer tags are all present wins, so at most one CustomerNotifyEvent is
                    // added per status change.
                    var subs = await ct.CustomerNotifySubscription.AsNoTracking().Where(z => z.EventType == eventType).OrderBy(z => z.Id).ToListAsync();
                    foreach (var sub in subs)
                    {
                        if (NotifyEventHelper.ObjectHasAllSubscriptionTags(proposed.Tags, sub.Tags) && NotifyEventHelper.ObjectHasAllSubscriptionTags(cust.Tags, sub.CustomerTags))
                        {
                            var cne = new CustomerNotifyEvent() { EventType = eventType, CustomerId = proposed.CustomerId, AyaType = AyaType.CustomerServiceRequest, ObjectId = proposed.Id, Name = proposed.Name, CustomerNotifySubscriptionId = sub.Id };
                            await ct.CustomerNotifyEvent.AddAsync(cne);
                            log.LogDebug($"Adding CustomerNotifyEvent:  [{cne}]");
                            await ct.SaveChangesAsync();
                            break; //one notice per customer
                        }
                    }
                }
            }
        }
    }//eoc
}//eons
