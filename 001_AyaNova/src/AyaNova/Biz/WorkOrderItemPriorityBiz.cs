using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace AyaNova.Biz
{
    ///<summary>
    ///WorkOrderItemPriority business logic
    ///</summary>
    internal class WorkOrderItemPriorityBiz : BizObject, ISearchAbleObject
    {

        #region Constructor
        internal WorkOrderItemPriorityBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.WorkOrderItemPriority;
        }

        internal static WorkOrderItemPriorityBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new WorkOrderItemPriorityBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            else
                return new WorkOrderItemPriorityBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        #endregion // Constructor


        #region Exists
        /// <summary>
        /// Assumes id > 0 validation occurs at controller
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.WorkOrderItemPriority.AnyAsync(z => z.Id == id);
        }

        #endregion // Exists


        #region Create
        ///<summary>
        ///Create an object
        ///</summary>
        internal async Task<WorkOrderItemPriority> CreateAsync(WorkOrderItemPriority newObject)
        {
            // Validation runs before AddAsync so a rejected object is never tracked by the
            // context; on errors the caller gets null and reads the errors from this object.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            await ct.WorkOrderItemPriority.AddAsync(newObject);
            await ct.SaveChangesAsync();

            // Logged after SaveChangesAsync because the Id is only assigned by the database on
            // save; before that it would still be zero.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            return newObject;
        }
        #endregion//Create

        #region GetAsync
        ///<summary>
        ///Get an  object or null
        ///</summary>
        internal async Task<WorkOrderItemPriority> GetAsync(long id, bool logTheGetEvent = true)
        {

            // AsNoTracking keeps this copy out of the change tracker, so PutAsync and DeleteAsync
            // can hand it to Replace or Remove without clashing with another tracked instance of
            // the same row.
            var ret = await ct.WorkOrderItemPriority.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);
            //Note: No permissions set for this, everyone has read access
            if (logTheGetEvent && ret != null)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }
        #endregion//Get


        #region PutAsync
        //See: https://github.com/aspnet/EntityFramework/issues/6284
        // and really this: https://msdn.microsoft.com/en-us/data/jj592884.aspx
        ///<summary>
        ///Save the passed object which presumably has been edited by the client
        ///</summary>
        internal async Task<WorkOrderItemPriority> PutAsync(WorkOrderItemPriority putObject)
        {
            //Get the ORIGINAL object
            //NOTE: important to note-- using GetAsync gets the object BEFORE changes since this is
            //reading from the context NOT from the putObject

            var dbObject = await GetAsync(putObject.Id, false);
            // A missing row is reported against "id" here, while the same case after a failed save
            // is reported against "generalerror".
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //Check the version
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            // Swaps the untracked database copy for the client's object so the save writes the
            // client's values; the check above has already compared their Concurrency values.
            ct.Replace<WorkOrderItemPriority>(dbObject, putObject);

            try
            {
                // A row changed or deleted between the read above and this save still fails here
                // with DbUpdateConcurrencyException.
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Check for thrown concurrency exception which ef raises when version (original passed object) doesn't match what's in the db currently

                bool exists = await ExistsAsync(putObject.Id);
                // Only an existence check separates the two failure cases: a vanished row is
                // NOT_FOUND, anything else is a conflict.
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");

                return null;
            }

            // Must stay before the search index step, as the trailing note says: logging changes
            // the concurrency value, and the returned object has to carry the updated value.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);  //do BEFORE search index since logging increases the object concurrency number, can't do it AFTER that as it's already saved, must return the updated value so do this
            await SearchIndexAsync(putObject, false);
            return putObject;
        }
        #endregion // PutAsync

        #region DeleteAsync

        ///<summary>
        ///Delete an object
        ///</summary>
        internal async Task<bool> DeleteAsync(long id)
        {
            // The transaction covers the Review deletions, the row removal, and the log, search
            // and attachment cleanup, so an early return without commit leaves none of them
            // applied.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                    return false;
                }

                // Deletion is refused while any work order item still refers to this priority.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;

                //==================child objects if any=============

                var IdList = await (from x in ct.Review.AsNoTracking() where x.AType == AyaType.WorkOrderItemPriority && x.ObjectId == id select x.Id).ToListAsync();
                // Reviews attached to this priority are removed first through ReviewBiz inside the
                // same transaction; the first failure stops the delete and copies that review's
                // errors.
                if (IdList.Count() > 0)
                {
                    var proc = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                    foreach (long ItemId in IdList)
                    {
                        if (!await proc.DeleteAsync(ItemId, transaction))
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {proc.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }

                // Removing the untracked copy attaches it and marks it deleted in one step.
                ct.WorkOrderItemPriority.Remove(dbObject);
                await ct.SaveChangesAsync();

                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);
                //commit transaction
                await transaction.CommitAsync();
                return true;
            }
        }
        #endregion // DeleteAsync
        /// <summary>
        /// isNew picks between adding keywords for a new object and replacing those of an existing
        /// one.
        /// </summary>
        private async System.Threading.Tasks.Task SearchIndexAsync(AyaNova.Models.WorkOrderItemPriority obj, bool isNew)
        {
            var si = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, si);

            if (isNew)
            {
                await Search.ProcessNewObjectKeywordsAsync(si);
            }
            else
            {
                await Search.ProcessUpdatedObjectKeywordsAsync(si);
            }
        }//eom
         /* SEARCH RESULT SUMMARY */

        ///<summary>
        ///Returns summary type of information for a given search result item
        ///</summary>
        public async System.Threading.Tasks.Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // A missing id gives an empty summary rather than an error, because DigestSearchText
            // ignores null.
            var obj = await GetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, ret);
            return ret;
        }
        /// <summary>
        /// Only Name is indexed for a priority.
        /// </summary>
        public void DigestSearchText(AyaNova.Models.WorkOrderItemPriority obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
            {
                searchParams
                    .AddText(obj.Name);
            }
        }//eom
        /// <summary>
        /// currentObj is null on create; isNew is computed but the rules below are the same for
        /// create and update.
        /// </summary>
        private async Task ValidateAsync(WorkOrderItemPriority proposedObj, WorkOrderItemPriority currentObj)
        {
            //Check exists if Update
            var isNew = currentObj == null;
            //No nulls
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(WorkOrderItemPriority.Name));

            //Unique test: 
            //(must do this AFTER null/empty test or may give false not unique result)
            if (!PropertyHasErrors(nameof(WorkOrderItemPriority.Name)))
            {
                // Excluding the object's own Id lets an update keep its current name; on create
                // the Id is normally zero, which matches no saved row, so every stored name
                // counts.
                var conflict = await ct.WorkOrderItemPriority.AnyAsync(m => (m.Name == proposedObj.Name && m.Id != proposedObj.Id));
                if (conflict)
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(WorkOrderItemPriority.Name));
            }

        }//eom


        private async Task ValidateCanDeleteAsync(WorkOrderItemPriority inObj)
        {
            // Completed no-op await; the real awaits follow.
            await Task.CompletedTask;

            //CHECK IF OBJECT IS IN USE
            if (await ct.WorkOrderItem.AnyAsync(m => m.WorkOrderItemPriorityId == inObj.Id))
            {
                // The error carries the translated name of the type that still refers to this
                // entry.
                var lk = await Translate("WorkOrderItem");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", lk);
            }


        }//EOM
    }//eoc
}//eons
