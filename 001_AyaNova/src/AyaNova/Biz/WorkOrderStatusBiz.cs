using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
namespace AyaNova.Biz
{
    /// <summary>
    /// Business rules for work-order status records: create, read, update and delete with
    /// validation, event logging, review clean-up and search indexing. Errors collect on the base
    /// object and callers get null or false when HasErrors is set.
    /// </summary>
    internal class WorkOrderStatusBiz : BizObject, ISearchAbleObject
    {

        ///////////////////////////////////////////////////////////
        //
        internal WorkOrderStatusBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.WorkOrderStatus;
        }//ctor

        /// <summary>
        /// Without an HTTP context the object acts as user 1 with BizAdmin roles and the default
        /// translation. Callers outside a request get full admin rights.
        /// </summary>
        internal static WorkOrderStatusBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new WorkOrderStatusBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));

            return new WorkOrderStatusBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }//end GetBiz


        ///<summary>
        /// Returns true if exists
        ///</summary>		
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.WorkOrderStatus.AnyAsync(z => z.Id == id);
        }
        ///<summary>
        /// Create a new object
        ///</summary>		
        internal async Task<WorkOrderStatus> CreateAsync(WorkOrderStatus newObject)
        {
            //validate
            await ValidateAsync(newObject, null);
            // Validation errors stop the create before anything is added to the context, so
            // nothing is saved.
            if (HasErrors)
                return null;

            //Handle specifics for create
            //Create dependencies if applicable
            //other stuff
            await ct.WorkOrderStatus.AddAsync(newObject);

            // Saved before the event is logged, because the new Id exists only after SaveChanges
            // and both the event and the search index need it.
            await ct.SaveChangesAsync();
            //log event and save context
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //SEARCH NOTIFY INDEX
            await SearchIndexAsync(newObject, true);

            //return updated object
            return newObject;
        }

        ///<summary>
        /// Retrieve an object
        ///</summary>
        internal async Task<WorkOrderStatus> GetAsync(long id, bool logTheGetEvent = true)
        {
            // AsNoTracking means the returned entity is detached. PutAsync and DeleteAsync rely on
            // the context to attach or replace it.
            WorkOrderStatus ret = await ct.WorkOrderStatus.AsNoTracking()
                .SingleOrDefaultAsync(m => m.Id == id);
            // Internal callers pass false so that updates, deletes and search previews don't
            // record a Retrieved event.
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }//end get

        ///<summary>
        /// Update an object
        ///</summary>
        internal async Task<WorkOrderStatus> PutAsync(WorkOrderStatus putObject)
        {
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            // A quick concurrency check against the stored token. A change between this read and
            // the save is still caught by DbUpdateConcurrencyException below.
            if (dbObject.Concurrency != putObject.Concurrency) { AddError(ApiErrorCode.CONCURRENCY_CONFLICT); return null; }

            //Validate
            await ValidateAsync(putObject, dbObject);
            if (HasErrors) return null;

            //Handle specifics for update

            //Copy values from putObject to dbObject - add any properties that are allowed to be modified
            ct.Replace(dbObject, putObject);
            try
            {
                //Were ready to save and log it
                await ct.SaveChangesAsync();
            }
            //Catch concurrency exceptions
            catch (DbUpdateConcurrencyException)
            {
                //Check if object was deleted
                var stillExists = await ExistsAsync(putObject.Id);
                // On a concurrency failure the row is checked again, to tell a concurrent delete
                // (NOT_FOUND) from a concurrent edit (CONFLICT).
                if (!stillExists)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                }
                else
                {//was not deleted, some other concurrency error occured
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                }
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            //SEARCH NOTIFY INDEX
            await SearchIndexAsync(putObject, false);

            // Returns the caller's object after the save, not the re-read database row.
            return putObject;
        }//end put

        ///<summary>
        /// Delete an object
        ///</summary>
        internal async Task<bool> DeleteAsync(long id)
        {
            // Reviews, the record, event logs, search keywords and attachments are removed in one
            // transaction. Any early return disposes it uncommitted, which rolls back whatever was
            // already deleted.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                //get current object for delete
                var dbObject = await GetAsync(id, false);

                //check for null (gone or bad id)
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }

                //Check delete validation
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;

                //Handle specifics for delete before removal
                //process reviews most likely
                var theList = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.WorkOrderStatus && x.ObjectId == id).Select(x => x.Id).ToListAsync();
                // Each review is deleted through ReviewBiz so its own rules run inside the same
                // transaction. The first failure aborts the whole delete.
                if (theList.Count() > 0)
                {
                    ReviewBiz reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (var ItemId in theList)
                    {
                        var ModelResult = await reviewBiz.DeleteAsync(ItemId, transaction);
                        if (!ModelResult)
                        {
                            // The review's errors are copied into this object's error list so the
                            // caller sees why the child delete failed.
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                //Remove and save
                ct.WorkOrderStatus.Remove(dbObject);
                await ct.SaveChangesAsync();

                //delete this object admin logs, attachments and notifications etc...
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                // Keyword, event-log and attachment cleanup runs after the row is removed, and is
                // rolled back with it if the commit is never reached.
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await Util.FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

                await transaction.CommitAsync();
                return true;
            }

        }//edn

        /////////////////////////////////////////////////////////
        //SEARCH NOTIFY INDEX
        //Used by the create, update methods above to digest and index the search result
        //
        private async Task SearchIndexAsync(WorkOrderStatus obj, bool isNew)
        {
            // Keywords are processed with the current user's translation id.
            var SearchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            //dump whatever text fields are relevant into this
            DigestSearchText(obj, SearchParams);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(SearchParams);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(SearchParams);
        }
        /// <summary>
        /// This is used by the global search mechanism to build the
        /// quick search preview for objects
        /// </summary>
        /// <param name="id">Object ID</param>
        /// <param name="specificType">Object type</param>
        /// <returns></returns>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // A missing id yields empty search parameters rather than an error, because
            // DigestSearchText ignores null.
            var obj = await GetAsync(id, false);
            var searchResult = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, searchResult);

            return searchResult;
        }
        public void DigestSearchText(WorkOrderStatus obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;

            //only indexing text fields
            searchParams
                .AddText(obj.Notes)
                .AddText(obj.Name);
        }
        ///////////////////////////////////////////////////////////
        //
        private async Task ValidateAsync(WorkOrderStatus proposedObj, WorkOrderStatus currentObj)
        {
            // currentObj is null only on create.
            bool isNew = currentObj == null;


            ///////////////////
            //NAME
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");


            //Unique (only if not already failed so we don't double up on errors)
            if (!PropertyHasErrors("Name"))
                if (await ct.WorkOrderStatus.AnyAsync(m => m.Name == proposedObj.Name && m.Id != proposedObj.Id)) AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");






        }//end validate

        private async Task ValidateCanDeleteAsync(WorkOrderStatus inObj)
        {
            await Task.CompletedTask;
            //CHECK FOR REFERENTIAL INTEGRITY BEFORE DELETE
            //IF THIS OBJECT IS USED ANYWHERE THAT WOULD CAUSE REF INTEGRITY FAIL ON DELETE
            //THEN FAIL HERE WITH ERROR LIKE : AddError(ApiErrorCode.REFERENTIAL_INTEGRITY.
            var WorkOrderStateReferencingCount = await ct.WorkOrderState.AnyAsync(m => m.WorkOrderStatusId == inObj.Id);
            // Any WorkOrderState still pointing at this status blocks the delete. Otherwise the
            // status row would leave dangling references.
            if (WorkOrderStateReferencingCount)
            {
                var TranslatedObjectName = await Translate("WorkOrderStatus");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", TranslatedObjectName);
            }

        }//end candelete

    }//eoc
}//eons
