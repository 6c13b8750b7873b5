/*
 * Handles the labor, loan and outside-service rows that sit under a quote item: validating them,
 * saving loan and outside-service rows, keeping search keywords current, and filling the computed
 * "Viz" display fields that hold names, prices, taxes and line totals. A loan create or update
 * runs in a fixed order: validate, run the business actions that copy rates from the loan unit,
 * save, write the event log, index for search, fill the display fields, then raise notifications.
 * Validation and delete checks report problems through AddError, and callers stop as soon as
 * HasErrors is set. Names and related records are looked up in vc and oc by key and id, and are
 * queried only when the lookup misses. The translated loan rate unit list is kept in
 * loanUnitRateEnumList after its first load.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Api.Controllers;
namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region LABOR
        #region LABOR SEARCH
        /// <summary>
        /// Only ServiceDetails is indexed for a labor row. isNew chooses between first-time keyword
        /// processing and replacing the keywords of a row that already exists.
        /// </summary>
        private async Task LaborSearchIndexAsync(QuoteItemLabor obj, bool isNew)
        {
            var ndxDets = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);

            //add text to parameters object
            ndxDets.AddText(obj.ServiceDetails);

            //add key words from parameters to db
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(ndxDets);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(ndxDets);
        }

        /// <summary>
        /// Reads the row without logging a retrieve event. If the id is not found, it returns an
        /// empty parameters object rather than null, so a search summary never has to handle null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> LaborGetSearchResultSummary(long id)
        {
            QuoteItemLabor obj = await LaborGetAsync(id, false);

            var sr = new Search.SearchIndexProcessObjectParameters();
            if (obj != null) sr.AddText(obj.ServiceDetails);
            return sr;
        }
        #endregion LABOR SEARCH

        #region LABOR VIZ PROPS
        /// <summary>
        /// Price is chosen in this order: PriceOverride if set; otherwise a contract override
        /// applied to the rate's cost or charge; otherwise the rate's Charge; otherwise 0 when
        /// there is no rate. Net, taxes and line total are then built from that price.
        /// calculateTotalsOnly skips only the user name lookup; rate and tax are still resolved
        /// because the totals need them.
        /// </summary>
        private async Task LaborPopulateVizFields(QuoteItemLabor o, bool calculateTotalsOnly = false)
        {
            if (!calculateTotalsOnly)
            {
                if (o.UserId != null)
                {
                    // On a miss, the user's name is queried and stored under "user" with this id,
                    // so later rows for the same user reuse it.
                    if (!vc.Has("user", o.UserId))
                        vc.Add(await ct
                        .User
                        .AsNoTracking()
                        .Where(x => x.Id == o.UserId)
                        .Select(x => x.Name).FirstOrDefaultAsync()
                        , "user", o.UserId);
                    o.UserViz = vc.Get("user", o.UserId);
                }
            }

            ServiceRate Rate = null;
            // The rate record is read once per id under "servicerate" and reused after that. Rate
            // supplies the name, cost, charge and unit used below.
            if (o.ServiceRateId != null)
            {
                if (!oc.Has("servicerate", o.ServiceRateId))
                {
                    var r = await ct.ServiceRate.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.ServiceRateId);
                    Rate = r;
                    oc.Add(Rate, "servicerate", o.ServiceRateId);
                }
                else
                {
                    Rate = (ServiceRate)oc.Get("servicerate", o.ServiceRateId);
                }

                o.ServiceRateViz = Rate.Name;
            }


            TaxCode Tax = null;
            // The tax code is resolved the same way under the key "tax". The loan code uses that
            // key too, so labor and loan rows share these entries.
            if (o.TaxCodeSaleId != null)
            {
                if (!oc.Has("tax", o.TaxCodeSaleId))
                {
                    var t = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeSaleId);
                    Tax = t;
                    oc.Add(t, "tax", o.TaxCodeSaleId);
                }
                else
                {
                    Tax = (TaxCode)oc.Get("tax", o.TaxCodeSaleId);
                }
            }

            if (Tax != null)
            {
                o.TaxCodeViz = Tax.Name;
            }
            // Starts at zero so that a row with no rate and no override is priced at 0.
            o.PriceViz = 0;
            if (Rate != null)
            {
                o.CostViz = Rate.Cost;
                o.ListPriceViz = Rate.Charge;
                o.UnitOfMeasureViz = Rate.Unit;
                o.PriceViz = Rate.Charge;
            }
            // An explicit override wins outright, and the contract is not consulted at all.
            if (o.PriceOverride != null)
            {
                o.PriceViz = o.PriceOverride.Value;
            }
            else
            {
                // The contract is found through the parent quote item. With no contract, PriceViz
                // stays at the rate's Charge.
                var Contract = await GetCurrentQuoteContractFromRelatedAsync(AyaType.QuoteItem, o.QuoteItemId);
                if (Contract != null)
                {
                    decimal _contractDiscount = 0m;
                    ContractOverrideType _overrideType = ContractOverrideType.PriceDiscount;
                    bool overrideContractApplied = false;

                    // The first applicable override with a nonzero percentage, in descending
                    // tag-count order, is the one used. An override applies only when all of its
                    // tags are on the rate; an
                    // override with no tags matches every rate.
                    if (Contract.ContractServiceRateOverrideItems.Count > 0 && Rate != null)
                    {
                        //first most specific, PECULIAR BIZ RULE, the one with the most tags, as in for specific rate tags that are also designated for the contract
                        foreach (var op in Contract.ContractServiceRateOverrideItems
                        .OrderByDescending(z => z.Tags.Count))
                        {
                            //if the override "contains" the service rate

                            bool thisOverrideIsApplicable = op.Tags.All(z => Rate.Tags.Any(x => x == z));
                            // An override that matches but has a percentage of zero is skipped, so
                            // the search moves on to less specific overrides. Example: the rate is
                            // tagged a,b; override {a,b} has 0 and override {a} has 10. Override
                            // {a} is used, giving a rate of 0.10.
                            if (thisOverrideIsApplicable && op.OverridePct != 0)
                            {
                                // A percentage is turned into a fraction here, for example 15
                                // becomes 0.15.
                                _contractDiscount = (op.OverridePct / 100);

                                _overrideType = op.OverrideType;
                                overrideContractApplied = true;
                                break;
                            }
                        }
                    }
                    // The contract-wide service rate percentage is used only when no tag override
                    // was applied.
                    if (!overrideContractApplied && Contract.ServiceRatesOverridePct != 0)
                    {
                        _contractDiscount = (Contract.ServiceRatesOverridePct / 100);
                        _overrideType = Contract.ServiceRatesOverrideType;
                    }
                    // When the chosen percentage is zero, PriceViz keeps the rate's Charge.
                    if (_contractDiscount != 0)
                    {
                        if (_overrideType == ContractOverrideType.CostMarkup)
                        {
                            // A markup works from cost, not from list price. Example: cost 40 with
                            // 25 gives 40 + 10 = 50, even if the list price is 60.
                            o.PriceViz = MoneyUtil.Round(o.CostViz + (o.CostViz * _contractDiscount));
                        }
                        else if (_overrideType == ContractOverrideType.PriceDiscount)
                        {
                            // Example: list price 100 with a 15 percent discount gives 85.
                            o.PriceViz = MoneyUtil.Round(o.ListPriceViz - (o.ListPriceViz * _contractDiscount));
                        }
                    }
                }
            }
            // Example: price 85 with quantity 2.5 gives a net of 212.50. Each tax below is
            // computed from this rounded net.
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.ServiceRateQuantity);
            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (Tax != null)
            {
                // do taxes
                if (Tax.TaxAPct != 0)
                {
                    // Example: net 200 with TaxAPct 5 gives 10.
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
                }
                if (Tax.TaxBPct != 0)
                {
                    // With TaxOnTax set, tax B is charged on net plus tax A. Example: 7 percent of
                    // (200 + 10) = 14.70, while without it the result is 14.00.
                    if (Tax.TaxOnTax)
                    {
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                    }
                    else
                    {
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
                    }
                }
            }

            // Adds parts that are already rounded, so no further rounding is applied. Example: 200
            // + 10 + 14.70 = 224.70.
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;

            // Cost is hidden only after the price is done, because a CostMarkup price above still
            // needs the real cost.
            if (!UserCanViewLaborOrTravelRateCosts) { o.CostViz = 0; }
        }
        #endregion LABOR VIZ PROPS

        #region LABOR VALIDATION
        /// <summary>
        /// Problems with the parent, lock state or permission return at once. Date and
        /// required-field problems are collected together, so several errors can be reported in one
        /// pass.
        /// </summary>
        private async Task LaborValidateAsync(QuoteItemLabor proposedObj, QuoteItemLabor currentObj)
        {
            var isNew = currentObj == null;

            //PARENT REQUIRED AND MUST EXIST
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
            ////////////////////////////////////////////////////////
            //check if parent locked
            if (!isNew)
            {
                // The lock check runs only for existing rows. A new row skips it and is checked
                // only for its parent's existence.
                var qstatus = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (qstatus.Locked)
                {
                    var err = await Translate("QuoteErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", err);
                    return;
                }
            }
            ////////////////////////////////////////////////////////////////////
            //restricted type
            if (UserIsRestrictedType)
            {
                // A restricted user may create a row only if it is assigned to themselves. An edit
                // also needs the stored row to be theirs, so they can neither take over another
                // user's row nor pass their own row to someone else.
                if (proposedObj.UserId == UserId && (isNew || currentObj.UserId == UserId))
                {
                    //is allowed
                }
                else
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                    return;
                }
            }
            // Start and stop must be set together or left empty together. A start equal to the
            // stop passes; a start after the stop is an error.
            var rStart = proposedObj.ServiceStartDate;
            if (rStart == null && proposedObj.ServiceStopDate != null)
            { AddError(ApiErrorCode.VALIDATION_REQUIRED, "ServiceStartDate"); }

            if (rStart != null && proposedObj.ServiceStopDate == null)
            { AddError(ApiErrorCode.VALIDATION_REQUIRED, "ServiceStopDate"); }

            if (rStart != null && proposedObj.ServiceStopDate != null
            && rStart > proposedObj.ServiceStopDate)
            {
                AddError(ApiErrorCode.VALIDATION_STARTDATE_AFTER_ENDDATE, "ServiceStartDate");
            }
            ////////////////////////////////////////////////////////////////////
            //if required custom fields feature is on validate required fields
            var dbRequiredFields = await ct
                .FormCustom
                .AsNoTracking()
                .SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
            if (dbRequiredFields != null)
            {
                RequiredFieldsValidator.Validate(this, dbRequiredFields, proposedObj);
            }
        }
        #endregion LABOR VALIDATION

        #region LABOR BIZ LOGIC

        /// <summary>
        /// A missing row is reported as NOT_FOUND. A restricted user may delete only rows assigned
        /// to themselves, and the role check is skipped for them. Every other user needs the delete
        /// role for labor rows.
        /// </summary>
        private void LaborValidateCanDelete(QuoteItemLabor obj)
        {
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }

            //RESTRICTEDTYPE
            if (UserIsRestrictedType)
            {
                if (obj.UserId == UserId)
                {
                    //is allowed
                }
                else
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                    return;
                }
            }
            else
            {
                if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemLabor))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                    return;
                }
            }
        }
        #endregion LABOR BIZ LOGIC
        #endregion LABOR

        #region LOAN
        /// <summary>
        /// Used after a concurrency exception on save, to tell a deleted row apart from a changed
        /// one.
        /// </summary>
        internal async Task<bool> LoanExistsAsync(long id)
        {
            return await ct.QuoteItemLoan.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// The business actions run before the save, so the Cost and ListPrice copied from the loan
        /// unit are part of the stored row. The Id assigned by the save is then used for the event
        /// log and the search index.
        /// </summary>
        internal async Task<AyaNova.Models.QuoteItemLoan> LoanCreateAsync(AyaNova.Models.QuoteItemLoan newObject)
        {
            await LoanValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            //pre-commit needful actions
            await LoanBizActionsAsync(AyaEvent.Created, newObject, null, null);

            await ct.QuoteItemLoan.AddAsync(newObject);
            await ct.SaveChangesAsync();

            //Event Log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created, null), ct);
            await LoanSearchIndexAsync(newObject, true);
            await LoanPopulateVizFields(newObject);

            //Notifications
            await LoanHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        /// <summary>
        /// Subcontractor-restricted users always get null, so every caller treats the row as not
        /// found. Internal callers pass false so that the read does not log a retrieve event.
        /// </summary>
        internal async Task<AyaNova.Models.QuoteItemLoan> LoanGetAsync(long id, bool logTheGetEvent = true)
        {
            //RESTRICTEDTYPE
            if (UserIsSubContractorRestricted) return null;

            AyaNova.Models.QuoteItemLoan ret = await ct.QuoteItemLoan.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent)
                if (ret != null) await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved, null), ct);
            return ret;
        }

        internal async Task<AyaNova.Models.QuoteItemLoan> LoanPutAsync(AyaNova.Models.QuoteItemLoan putObject)
        {
            //get the db object
            AyaNova.Models.QuoteItemLoan dbObject = await LoanGetAsync(putObject.Id, false);

            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            // The client's concurrency token must match the stored one. Example: the client read
            // the row, another user saved it, and the token changed, so this request is rejected
            // before any validation runs.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            // dbObject is passed as the current row, so this is validated as an edit and the
            // parent lock check applies.
            await LoanValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            //pre-commit needful actions
            await LoanBizActionsAsync(AyaEvent.Modified, putObject, dbObject, null);

            //save it
            ct.Replace<AyaNova.Models.QuoteItemLoan>(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception during save is reported as NOT_FOUND if the row has
                // since been deleted, and as a conflict otherwise.
                var exists = await LoanExistsAsync(putObject.Id);
                if (!exists)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }

                return null;
            }

            //Event Log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified, null), ct);
            await LoanSearchIndexAsync(putObject, false);
            await LoanPopulateVizFields(putObject);

            //Notifications
            await LoanHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }

        /// <summary>
        /// A transaction is started here only when the caller supplies none, and only a transaction
        /// started here is committed. await using disposes it, so an early return on a validation
        /// error leaves it uncommitted. A parent transaction is left for its owner to commit.
        /// </summary>
        internal async Task<bool> LoanDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            //Is the local the transaction owner or not?
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var Transaction = parentTransaction ?? ownTransaction;

            //get the object for logging purposes and for concurrency test
            AyaNova.Models.QuoteItemLoan dbObject = await LoanGetAsync(id, false);

            // This also covers a null dbObject, which happens for a missing id or a
            // subcontractor-restricted user. In that case nothing is removed.
            LoanValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            ct.QuoteItemLoan.Remove(dbObject);
            await ct.SaveChangesAsync();

            //event logging 
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId.ToString(), ct);
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //Commit
            if (parentTransaction == null)
                await Transaction.CommitAsync();

            //Notifications
            await LoanHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true; //signifies successful delete vs. concurrency fail
        }

        #region LOAN SEARCH
        /// <summary>
        /// Only Notes is indexed for a loan row.
        /// </summary>
        private async Task LoanSearchIndexAsync(QuoteItemLoan obj, bool isNew)
        {
            var ndxDets = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);

            //add text to parameters object
            ndxDets.AddText(obj.Notes);
            //add key words from parameters to db
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(ndxDets);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(ndxDets);
        }

        /// <summary>
        /// As with labor, a missing row gives an empty summary rather than null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> LoanGetSearchResultSummary(long id)
        {
            QuoteItemLoan obj = await LoanGetAsync(id, false);

            var sr = new Search.SearchIndexProcessObjectParameters();
            if (obj != null) sr.AddText(obj.Notes);
            return sr;
        }
        #endregion LOAN SEARCH

        #region LOAN VIZ PROPS
        /// <summary>
        /// A loan's price is its stored ListPrice, or PriceOverride when that is set. Unlike labor,
        /// no contract adjustment is applied. calculateTotalsOnly skips only the unit-of-measure
        /// text; the loan unit name is still looked up.
        /// </summary>
        private async Task LoanPopulateVizFields(QuoteItemLoan o, bool calculateTotalsOnly = false)
        {
            if (!calculateTotalsOnly)
            {
                if (loanUnitRateEnumList == null)
                {
                    // The translated enum list is loaded once, kept in loanUnitRateEnumList, and
                    // reused for every later loan row.
                    loanUnitRateEnumList = await EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(LoanUnitRateUnit).ToString()), UserTranslationId, CurrentUserRoles);
                }
                // Matches the list entry whose Id equals the integer value of Rate.
                o.UnitOfMeasureViz = loanUnitRateEnumList.Where(x => x.Id == (int)o.Rate).Select(x => x.Name).First();
            }

            if (!vc.Has("loanunit", o.LoanUnitId))
                vc.Add(await ct
                .LoanUnit
                .AsNoTracking()
                .Where(x => x.Id == o.LoanUnitId)
                .Select(x => x.Name).FirstOrDefaultAsync()
                , "loanunit", o.LoanUnitId);
            o.LoanUnitViz = vc.Get("loanunit", o.LoanUnitId);


            TaxCode Tax = null;
            if (o.TaxCodeId != null)
            {
                if (!oc.Has("tax", o.TaxCodeId))
                {
                    var t = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeId);
                    Tax = t;
                    oc.Add(t, "tax", o.TaxCodeId);
                }
                else
                {
                    Tax = (TaxCode)oc.Get("tax", o.TaxCodeId);
                }
            }

            if (Tax != null)
            {
                o.TaxCodeViz = Tax.Name;
            }

            // ListPrice was set from the loan unit by LoanBizActionsAsync, or kept as sent when no
            // copy was needed.
            o.PriceViz = o.ListPrice;
            if (o.PriceOverride != null)
            {
                o.PriceViz = o.PriceOverride.Value;
            }

            // Example: price 50 with quantity 3 gives 150. Taxes then follow the same rules as
            // labor.
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.Quantity);
            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (Tax != null)
            {
                // do taxes
                if (Tax.TaxAPct != 0)
                {
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
                }
                if (Tax.TaxBPct != 0)
                {
                    if (Tax.TaxOnTax)
                    {
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                    }
                    else
                    {
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
                    }
                }
            }

            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;

            // This zeroes the model's own Cost property, not a display-only field as labor does.
            if (!UserCanViewLoanerCosts) { o.Cost = 0; }
        }
        #endregion LOAN VIZ PROPS

        #region LOAN BIZ LOGIC
        //PERFORM ACTIONS REQUIRED BY THIS MODULE IN RESPONSE TO OBJECT(S) BEING CHANGED
        private async Task LoanBizActionsAsync(AyaEvent ayaEvent, AyaNova.Models.QuoteItemLoan newObj, AyaNova.Models.QuoteItemLoan oldObj, IDbContextTransaction transaction = null)
        {
            //
            // N O T E :   T H I S   H A N D L E R   R U N S   O N   C R E A T E / M O D I F Y   O N L Y
            //
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified)
            {
                bool copyRatesFromLoanUnit = true;
                // When an edit keeps the same unit and rate, the stored Cost is restored over
                // whatever was sent. ListPrice is left as it arrived.
                if (ayaEvent == AyaEvent.Modified
                && newObj.LoanUnitId == oldObj.LoanUnitId && newObj.Rate == oldObj.Rate)
                {
                    copyRatesFromLoanUnit = false;
                    //if the rate and loanunit is the same as old then they didn't modify
                    //if they modified and changed the loanunit or rate then data update is needed
                    //so we prevent overwriting with unnecessary data
                    newObj.Cost = oldObj.Cost;
                }

                // Both values are reset to zero first, so a missing loan unit or Rate None leaves
                // the row priced at zero. Example: Rate Days on a unit with RateDay 50 and
                // RateDayCost 30 gives ListPrice 50 and Cost 30.
                if (copyRatesFromLoanUnit)
                {
                    //Loan unit object and ID are already required so just go
                    newObj.Cost = 0m;
                    newObj.ListPrice = 0m;
                    var loanUnit = await ct
                    .LoanUnit
                    .AsNoTracking().FirstOrDefaultAsync(x => x.Id == newObj.LoanUnitId);
                    if (loanUnit != null)
                        switch (newObj.Rate)
                        {
                            case LoanUnitRateUnit.None:
                                break;
                            case LoanUnitRateUnit.Hours:
                                newObj.Cost = loanUnit.RateHourCost;
                                newObj.ListPrice = loanUnit.RateHour;
                                break;
                            case LoanUnitRateUnit.HalfDays:
                                newObj.Cost = loanUnit.RateHalfDayCost;
                                newObj.ListPrice = loanUnit.RateHalfDay;
                                break;
                            case LoanUnitRateUnit.Days:
                                newObj.Cost = loanUnit.RateDayCost;
                                newObj.ListPrice = loanUnit.RateDay;
                                break;
                            case LoanUnitRateUnit.Weeks:
                                newObj.Cost = loanUnit.RateWeekCost;
                                newObj.ListPrice = loanUnit.RateWeek;
                                break;
                            case LoanUnitRateUnit.Months:
                                newObj.Cost = loanUnit.RateMonthCost;
                                newObj.ListPrice = loanUnit.RateMonth;
                                break;
                            case LoanUnitRateUnit.Years:
                                newObj.Cost = loanUnit.RateYearCost;
                                newObj.ListPrice = loanUnit.RateYear;
                                break;
                        }
                }
            }
        }
        #endregion

        #region LOAN VALIDATION
        /// <summary>
        /// Restricted users are refused before any other check, so they can never create or edit
        /// loan rows.
        /// </summary>
        private async Task LoanValidateAsync(AyaNova.Models.QuoteItemLoan proposedObj, AyaNova.Models.QuoteItemLoan currentObj)
        {
            var isNew = currentObj == null;

            //QUOTEITEMLOAN CAN NEVER BE ADDED BY RESTRICTED TYPE EXPLICITLY
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            //PARENT REQUIRED AND MUST EXIST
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
            ////////////////////////////////////////////////////////
            //check if parent locked
            if (!isNew)
            {
                // Lock state is looked up from the row's own type and id, so this check is only
                // possible once the row exists.
                var qstatus = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (qstatus.Locked)
                {
                    var err = await Translate("QuoteErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", err);
                    return;
                }
            }

            ////////////////////////////////////////////////////////////////////
            //if required custom fields feature is on validate required fields
            var dbRequiredFields = await ct
                .FormCustom
                .AsNoTracking()
                .SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());
            // Like labor rows, loan rows are checked against the Quote form's required fields.
            if (dbRequiredFields != null)
            {
                RequiredFieldsValidator.Validate(this, dbRequiredFields, proposedObj);
            }
        }
        #endregion LOAN VALIDATION

        #region LOAN BIZ LOGIC

        /// <summary>
        /// The restriction check comes before the null check. A restricted user therefore gets
        /// NOT_AUTHORIZED even for an id that does not exist.
        /// </summary>
        private void LoanValidateCanDelete(QuoteItemLoan obj)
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

            // Everyone else needs the delete role for loan rows.
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemLoan))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }


        }
        #endregion LOAN BIZ LOGIC
        #endregion LOAN

        #region OUTSIDE SERVICE
        /// <summary>
        /// Checks only whether a row with this id exists; no permission checks are made.
        /// </summary>
        internal async Task<bool> OutsideServiceExistsAsync(long id)
        {
            return await ct.QuoteItemOutsideService.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Follows the same order as a loan create but has no business-actions step, so the row is
        /// saved exactly as sent once it passes validation.
        /// </summary>
        internal async Task<AyaNova.Models.QuoteItemOutsideService> OutsideServiceCreateAsync(AyaNova.Models.QuoteItemOutsideService newObject)
        {
            await OutsideServiceValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            await ct.QuoteItemOutsideService.AddAsync(newObject);
            await ct.SaveChangesAsync();

            //Event Log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created, null), ct);
            await OutsideServiceSearchIndexAsync(newObject, true);
            await OutsideServicePopulateVizFields(newObject);

            //Notifications
            await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }
        #endregion OUTSIDE SERVICE
    }
}
