/*
 * Handles the expense and labor lines under a preventive maintenance item: create, read, update,
 * delete, search indexing and display-only fields, plus validation and delete checks for expenses.
 * Each write validates first and stops with null or false once any error is recorded. After
 * saving, it logs the event, updates the search index, fills the display fields and passes the
 * object to the notification handler. Role checks run throughout: subcontractors get no expenses,
 * restricted users are limited to their own lines, and restricted technicians may not set charging
 * fields. Deletes either join a caller's transaction or open their own.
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
    //PM item expense and labor members (in the form of QuoteBiz expense and labor)
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        internal async Task<bool> ExpenseExistsAsync(long id)
        {
            return await ct.PMItemExpense.AnyAsync(z => z.Id == id);
        }

        internal async Task<PMItemExpense> ExpenseCreateAsync(PMItemExpense newObject)
        {
            // On create there is no stored copy, so null is passed and validation applies the
            // rules for new lines.
            await ExpenseValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            await ct.PMItemExpense.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
            await ExpenseSearchIndexAsync(newObject, true);
            // Display fields are filled after saving and indexing, so the returned object carries
            // names and totals that the stored row does not hold.
            await ExpensePopulateVizFields(newObject);
            await ExpenseHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<PMItemExpense> ExpenseGetAsync(long id, bool logTheGetEvent = true)
        {
            // Subcontractors get null here with no error recorded, so callers such as the put
            // below report NOT_FOUND for them.
            if (UserIsSubContractorFull || UserIsSubContractorRestricted)
                return null;
            var ret = await ct.PMItemExpense.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            // A restricted technician may read only expenses whose UserId is their own; for any
            // other line NOT_AUTHORIZED is recorded and null is returned.
            if (UserIsTechRestricted && ret != null && ret.UserId != UserId)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return null;
            }
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<PMItemExpense> ExpensePutAsync(PMItemExpense putObject)
        {
            // The stored copy is loaded without logging a read; a line this user may not read also
            // comes back null here and is reported as NOT_FOUND.
            var dbObject = await ExpenseGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }
            // The stored copy is passed so validation can compare ownership and charging fields
            // against what is saved.
            await ExpenseValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
            {
                if (!await ExpenseExistsAsync(putObject.Id))
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            await ExpenseSearchIndexAsync(putObject, false);
            await ExpensePopulateVizFields(putObject);
            // The stored copy goes along as the previous state, so the handler can tell an update
            // from a create.
            await ExpenseHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> ExpenseDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // A transaction is opened only when the caller supplies none; await using disposes it
            // on every exit, so an early return before the commit leaves it uncommitted.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;
            var dbObject = await ExpenseGetAsync(id, false);
            // The missing-row check inside also catches lines hidden by the read rules, while
            // subcontractors are caught earlier and get NOT_AUTHORIZED instead.
            ExpenseValidateCanDelete(dbObject);
            if (HasErrors)
            {
                return false;
            }
            ct.PMItemExpense.Remove(dbObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "pmitem:" + dbObject.PMItemId, ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            // Under a caller's transaction, committing is left to the caller.
            if (parentTransaction == null)
                await transaction.CommitAsync();
            // Notification runs only after the commit and uses the copy read before removal, so
            // the id and PMItemId are still available.
            await ExpenseHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }

        private async Task ExpenseSearchIndexAsync(PMItemExpense obj, bool isNew)
        {
            // Name and Description are indexed in the user's translation; isNew chooses between
            // the new-object and updated-object keyword routines.
            Search.SearchIndexProcessObjectParameters o = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            o.AddText(obj.Name)
                .AddText(obj.Description);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(o);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(o);
        }

        /// <summary>
        /// Returns an empty parameter set when the line is missing or not readable by this user,
        /// which includes every subcontractor.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> ExpenseGetSearchResultSummary(long id)
        {
            var obj = await ExpenseGetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                ret.AddText(obj.Description)
                .AddText(obj.Name);
            }
            return ret;
        }

        /// <summary>
        /// User names and tax codes are cached in vc and oc by key and id, so filling many lines
        /// looks each one up only once; calculateTotalsOnly skips the user name lookup.
        /// </summary>
        private async Task ExpensePopulateVizFields(PMItemExpense o, bool calculateTotalsOnly = false)
        {
            if (!calculateTotalsOnly)
            {
                if (o.UserId != null)
                {
                    if (!vc.Has("user", o.UserId))
                    {
                        vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
                    }
                    o.UserViz = vc.Get("user", o.UserId);
                }
            }
            // The tax code name is shown whether or not the line is charged to the customer.
            TaxCode tax = null;
            if (o.ChargeTaxCodeId != null)
            {
                if (!oc.Has("tax", o.ChargeTaxCodeId))
                {
                    tax = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.ChargeTaxCodeId);
                    oc.Add(tax, "tax", o.ChargeTaxCodeId);
                }
                else
                {
                    tax = (TaxCode)oc.Get("tax", o.ChargeTaxCodeId);
                }
            }
            if (tax != null)
                o.TaxCodeViz = tax.Name;
            // Tax and totals are worked out only for lines charged to the customer; other lines
            // keep whatever TaxAViz, TaxBViz and LineTotalViz values they already had.
            if (o.ChargeToCustomer)
            {
                o.TaxAViz = 0;
                o.TaxBViz = 0;
                if (tax != null)
                {
                    // Percentages are divided by 100. With ChargeAmount 100, TaxAPct 5 and TaxBPct
                    // 7, TaxA is 5. With TaxOnTax, TaxB is (100 + 5) × 7% = 7.35 and the total is
                    // 112.35; without it, TaxB is 7 and the total is 112.
                    if (tax.TaxAPct != 0)
                        o.TaxAViz = MoneyUtil.Round(o.ChargeAmount * (tax.TaxAPct / 100));
                    if (tax.TaxBPct != 0)
                    {
                        if (tax.TaxOnTax)
                            o.TaxBViz = MoneyUtil.Round((o.ChargeAmount + o.TaxAViz) * (tax.TaxBPct / 100));
                        else
                            o.TaxBViz = MoneyUtil.Round(o.ChargeAmount * (tax.TaxBPct / 100));
                    }
                    o.LineTotalViz = o.ChargeAmount + o.TaxAViz + o.TaxBViz;
                }
                else
                {
                    // With no tax code, the entered TaxPaid is added instead, so 100 charged with
                    // 13 paid gives a line total of 113.
                    o.LineTotalViz = o.ChargeAmount + o.TaxPaid;
                }
            }
        }

        private async Task ExpenseValidateAsync(PMItemExpense proposedObj, PMItemExpense currentObj)
        {
            var isNew = currentObj == null;
            // Subcontractors may not create or change expenses at all; validation stops at the
            // first of these blocking checks.
            if (UserIsSubContractorFull || UserIsSubContractorRestricted)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;//BAIL, INVALID
            }
            // A restricted user passes only when the line names them as its user and, on an
            // update, the stored line was already theirs, so ownership cannot be moved to or from
            // them.
            if (UserIsRestrictedType)
            {
                if (proposedObj.UserId == UserId && (isNew || currentObj.UserId == UserId))
                {
                }
                else
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                    return;//BAIL, INVALID
                }
            }
            // A PMItemId of 0 means unset, and a nonzero one must point to an existing item before
            // the later checks run.
            if (proposedObj.PMItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "PMItemId");
                return;//BAIL, INVALID
            }
            if (!await ItemExistsAsync(proposedObj.PMItemId))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PMItemId");
                return;//BAIL, INVALID
            }
            // On update, a restricted technician may not change any of the four charging fields,
            // and each change records its own error.
            if (!isNew && UserIsTechRestricted)
            {
                if (currentObj.ChargeAmount != proposedObj.ChargeAmount)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeAmount");
                if (currentObj.ChargeTaxCodeId != proposedObj.ChargeTaxCodeId)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeTaxCodeId");
                if (currentObj.ReimburseUser != proposedObj.ReimburseUser)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ReimburseUser");
                if (currentObj.ChargeToCustomer != proposedObj.ChargeToCustomer)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeToCustomer");
            }
            // On create, those fields must stay at their defaults: zero amount, no tax code, no
            // reimbursement and not charged to the customer.
            if (isNew && UserIsTechRestricted)
            {
                if (proposedObj.ChargeAmount != 0)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeAmount");
                if (proposedObj.ChargeTaxCodeId != null)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeTaxCodeId");
                if (proposedObj.ReimburseUser)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ReimburseUser");
                if (proposedObj.ChargeToCustomer)
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "ChargeToCustomer");
            }
            // Required-field rules come from the custom form stored under the PM key, so the PM
            // form's settings apply to its expense lines; if no such form exists, none are
            // checked.
            var iform = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            if (iform != null)
            {
                RequiredFieldsValidator.Validate(this, iform, proposedObj);
            }
        }

        private void ExpenseValidateCanDelete(PMItemExpense obj)
        {
            // Checks run in order and stop at the first failure: subcontractor, missing row,
            // another user's line for a restricted technician, then the delete role for
            // PMItemExpense.
            if (UserIsSubContractorFull || UserIsSubContractorRestricted)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;//BAIL, INVALID
            }
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }
            if (UserIsTechRestricted && obj.UserId != UserId)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
            if (!AyaNova.Api.ControllerHelpers.Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemExpense))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
        }

        internal async Task<bool> LaborExistsAsync(long id)
        {
            return await ct.PMItemLabor.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Labor follows the same path as expenses: validate, save, log, index, fill display
        /// fields, then notify.
        /// </summary>
        internal async Task<PMItemLabor> LaborCreateAsync(PMItemLabor newObject)
        {
            await LaborValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            await ct.PMItemLabor.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
            await LaborSearchIndexAsync(newObject, true);
            await LaborPopulateVizFields(newObject);
            await LaborHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        internal async Task<PMItemLabor> LaborGetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.PMItemLabor.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            // Unlike expenses, every restricted user type, not only restricted technicians, is
            // limited to its own labor lines, and subcontractors are not refused outright here.
            if (UserIsRestrictedType && ret != null && ret.UserId != UserId)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return null;
            }
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<PMItemLabor> LaborPutAsync(PMItemLabor putObject)
        {
            var dbObject = await LaborGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }
            // The stored copy is passed so validation can compare the proposed labor line against
            // what is saved.
            await LaborValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException)
            {
                if (!await LaborExistsAsync(putObject.Id))
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            await LaborSearchIndexAsync(putObject, false);
            await LaborPopulateVizFields(putObject);
            await LaborHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> LaborDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // Same transaction rule as the expense delete: a transaction is opened only when the
            // caller supplies none, and it is committed only in that case.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;
            var dbObject = await LaborGetAsync(id, false);
            LaborValidateCanDelete(dbObject);
            if (HasErrors)
            {
                return false;
            }
            ct.PMItemLabor.Remove(dbObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "pmitem:" + dbObject.PMItemId, ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            if (parentTransaction == null)
                await transaction.CommitAsync();
            // Notification runs after the commit, using the copy read before removal.
            await LaborHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }

        private async Task LaborSearchIndexAsync(PMItemLabor obj, bool isNew)
        {
            // Only ServiceDetails is indexed for labor lines.
            var ndxDets = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            ndxDets.AddText(obj.ServiceDetails);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(ndxDets);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(ndxDets);
        }

        public async Task<Search.SearchIndexProcessObjectParameters> LaborGetSearchResultSummary(long id)
        {
            PMItemLabor obj = await LaborGetAsync(id, false);
            var sr = new Search.SearchIndexProcessObjectParameters();
            // The summary stays empty when the line is missing or not readable by this user.
            if (obj != null) sr.AddText(obj.ServiceDetails);
            return sr;
        }
    }//eoc
}//eons
