/*
 * Business logic for loan lines and outside-service lines on work order items: reading, updating,
 * deleting, search indexing and display-field filling, plus creation for outside services. Loan
 * updates run validation, then pricing rules, then the save, then logging, search reindexing,
 * display fields and notifications, and last move the loan unit's link to the line. Loan deletes
 * first clear any unit still linked to the line. Deletes open their own transaction unless a
 * parent one is passed in, and commit only the transaction they opened. Errors are collected
 * through AddError and checked with HasErrors instead of being thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Api.Controllers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region Loan

        #region Getters/Setters
        /// <summary>
        /// Returns null both for subcontractor-restricted users and for a missing id, so callers
        /// such as LoanPutAsync report NOT_FOUND in either case. The row is read without tracking,
        /// so later saves rely on ct.Replace, not on changes to this instance.
        /// </summary>
        internal async Task<WorkOrderItemLoan> LoanGetAsync(long id, bool logTheGetEvent = true, bool populateViz = false)
        {
            //RESTRICTED users can not view this at all
            if (UserIsSubContractorRestricted)
                return null;

            var ret = await ct.WorkOrderItemLoan.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            // Callers that fetch only to check or compare pass false so that internal reads do not
            // write Retrieved events.
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            // Display fields are off by default because they may need extra queries for the unit,
            // the rate name and the tax code.
            if (populateViz && ret != null)
                await LoanPopulateVizFields(ret);

            return ret;
        }

        internal async Task<WorkOrderItemLoan> LoanPutAsync(WorkOrderItemLoan putObject)
        {
            //fetch the current object
            var dbObject = await LoanGetAsync(putObject.Id, false);
            // The null here covers both a missing row and a user who is not allowed to see loans.
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //concurrency check
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                // The client must send back the Concurrency value it read; any mismatch is
                // rejected before validation runs.
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            //VALIDATE NEW OBJECT
            await LoanValidateAsync(putObject, dbObject);
            // Validation stops at its first failing check, so only one error is reported per call.
            if (HasErrors)
                return null;

            //apply biz rules
            await LoanBizActionsAsync(AyaEvent.Modified, putObject, dbObject);

            //note whether the unit or the return date changed
            bool changeOfUnit = dbObject.LoanUnitId != putObject.LoanUnitId;
            // Both flags are taken before Replace and the save, while dbObject still holds the
            // stored values.
            bool changeOfReturned = dbObject.ReturnDate != putObject.ReturnDate;

            //copy values from object sent from client onto retrieved db object
            ct.Replace(dbObject, putObject);

            //commit changes
            try
            {
                // Still hits a concurrency exception if the row changed or vanished between the
                // check above and this save.
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // The existence check tells a conflicting edit from a row deleted by someone else.
                var exists = await LoanExistsAsync(putObject.Id);
                if (exists)
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                else
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                return null;
            }

            // Logging, reindexing and notification happen only after a successful save.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            await LoanSearchIndexAsync(putObject, false);
            // Fills display fields on the object returned to the caller; cost may be zeroed here
            // for users who cannot view loaner costs.
            await LoanPopulateVizFields(putObject);
            await LoanHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            // Runs after the line is saved, so a failure here leaves the line changed but the
            // unit's loan link unchanged. Replace copies nothing onto dbObject, so the old unit
            // is dbObject.LoanUnitId and the new one putObject.LoanUnitId. On a change of unit, the old
            // unit is freed first if it still points at this line.
            if (changeOfUnit || changeOfReturned)
            {
                if (changeOfUnit)
                {
                    // The old unit is cleared only if it still points at this line, so a unit
                    // already loaned to another line is left as it is.
                    var oldUnit = await ct.LoanUnit.FirstOrDefaultAsync(x => x.Id == dbObject.LoanUnitId && x.WorkOrderItemLoanId == putObject.Id);
                    if (oldUnit != null)
                    {
                        oldUnit.WorkOrderItemLoanId = null;
                        await ct.SaveChangesAsync();
                    }
                }
                var unit = await ct.LoanUnit.FirstOrDefaultAsync(x => x.Id == putObject.LoanUnitId);
                if (unit != null)
                {
                    //only touch the unit if it is free or already loaned on this item
                    if (unit.WorkOrderItemLoanId == null || unit.WorkOrderItemLoanId == putObject.Id)
                    {
                        // A return date frees the unit; no return date keeps or makes the unit
                        // loaned to this line.
                        if (putObject.ReturnDate != null)
                            unit.WorkOrderItemLoanId = null;
                        else
                            unit.WorkOrderItemLoanId = putObject.Id;
                        await ct.SaveChangesAsync();
                    }
                }
            }

            return putObject;
        }

        /// <summary>
        /// When a parent transaction is passed, this method joins it and leaves committing to the
        /// caller.
        /// </summary>
        internal async Task<bool> LoanDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // await using disposes the transaction this method opened on every exit path; it is
            // null when a parent is supplied.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;
            var dbObject = await LoanGetAsync(id, false);
            // Adds NOT_FOUND when the line is missing or hidden, so dbObject is not null past the
            // HasErrors check.
            LoanValidateCanDelete(dbObject);
            // Returning here disposes a transaction opened above without a commit.
            if (HasErrors)
                return false;


            //First need to get unit if any and remove that
            List<LoanUnit> loanitems = await ct.LoanUnit.Where(x => x.WorkOrderItemLoanId == dbObject.Id).ToListAsync();
            // Clears the link on every unit still pointing at this line so no unit stays marked as
            // loaned to a deleted line.
            foreach (LoanUnit unit in loanitems)
            {
                if (unit.WorkOrderItemLoanId == dbObject.Id)
                {
                    unit.WorkOrderItemLoanId = null;
                }
            }
            await ct.SaveChangesAsync();


            // The line is removed in a second save, after the unit links are cleared.
            ct.WorkOrderItemLoan.Remove(dbObject);
            await ct.SaveChangesAsync();
            // The "woitem:" text carries the parent work order item id into the delete log entry.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId, ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            // Only a transaction opened here is committed; a parent's is committed by its owner.
            if (parentTransaction == null)
                await transaction.CommitAsync();
            // The notification runs after the commit, using the removed object's values.
            await LoanHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }
        #endregion Getters/Setters

        /// <summary>
        /// Only Notes is indexed for loans; isNew picks between first-time indexing and updating
        /// existing keywords.
        /// </summary>
        private async Task LoanSearchIndexAsync(WorkOrderItemLoan obj, bool isNew)
        {
            var s = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            s.AddText(obj.Notes);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(s);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(s);
        }

        /// <summary>
        /// Returns empty parameters when the line does not exist or the user may not view loans.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> LoanGetSearchResultSummary(long id)
        {
            var obj = await LoanGetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                ret.AddText(obj.Notes);
            }
            return ret;
        }



        /// <summary>
        /// With calculateTotalsOnly true, only the rate name lookup is skipped; the unit name, tax
        /// code and totals are still filled.
        /// </summary>
        async Task LoanPopulateVizFields(WorkOrderItemLoan o, bool calculateTotalsOnly = false)
        {
            if (!calculateTotalsOnly)
            {
                // The enum list is loaded once per biz instance and reused on later calls.
                if (loanUnitRateEnumList == null)
                    loanUnitRateEnumList = await EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(LoanUnitRateUnit).ToString()), UserTranslationId, this.CurrentUserRoles);
                // Maps the Rate enum's integer value to its translated name in the loaded list.
                o.UnitOfMeasureViz = loanUnitRateEnumList.Where(x => x.Id == (int)o.Rate).Select(x => x.Name).First();
            }


            // The unit name is queried only when vc.Has reports no entry for this id, then read
            // back through vc.Get.
            if (!vc.Has("loanunit", o.LoanUnitId))
            {
                vc.Add(await ct.LoanUnit.AsNoTracking().Where(x => x.Id == o.LoanUnitId).Select(x => x.Name).FirstOrDefaultAsync(), "loanunit", o.LoanUnitId);
            }
            o.LoanUnitViz = vc.Get("loanunit", o.LoanUnitId);


            //TAX CODE
            TaxCode TaxRec = null;
            if (o.TaxCodeId.HasValue)
            {
                // The tax code record is loaded once per id and reused from oc on later lines with
                // the same code.
                if (!oc.Has("tax", o.TaxCodeId))
                {
                    TaxRec = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeId);
                    oc.Add(TaxRec, "tax", o.TaxCodeId);
                }
                else
                {
                    TaxRec = (TaxCode)oc.Get("tax", o.TaxCodeId);
                }
            }
            if (TaxRec != null)
            {
                o.TaxCodeViz = TaxRec.Name;
            }


            // An override price, when set, replaces the list price for all totals below.
            o.PriceViz = o.ListPrice;
            if (o.PriceOverride.HasValue) o.PriceViz = o.PriceOverride.Value;
            // Example: price 10 and quantity 3 give NetViz 30.
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.Quantity);

            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (TaxRec != null)
                if (TaxRec.TaxAPct != 0)
                {
                    // With TaxAPct 5 and NetViz 30, TaxAViz is 1.50.
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (TaxRec.TaxAPct / 100));
                }

            if (TaxRec != null)
                if (TaxRec.TaxBPct != 0)
                {
                    // Tax on tax applies tax B to net plus tax A: with TaxBPct 7, (30 + 1.50) ×
                    // 0.07 gives 2.205 before rounding; otherwise 30 × 0.07 gives 2.10.
                    if (TaxRec.TaxOnTax)
                    {
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (TaxRec.TaxBPct / 100));
                    }
                    else
                    {
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (TaxRec.TaxBPct / 100));
                    }
                }
            // Example without tax on tax: 30 + 1.50 + 2.10 gives a line total of 33.60.
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;


            // Runs after totals are computed, so cost is hidden on the returned object without
            // affecting the price figures.
            if (!UserCanViewLoanerCosts)
                o.Cost = 0;
        }


        /// <summary>
        /// Sets Cost and ListPrice from the loan unit's rate for the chosen rate unit; other events
        /// leave the object untouched.
        /// </summary>
        private async Task LoanBizActionsAsync(AyaEvent ayaEvent, WorkOrderItemLoan newObj, WorkOrderItemLoan oldObj = null)
        {
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified)
            {
                bool doit = true;
                // On edits, prices are redone only when the unit or the rate unit changed;
                // otherwise the stored Cost is kept and ListPrice stays as sent by the client.
                if (ayaEvent == AyaEvent.Modified)
                {
                    doit = false;
                    if (newObj.LoanUnitId != oldObj.LoanUnitId || newObj.Rate != oldObj.Rate)
                        doit = true;
                    else
                        newObj.Cost = oldObj.Cost;
                }
                if (doit)
                {
                    // Both values start at zero, so a missing unit or the None rate leaves a zero
                    // cost and price.
                    newObj.Cost = decimal.Zero;
                    newObj.ListPrice = decimal.Zero;
                    var LUnit = await ct.LoanUnit.AsNoTracking().FirstOrDefaultAsync(x => x.Id == newObj.LoanUnitId);
                    if (LUnit != null)
                    {
                        // Example: Rate Days on a unit with RateDay 40 and RateDayCost 25 gives
                        // ListPrice 40 and Cost 25.
                        switch (newObj.Rate)
                        {
                            case LoanUnitRateUnit.None:
                                break;
                            case LoanUnitRateUnit.Hours:
                                newObj.Cost = LUnit.RateHourCost;
                                newObj.ListPrice = LUnit.RateHour;
                                break;
                            case LoanUnitRateUnit.HalfDays:
                                newObj.Cost = LUnit.RateHalfDayCost;
                                newObj.ListPrice = LUnit.RateHalfDay;
                                break;
                            case LoanUnitRateUnit.Days:
                                newObj.Cost = LUnit.RateDayCost;
                                newObj.ListPrice = LUnit.RateDay;
                                break;
                            case LoanUnitRateUnit.Weeks:
                                newObj.Cost = LUnit.RateWeekCost;
                                newObj.ListPrice = LUnit.RateWeek;
                                break;
                            case LoanUnitRateUnit.Months:
                                newObj.Cost = LUnit.RateMonthCost;
                                newObj.ListPrice = LUnit.RateMonth;
                                break;
                            case LoanUnitRateUnit.Years:
                                newObj.Cost = LUnit.RateYearCost;
                                newObj.ListPrice = LUnit.RateYear;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        //validate proposed changes to a WorkOrderItemLoan object either new or proposed
        private async Task LoanValidateAsync(WorkOrderItemLoan proposedObj, WorkOrderItemLoan currentObj)
        {
            //note if this is a new object or a change to existing object
            var isNew = currentObj == null ? true : false;

            // Restricted users may not create or change loans at all; this check runs first.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }


            //SURROUNDING PARENT RECORD: Must exist - because at this time this can only be created by clients on an existing workorder item record (i.e. never new)
            if (proposedObj.WorkOrderItemId == 0)
            {
                //required
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "WorkOrderItemId");
                // Later checks are skipped because they depend on a valid parent item.
                return;
            }
            else
            {
                //invalid id provided
                bool exists = await ItemExistsAsync(proposedObj.WorkOrderItemId);
                if (!exists)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "WorkOrderItemId");
                    return;
                }
            }

            //MUST BE A CHANGEABLE WORKORDER ITEM STATUS FOR THIS TO BE EDITED
            //IF STATUS IS LOCKED THEN NO EDITS ARE POSSIBLE
            if (!isNew)
            {
                // The lock check applies only to existing lines, using the status of the work
                // order that holds this line.
                var z = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (z.Locked)
                {
                    string stat = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", stat);
                    return;
                }
            }

            //REQUIRED FIELDS BASED ON CUSTOMIZATION
            var fc = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (fc != null)
            {
                RequiredFieldsValidator.Validate(this, fc, proposedObj);
            }
        }


        //VALIDATE CAN DELETE
        private void LoanValidateCanDelete(WorkOrderItemLoan obj)
        {
            //Restricted users can't delete
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // Missing and hidden lines both arrive here as null from the getter.
            if (null == obj)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }
            // The role check comes after the existence check, so unauthorized users still get
            // NOT_FOUND for missing ids.
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemLoan))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
        }

        #endregion Loan

        #region OutsideService

        #region Getters/Setters

        internal async Task<bool> OutsideServiceExistsAsync(long id)
        {
            return await ct.WorkOrderItemOutsideService.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Passes null as the current object for a new line. The event log and search index use
        /// newObject.Id, so they run only after SaveChangesAsync.
        /// </summary>
        internal async Task<WorkOrderItemOutsideService> OutsideServiceCreateAsync(WorkOrderItemOutsideService newObject)
        {
            await OutsideServiceValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            await ct.WorkOrderItemOutsideService.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
            await OutsideServiceSearchIndexAsync(newObject, true);
            await OutsideServicePopulateVizFields(newObject);
            await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        /// <summary>
        /// Both kinds of subcontractor users get null, unlike loans, which only restricted
        /// subcontractors are refused.
        /// </summary>
        internal async Task<WorkOrderItemOutsideService> OutsideServiceGetAsync(long id, bool logTheGetEvent = true)
        {
            //RESTRICTED users can not view this at all
            if (UserIsSubContractorRestricted)
                return null;

            //FULL users can not view this at all
            if (UserIsSubContractorFull)
                return null;

            var ret = await ct.WorkOrderItemOutsideService.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.WorkOrderItemOutsideService, AyaEvent.Retrieved), ct);
            return ret;
        }

        /// <summary>
        /// Follows the same steps as LoanPutAsync but applies no pricing rules and has no linked
        /// unit to update.
        /// </summary>
        internal async Task<WorkOrderItemOutsideService> OutsideServicePutAsync(WorkOrderItemOutsideService putObject)
        {
            //fetch the current object
            var dbObject = await OutsideServiceGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //concurrency check
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            //VALIDATE NEW OBJECT
            await OutsideServiceValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            //copy values from object sent from client onto retrieved db object
            ct.Replace(dbObject, putObject);

            //commit changes
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // The existence check tells a conflicting edit from a row deleted by someone else.
                var exists = await OutsideServiceExistsAsync(putObject.Id);
                if (exists)
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                else
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            await OutsideServiceSearchIndexAsync(putObject, false);
            await OutsideServicePopulateVizFields(putObject);
            await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }
        /// <summary>
        /// Same transaction rules as LoanDeleteAsync; there are no linked units to clear before
        /// removal.
        /// </summary>
        internal async Task<bool> OutsideServiceDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;
            var dbObject = await OutsideServiceGetAsync(id, false);
            OutsideServiceValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            ct.WorkOrderItemOutsideService.Remove(dbObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId, ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);
            if (parentTransaction == null)
                await transaction.CommitAsync();
            await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }
        #endregion Getters/Setters

        /// <summary>
        /// Notes, RMA number and tracking number are indexed together, so a search on any of them
        /// finds the line.
        /// </summary>
        private async Task OutsideServiceSearchIndexAsync(WorkOrderItemOutsideService obj, bool isNew)
        {
            var s = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            s.AddText(obj.Notes).AddText(obj.RMANumber).AddText(obj.TrackingNumber);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(s);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(s);
        }

        /// <summary>
        /// Builds the same three text fields as the index, or empty parameters when the line is
        /// missing or hidden from the user.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> OutsideServiceGetSearchResultSummary(long id)
        {
            var obj = await OutsideServiceGetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                ret.AddText(obj.Notes).AddText(obj.RMANumber).AddText(obj.TrackingNumber);
            }
            return ret;
        }

        #endregion OutsideService
    }//eoc
}//eons
