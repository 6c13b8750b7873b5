/*
 * Manages travel entries on work order items: creating, reading, updating, deleting, search
 * indexing and the derived display and price fields. Create and update both run validation first,
 * then save, write an event log entry, update the search index, fill the display fields and raise
 * the notification event, in that order. Reads for internal use pass false so they write no
 * retrieval event. Pricing in TravelPopulateVizFields starts from the travel rate and can be
 * replaced by a manual override or adjusted by the work order's contract. It then derives net, two
 * taxes and the line total from that price.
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
    //Work order item travel members (in the form of PMBiz travel)
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Used after a failed save to tell a row that was deleted apart from one another writer
        /// changed.
        /// </summary>
        internal async Task<bool> TravelExistsAsync(long id)
        {
            return await ct.WorkOrderItemTravel.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Returns null when validation added errors, and nothing is written then. The event log,
        /// search index and notification use newObject.Id, so they run after the save.
        /// </summary>
        internal async Task<WorkOrderItemTravel> TravelCreateAsync(WorkOrderItemTravel newObject)
        {
            await TravelValidateAsync(newObject, null);
            if (HasErrors)
                return null;
            await ct.WorkOrderItemTravel.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
            await TravelSearchIndexAsync(newObject, true);
            // Fills display names and price totals so the returned object carries them.
            await TravelPopulateVizFields(newObject, false);
            await TravelHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }

        /// <summary>
        /// Restricted users can only read travel assigned to them. A missing row returns null with
        /// no error added here, so callers add their own NOT_FOUND.
        /// </summary>
        internal async Task<WorkOrderItemTravel> TravelGetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.WorkOrderItemTravel.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (UserIsRestrictedType)
            {
                if (ret != null && ret.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return null;
                }
            }

            // The retrieval event is written only when asked for and a row was found.
            if (logTheGetEvent && ret != null)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        internal async Task<WorkOrderItemTravel> TravelPutAsync(WorkOrderItemTravel putObject)
        {
            // For a restricted user reading someone else's entry, this returns null after adding
            // NOT_AUTHORIZED, and NOT_FOUND is added as well.
            var dbObject = await TravelGetAsync(putObject.Id, false);
            if (dbObject == null)
            { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }//doesn't exist
            // A stale concurrency value from the client fails here, before anything is written.
            if (dbObject.Concurrency != putObject.Concurrency)
            { AddError(ApiErrorCode.CONCURRENCY_CONFLICT); return null; }//fail concurrency			

            await TravelValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!await TravelExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(this.UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);
            await TravelSearchIndexAsync(putObject, false);

            await TravelPopulateVizFields(putObject, false);

            // Passing dbObject as the current object marks this as a change to an existing entry,
            // not a new one.
            await TravelHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;

        }

        /// <summary>
        /// With a parent transaction, the caller owns the commit and this method only joins it.
        /// Otherwise it opens its own transaction, and `await using` disposes it, so an early
        /// return leaves it uncommitted.
        /// </summary>
        internal async Task<bool> TravelDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            var dbObject = await TravelGetAsync(id, false);
            TravelValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            ct.WorkOrderItemTravel.Remove(dbObject);
            await ct.SaveChangesAsync();

            // The log is tagged with the parent item; for example, item 57 gives "woitem:57".
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId.ToString(), ct);

            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            // Commits only a transaction this method opened itself.
            if (parentTransaction == null)
                await transaction.CommitAsync();

            // Raised after the commit, using the deleted object's WorkOrderItemId to find the
            // parent work order.
            await TravelHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject, null);

            return true;
        }

        /// <summary>
        /// Only TravelDetails is indexed. isNew picks between adding keywords and updating existing
        /// ones.
        /// </summary>
        private async Task TravelSearchIndexAsync(WorkOrderItemTravel obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            p.AddText(obj.TravelDetails);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }
        /// <summary>
        /// Returns empty parameters when the entry is missing or hidden from a restricted user.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> TravelGetSearchResultSummary(long id)
        {
            var obj = await TravelGetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                p.AddText(obj.TravelDetails);
            }
            return p;
        }

        /// <summary>
        /// With calculateTotalsOnly, the user name lookup is skipped, but every price field is
        /// still recalculated.
        /// </summary>
        private async Task TravelPopulateVizFields(WorkOrderItemTravel o, bool calculateTotalsOnly = false)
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

            TravelRate Rate = null;
            if (o.TravelRateId != null)
            {
                if (!oc.Has("travelrate", o.TravelRateId))
                {
                    Rate = await ct.TravelRate.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.TravelRateId);
                    oc.Add(Rate, "travelrate", o.TravelRateId);
                }
                else
                    Rate = (TravelRate)oc.Get("travelrate", o.TravelRateId);
                o.TravelRateViz = Rate.Name;
            }

            TaxCode Tax = null;
            if (o.TaxCodeSaleId != null)
            {
                if (!oc.Has("tax", o.TaxCodeSaleId))
                {
                    Tax = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeSaleId);
                    oc.Add(Tax, "tax", o.TaxCodeSaleId);
                }
                else
                    Tax = (TaxCode)oc.Get("tax", o.TaxCodeSaleId);
            }
            if (Tax != null)
                o.TaxCodeViz = Tax.Name;

            // PriceViz starts at 0 and becomes the rate's Charge when a rate exists. A
            // PriceOverride replaces both the rate charge and any contract adjustment.
            o.PriceViz = 0;
            if (Rate != null)
            {
                o.CostViz = Rate.Cost;
                o.ListPriceViz = Rate.Charge;
                o.UnitOfMeasureViz = Rate.Unit;
                o.PriceViz = Rate.Charge;
            }

            if (o.PriceOverride != null)
            {
                o.PriceViz = (decimal)o.PriceOverride;
            }
            else
            {
                // The contract is consulted only when there is no manual price override.
                Contract contract = await GetCurrentWorkOrderContractFromRelatedAsync(AyaType.WorkOrderItem, o.WorkOrderItemId);
                if (contract != null)
                {
                    decimal contractPct = 0;
                    ContractOverrideType overrideType = ContractOverrideType.PriceDiscount;

                    bool overriden = false;
                    // Items are tried from most tags to fewest, so the most specific match wins.
                    // An item matches when each of its tags is on the rate, so an item with no
                    // tags matches any rate. Items with a 0 percent are passed over.
                    if (contract.ContractTravelRateOverrideItems.Count > 0 && Rate != null)
                    {
                        foreach (var item in contract.ContractTravelRateOverrideItems.OrderByDescending(z => z.Tags.Count))
                        {
                            if (item.Tags.All(z => Rate.Tags.Any(x => x == z)))
                            {
                                if (item.OverridePct != 0)
                                {
                                    contractPct = item.OverridePct / 100;
                                    overrideType = item.OverrideType;
                                    overriden = true;
                                    break;
                                }
                            }
                        }
                    }

                    // With no matching item, the contract-wide travel percent and type apply.
                    if (!overriden)
                    {
                        if (contract.TravelRatesOverridePct != 0)
                        {
                            contractPct = contract.TravelRatesOverridePct / 100;
                            overrideType = contract.TravelRatesOverrideType;

                        }
                    }
                    // CostMarkup adds to cost: cost 50 at 20% gives 60. PriceDiscount takes from
                    // list price: list 80 at 10% gives 72. Without a rate, cost and list price
                    // keep whatever values they already had.
                    if (contractPct != 0)
                    {
                        if (overrideType == ContractOverrideType.CostMarkup)
                        {
                            o.PriceViz = MoneyUtil.Round(o.CostViz + (o.CostViz * contractPct));
                        }
                        else if (overrideType == ContractOverrideType.PriceDiscount)
                        {
                            o.PriceViz = MoneyUtil.Round(o.ListPriceViz - (o.ListPriceViz * contractPct));
                        }
                    }
                }

            }//end price override

            // Price times quantity, rounded; for example, 72 × 1.5 gives 108.
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.TravelRateQuantity);

            o.TaxAViz = 0;
            o.TaxBViz = 0;
            // With TaxOnTax, tax B is charged on net plus tax A. For example, net 100 with A at 5%
            // and B at 7% gives A 5 and B 7.35; without TaxOnTax, B is 7.
            if (Tax != null)
            {
                if (Tax.TaxAPct != 0)
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
                if (Tax.TaxBPct != 0)
                {
                    if (Tax.TaxOnTax)
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                    else
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
                }
            }

            // Sums parts that were each already rounded.
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;

            // Cost is cleared only after the markup price is worked out, so users without
            // permission see the price but not the cost.
            if (!UserCanViewLaborOrTravelRateCosts)
                o.CostViz = 0;

        }

        /// <summary>
        /// Stops at the first failing check, so at most one of these errors is added per call.
        /// Required-field errors are the exception, since they come from the validator at the end.
        /// </summary>
        private async Task TravelValidateAsync(WorkOrderItemTravel proposedObj, WorkOrderItemTravel currentObj)
        {
            bool isNew = currentObj == null ? true : false;

            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "WorkOrderItemId");
                return;
            }
            if (!await ItemExistsAsync(proposedObj.WorkOrderItemId))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "WorkOrderItemId");
                return;
            }
            // The lock check runs only on updates; a new entry is not checked against the work
            // order status.
            if (currentObj != null)
            {
                var qstatus = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (qstatus.Locked)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", await Translate("WorkOrderErrorLocked"));
                    return;
                }
            }

            if (UserIsRestrictedType)
            {
                // A restricted user may only save entries assigned to themselves. On update, both
                // the stored and the proposed UserId must be theirs.
                if (((!isNew) && (currentObj.UserId != UserId)) || (proposedObj.UserId != UserId))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                    return;
                }
            }

            // Required-field rules come from the work order's form customization. If there is no
            // customization, no fields are checked.
            var Form = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (Form != null)
                RequiredFieldsValidator.Validate(this, Form, proposedObj);

        }
        /// <summary>
        /// Restricted users are judged only on ownership and skip the delete-role check.
        /// </summary>
        private void TravelValidateCanDelete(WorkOrderItemTravel obj)
        {
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }
            if (UserIsRestrictedType)
            {
                if (obj.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                }
                return;
            }
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemTravel))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

        }
    }//eoc
}//eons
