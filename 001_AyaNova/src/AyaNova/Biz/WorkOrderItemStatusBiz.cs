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
    ///WorkOrderItemStatus business logic
    ///</summary>
    internal class WorkOrderItemStatusBiz : BizObject, ISearchAbleObject
    {

        #region Constructor
        internal WorkOrderItemStatusBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.WorkOrderItemStatus;
        }

        internal static WorkOrderItemStatusBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new WorkOrderItemStatusBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            else
                return new WorkOrderItemStatusBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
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
            return await ct.WorkOrderItemStatus.AnyAsync(z => z.Id == id);
        }

        #endregion // Exists


        #region Create
        ///<summary>
        ///Create an object
        ///</summary>
        internal async Task<WorkOrderItemStatus> CreateAsync(WorkOrderItemStatus newObject)
        {
            // Validation runs before AddAsync so a rejected object is never tracked; on errors
            // null is returned and the errors stay on this object.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            await ct.WorkOrderItemStatus.AddAsync(newObject);
            await ct.SaveChangesAsync();

            // Logged after SaveChangesAsync because the database assigns the Id on save.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            return newObject;
        }
        #endregion//Create

        #region GetAsync
        ///<summary>
        ///Get an  object or null
        ///</summary>
        internal async Task<WorkOrderItemStatus> GetAsync(long id, bool logTheGetEvent = true)
        {

            // AsNoTracking keeps this copy out of the change tracker so Replace and Remove can
            // attach it later without an identity clash.
            var ret = await ct.WorkOrderItemStatus.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);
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
        internal async Task<WorkOrderItemStatus> PutAsync(WorkOrderItemStatus putObject)
        {
            //Get the ORIGINAL object
            //NOTE: important to note-- using GetAsync gets the object BEFORE changes since this is
            //reading from the context NOT from the putObject

            var dbObject = await GetAsync(putObject.Id, false);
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

            // The save writes the client's values over the row read above; Concurrency equality
            // was already checked.
            ct.Replace<WorkOrderItemStatus>(dbObject, putObject);

            try
            {
                // An edit or delete by another request after the read still surfaces here as
                // DbUpdateConcurrencyException.
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Check for thrown concurrency exception which ef raises when version (original passed object) doesn't match what's in the db currently

                bool exists = await ExistsAsync(putObject.Id);
                // A row that no longer exists is NOT_FOUND; otherwise the failure is treated as a
                // conflict.
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");

                return null;
            }

            // Keep before the search index step: logging changes the concurrency value that the
            // returned object must reflect.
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
            // Nothing below is kept unless CommitAsync is reached; every early return leaves the
            // transaction uncommitted.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                    return false;
                }

                // A status still used by any work order item cannot be deleted.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;

                //==================child objects if any=============

                var IdList = await (from x in ct.Review.AsNoTracking() where x.AType == AyaType.WorkOrderItemStatus && x.ObjectId == id select x.Id).ToListAsync();
                // Child reviews go first, in the same transaction; one failure aborts the whole
                // delete with that review's errors.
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

                ct.WorkOrderItemStatus.Remove(dbObject);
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
        private async System.Threading.Tasks.Task SearchIndexAsync(AyaNova.Models.WorkOrderItemStatus obj, bool isNew)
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
            // An unknown id yields an empty summary, since DigestSearchText skips null.
            var obj = await GetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, ret);
            return ret;
        }
        /// <summary>
        /// Both Notes and Name are indexed for a status, unlike priority, which indexes Name only.
        /// </summary>
        public void DigestSearchText(AyaNova.Models.WorkOrderItemStatus obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
            {
                searchParams
                    .AddText(obj.Notes)
                    .AddText(obj.Name);
            }
        }//eom
        /// <summary>
        /// currentObj is null on create; the rules below do not depend on it.
        /// </summary>
        private async Task ValidateAsync(WorkOrderItemStatus proposedObj, WorkOrderItemStatus currentObj)
        {
            //Check exists if Update
            var isNew = currentObj == null;
            //No nulls
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(WorkOrderItemStatus.Name));

            //Unique test: 
            //(must do this AFTER null/empty test or may give false not unique result)
            if (!PropertyHasErrors(nameof(WorkOrderItemStatus.Name)))
            {
                // Excluding the object's own Id lets an update keep its current name; a new
                // object's Id is normally zero, so every stored name counts.
                var conflict = await ct.WorkOrderItemStatus.AnyAsync(m => (m.Name == proposedObj.Name && m.Id != proposedObj.Id));
                if (conflict)
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, nameof(WorkOrderItemStatus.Name));
            }

        }//eom


        private async Task ValidateCanDeleteAsync(WorkOrderItemStatus inObj)
        {
            await Task.CompletedTask;

            //CHECK IF OBJECT IS IN USE
            if (await ct.WorkOrderItem.AnyAsync(m => m.WorkOrderItemStatusId == inObj.Id))
            {
                // The error names the referring type in the user's language.
                var lk = await Translate("WorkOrderItem");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", lk);
            }


        }//EOM
    }//eoc
}//eons
