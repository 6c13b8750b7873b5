/*
 * Creates, reads, updates and deletes the units attached to quote items, recording each change in
 * the event log, search index, tag repository and notifications. Each method reports problems
 * through AddError and returns null or false, and callers check HasErrors. An update reads the
 * stored row untracked and compares concurrency tokens before saving. A failed save is then split
 * into not found or conflict with UnitExistsAsync. A delete joins the caller's transaction when
 * one is passed and otherwise runs and commits its own.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace AyaNova.Biz
{
    //Quote item unit members (in the form of PMBiz units)
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Used after a failed save to tell a deleted row from a concurrent edit.
        /// </summary>
        internal async Task<bool> UnitExistsAsync(long id)
        {
            return await ct.QuoteItemUnit.AnyAsync(z => z.Id == id);
        }

        internal async Task<QuoteItemUnit> UnitCreateAsync(QuoteItemUnit newObject)
        {

            // Validation runs on the object as submitted; tags and custom fields are only
            // normalized afterwards.
            await UnitValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            await ct.QuoteItemUnit.AddAsync(newObject);
            await ct.SaveChangesAsync();
            // Logged after SaveChangesAsync so newObject.Id holds the key the database assigned.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            await UnitSearchIndexAsync(newObject, true);

            // A null prior tag list makes every tag on the new unit count as newly added.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            // Passing false skips the address and coordinate fields, which are only filled for
            // reporting.
            await UnitPopulateVizFields(newObject, false);

            await UnitHandlePotentialNotificationEvent(AyaEvent.Created, newObject, null);

            return newObject;
        }

        internal async Task<QuoteItemUnit> UnitGetAsync(long id, bool logTheGetEvent = true)
        {
            // Restricted subcontractors see every unit as missing, so PutAsync reports NOT_FOUND
            // and a delete fails in UnitValidateCanDelete.
            if (UserIsSubContractorRestricted)
                return null;

            // Read untracked, so the returned object can serve as the stored copy for ct.Replace
            // without clashing with the context's tracked entities.
            var ret = await ct.QuoteItemUnit.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            return ret;
        }

        internal async Task<QuoteItemUnit> UnitPutAsync(QuoteItemUnit putObject)
        {

            // false keeps this internal read out of the event log; only the Modified event is
            // recorded.
            var dbObject = await UnitGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // The client must send back the token it read. Example: it read token 5 and another
            // save moved the row to 6, so the request fails here before any write.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            await UnitValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!await UnitExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);

                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            await UnitSearchIndexAsync(putObject, false);

            // Both the new and the stored tags are passed so the repository can account for added
            // and removed tags.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            await UnitPopulateVizFields(putObject, false);

            await UnitHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> UnitDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // A transaction is started only when there is no parent, and await using disposes it
            // at method exit. An early return without commit therefore leaves nothing applied.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            var dbObject = await UnitGetAsync(id, false);
            // Handles a null dbObject (missing or hidden unit) by adding NOT_FOUND.
            UnitValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            ct.QuoteItemUnit.Remove(dbObject);
            await ct.SaveChangesAsync();

            // The log entry is named after the parent item, e.g. QuoteItemId 42 gives
            // "quoteitem:42".
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId.ToString(), ct);

            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            // With a parent transaction, committing is left to the caller.
            if (parentTransaction == null)
                await transaction.CommitAsync();

            // Runs after the commit, using the deleted object's last values.
            await UnitHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject, null);

            return true;
        }

        private async Task UnitSearchIndexAsync(QuoteItemUnit obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            p.AddText(obj.Notes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }
        /// <summary>
        /// Returns empty parameters when the unit is missing or hidden from the user.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> UnitGetSearchResultSummary(long id)
        {
            var obj = await UnitGetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                p.AddText(obj.Notes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            }
            return p;
        }

        private async Task UnitPopulateVizFields(QuoteItemUnit o, bool populateForReporting)
        {
            await PopulateQuoteItemUnitHelperProperties(o, populateForReporting);
        }

        /// <summary>
        /// Any early return ends validation at the first failure. The unit and custom-form checks
        /// after them can add errors together.
        /// </summary>
        private async Task UnitValidateAsync(QuoteItemUnit proposedObj, QuoteItemUnit currentObj)
        {
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            if (proposedObj.QuoteItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "QuoteItemId");
                return;
            }
            if (!await ItemExistsAsync(proposedObj.QuoteItemId))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "QuoteItemId");
                return;
            }
            // The lock check only applies to updates; creating a unit does not look up the quote's
            // status.
            if (currentObj != null)
            {
                var qstatus = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (qstatus.Locked)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", await Translate("QuoteErrorLocked"));
                    return;
                }
            }

            // An id below 1 fails without a database query.
            if (proposedObj.UnitId < 1 || !(await ct.Unit.AnyAsync(x => x.Id == proposedObj.UnitId)))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UnitId");

            // Uses the custom form stored for the quote, not a separate unit form.
            var Form = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
            if (Form != null)
            {
                RequiredFieldsValidator.Validate(this, Form, proposedObj);
                CustomFieldsValidator.Validate(this, Form, proposedObj.CustomFields, "WorkOrderItemUnitCustom");
            }

        }

        /// <summary>
        /// Checks run in order: restricted user, missing object, then delete role. Only the first
        /// failure is reported.
        /// </summary>
        private void UnitValidateCanDelete(QuoteItemUnit obj)
        {
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemUnit))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

        }
    }//eoc
}//eons
