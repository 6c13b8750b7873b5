using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Util;
using EnumsNET;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore;
using AyaNova.Models;

namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {


        /// <summary>
        /// 
        /// STATUS AND STATUS SELECTION LOG METHODS
        /// 
        /// QUOTE STATUS SELECTION LOG AND STATUS METHODS
        /// 
        /// </summary>

        //The server holds a table of status definitions
        //Name/SelectRoles/RemoveRoles
        //
        //1. Get the original status information
        //2. If there is a previous status, any role in current users roles must be covered by its RemoveRoles
        //3. Any role in current users roles must be covered by the new status SelectRoles
        internal async Task<QuoteState> StateCreateAsync(QuoteState newObject)
        {
            //START TRANSACTION
            using var transaction = await ct.Database.BeginTransactionAsync();
            //valid?
            await StatePreliminaryValidateCanAddAsync(newObject);
            // Validation failure returns before any read or write, and the open transaction is
            // disposed uncommitted.
            if (HasErrors)
                return null;

            // This read is tracked, unlike the status reads, because LastStatusId is changed on it
            // below.
            var currentObject = await ct.Quote.FirstOrDefaultAsync(x => x.Id == newObject.QuoteId);

            // Read without tracking because the status row is only read for its role flags.
            var NewStatusInfo = await ct.QuoteStatus.AsNoTracking().FirstOrDefaultAsync(x => x.Id == newObject.QuoteStatusId);
            if (NewStatusInfo == null)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(newObject.QuoteStatusId));
                return null;
            }


            //Ok, can't remove them from the previous status?
            //Only if there is a previous status
            QuoteStatus lastStateInfo = null;
            if (currentObject.LastStatusId.HasValue)
            {
                lastStateInfo = await ct.QuoteStatus.AsNoTracking().FirstOrDefaultAsync(x => x.Id == currentObject.LastStatusId);
            }
            // When the quote has no previous status, or its status row is not found, the remove
            // check is skipped and only SelectRoles applies; one shared role with RemoveRoles is
            // enough to pass.
            if (lastStateInfo != null && (!CurrentUserRoles.HasAnyFlags(lastStateInfo.RemoveRoles)))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", "LT:QuoteQuoteStatusType -> LT:RemoveRoles");
                // Returning here leaves the transaction uncommitted, so nothing is written; the
                // using declaration disposes it when the method returns.
                return null;
            }
            //has any flag in other roles
            if (!CurrentUserRoles.HasAnyFlags(NewStatusInfo.SelectRoles))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", "LT:QuoteQuoteStatusType -> LT:SelectRoles");
                return null;
            }

            //VALIDATED SO PROCEED WITH THE CREATION

            //NOW WRITE THE LOG ENTRY
            await ct.QuoteState.AddAsync(newObject);

            // Recording the new status on the quote means the next status change is checked
            // against this status's RemoveRoles.
            currentObject.LastStatusId = newObject.QuoteStatusId;


            // The quote row is tracked, so this one save writes both the new log entry and the
            // quote's LastStatusId, and the quote's Concurrency value is refreshed from the
            // database only after it.
            await ct.SaveChangesAsync();
            //The concurrency is updated after the SaveChanges call so have to pass it back down
            //so the caller can update the state (and be ready for another state change)
            newObject.NewQuoteConcurrency = currentObject.Concurrency;

            //LOG CREATION TO CHANGE LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, AyaType.QuoteStatus, AyaEvent.Created), ct);

            //COMMIT
            await transaction.CommitAsync();

            //POTENTIALLY NOTIFY
            await StateHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            // The caller reads NewQuoteConcurrency from the returned object to send its next quote
            // update or status change.
            return newObject;
        }//eom


        //Retrieve
        internal async Task<QuoteState> StateGetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.QuoteState.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.QuoteStatus, AyaEvent.Retrieved), ct);

            return ret;
        }//eom


        private async Task StatePopulateVizFields(QuoteState o)
        {
            //Views
            //Get the user name
            if (o.UserId != 0)
            {
                // The view cache keeps one name lookup per user id across the records shown in one
                // request.
                if (!vc.Has("user", o.UserId))
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);

                o.UserViz = vc.Get("user", o.UserId);
            }

            QuoteStatus qt = null;
            //From the object cache get the quotestatus data
            if (!oc.Has("quotestatus", o.QuoteStatusId))
            {
                // A status id with no row caches null and the lines below then throw on qt.
                qt = await ct.QuoteStatus.AsNoTracking().Where(x => x.Id == o.QuoteStatusId).FirstOrDefaultAsync();
                oc.Add(qt, "quotestatus", o.QuoteStatusId);
            }
            else
                qt = (QuoteStatus)oc.Get("quotestatus", o.QuoteStatusId);

            o.NameViz = qt.Name;
            o.ColorViz = qt.Color;
            o.CompletedViz = qt.Completed;
            o.LockedViz = qt.Locked;

        }//eom



        //When deleting the quote, all the state objects have to be cleared out
        internal async Task<bool> StateDeleteAsync(long workOrderId, IDbContextTransaction parentTransaction)
        {

            // Rows are read untracked and then passed to Remove, which attaches each one and marks
            // it deleted; with no rows nothing is saved and the result is still true.
            var records = await ct.QuoteState.AsNoTracking().Where(z => z.QuoteId == workOrderId).ToListAsync();
            foreach (QuoteState record in records)
            {
                ct.QuoteState.Remove(record);
                // Each removal is saved on its own; the result is always true when no exception is
                // thrown.
                await ct.SaveChangesAsync();
            }
            return true;
        }//eom



        //////////////////////////////////////////////////////////////////////////
        // VALIDATE
        private async Task StatePreliminaryValidateCanAddAsync(QuoteState proposedObj)
        {
            //Do not allow subcontractor users to create quote state records
            if (UserIsSubContractorFull || UserIsSubContractorRestricted)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", null);
                return;
            }

            // An id of zero means no quote was given, so the existence check is skipped.
            if (proposedObj.QuoteId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.QuoteId));
                return;
            }

            //If no quote is found attached to this new state object then no quote exists to attach this state to
            if (!(await QuoteExistsAsync(proposedObj.QuoteId)))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.QuoteId));
            }



        }//eom


        /// <summary>
        /// ITEM CRUD BASICS
        /// </summary>


        //Data IO support
        internal async Task<bool> ItemExistsAsync(long id)
        {
            return await ct.QuoteItem.AnyAsync(z => z.Id == id);
        }//eom


        //CREATE
        internal async Task<QuoteItem> ItemCreateAsync(QuoteItem newObject)
        {
            //run biz logic validation for the create
            await ItemValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            //FILTER: TAGS
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            //FILTER: COMPACT JSON CUSTOM FIELDS
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            await ct.QuoteItem.AddAsync(newObject);
            await ct.SaveChangesAsync();

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, AyaType.QuoteItem, AyaEvent.Created), ct);

            // Indexing runs after the save because the new Id is needed as the search key.
            await ItemSearchIndexAsync(newObject, true);


            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);


            //Populate Viz fields
            await ItemPopulateVizFields(newObject, false);


            await ItemHandlePotentialNotificationEvent(AyaEvent.Created, newObject);


            return newObject;
        }//eom


        //READ A QUOTE ITEM
        // Uses SplitQuery because of the many collection includes
        internal async Task<QuoteItem> ItemGetAsync(long id, bool logTheGetEvent = true)
        {
            //Get not permitted on this object for restricted user type
            if (UserIsRestrictedType)
                return null;

            // Split query runs one SQL query per included collection, so the nine child
            // collections do not multiply each other's rows in a single joined result.
            var ret = await ct.QuoteItem
                                .AsSplitQuery()
                                .Include(wi => wi.Expenses)
                                .Include(wi => wi.Labors)
                                .Include(wi => wi.Loans)
                                .Include(wi => wi.Parts)
                                .Include(wi => wi.ScheduledUsers)
                                .Include(wi => wi.Tasks)
                                .Include(wi => wi.Travels)
                                .Include(wi => wi.Units)
                                .Include(wi => wi.OutsideServices)
                                .AsNoTracking()
                                .SingleOrDefaultAsync(z => z.Id == id);
            // A missing item is neither logged nor an error; the caller gets null.
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.QuoteItem, AyaEvent.Retrieved), ct);
            return ret;
        }//eom




        //PUT
        internal async Task<QuoteItem> ItemPutAsync(QuoteItem putObject)
        {

            //Get the object from the repo
            var dbObject = await ct.QuoteItem.AsNoTracking().FirstOrDefaultAsync(z => z.Id == putObject.Id);
            // A missing item stops the update before the concurrency check, so the client gets
            // NOT_FOUND rather than a conflict.
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //OPTIMISTIC CONCURRENCY TEST
            //IF the object passed in has a concurrency value that doesn't match the one in the database
            //then that means the object has been updated by another user
            //the client MUST re-request the object and make the change again if still desired
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //FILTER: TAGS
            //convert null or empty lists to empty lists
            //  convert tags to lower case/trimmed
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            //FILTER: COMPACT JSON CUSTOM FIELDS
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);



            //VALIDATE
            await ItemValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            //Looks ok, proceed

            //Copy from object to object
            ct.Replace(dbObject, putObject);

            try
            {
                // Even after the earlier check matched, another writer can change the row between
                // that read and this save; EF then throws and the catch below sorts a deleted row
                // from a changed one.
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A row that no longer exists reports NOT_FOUND; a row that still exists was
                // changed meanwhile and reports CONCURRENCY_CONFLICT.
                bool exists = await ItemExistsAsync(putObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }


            //Log event
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, AyaType.QuoteItem, AyaEvent.Modified), ct);

            //SEARCH INDEX
            await ItemSearchIndexAsync(putObject, false);


            //TAGS RECONCILE
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);



            //Populate Viz fields
            await ItemPopulateVizFields(putObject, false);

            await ItemHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);


            return putObject;

        }//eom




        //DELETE
        /// <summary>
        /// NOTE: If a parent transaction is passed in it is used and not committed here so that calling methods can
        /// continue to use it
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parentTransaction"></param>
        /// <returns></returns>
        internal async Task<bool> ItemDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // With a parent transaction every child delete and the item delete run inside the
            // caller's transaction, and the commit below is skipped so the caller decides.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            var dbObject = await ct.QuoteItem.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                // Returning false here leaves any transaction started by this method uncommitted,
                // so no delete is written.
                return false;
            }


            ItemValidateCanDelete(dbObject);
            if (HasErrors)
                return false;



            //APPROPRIATE TO DELETE - PROCEED

            List<long> ExpenseIds = await ct.QuoteItemExpense.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> LaborIds = await ct.QuoteItemLabor.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> LoanIds = await ct.QuoteItemLoan.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> PartIds = await ct.QuoteItemPart.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> ScheduledUserIds = await ct.QuoteItemScheduledUser.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> TaskIds = await ct.QuoteItemTask.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> TravelIds = await ct.QuoteItemTravel.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> UnitIds = await ct.QuoteItemUnit.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();
            List<long> OutsideServiceIds = await ct.QuoteItemOutsideService.Where(z => z.QuoteItemId == id).Select(z => z.Id).ToListAsync();


            foreach (long sub_id in ExpenseIds)
            {
                bool success = await ExpenseDeleteAsync(sub_id, transaction);
                // The first failed child delete stops the whole delete; with its own transaction
                // nothing is committed, with a parent transaction the caller must roll back.
                if (!success)
                    return false;
            }

            foreach (long sub_id in LaborIds)
            {
                bool success = await LaborDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }

            foreach (long sub_id in LoanIds)
            {
                bool success = await LoanDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }

            foreach (long sub_id in PartIds)
            {
                bool success = await PartDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }

            foreach (long sub_id in ScheduledUserIds)
            {
                bool success = await ScheduledUserDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }

            foreach (long sub_id in TaskIds)
            {
                bool success = await TaskDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }

            foreach (long sub_id in TravelIds)
            {
                bool success = await TravelDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }

            foreach (long sub_id in UnitIds)
            {
                bool success = await UnitDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }

            foreach (long sub_id in OutsideServiceIds)
            {
                bool success = await OutsideServiceDeleteAsync(sub_id, transaction);
                if (!success)
                    return false;
            }





            //DELETE QUOTE ITEM
            ct.QuoteItem.Remove(dbObject);
            // The item row is removed only after all its children are gone, so the children's rows
            // still point at an existing item while they are deleted.
            await ct.SaveChangesAsync();


            //EVENT LOG (and history)
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "wo:" + dbObject.QuoteId.ToString(), ct);

            //PURGE FROM SEARCH INDEX
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //TAGS
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

            //ATTACHMENTS
            await FileUtil.DeleteAttachmentsForObjectAsync(dbObject.AyaType, dbObject.Id, ct);
            // Only a transaction opened here is committed here.
            if (parentTransaction == null)
                await transaction.CommitAsync();


            // Notification runs after commit, so it only fires for a delete that was committed, or
            // left to a parent transaction.
            await ItemHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);


            return true;
        }//eom




        //////////////////////////////////////////////////////////////////////////
        // SEARCH INDEX
        //
        private async Task ItemSearchIndexAsync(QuoteItem obj, bool isNew)
        {

            // Uses the keywords in this object text fields, tags and customfields

            var skp = new Search.SearchIndexProcessObjectParameters(this.UserTranslationId, obj.Id, AyaType.QuoteItem);
            // The notes, tech notes, wiki text, tags and custom field values are all sent in as
            // search keywords.
            skp.AddText(obj.Notes).AddText(obj.TechNotes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);

            // New items add keywords; existing items replace the keywords they had.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(skp);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(skp);
        }//eom



    }//eoc
}//eons
