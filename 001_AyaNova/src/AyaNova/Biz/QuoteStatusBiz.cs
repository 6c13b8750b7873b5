/*
 * Business logic for quote status records: create, get, update and delete, with search indexing.
 * Validation and failures go through AddError and HasErrors, so the mutating methods return null
 * or false on error instead of throwing. Each successful save is followed by an event log entry
 * and a search keyword update. Delete runs everything in one transaction: it checks references,
 * removes attached reviews, removes the record, then cleans up the log, keywords and attachments
 * before committing.
 */
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using System.Linq.Expressions;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    internal class QuoteStatusBiz : BizObject, ISearchAbleObject
    {

        internal QuoteStatusBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.QuoteStatus;
        }



        /// <summary>
        /// With a request context, the user id, translation and roles come from the request's
        /// Items. Without one, the object acts as user id 1 with the default translation and
        /// BizAdmin roles.
        /// </summary>
        internal static QuoteStatusBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                return new QuoteStatusBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            }
            return new QuoteStatusBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }


        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.QuoteStatus.AnyAsync(z => z.Id == id);
        }
        //CREATE
        internal async Task<Models.QuoteStatus> CreateAsync(AyaNova.Models.QuoteStatus newObject)
        {
            // A null current object marks this as a new record for validation. Errors build up on
            // the object, so the HasErrors check stops the add before anything touches the
            // context.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            await ct.QuoteStatus.AddAsync(newObject);

            // The event log and search index below use newObject.Id, so they must run after this
            // save has stored the record.
            await ct.SaveChangesAsync();

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            await SearchIndexAsync(newObject, true);

            return newObject;

        }


        //GET 
        internal async Task<AyaNova.Models.QuoteStatus> GetAsync(long id, bool logTheGetEvent = true)
        {
            //Note that expanded fields or not doesn't matter, they are always returned for this object
            AyaNova.Models.QuoteStatus ret = await ct.QuoteStatus.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);
            // A retrieval event is logged only when the caller asks for it and the record exists.
            // Internal lookups pass false so that updates and deletes do not log a retrieval.
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        //PUT
        internal async Task<AyaNova.Models.QuoteStatus> PutAsync(AyaNova.Models.QuoteStatus putObject)
        {
            //get the object
            var dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                // A missing record is reported against the "id" property and nothing is saved.
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            //concurrency check
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                // A stale concurrency token is rejected before validation runs. For example, if
                // the client sends token 3 but the database row now holds 4, the update stops
                // here.
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            // Passing the stored row makes this an edit for validation, not a new record.
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            //Copy the updateable properties
            ct.Replace<AyaNova.Models.QuoteStatus>(dbObject, putObject);

            //Save
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure at save time can have two causes. If the row was deleted
                // in the meantime, the result is NOT_FOUND; if another writer changed it, the
                // result is a conflict.
                bool exists = await ExistsAsync(putObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //Log event
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            // The record already has index entries, so its keywords are processed as an update.
            await SearchIndexAsync(putObject, false);

            return putObject;
        }//eoc


        //DELETE
        internal async Task<bool> DeleteAsync(long id)
        {
            // Any early return below skips CommitAsync. Disposing the uncommitted transaction then
            // discards the review deletions made so far.
            using var transaction = await ct.Database.BeginTransactionAsync();

            var dbObject = await GetAsync(id, false);  //watch get errors for if it exists, if not return NotFoundq
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }

            // Referential checks run before any child rows are removed.
            await ValidateCanDeleteAsync(dbObject);

            //check validation result and abort if issues
            if (HasErrors)
            {
                return false;
            }

            // Reviews attached to this status are deleted inside the same transaction. The first
            // child that fails stops the delete with CHILD_OBJECT_ERROR, which carries that
            // review's id and its error text.
            List<long> lReview = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.QuoteStatus && x.ObjectId == id).Select(x => x.Id).ToListAsync();
            if (lReview.Count() > 0)
            {
                var bizReview = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                foreach (long ItemId in lReview)
                {
                    //Call delete on each child item
                    if (!await bizReview.DeleteAsync(ItemId, transaction))
                    {
                        AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {bizReview.GetErrorsAsString()}");
                        return false;
                    }
                }
            }



            //Remove the object
            ct.QuoteStatus.Remove(dbObject);
            await ct.SaveChangesAsync();

            // The name is passed because the record itself has just been removed.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);

            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

            await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

            // The commit happens only after the removal, log, keyword and attachment cleanup have
            // all finished.
            await transaction.CommitAsync();

            return true;
        }

        //PRIVATE SUPPORT METHODS


        private async Task SearchIndexAsync(AyaNova.Models.QuoteStatus obj, bool isNew)
        {
            var SearchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, SearchParams);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(SearchParams);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(SearchParams);

        }

        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // No retrieval event is logged for summaries. A missing record gives empty parameters,
            // because DigestSearchText skips null.
            var obj = await GetAsync(id, false);
            var SearchParams = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, SearchParams);
            return SearchParams;
        } 

        /// <summary>
        /// Notes and Name are the only text fields fed into the search index.
        /// </summary>
        public void DigestSearchText(AyaNova.Models.QuoteStatus obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
            {

                //NOTES
                searchParams.AddText(obj.Notes);
                searchParams.AddText(obj.Name);


            }
        }






        //VALIDATION
        //
        // Important!!  If this is an add then currentObj will be null
        // If it's an edit then it contains the object currently in the db
        // This is for comparison when you need to find out what's being 
        // changed in the validation
        //
        private async Task ValidateAsync(AyaNova.Models.QuoteStatus proposedObj, AyaNova.Models.QuoteStatus currentObj)
        {

            var bIsNew = currentObj == null;
            //NAME NOT NULL OR EMPTY
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(AyaNova.Models.QuoteStatus.Name));
            }

            //NAME NOT A DUPLICATE
            if (!PropertyHasErrors(nameof(AyaNova.Models.QuoteStatus.Name)))
            {

                // This check runs only when the name already passed the required check. It
                // excludes the record's own id, so an edit that keeps its name passes, while
                // renaming status 5 to a name held by status 7 fails.
                if (await ct.QuoteStatus.AnyAsync(m => m.Name == proposedObj.Name && m.Id != proposedObj.Id))
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(AyaNova.Models.QuoteStatus.Name));
                }
            }

        }//eoc




        private async Task ValidateCanDeleteAsync(AyaNova.Models.QuoteStatus inObj)
        {
            await Task.CompletedTask;
            //VALIDATE REFERENTIAL INTEGRITY
            //does a quote state reference it?
            if (await ct.QuoteState.AnyAsync(m => m.QuoteStatusId == inObj.Id))
            {
                // Any quote state that still uses this status blocks the delete. The error carries
                // the translated object type name.
                var objectTypeName = await Translate("QuoteQuoteStatusType");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objectTypeName);
            }

        }//eoc
    }//eoc
}//eons
