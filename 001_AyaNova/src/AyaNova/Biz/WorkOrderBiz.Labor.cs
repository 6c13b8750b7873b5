using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using System.Data.Common;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using NLog;
using Microsoft.EntityFrameworkCore.Storage;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        #region Expense

        //PopulateVizFields
        private async Task ExpensePopulateVizFields(WorkOrderItemExpense o, bool calculateTotalsOnly = false)
        {
            if (!calculateTotalsOnly)
            {
                if (o.UserId.HasValue)
                {
                    if (!vc.Has("user", o.UserId))
                        vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
                    o.UserViz = vc.Get("user", o.UserId);
                }
            }

            // The object cache is shared with other lines, so a tax code or rate is fetched once
            // per id. A missing row is cached as null.
            TaxCode TaxCodeCharge = null;
            if (o.ChargeTaxCodeId.HasValue)
            {
                if (!oc.Has("tax", o.ChargeTaxCodeId))
                {
                    var Tax = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.ChargeTaxCodeId);
                    TaxCodeCharge = Tax;
                    oc.Add(TaxCodeCharge, "tax", o.ChargeTaxCodeId);
                }
                else
                {
                    TaxCodeCharge = (TaxCode)oc.Get("tax", o.ChargeTaxCodeId);
                }
            }

            if (TaxCodeCharge != null)
            {
                o.TaxCodeViz = TaxCodeCharge.Name;

            }
            //CHARGE STUFF
            if (o.ChargeToCustomer)
            {
                //TAXES
                o.TaxAViz = 0;
                o.TaxBViz = 0;
                if (TaxCodeCharge != null)
                {
                    if (TaxCodeCharge.TaxAPct != 0)
                    {
                        o.TaxAViz = MoneyUtil.Round(o.ChargeAmount * (TaxCodeCharge.TaxAPct / 100));
                    }
                    if (TaxCodeCharge.TaxBPct != 0)
                    {
                        // With tax on tax, tax B is charged on the amount plus tax A. For example,
                        // a charge of 100 with A at 5 and B at 7 gives A = 5 and B = 7.35, where
                        // plain B would be 7.
                        if (TaxCodeCharge.TaxOnTax) o.TaxBViz = MoneyUtil.Round((o.ChargeAmount + o.TaxAViz) * (TaxCodeCharge.TaxBPct / 100));
                        else o.TaxBViz = MoneyUtil.Round(o.ChargeAmount * (TaxCodeCharge.TaxBPct / 100));
                    }

                    //LINE TOTAL
                    o.LineTotalViz = o.ChargeAmount + o.TaxAViz + o.TaxBViz;
                }
                else
                {
                    // With no tax code, the entered TaxPaid is added as is instead of computed
                    // taxes. Totals are only set when the expense is charged to the customer.
                    o.LineTotalViz = o.ChargeAmount + o.TaxPaid;
                }
            }
        }


        //Asserts that object properties are valid for context (new or existing)
        private async Task ExpenseValidateAsync(WorkOrderItemExpense proposedObj, WorkOrderItemExpense currentObj)
        {
            bool isNew = currentObj == null;

            if (UserIsSubContractorFull || UserIsSubContractorRestricted)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return; //fatal
            }

            if (UserIsRestrictedType)
            {
                // Restricted users may only add or edit lines assigned to themselves, and may not
                // move another user's existing line to themselves.
                if (proposedObj.UserId != UserId || (!isNew && currentObj.UserId != UserId))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return; //fatal          
                }
            }

            //REQUIRED INTEGRITY CHECK
            //Parent reference must exist
            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.WorkOrderItemId));
                return;
            }
            //Key reference must exist
            var itemExists = await ItemExistsAsync(proposedObj.WorkOrderItemId);
            if (!itemExists)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.WorkOrderItemId));
                return; //fatal
            }

            //WORKORDER LOCKED CHECK
            if (!isNew)
            {
                // The lock is checked only for existing lines, so lines can still be added to a
                // locked order.
                WorkOrderStatus wostat = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (wostat.Locked)
                {
                    var locmess = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", locmess);
                    return;
                }
            }

            //TECH RESTRICTION              

            if (!isNew && UserIsTechRestricted)
            {
                //Restricted type cannot edit charge amounts, however it can add notes/attachments/duration changes
                if (currentObj.ChargeAmount != proposedObj.ChargeAmount)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ChargeAmount));
                }
                if (currentObj.ChargeTaxCodeId != proposedObj.ChargeTaxCodeId)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ChargeTaxCodeId));
                }
                //and can't change reimbursable items
                if (currentObj.ReimburseUser != proposedObj.ReimburseUser)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ReimburseUser));
                }
                if (currentObj.ChargeToCustomer != proposedObj.ChargeToCustomer)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ChargeToCustomer));
                }
            }
            // A restricted tech creating an expense must leave all charge and reimbursement fields
            // at their defaults. On edit they must leave them unchanged instead.
            if (isNew && UserIsTechRestricted)
            {
                if (proposedObj.ChargeAmount != 0)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ChargeAmount));
                }
                if (proposedObj.ChargeTaxCodeId != null)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ChargeTaxCodeId));
                }
                if (proposedObj.ReimburseUser == true)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ReimburseUser));
                }
                if (proposedObj.ChargeToCustomer == true)
                {
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, nameof(proposedObj.ChargeToCustomer));
                }
            }

            //REQUIRED FIELD CHECK (fields marked required in form design)
            //get the required setting from the form design
            var frm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (frm != null)
            {
                RequiredFieldsValidator.Validate(this, frm, proposedObj);
            }

        }//eoc

        //asserts that all business rules are met for deleting
        private void ExpenseValidateCanDelete(WorkOrderItemExpense obj)
        {
            if (UserIsSubContractorFull || UserIsSubContractorRestricted)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return; //fatal
            }
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;//Can't continue beyond here
            }
            if (UserIsTechRestricted)
            {
                if (obj.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return;
                }
            }
            //User object access role permission check (client would simply not show the button if this is the case so this code should not be encountered
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemExpense))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }
        }//eoc

        //Potential notification event, message gets sent to LOG always plus any other applicable end points
        public async Task ExpenseHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
#if AY_OUT // foreign API (NotifyEventProcessor); mended below against NotifyEventHelper

            //Always send to operational log but rest of the endpoints are optional to newly created object so the recipient is interested in this object
            var InterestedTechnicians = new List<long>
            {
                ((WorkOrderItemExpense)proposedObj).UserId ?? 0
            };
            // Interested technicians include the line's user, with 0 when none is set, plus the
            // warranty and service techs of both the work order and the item.
            var orderItem = await ct.WorkOrderItem.AsNoTracking().Where(in_wi => in_wi.Id == ((WorkOrderItemExpense)proposedObj).WorkOrderItemId).Select(in_wi => new { in_wi.WorkOrderId, in_wi.Id }).FirstOrDefaultAsync();
            var InterestedTechnicians2 = await ct.WorkOrder.AsNoTracking().Where(in_wo => in_wo.Id == orderItem.WorkOrderId).Select(in_wo => new[] { in_wo.WarrantyTechUserId, in_wo.ServiceByTechUserId }).FirstOrDefaultAsync();
            var InterestedTechnicians3 = await ct.WorkOrderItem.AsNoTracking().Where(in_id => in_id.Id == orderItem.Id).Select(in_id => new[] { in_id.WarrantyTechUserId, in_id.ServiceByTechUserId }).FirstOrDefaultAsync();
            InterestedTechnicians.AddRange(InterestedTechnicians2);
            InterestedTechnicians.AddRange(InterestedTechnicians3);
            await NotifyEventProcessor.ProcessEventAsync(ayaEvent, AyaType.WorkOrderItemExpense, ct, proposedObj.Id, null, InterestedTechnicians);
#else
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            var o = (WorkOrderItemExpense)proposedObj;
            var wid = await GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, o.WorkOrderItemId, ct);
            var WorkorderInfo = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            o.Name = WorkorderInfo.Serial.ToString();
            o.Tags = WorkorderInfo.Tags;
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
#endif

        }//eoc

        #endregion //Expense CRUD

        #region Labor
        internal async Task<bool> LaborExistsAsync(long id) => await ct.WorkOrderItemLabor.AnyAsync(z => z.Id == id);

        internal async Task<WorkOrderItemLabor> LaborCreateAsync(WorkOrderItemLabor newObject)
        {
            //VALIDATE OBJECT / STUFF THAT NEEDS CHECKING BEFORE SETTING UP TRANSACTION
            await LaborValidateAsync(newObject, null);

            if (HasErrors)
                return null;

            //DISALLOWED PROPERTIES THAT MUST BE SET SERVER SIDE BEFORE SAVE:
            //None

            await ct.WorkOrderItemLabor.AddAsync(newObject);

            // The save must come before the event log because the new id is assigned by the
            // database.
            await ct.SaveChangesAsync(); //Save here required to get the object.id value that may be only used for things like attachment paths in the log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);


            //UPDATE SEARCH INDEX
            await LaborSearchIndexAsync(newObject, true);

            //UPDATE and RETURN VIZ FIELDS
            await LaborPopulateVizFields(newObject);


            //NOTIFICATION EVENT
            //Report this to the notify event processor
            await LaborHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }//eof CREATE


        //Returns full object with all keys required to refresh the client representation
        internal async Task<WorkOrderItemLabor> LaborGetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.WorkOrderItemLabor.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            // Restricted users get no data for other users' labor lines, only an authorization
            // error.
            if (UserIsRestrictedType)
                if (ret != null && ret.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return null;
                }

            if (logTheGetEvent && (ret != null))
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            return ret;
        }//eof GET

        //This should be a full PUT strategy and prop values set with those here
        //https://stackoverflow.com/questions/15336248/entity-framework-5-updating-a-record
        internal async Task<WorkOrderItemLabor> LaborPutAsync(WorkOrderItemLabor putObject)
        {
            var dbObject = await LaborGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            // The concurrency token is compared before validation so that a stale edit fails
            // without other errors. The save below catches a conflict that arises after this
            // point.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //VALIDATE OBJECT / STUFF THAT NEEDS CHECKING BEFORE SETTING UP TRANSACTION
            await LaborValidateAsync(putObject, dbObject);

            if (HasErrors)
                return null;

            //TRANSACTION                                        
            //mark for update the values passed in and this will write them out
            ct.Replace<WorkOrderItemLabor>(dbObject, putObject);

            //DISALLOWED PROPERTIES THAT MUST BE SET SERVER SIDE BEFORE SAVE:
            //N/A

            //Save
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a failed save, the line is looked up again to tell a deleted line apart
                // from a concurrent edit.
                var exists = await LaborExistsAsync(putObject.Id);
                if (!exists)
                { AddError(ApiErrorCode.NOT_FOUND); }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                }
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            //UPDATE SEARCH INDEX
            await LaborSearchIndexAsync(putObject, false);

            //UPDATE and RETURN VIZ FIELDS
            await LaborPopulateVizFields(putObject);


            //NOTIFICATION EVENT
            //Report this to the notify event processor
            await LaborHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }//eof PUT


        /// <summary>
        /// Delete object
        /// 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="parentTransaction"> 
        /// IF you need to call this as part of a bigger 
        /// delete operation provide the transaction here
        /// so that this call won't CREATE a new one
        /// </param>
        /// <returns></returns>
        internal async Task<bool> LaborDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            //START TRANSACTION
            //parentTransaction will be provided if this is part of a larger delete operation being performed
            //otherwise this is the parent transaction
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;

            //GET THE OBJECT
            var dbObject = await LaborGetAsync(id, false);

            //VALIDATE CAN DELETE
            LaborValidateCanDelete(dbObject);

            if (HasErrors)
                return false;

            ct.WorkOrderItemLabor.Remove(dbObject);
            await ct.SaveChangesAsync();

            // The "woitem:" key ties the deleted log entry back to its parent work order item.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId.ToString(), ct);

            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //no parent transaction, this is the parent, commit it
            if (parentTransaction == null)
                await transaction.CommitAsync();

            //NOTIFY EVENT
            //Report this to the notify event processor
            await LaborHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }//eof Delete


        #region Labor misc support methods

        //UPDATE SEARCH INDEX
        private async Task LaborSearchIndexAsync(WorkOrderItemLabor obj, bool isNew)
        {
            //UPDATE SEARCH INDEX
            var searchParms = new Search.SearchIndexProcessObjectParameters(this.UserTranslationId, obj.Id, obj.AyaType);

            //Add indexable content (sparse fields so it's contents can be searched by Ndx server)
            searchParms.AddText(obj.ServiceDetails);

            // New lines add keywords, and existing ones replace their keywords.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(searchParms);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(searchParms);
        }//eof index

        //HANDLE SEARCH RESULT
        //Produce the searchIndex values for this object
        // NOTE: public b/c needed by restore and import operations directly but
        // in most cases a biz object uses the overridden base instead which looks up
        // the child object type and calls this method
        //
        public async Task<Search.SearchIndexProcessObjectParameters> LaborGetSearchResultSummary(long id)
        {
            var obj = await LaborGetAsync(id, false);
            var searchParms = new Search.SearchIndexProcessObjectParameters();
            // An unknown or forbidden id yields empty search parameters rather than null.
            if (obj == null) return searchParms;
            //Add indexable content (sparse fields so it's contents can be searched by Ndx server)
            searchParms.AddText(obj.ServiceDetails);

            return searchParms;
        }//eoc HandleSearchResult

        //PopulateVizFields
        private async Task LaborPopulateVizFields(WorkOrderItemLabor o, bool calculateTotalsOnly = false)
        {
            if (!calculateTotalsOnly)
            {
                if (o.UserId.HasValue)
                {
                    if (!vc.Has("user", o.UserId))
                        vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.UserId).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.UserId);
                    o.UserViz = vc.Get("user", o.UserId);
                }
            }

            //RATE
            ServiceRate Rate = null;
            if (o.ServiceRateId.HasValue)
            {
                if (!oc.Has("servicerate", o.ServiceRateId))
                {
                    var rate = await ct.ServiceRate.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.ServiceRateId);
                    Rate = rate;
                    oc.Add(Rate, "servicerate", o.ServiceRateId);
                }
                else
                {
                    Rate = (ServiceRate)oc.Get("servicerate", o.ServiceRateId);
                }
                o.ServiceRateViz = Rate.Name;
            }


            //TAX
            TaxCode Tax = null;
            if (o.TaxCodeSaleId.HasValue)
            {
                if (!oc.Has("tax", o.TaxCodeSaleId))
                {
                    var xTax = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeSaleId);
                    Tax = xTax;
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


            //PRICE
            //Initially Price is blanked, later this is set based on rate, override and contract
            o.PriceViz = 0;
            if (Rate != null)
            {
                o.CostViz = Rate.Cost;
                o.ListPriceViz = Rate.Charge;
                o.UnitOfMeasureViz = Rate.Unit;

                //PRICE: (Controls the total price used in calcs based on the rate and override status
                o.PriceViz = Rate.Charge;

            }
            // A manual price override on the line replaces both the rate charge and any contract
            // adjustment, so the contract is not looked up at all.
            if (o.PriceOverride.HasValue)
            {
                //Override always wins
                o.PriceViz = o.PriceOverride.Value;
            }
            else
            {
                //See if there is a contract with overrides in place then apply them if there are
                var currentContract = await GetCurrentWorkOrderContractFromRelatedAsync(AyaType.WorkOrderItem, o.WorkOrderItemId);

                // With no contract, or with no nonzero percent found, the price stays at the rate
                // charge, or at zero when there is no rate.
                if (currentContract != null)
                {
                    //OVERRIDE PRICE?  
                    decimal pricePercentToApply = 0;
                    ContractOverrideType overrideType = ContractOverrideType.PriceDiscount;
                    bool skipAllGeneral = false;

                    //Are there rates and is there a rate?
                    if (currentContract.ContractServiceRateOverrideItems.Count > 0 && Rate != null)
                    {
                        //Override rates
                        //Check each row that has a set to look for highest precedence matching set 

                        //Sort them by tags count desc
                        foreach (var contractServiceRateOverride in currentContract.ContractServiceRateOverrideItems.OrderByDescending(z => z.Tags.Count))
                        {
                            //test to see if there are any that apply to this rate
                            //if not just continue since all tags must match the incoming tags
                            if (contractServiceRateOverride.Tags.All(z => Rate.Tags.Any(x => x == z)))
                            {
                                //This contract override applies to existing rate
                                //if there is an override pct then record it
                                if (contractServiceRateOverride.OverridePct != 0)
                                {
                                    // Only rows whose tags are all present on the rate's tags
                                    // apply, so a row with no tags matches every rate. The percent
                                    // is stored as a whole number, so 15 becomes 0.15. A row that
                                    // sets a nonzero percent also stops the contract's general
                                    // rate override from being used below.
                                    pricePercentToApply = contractServiceRateOverride.OverridePct / 100;
                                    overrideType = contractServiceRateOverride.OverrideType;
                                    skipAllGeneral = true;
                                    break;
                                }
                            }
                        }

                    }

                    //If there is still no specific override look for general and apply it
                    if (!skipAllGeneral && currentContract.ServiceRatesOverridePct != 0)
                    {
                        // The general contract percent is used only when no tag-matched rate row
                        // supplied a nonzero percent.
                        pricePercentToApply = currentContract.ServiceRatesOverridePct / 100;
                        overrideType = currentContract.ServiceRatesOverrideType;
                    }

                    if (pricePercentToApply != 0)
                    {
                        // CostMarkup adds to cost and PriceDiscount takes off list price. For
                        // example, a cost of 40 with a 25 percent markup gives 50, and a list
                        // price of 80 with a 10 percent discount gives 72. Any other override type
                        // leaves the price taken from the rate.
                        if (overrideType == ContractOverrideType.CostMarkup)
                            o.PriceViz = MoneyUtil.Round(o.CostViz + (o.CostViz * pricePercentToApply));
                        else if (overrideType == ContractOverrideType.PriceDiscount)
                            o.PriceViz = MoneyUtil.Round(o.ListPriceViz - (o.ListPriceViz * pricePercentToApply));
                    }
                }
            }

            //LINE TOTAL
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.ServiceRateQuantity);

            //TAXES
            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (Tax != null)
            {
                if (Tax.TaxAPct != 0)
                {
                    // Taxes are computed on the rounded net, and each tax is rounded on its own
                    // before they are summed.
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
                }
                if (Tax.TaxBPct != 0)
                {
                    if (Tax.TaxOnTax) o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                    else o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
                }
            }

            //LINE TOTAL
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;


            //Cost is blanked as the final step for users not permitted to view labor or travel rate costs
            if (!UserCanViewLaborOrTravelRateCosts)
                o.CostViz = 0;
        }//eof PopulateVizFields()


        //Asserts that object properties are valid for context (new or existing)
        private async Task LaborValidateAsync(WorkOrderItemLabor proposedObj, WorkOrderItemLabor currentObj)
        {
            bool isNew = currentObj == null;

            //Check for missing required integrity reference
            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.WorkOrderItemId));
                return; //fatal
            }
            //Check for invalid integrity reference
            var itemExists = await ItemExistsAsync(proposedObj.WorkOrderItemId);
            if (!itemExists)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.WorkOrderItemId));
                return; //fatal
            }

            //WORKORDER LOCKED CHECK
            if (!isNew)
            {
                WorkOrderStatus wostat = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (wostat.Locked)
                {
                    var locmess = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", locmess);
                    return;
                }
            }

            //TECH RESTRICTION              
            if (UserIsRestrictedType && (proposedObj.UserId != UserId || (!isNew && currentObj.UserId != UserId)))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return; //fatal          
            }


            //START/END DATES
            //require both or none
            if (proposedObj.ServiceStartDate == null && proposedObj.ServiceStopDate != null)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.ServiceStartDate));
            }
            if (proposedObj.ServiceStartDate != null && proposedObj.ServiceStopDate == null)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.ServiceStopDate));
            }

            //start must be before stop
            //can't use If Else If because one test could be null and need to then test the other
            if (proposedObj.ServiceStartDate != null && proposedObj.ServiceStopDate != null
                && proposedObj.ServiceStartDate > proposedObj.ServiceStopDate)
            {
                AddError(ApiErrorCode.VALIDATION_STARTDATE_AFTER_ENDDATE, nameof(proposedObj.ServiceStartDate));
            }


            //REQUIRED FIELD CHECK (fields marked required in form design)
            //Order matters here, keep below other field checks since if this uses required, user would expect those to show first
            //get the required setting from the form design
            var frm = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (frm != null)
            {
                RequiredFieldsValidator.Validate(this, frm, proposedObj);
            }
        }//eoc

        //asserts that all business rules are met for deleting
        private void LaborValidateCanDelete(WorkOrderItemLabor obj)
        {
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;//Can't continue beyond here
            }
            // For restricted users, ownership alone decides whether they may delete, and the role
            // check is not reached.
            if (UserIsRestrictedType)
            {
                if (obj.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                }
                return;
            }
            //User object access role permission check (client would simply not show the button if this is the case so this code should not be encountered
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemLabor))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return;
            }
        }//eoc

#if AY_OUT // repeat: WorkOrderBiz.LaborLoanNotification LaborHandlePotentialNotificationEvent serves; this copy uses a foreign API (NotifyEventProcessor)
        //Potential notification event, message gets sent to LOG always plus any other applicable end points
        public async Task LaborHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {

            //Always send to operational log but rest of the endpoints are optional to newly created object so the recipient is interested in this object
            var InterestedTechnicians = new List<long>
            {
                ((WorkOrderItemLabor)proposedObj).UserId ?? 0
            };
            // These are the same recipients as for expenses: the line user, then the order's and
            // the item's techs.
            var orderItem = await ct.WorkOrderItem.AsNoTracking().Where(in_wi => in_wi.Id == ((WorkOrderItemLabor)proposedObj).WorkOrderItemId).Select(in_wi => new { in_wi.WorkOrderId, in_wi.Id }).FirstOrDefaultAsync();
            var InterestedTechnicians2 = await ct.WorkOrder.AsNoTracking().Where(in_wo => in_wo.Id == orderItem.WorkOrderId).Select(in_wo => new[] { in_wo.WarrantyTechUserId, in_wo.ServiceByTechUserId }).FirstOrDefaultAsync();
            var InterestedTechnicians3 = await ct.WorkOrderItem.AsNoTracking().Where(in_id => in_id.Id == orderItem.Id).Select(in_id => new[] { in_id.WarrantyTechUserId, in_id.ServiceByTechUserId }).FirstOrDefaultAsync();
            InterestedTechnicians.AddRange(InterestedTechnicians2);
            InterestedTechnicians.AddRange(InterestedTechnicians3);
            await NotifyEventProcessor.ProcessEventAsync(ayaEvent, AyaType.WorkOrderItemLabor, ct, proposedObj.Id, null, InterestedTechnicians);

        }//eoc
#endif

        #endregion //Labor Custom area

        #endregion //Labor CRUD


        #region Loan
        internal async Task<bool> LoanExistsAsync(long id) => await ct.WorkOrderItemLoan.AnyAsync(z => z.Id == id);

        internal async Task<WorkOrderItemLoan> LoanCreateAsync(WorkOrderItemLoan newObject)
        {
            //VALIDATE OBJECT / STUFF THAT NEEDS CHECKING BEFORE SETTING UP TRANSACTION
            await LoanValidateAsync(newObject, null);

            if (HasErrors)
                return null;

            //Run any biz action that alters the object before it's saved
            await LoanBizActionsAsync(AyaEvent.Created, newObject, null);

            await ct.WorkOrderItemLoan.AddAsync(newObject);

            await ct.SaveChangesAsync(); //Save here required to get the object.id value that may be only used for things like attachment paths in the log
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);


            //UPDATE SEARCH INDEX
            await LoanSearchIndexAsync(newObject, true);

            //UPDATE and RETURN VIZ FIELDS
            await LoanPopulateVizFields(newObject);

            //NOTIFICATION EVENT
            //Report this to the notify event processor
            await LoanHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            //Update owning loan unit to indicate it's currently loaned out
            //Only if the object is loaned out (it's created as already returned)
            if (!newObject.ReturnDate.HasValue)
            {
                var lu = await ct.LoanUnit.FirstOrDefaultAsync(x => x.Id == newObject.LoanUnitId);
                if (lu != null)
                {
                    lu.WorkOrderItemLoanId = newObject.Id;
                    // This is a second save because the unit needs the id that the first save
                    // produced.
                    await ct.SaveChangesAsync();
                }
            }

            return newObject;
        }//eof CREATE

        #endregion
    }
}
