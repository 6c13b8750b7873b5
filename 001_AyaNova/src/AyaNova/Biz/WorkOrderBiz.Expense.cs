using System;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz
    {
        #region Expense CRUD business helpers
        ///<summary>
        ///Test for existence given id, return true if exists
        ///</summary>
        internal async Task<bool> ExpenseExistsAsync(long id)
        {
            // Checks existence without tracking and without any user restriction. The concurrency
            // handler relies on it.
            return await ct.WorkOrderItemExpense.AnyAsync(z => z.Id == id);
        }


        ///<summary>
        ///CREATE
        ///NOTE: Does not save new attachments, for object create use the one in the BIZ class method
        ///</summary>           
        internal async Task<WorkOrderItemExpense> ExpenseCreateAsync(WorkOrderItemExpense newObject)
        {
            // Validation runs before anything is added to the context. A failed create returns
            // null and writes nothing.
            await ExpenseValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            await ct.WorkOrderItemExpense.AddAsync(newObject);
            await ct.SaveChangesAsync();

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            //SEARCH INDEX
            await ExpenseSearchIndexAsync(newObject, true);

            // Viz fields are filled after the save and indexing, so they only affect the object
            // handed back to the caller.
            await ExpensePopulateVizFields(newObject, false);
            await ExpenseHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            //return the complete object with id
            return newObject;
        }


        ///<summary>
        ///Wrapper for BizObject specific part of the GET op 
        ///Includes Expense specific code
        ///</summary>
        internal async Task<WorkOrderItemExpense> ExpenseGetAsync(long id, bool logTheGetEvent = true)
        {
            //SubContractor users have no access to inventory management at all
            if (UserIsSubContractorFull || UserIsSubContractorRestricted) return null;

            // Subcontractors always get null here and no error is added, so callers see it the
            // same as not found.
            var ret = await ct.WorkOrderItemExpense.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            //If tech restricted then they can only see their own expense account entries
            if (UserIsTechRestricted && ret != null)
            {
                // Tech restricted users may only read entries whose UserId is their own. Another
                // user's entry adds NOT_AUTHORIZED and returns null.
                if (ret.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return null;
                }
            }

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            return ret;
        }


        ///<summary>
        ///Update validates, updates everything including complex object properties  and writes to database, returns null if fails
        ///</summary>
        internal async Task<WorkOrderItemExpense> ExpensePutAsync(WorkOrderItemExpense putObject)
        {
            //Get the current object from disk.
            WorkOrderItemExpense dbObject = await ExpenseGetAsync(putObject.Id, false);
            // The current row is read through ExpenseGetAsync, so its access rules also limit
            // updates. A denied read shows up here as NOT_FOUND, alongside any NOT_AUTHORIZED
            // already added.
            if (dbObject == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }

            // A stale Concurrency token is refused before validation runs. A row changed between
            // this read and the save is caught by DbUpdateConcurrencyException below.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            await ExpenseValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;



            //PUT (UPDATE) OPERATION       

            //Concurrency clause
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                //Check for exists first to return better error code            
                bool stillExists = await ExpenseExistsAsync(putObject.Id);
                // After a failed save, a second existence check tells a row deleted meanwhile
                // (NOT_FOUND) apart from a row that was edited (CONCURRENCY_CONFLICT).
                if (!stillExists)
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            //SEARCH INDEX
            await ExpenseSearchIndexAsync(putObject, false);

            await ExpensePopulateVizFields(putObject, false);
            // The previous state is passed along so notification handling can compare old and new
            // values.
            await ExpenseHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);


            return putObject;

        }


        ///<summary>
        ///Delete the whole thing - only for backup/restore where a complete teardown of the object is needed NOT api or job use          
        ///</summary>
        internal async Task<bool> ExpenseDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // Shares the transaction rules of ItemDeleteAsync. The caller's transaction is reused,
            // and the commit happens only when this method opened the transaction.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //Get the object with all child objects that it OWNS                        
            var dbObject = await ExpenseGetAsync(id, false);

            // ExpenseGetAsync returns null for a missing row and for a row the user may not see.
            // Delete validation is expected to reject null before Remove is reached.
            ExpenseValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            //Complex object(s) have been deleted now delete the root object            
            ct.WorkOrderItemExpense.Remove(dbObject);

            //delete root object + save all above together as a transaction - this is important!
            await ct.SaveChangesAsync();

            //history log
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, $"woitem:{dbObject.WorkOrderItemId.ToString()}", ct);

            //remove any search index entries                
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //Complete transaction and commit or rollback based on error state
            if (parentTransaction == null)
                await transaction.CommitAsync();

            //HANDLE NOTIFICATION
            await ExpenseHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            // Notification comes after the event log and the search cleanup, and after the commit
            // when this method owns the transaction.
            return true;
        }



        #endregion //Expense CRUD  methods

        /// <summary>
        /// Search Indexing for this object
        /// isNew = true process as new object (insert elements)
        /// isNew = false process as updated object (update, insert or delete based on what's changed)
        /// </summary>
        /// <param name="isNew"></param>
        private async Task ExpenseSearchIndexAsync(WorkOrderItemExpense obj, bool isNew)
        {
            // Only Name and Description are indexed. The summary method below adds the same two
            // fields.
            var words = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            words.AddText(obj.Name)
                .AddText(obj.Description);

            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(words);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(words);


        }

        public async Task<Search.SearchIndexProcessObjectParameters> ExpenseGetSearchResultSummary(long id)
        {
            // Goes through ExpenseGetAsync, so a user who may not read the entry gets an empty
            // summary.
            var x = await ExpenseGetAsync(id, false);
            var words = new Search.SearchIndexProcessObjectParameters();
            if (x != null)
            {
                words.AddText(x.Description)
                    .AddText(x.Name);
            }
            return words;
        }

    }//eoc
}//ens ns
