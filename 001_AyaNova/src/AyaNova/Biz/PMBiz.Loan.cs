using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Storage;
using static AyaNova.Core.License;
using AyaNova.Api.ControllerHelpers;
using System.Text.Json;
namespace AyaNova.Biz
{


    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        private async Task LaborPopulateVizFields(PMItemLabor o, bool calculateTotalsOnly = false)
        {
            // When only totals are wanted, name lookups are skipped, but rate and tax names are
            // still set below because pricing needs those objects anyway.
            if (!calculateTotalsOnly)
            {
                //POPULATE VIZ FIELDS
                if (o.UserId != null)
                {
                    // User names are cached in vc by id so that a list of lines for the same
                    // technician queries the name once.
                    if (!vc.Has("user", o.UserId))
                    {
                        vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
                    }
                    o.UserViz = vc.Get("user", o.UserId);
                }
            }

            //SERVICE RATE and TAX
            ServiceRate Rate = null;
            if (o.ServiceRateId != null)
            {
                if (!oc.Has("servicerate", o.ServiceRateId))
                {
                    // Rates are cached per id in oc for the life of this biz object, so later
                    // lines that use the same rate skip the query. A missing row is cached as null
                    // too.
                    var Servicerate = await ct.ServiceRate.AsNoTracking().Where(z => z.Id == o.ServiceRateId).FirstOrDefaultAsync(); oc.Add(Servicerate, "servicerate", o.ServiceRateId);
                    Rate = Servicerate;

                }
                else
                {
                    Rate = (ServiceRate)oc.Get("servicerate", o.ServiceRateId);
                }
                // A ServiceRateId that matches no row is cached as null, and the rate name is then
                // left unset.
                if (Rate != null)
                    o.ServiceRateViz = Rate.Name;
            }
            TaxCode Tax = null;
            if (o.TaxCodeSaleId != null)
            {
                if (!oc.Has("tax", o.TaxCodeSaleId))
                {
                    Tax = await ct.TaxCode.AsNoTracking().Where(z => z.Id == o.TaxCodeSaleId).FirstOrDefaultAsync();
                    oc.Add(Tax, "tax", o.TaxCodeSaleId);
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

            //FIGURE OUT RATE PRICE TO USE FOR BILLING WITH PM and CONTRACT
            o.PriceViz = 0;
            // Without a service rate, cost, list price and unit stay as they came in, and the
            // price is zero unless there is an override.
            if (Rate != null)
            {
                //BASICS
                o.CostViz = Rate.Cost;
                o.ListPriceViz = Rate.Charge;
                o.UnitOfMeasureViz = Rate.Unit;

                //default priceviz
                o.PriceViz = Rate.Charge;
            }

            //see if there's an override on price
            if (o.PriceOverride != null)
                o.PriceViz = o.PriceOverride.Value;
            else
            {
                //look for contract rate overrides {tags and percent or fixed (fixed not yet supported in UI)}
                var Contract = await this.GetCurrentPMContractFromRelatedAsync(AyaType.PMItem, o.PMItemId);
                // An explicit price override on the line takes priority over every contract rule.
                // Contract pricing is only looked up when no override is set.
                if (Contract != null)
                {
                    decimal ContractOverridePct = 0;
                    ContractOverrideType ContractOverrideType = ContractOverrideType.PriceDiscount;
                    // Records whether a tag-specific item matched, so the contract's general
                    // percent is used only when no tag item applies.
                    bool UsingTagOverrides = false;
                    //test to see if there's a tag match and do that one if so
                    if (Contract.ContractServiceRateOverrideItems.Count > 0 && Rate != null)
                    {
                        //if tags are weighted, most tags wins
                        foreach (var o_ in Contract.ContractServiceRateOverrideItems.OrderByDescending(z => z.Tags.Count))
                        {
                            //does current work item have this override
                            if (o_.Tags.All(z => Rate.Tags.Any(x => x == z)))
                            {
                                if (o_.OverridePct != 0)
                                {
                                    // The stored percent is whole-number style, so 15 becomes 0.15
                                    // here. A matching item whose percent is zero is skipped
                                    // rather than chosen, so the search goes on to items with
                                    // fewer tags.
                                    ContractOverridePct = o_.OverridePct / 100;
                                    ContractOverrideType = o_.OverrideType;
                                    UsingTagOverrides = true;
                                    break;
                                }
                            }
                        }//eof tag overrides
                    }
                    //No tag overrides, use general if any
                    if (!UsingTagOverrides && Contract.ServiceRatesOverridePct != 0)
                    {
                        // The general contract override applies to every rate when no tag item
                        // matched. A general percent of zero leaves the rate's own charge in
                        // place.
                        ContractOverridePct = Contract.ServiceRatesOverridePct / 100;
                        ContractOverrideType = Contract.ServiceRatesOverrideType;
                    }

                    //use override if any:
                    if (ContractOverridePct != 0)
                    {
                        if (ContractOverrideType == ContractOverrideType.CostMarkup)
                        {
                            // Markup is applied to cost, not list price, so a rate with cost 40
                            // and a 25% markup prices at 40 + 40 * 0.25 = 50 whatever its charge
                            // is. With no service rate, CostViz stays at its initial value.
                            o.PriceViz = MoneyUtil.Round(o.CostViz + (o.CostViz * ContractOverridePct));
                        }
                        else if (ContractOverrideType == ContractOverrideType.PriceDiscount)
                        {
                            // Discount is taken off list price: a charge of 80 with a 10% discount
                            // gives 80 - 8 = 72. Both branches round once after the arithmetic.
                            o.PriceViz = MoneyUtil.Round(o.ListPriceViz - (o.ListPriceViz * ContractOverridePct));
                        }
                    }
                }
            }


            //NET
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.ServiceRateQuantity);

            //TAXES
            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (Tax != null)
            {
                if (Tax.TaxAPct != 0)
                {
                    // The tax percent is also whole-number style. Each tax is rounded on its own
                    // before the line total is summed, so the total is the sum of rounded parts.
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
                }
                if (Tax.TaxBPct != 0)
                {
                    if (Tax.TaxOnTax)
                    {
                        // With tax on tax, tax B is charged on the net plus tax A. Net 100 with A
                        // at 5% and B at 7% gives A = 5 and B = round(105 * 0.07) = 7.35, instead
                        // of 7.00 without it.
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                    }
                    else
                    {
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
                    }
                }
            }


            //LINE TOTAL
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;

            //NULLIFY COSTS ON HIDE REQUEST

            if (!UserCanViewLaborOrTravelRateCosts)
                o.CostViz = 0;
        }

        private async Task LaborValidateAsync(PMItemLabor proposedObj, PMItemLabor currentObj)
        {
            //we know about currentObj so we know if this is a new object or not!
            //EG: if (currentObj==null){/*new object!*/}


            bool isNew = currentObj == null;
            //REQUIRED INTEGRITY CHECK like service orders linked?
            if (proposedObj.PMItemId == 0) { AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.PMItemId)); return; }
            else
            {
                //check also that the service order id in fact exists (or is valid in case it's by reference type):
                if (!await ItemExistsAsync(proposedObj.PMItemId)) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.PMItemId)); return; }

                //EXTRA INTEGRITY CHECK
                //limited users can only set labor on self since no way of knowing service order chief or team
                if (UserIsRestrictedType)
                {
                    // A restricted user may only create a labor line for themselves, or edit one
                    // that was already theirs and stays theirs. Reassigning someone else's line,
                    // or handing their own to another user, is refused.
                    if (!(proposedObj.UserId == UserId && (isNew || currentObj.UserId == UserId)))
                    {
                        //If not setting wo to self or not already set to them then it's not authorized
                        AddError(ApiErrorCode.NOT_AUTHORIZED, ApiBaseController.GENERAL_ERROR_KEY);
                        // Returning here skips date and custom-field checks, so only the
                        // authorization error is reported.
                        return;
                    }
                }


            }



            //REQUIRED FIELDS

            if (proposedObj.ServiceStartDate == null && proposedObj.ServiceStopDate != null)
            {
                // Start and stop dates must be given together. A stop date without a start, or a
                // start without a stop, is each flagged on the missing field.
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.ServiceStartDate));
            }
            if (proposedObj.ServiceStartDate != null && proposedObj.ServiceStopDate == null)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.ServiceStopDate));
            }
            if (proposedObj.ServiceStartDate != null && proposedObj.ServiceStopDate != null)
            {
                if (proposedObj.ServiceStartDate > proposedObj.ServiceStopDate)
                {
                    AddError(ApiErrorCode.VALIDATION_STARTDATE_AFTER_ENDDATE, nameof(proposedObj.ServiceStartDate));
                }
            }
            //VALIDATE FORM CUSTOM FIELDS ON THIS OBJECT
            var FormCustom = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            // Required custom fields are checked against the PM form definition, not a
            // labor-specific one. With no form definition stored, this check is skipped.
            if (FormCustom != null)
            {
                RequiredFieldsValidator.Validate(this, FormCustom, proposedObj);
            }
        }

        private void LaborValidateCanDelete(PMItemLabor obj)
        {
            //Null test
            if (obj == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return; }

            //SECURITY CHECKS
            if (UserIsRestrictedType)
            {
                // Restricted users may delete only their own labor lines. For them the role check
                // in the other branch is never made.
                if (obj.UserId != UserId) { AddError(ApiErrorCode.NOT_AUTHORIZED, ApiBaseController.GENERAL_ERROR_KEY); return; }
            }
            else
            {
                //Full user and above:
                if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemLabor)) { AddError(ApiErrorCode.NOT_AUTHORIZED, ApiBaseController.GENERAL_ERROR_KEY); return; }
            }

            //else ok to delete

        }

#if AY_OUT // repeat: PMBiz.Notification LaborHandlePotentialNotificationEvent serves; this copy uses a foreign notification API
        public async Task LaborHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var o = new NotificationEvent();
            // Without the notifications license feature, the id list is still built but flagged,
            // which is why the negated value is passed on.
            bool HAL = Current.HasFeature(AyaNova.Core.License.FeatureAuth.Notifications);
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified || ayaEvent == AyaEvent.Notification || ayaEvent == AyaEvent.Deleted_PreviouslyPublished)
            {
                o.Set(await GetNotificationIdListForEvent(ayaEvent, proposedObj, currentObj, AyaType.PMItemLabor, !HAL));
                // Notifications are only sent when validation left no errors and at least one
                // subscriber id was found.
                if (!HasErrors && o.HasIds) //Test for no errors here is failsafe, if any errors they were already reported and we want to exit without proceeding as if all is ok to continue with notification event
                    await NotificationEvent.HandleEvent(((PMItemLabor)proposedObj).PMItemId, o, ct, new NotificationEnvironment { TargetAyaType = AyaType.PM, UserId = UserId, UserTranslationId = this.UserTranslationId, JobSubType = JobSubType.Event, UserCurrentCulture = UserCurrentCulture });
            }
        }
#endif

        internal async Task<bool> LoanExistsAsync(long id)
        {
            return await ct.PMItemLoan.AnyAsync(z => z.Id == id);
        }
        internal async Task<PMItemLoan> LoanCreateAsync(PMItemLoan newObject)
        {
            //VALIDATION//////////
            await LoanValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            // Pricing is filled in from the loan unit before saving, so the stored cost and list
            // price come from the unit's rates at creation time.
            await LoanBizActionsAsync(AyaEvent.Created, newObject, null, null);


            await ct.PMItemLoan.AddAsync(newObject);
            await ct.SaveChangesAsync();


            // The event log needs the id that the database assigns, so this must follow
            // SaveChanges.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            await LoanSearchIndexAsync(newObject, true);

            // Display fields are filled in after indexing and logging, on the object returned to
            // the caller.
            await LoanPopulateVizFields(newObject, false);

            await LoanHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        internal async Task<PMItemLoan> LoanGetAsync(long id, bool logTheGetEvent = true)
        {
            // Restricted subcontractors never see loan lines. Put and delete then get null here
            // and report not found.
            if (UserIsSubContractorRestricted) return null;
            var ret = await ct.PMItemLoan.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
            {
                //log get event
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }

            return ret;
        }

        internal async Task<PMItemLoan> LoanPutAsync(PMItemLoan putObject)
        {
            //Get the object and check concurrency
            //Using no tracking on these gets so that an abandoned object won't mess up subsequent operations as it would if it set tracking
            var dbObject = await LoanGetAsync(putObject.Id, false);
            if (dbObject == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }

            //Check concurrency
            if (dbObject.Concurrency != putObject.Concurrency)
            { AddError(ApiErrorCode.CONCURRENCY_CONFLICT, ApiBaseController.GENERAL_ERROR_KEY); return null; }


            //VALIDATION
            await LoanValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;


            // Pricing actions run against the stored object to decide whether rates must be read
            // again, before the replace discards it.
            await LoanBizActionsAsync(AyaEvent.Modified, putObject, dbObject, null);

            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure on save can mean the row was deleted meanwhile. Checking
                // existence separates the not found case from a real conflict.
                if (!await LoanExistsAsync(putObject.Id))
                { AddError(ApiErrorCode.NOT_FOUND, ApiBaseController.GENERAL_ERROR_KEY); }
                else
                { AddError(ApiErrorCode.CONCURRENCY_CONFLICT, ApiBaseController.GENERAL_ERROR_KEY); }

                return null;
            }



            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            await LoanSearchIndexAsync(putObject, false);

            await LoanPopulateVizFields(putObject, false);

            await LoanHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }

        /// <summary>
        /// Delete a loan
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parentTransaction">OPTIONAL DB TRANSACTION, use this ONLY when you have to in other words when calling from within another object, standard calls do NOT need to include this</param>
        internal async Task<bool> LoanDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // Uses the caller's transaction when given, so a parent delete can roll back this one
            // too. Only a transaction begun here is committed here.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            var dbObject = await LoanGetAsync(id, false);
            LoanValidateCanDelete(dbObject);
            // On a validation failure, a transaction started here is left uncommitted, so nothing
            // is removed.
            if (HasErrors)
                return false;

            ct.PMItemLoan.Remove(dbObject);
            await ct.SaveChangesAsync();



            // The removal log entry carries the parent item reference, so the history stays linked
            // to the PM item after the line is gone.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, $"pmitem:{dbObject.PMItemId}", ct);

            //delete search index
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            if (parentTransaction == null)
                await transaction.CommitAsync();

            // The notification is raised after commit so subscribers are never told about a delete
            // that was rolled back. This handler only acts on the event kinds it lists, so a plain
            // delete sends nothing.
            await LoanHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }



        private async Task LoanSearchIndexAsync(PMItemLoan obj, bool isNew)
        {
            //Strings to index
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            p.AddText(obj.Notes);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }

        public async Task<Search.SearchIndexProcessObjectParameters> LoanGetSearchResultSummary(long id)
        {
            var obj = await LoanGetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                p.AddText(obj.Notes);
            }
            return p;
        }


        private async Task LoanPopulateVizFields(PMItemLoan o, bool calculateTotalsOnly = false)
        {
            if (!calculateTotalsOnly)
            {
                //POPULATE VIZ FIELDS
                if (loanUnitRateEnumList == null)
                    loanUnitRateEnumList = await AyaNova.Api.Controllers.EnumListController.GetEnumList(AyaNova.Util.StringUtil.TrimTypeName(typeof(LoanUnitRateUnit).ToString()), UserTranslationId, this.CurrentUserRoles);

                // First throws if the rate value has no entry in the translated enum list. The
                // list is loaded once per biz object and reused.
                o.UnitOfMeasureViz = loanUnitRateEnumList.Where(x => x.Id == (int)o.Rate).Select(x => x.Name).First();
            }
            // Unlike the labor case, the loan unit name is looked up even for totals-only calls.
            if (!vc.Has("loanunit", o.LoanUnitId))
            {
                vc.Add(await ct.LoanUnit.AsNoTracking().Where(x => x.Id == o.LoanUnitId).Select(x => x.Name).FirstOrDefaultAsync(), "loanunit", o.LoanUnitId);
            }
            o.LoanUnitViz = vc.Get("loanunit", o.LoanUnitId);
            TaxCode Tax = null;
            if (o.TaxCodeId != null)
            {
                if (!oc.Has("tax", o.TaxCodeId))
                {
                    Tax = await ct.TaxCode.AsNoTracking().Where(z => z.Id == o.TaxCodeId).FirstOrDefaultAsync();
                    oc.Add(Tax, "tax", o.TaxCodeId);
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

            //FIGURE OUT RATE PRICE TO USE FOR BILLING 

            //default priceviz
            o.PriceViz = o.ListPrice;

            //see if there's an override on price
            if (o.PriceOverride != null)
                o.PriceViz = o.PriceOverride.Value;

            //NET
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.Quantity);

            //TAXES
            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (Tax != null)
            {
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

            //LINE TOTAL
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;
            //NULLIFY COSTS ON HIDE REQUEST
            if (!UserCanViewLoanerCosts)
                o.Cost = 0;

        }

        private async Task LoanBizActionsAsync(AyaEvent ayaEvent, PMItemLoan newObj, PMItemLoan oldObj, IDbContextTransaction transaction)
        {
            if (ayaEvent != AyaEvent.Created && ayaEvent != AyaEvent.Modified)
                return;

            //BIZ RULE: When creating occurrence or changing the rate unit or rate type on occurrence need to update pricing:
            //NOTE: PARTS AND LABOR only update this when first created not continually if updated for any reason as prices change and we don't want to affect existing work orders that way
            bool NeedToUpdatePricing = true;
            if (ayaEvent == AyaEvent.Modified)
            {
                // If neither the unit nor the rate period changed, the stored cost is kept and the
                // client's value is ignored. Note that ListPrice is left as the client sent it.
                if (newObj.LoanUnitId == oldObj.LoanUnitId && newObj.Rate == oldObj.Rate)
                {
                    NeedToUpdatePricing = false;
                    newObj.Cost = oldObj.Cost;
                }
            }
            if (NeedToUpdatePricing)
            {
                // Starts at zero so a missing unit or the None rate gives a zero-priced line
                // rather than leftover values.
                newObj.Cost = 0;
                newObj.ListPrice = 0;
                var LoanUnit = await ct.LoanUnit.AsNoTracking().FirstOrDefaultAsync(x => x.Id == newObj.LoanUnitId);
                if (LoanUnit != null)
                {
                    // Each rate period maps to the unit's matching cost and charge pair. A period
                    // not listed leaves both at zero.
                    switch (newObj.Rate)
                    {
                        case LoanUnitRateUnit.None:
                            break;
                        case LoanUnitRateUnit.Hours:
                            newObj.Cost = LoanUnit.RateHourCost; newObj.ListPrice = LoanUnit.RateHour;
                            break;
                        case LoanUnitRateUnit.HalfDays:
                            newObj.Cost = LoanUnit.RateHalfDayCost; newObj.ListPrice = LoanUnit.RateHalfDay;
                            break;
                        case LoanUnitRateUnit.Days:
                            newObj.Cost = LoanUnit.RateDayCost; newObj.ListPrice = LoanUnit.RateDay;
                            break;
                        case LoanUnitRateUnit.Weeks:
                            newObj.Cost = LoanUnit.RateWeekCost; newObj.ListPrice = LoanUnit.RateWeek;
                            break;
                        case LoanUnitRateUnit.Months:
                            newObj.Cost = LoanUnit.RateMonthCost; newObj.ListPrice = LoanUnit.RateMonth;
                            break;
                        case LoanUnitRateUnit.Years:
                            newObj.Cost = LoanUnit.RateYearCost; newObj.ListPrice = LoanUnit.RateYear;
                            break;
                    }
                }
            }


        }

        private async Task LoanValidateAsync(PMItemLoan proposedObj, PMItemLoan currentObj)
        {
            //we know about currentObj so we know if this is a new object or not!
            //EG: if (currentObj==null){/*new object!*/}
            bool isNew = currentObj == null;

            // Restricted users may not create or change loan lines at all, unlike labor lines.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, ApiBaseController.GENERAL_ERROR_KEY); return;
            }
            //REQUIRED INTEGRITY CHECK like service orders linked?
            if (proposedObj.PMItemId == 0) { AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.PMItemId)); return; }
            else
            {
                //check also that the service order id in fact exists (or is valid in case it's by reference type):
                if (!await ItemExistsAsync(proposedObj.PMItemId)) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.PMItemId)); return; }
            }
            // The loan unit must be a positive id that exists. Pricing would otherwise find no
            // unit and price the line at zero.
            if (proposedObj.LoanUnitId < 1 || !await ct.LoanUnit.AnyAsync(x => x.Id == proposedObj.LoanUnitId))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.LoanUnitId));
            }



            //VALIDATE FORM CUSTOM FIELDS ON THIS OBJECT
            var FormCustom = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            if (FormCustom != null)
            {
                RequiredFieldsValidator.Validate(this, FormCustom, proposedObj);
            }
        }


        private void LoanValidateCanDelete(PMItemLoan obj)
        {
            // For loans, the restriction check runs before the null test, so restricted users get
            // not authorized even for missing ids.
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, ApiBaseController.GENERAL_ERROR_KEY); return;
            }
            //Null test
            if (obj == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return; }
            //Full user and above:
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemLoan)) { AddError(ApiErrorCode.NOT_AUTHORIZED, ApiBaseController.GENERAL_ERROR_KEY); return; }
            //else ok to delete

        }

#if AY_OUT // repeat: PMBiz.Notification LoanHandlePotentialNotificationEvent serves; this copy uses a foreign notification API
        public async Task LoanHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var o = new NotificationEvent();
            bool HAL = Current.HasFeature(AyaNova.Core.License.FeatureAuth.Notifications);
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified || ayaEvent == AyaEvent.Notification || ayaEvent == AyaEvent.Deleted_PreviouslyPublished)
            {
                o.Set(await GetNotificationIdListForEvent(ayaEvent, proposedObj, currentObj, AyaType.PMItemLoan, !HAL));
                if (!HasErrors && o.HasIds) //Test for no errors here is failsafe, if any errors they were already reported and we want to exit without proceeding as if all is ok to continue with notification event
                    await NotificationEvent.HandleEvent(((PMItemLoan)proposedObj).PMItemId, o, ct, new NotificationEnvironment { TargetAyaType = AyaType.PM, UserId = UserId, UserTranslationId = this.UserTranslationId, JobSubType = JobSubType.Event, UserCurrentCulture = UserCurrentCulture });
            }
        }
#endif

        internal async Task<bool> OutsideServiceExistsAsync(long id)
        {
            return await ct.PMItemOutsideService.AnyAsync(z => z.Id == id);
        }
        internal async Task<PMItemOutsideService> OutsideServiceCreateAsync(PMItemOutsideService newObject)
        {
            //VALIDATION//////////
            await OutsideServiceValidateAsync(newObject, null);
            if (HasErrors)
                return null;


            // Outside-service lines have no pricing action before save, unlike loans.
            await ct.PMItemOutsideService.AddAsync(newObject);
            await ct.SaveChangesAsync();


            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            await OutsideServiceSearchIndexAsync(newObject, true);

            await OutsideServicePopulateVizFields(newObject, false);

            await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        internal async Task<PMItemOutsideService> OutsideServiceGetAsync(long id, bool logTheGetEvent = true)
        {
            // Both kinds of subcontractor user get null here, the same result as a missing record.
            if (UserIsSubContractorRestricted || UserIsSubContractorFull) return null;
            var ret = await ct.PMItemOutsideService.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
            {
                //log get event
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.PMItemOutsideService, AyaEvent.Retrieved), ct);
            }

            return ret;
        }
    }
}
