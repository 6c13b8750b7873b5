using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using NLog;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using System.Data;

namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject
    {
        ///////////////////////////////////////////////////
        //OUTSIDE SERVICE
        //

        internal async Task<QuoteItemOutsideService> OutsideServiceGetAsync(long id, bool logTheGetEvent = true)
        {
            // Both kinds of subcontractor get null here, which callers treat the same as not
            // found.
            if (UserIsSubContractorRestricted || UserIsSubContractorFull)
                return null;

            QuoteItemOutsideService ret = await ct.QuoteItemOutsideService
                .AsNoTracking()
                .SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, AyaType.QuoteItemOutsideService, AyaEvent.Retrieved), ct);

            return ret;
        }

        internal async Task<QuoteItemOutsideService> OutsideServicePutAsync(QuoteItemOutsideService putObject)
        {
            {
                //get the current version of the object from the db
                var dbObject = await OutsideServiceGetAsync(putObject.Id, false);

                //not found or not authorized are the same to the caller, they don't see it and can't have it
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "id");
                    return null;
                }
                //check incoming concurrency token against the one in the current object, if they don't match then get out of here with error, must have latest version to do this
                if (dbObject.Concurrency != putObject.Concurrency)
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                    return null;
                }

                // Validation runs against the stored row, so the locked quote check sees the
                // current state in the database.
                await OutsideServiceValidateAsync(putObject, dbObject);
                if (HasErrors) return null;

                //Initiate concurrency token, this confirms it will be checked when saved, different than just retrieving the prior token value and reusing
                ct.Replace<QuoteItemOutsideService>(dbObject, putObject);


                //save it
                try
                {
                    await ct.SaveChangesAsync();
                }
                catch (DbUpdateConcurrencyException)
                {
                    // A failed save can mean the row was deleted or that someone else edited it.
                    // Checking whether it still exists tells the two cases apart for the caller.
                    bool l = await OutsideServiceExistsAsync(putObject.Id);
                    if (!l)
                    {
                        AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                    }
                    else
                    {
                        AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                    }
                    return null;
                }

                //log event and update text search
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

                await OutsideServiceSearchIndexAsync(putObject, false);

                // Display fields are filled only after saving, because they are not persisted.
                await OutsideServicePopulateVizFields(putObject, false);

                await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

                return putObject;
            }

        }//eomethod

        /// <summary>
        /// When a parent transaction is passed in, this method never commits it; the owner commits
        /// it. Returning early on a validation error leaves any transaction this method started
        /// uncommitted.
        /// </summary>
        internal async Task<bool> OutsideServiceDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            //see if transaction passed in or create one and always commit at end, if it's not null then it should be committed by the caller/owner of it
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            //Get the object
            var dbObject = await OutsideServiceGetAsync(id, false);

            OutsideServiceValidateCanDelete(dbObject);
            if (HasErrors) return false;

            ct.QuoteItemOutsideService.Remove(dbObject);
            await ct.SaveChangesAsync();
            // The delete log entry is tagged with the parent quote item id so the entry can still
            // be tied to it once the row is gone.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId.ToString(), ct);

            //remove from text search
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            if (parentTransaction == null)
                await transaction.CommitAsync();

            // The notification is raised after the commit, so it only fires for a delete that has
            // been made permanent.
            await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }//eoftask



        /// <summary>
        /// Manage text search index string building and update
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        private async Task OutsideServiceSearchIndexAsync(QuoteItemOutsideService obj, bool isNew)
        {
            var Params = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType)
                .AddText(obj.Notes)
                .AddText(obj.RMANumber)
                .AddText(obj.TrackingNumber)
                ;

            if (isNew) await Search.ProcessNewObjectKeywordsAsync(Params);
            else await Search.ProcessUpdatedObjectKeywordsAsync(Params);
        }//eoftask

        /// <summary>
        /// A missing or hidden line returns an empty summary rather than null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> OutsideServiceGetSearchResultSummary(long id)
        {
            var obj = await OutsideServiceGetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            if (obj == null) return ret;
            ret
                .AddText(obj.Notes)
                .AddText(obj.RMANumber)
                .AddText(obj.TrackingNumber)
            ;
            return ret;
        }

        /// <summary>
        /// Populates the viz strings and ensures numbers are rounded off as well
        /// </summary>
        /// <param name="o"></param>
        /// <param name="calculateTotalsOnly"></param>
        /// <returns></returns>
        private async Task OutsideServicePopulateVizFields(QuoteItemOutsideService o, bool calculateTotalsOnly = false)
        {
            //This method gets called in other business operations that may not have access to full context (like import from duplicate) so will only load what it has and ignore the rest

            //Properties loaded from related object as needed for display only and not persisted to disk
            //don't overwrite required property with null or default empty val, would be a mistake
            
            if(!calculateTotalsOnly)
            {
                if (o.UnitId != 0)
                {
                    if (!vc.Has("unitserial", o.UnitId))
                        vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.UnitId).Select(x=>x.Serial).FirstOrDefaultAsync(), "unitserial", o.UnitId);
                    o.UnitViz = vc.Get("unitserial", o.UnitId);
                }
                if (o.VendorSentToId.HasValue)
                {
                    if (!vc.Has("vendorname", o.VendorSentToId))
                        vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.VendorSentToId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.VendorSentToId);
                    o.VendorSentToViz = vc.Get("vendorname", o.VendorSentToId);
                }
                if (o.VendorSentViaId.HasValue)
                {
                    if (!vc.Has("vendorname", o.VendorSentViaId))
                        vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.VendorSentViaId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.VendorSentViaId);
                    o.VendorSentViaViz = vc.Get("vendorname", o.VendorSentViaId);
                }

            }


            // A tax code id that doesn't resolve leaves tax as null, so both taxes stay zero and
            // the line total equals net.
            TaxCode tax = null;
            if (o.TaxCodeId.HasValue)
            {
                if (!oc.Has("tax", o.TaxCodeId))
                {
                    var tmp = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeId);
                    tax = tmp;
                    oc.Add(tax, "tax", o.TaxCodeId);
                }
                else
                    tax = (TaxCode)oc.Get("tax", o.TaxCodeId);
            }

            if (tax != null)
                o.TaxCodeViz = tax.Name;


            // Cost and price are each the sum of shipping and repair. For example, 15.00 shipping
            // plus 120.00 repair gives a price of 135.00.
            o.CostViz = o.ShippingCost + o.RepairCost;
            o.PriceViz = o.ShippingPrice + o.RepairPrice;

            // Outside service has no quantity or contract pricing, so net is simply the shipping
            // price plus the repair price.
            o.NetViz = o.PriceViz;

            //CALCULATE TAXES
            //combines both taxA and taxB if they exist using cascading logic (if needed)
            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (tax != null)
            {
                if (tax.TaxAPct != 0)
                {
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (tax.TaxAPct / 100));
                }
                if (tax.TaxBPct != 0)
                {
                    // The tax-on-tax rule is the same as for parts: tax B is figured on net plus
                    // tax A.
                    if (tax.TaxOnTax)
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (tax.TaxBPct / 100));
                    else
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (tax.TaxBPct / 100));
                }
            }

            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;

        }//eoftask



        /// <summary>
        /// Validate object for create or update, id must be 0 if it's new 
        /// for updates call with the current object abstract so it can be compared
        /// to the proposed updated one and the rules applied
        /// </summary>
        /// <param name="proposedObj"></param>
        /// <param name="currentObj"></param> 
        /// <returns></returns>
        private async Task OutsideServiceValidateAsync(QuoteItemOutsideService proposedObj, QuoteItemOutsideService currentObj)
        {
            bool isNew = currentObj == null;

            //EXISTENCE CHECKING 
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // Zero means no parent item was given. It is checked before the existence query so the
            // caller gets a required-field error instead of an invalid-value error.
            if (proposedObj.QuoteItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, nameof(proposedObj.QuoteItemId));
                return;
            }
            if (!await ItemExistsAsync(proposedObj.QuoteItemId))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.QuoteItemId));
                return;
            }

            //if not new, check to see if related object is in a locked status and deny if so
            if (!isNew)
            {
                var CurrentRelatedObjectStatus = await GetCurrentQuoteStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (CurrentRelatedObjectStatus.Locked)
                {
                    var strError = await Translate("QuoteErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", strError);
                    return;
                }
            }


            // The unit is required. An id below 1 is rejected without running a query.
            if ((proposedObj.UnitId < 1) || (!await ct.Unit.AnyAsync(x => x.Id == proposedObj.UnitId))) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.UnitId)); }


            // Required-field rules come from the quote form's customisation. When there is none,
            // no extra checks apply.
            var reqFields = await ct.FormCustom
                .AsNoTracking()
                .SingleOrDefaultAsync(z => z.FormKey == AyaType.Quote.ToString());

            //Required fields check
            if (reqFields != null)
                RequiredFieldsValidator.Validate(this, reqFields, proposedObj);

        }//eoftask



        /// <summary>
        /// Validate for deletion
        /// </summary>
        /// <param name="obj"></param>
        private void OutsideServiceValidateCanDelete(QuoteItemOutsideService obj)
        {
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            // A missing row is reported only after the restricted-user check, so restricted users
            // get the same error whether or not the row exists.
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }

            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.QuoteItemOutsideService))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }
        }


        ///////////////////////////////////////////////////
        //PART
        //

        internal async Task<bool> PartExistsAsync(long id)
        {
            return await ct.QuoteItemPart.AnyAsync(z => z.Id == id);
        }

        internal async Task<QuoteItemPart> CreatePartAsync(QuoteItemPart newObject)
        {
            // The row, its event log entry and its search keywords are committed together. The
            // rollback reverses the save if the save recorded errors.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                await PartValidateAsync(newObject, null);
                if (HasErrors)
                {
                    return null;
                }

                //BULID TIME FIELDS
                await PartBizActionsAsync(AyaEvent.Created, newObject, null, null);

                await ct.QuoteItemPart.AddAsync(newObject);

                await ct.SaveChangesAsync();

                if (HasErrors)
                {
                    await transaction.RollbackAsync();
                    return null;
                }

                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

                await PartSearchIndexAsync(newObject, true);

                // Display fields and notifications come after the commit. A failure in them leaves
                // the saved line in place.
                await transaction.CommitAsync();

                await PartPopulateVizFields(newObject, false);

                await PartHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

                return newObject;

            }//using

        }//eofunc      

        internal async Task<QuoteItemPart> PartGetAsync(long id, bool logTheGetEvent = true)
        {
            // Only restricted subcontractors are blocked here. A full subcontractor can still read
            // part lines.
            if (UserIsSubContractorRestricted)
                return null;

            QuoteItemPart ret = await ct.QuoteItemPart
                .AsNoTracking()
                .SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            return ret;
        }


        internal async Task<QuoteItemPart> PartPutAsync(QuoteItemPart putObject)
        {
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                //get the current version of the object from the db
                var dbObject = await PartGetAsync(putObject.Id, false);

                //not found or not authorized are the same to the caller, they don't see it and can't have it
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "id");
                    return null;
                }
                //check incoming concurrency token against the one in the current object, if they don't match then get out of here with error, must have latest version to do this
                if (dbObject.Concurrency != putObject.Concurrency)
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                    return null;
                }

                await PartValidateAsync(putObject, dbObject);
                if (HasErrors) return null;

                // Cost and price defaults are resolved before Replace, so the values copied onto
                // the tracked row are the final ones.
                await PartBizActionsAsync(AyaEvent.Modified, putObject, dbObject, null);

                //Initiate concurrency token, this confirms it will be checked when saved, different than just retrieving the prior token value and reusing
                ct.Replace(dbObject, putObject);

                //save it
                try
                {
                    await ct.SaveChangesAsync();
                    if (HasErrors)
                    {
                        await transaction.RollbackAsync();
                        return null;
                    }
                }
                catch (DbUpdateConcurrencyException)
                {
                    bool l = await PartExistsAsync(putObject.Id);
                    if (!l)
                    {
                        AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                    }
                    else
                    {
                        AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                    }
                    return null;
                }

                //log event and update text search
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

                await PartSearchIndexAsync(putObject, false);

                await transaction.CommitAsync();

                await PartPopulateVizFields(putObject, false);

                await PartHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

                return putObject;

            }//eousing as transaction
        }//eof


        internal async Task<bool> PartDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {

            //see if transaction passed in or create one and always commit at end, if it's not null then it should be committed by the caller/owner of it
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            //Get the object
            var dbObject = await PartGetAsync(id, false);

            PartValidateCanDelete(dbObject);
            if (HasErrors) return false;

            // This runs with a delete event, and the biz actions do nothing on delete.
            await PartBizActionsAsync(AyaEvent.Deleted, null, dbObject, transaction);

            ct.QuoteItemPart.Remove(dbObject);
            await ct.SaveChangesAsync();

            if (HasErrors)
            {
                await transaction.RollbackAsync();
                return false;
            }

            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "quoteitem:" + dbObject.QuoteItemId.ToString(), ct);

            //remove from text search
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            if (parentTransaction == null)
                await transaction.CommitAsync();

            await PartHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }//eoftask



        /// <summary>
        /// Manage text search index string building and update
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        private async Task PartSearchIndexAsync(QuoteItemPart obj, bool isNew)
        {
            var Params = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType)
                .AddText(obj.Description)
                .AddText(obj.Serials)
                ;

            if (isNew) await Search.ProcessNewObjectKeywordsAsync(Params);
            else await Search.ProcessUpdatedObjectKeywordsAsync(Params);
        }//eoftask

        public async Task<Search.SearchIndexProcessObjectParameters> PartGetSearchResultSummary(long id)
        {
            var obj = await PartGetAsync(id, false);
            var ret = new Search.SearchIndexProcessObjectParameters();
            if (obj == null) return ret;
            ret
                .AddText(obj.Description)
                .AddText(obj.Serials)
            ;
            return ret;
        }

        /// <summary>
        /// Populates the viz strings and ensures numbers are rounded off as well
        /// </summary>
        /// <param name="o"></param>
        /// <param name="calculateTotalsOnly"></param>
        /// <returns></returns>
        private async Task PartPopulateVizFields(QuoteItemPart o, bool calculateTotalsOnly = false)
        {
            //This method gets called in other business operations that may not have access to full context (like import from duplicate) so will only load what it has and ignore the rest

            //Properties loaded from related object as needed for display only and not persisted to disk
            //don't overwrite required property with null or default empty val, would be a mistake

            if (!calculateTotalsOnly)
                if (o.PartWarehouseId != 0)
                {
                    if (!vc.Has("partwarehouse", o.PartWarehouseId))
                        vc.Add(await ct.PartWarehouse.AsNoTracking().Where(x => x.Id == o.PartWarehouseId).Select(x => x.Name).FirstOrDefaultAsync(), "partwarehouse", o.PartWarehouseId);
                    o.PartWarehouseViz = vc.Get("partwarehouse", o.PartWarehouseId);
                }



            Part part = null;
            // The object cache is keyed by type and id. Part and tax lookups repeat across lines
            // that share the same ids, so the cache saves a query each time.
            if (o.PartId != 0)
            {
                if (!oc.Has("part", o.PartId))
                {
                    //so only one place to maintain grab a part
                    var tmp = await ct.Part
                        .AsNoTracking()
                        .FirstOrDefaultAsync(z => z.Id == o.PartId);

                    part = tmp;

                    oc.Add(part, "part", o.PartId);
                }
                else
                    part = (Part)oc.Get("part", o.PartId);
            }
            else
                return;

            //although there are included in the object these are used for searching sorting so they
            //need to be set properly ongoing not just for output
            //see https://github.com/dotnet/efcore/issues/21026
            o.PartDescriptionViz = part.Description;
            o.PartNameViz = part.Name;
            o.UpcViz = part.UPC;


            TaxCode Tax = null;
            if (o.TaxPartSaleId.HasValue)
            {
                if (!oc.Has("tax", o.TaxPartSaleId))
                {
                    var tmp = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxPartSaleId);
                    Tax = tmp;
                    oc.Add(Tax, "tax", o.TaxPartSaleId);
                }
                else
                    Tax = (TaxCode)oc.Get("tax", o.TaxPartSaleId);
            }

            if (Tax != null)
                o.TaxCodeViz = Tax.Name;


            // The price is reset first so it stays zero if the part row is missing.
            o.PriceViz = 0;
            if (part != null)
            {
                o.UnitOfMeasureViz = part.UnitOfMeasure;
                o.PriceViz = o.ListPrice;
            }


            //Try here to calculate net and taxes since this will be used in reports
            if (o.PriceOverride.HasValue)
            {
                o.PriceViz = o.PriceOverride.Value;
            }
            else
            {

                //get applicable contract from quote
                //i.e. contract on quote covering the service
                var quoteContract = await GetCurrentQuoteContractFromRelatedAsync(AyaType.QuoteItem, o.QuoteItemId);
                if (quoteContract != null)
                {
                    decimal OverridePct = 0;
                    ContractOverrideType overrideType = ContractOverrideType.PriceDiscount;
                    //Note that this is treated different than srvice rates in that the part can only have 1 matching override
                    //and it's determined by finding the first partfilter override with the most tags from the override
                    bool wasFilterMatch = false;
                    if (quoteContract.ContractPartOverrideItems.Count > 0)
                    {
                        //Here we order the collection of partoverridefilters to check
                        //the ones with the highest # of tags first since those are the most restrictive
                        //and so should apply first
                        foreach (ContractPartOverride partOverride in quoteContract.ContractPartOverrideItems.OrderByDescending(z => z.Tags.Count))
                        {
                            //Find all values accumulatively
                            if (partOverride.Tags.All(z => part.Tags.Any(x => x == z)))
                            {
                                //match
                                if (partOverride.OverridePct != 0)
                                {
                                    // The percent is stored as a fraction, so 15 becomes 0.15.
                                    OverridePct = partOverride.OverridePct / 100;
                                    overrideType = partOverride.OverrideType;
                                    wasFilterMatch = true;
                                    break;
                                }
                            }
                        }
                    }
                    //Only if part filter match wasn't triggered can we consider the overall part override rate
                    if (!wasFilterMatch)
                    {
                        if (quoteContract.PartsOverridePct != 0)
                        {
                            OverridePct = quoteContract.PartsOverridePct / 100;
                            overrideType = quoteContract.PartsOverrideType;

                        }
                    }
                    //process the final override value, if any all three values were set
                    if (OverridePct != 0)
                    {
                        // A cost markup builds the price up from cost, and a price discount takes
                        // it down from list price. For example, cost 40.00 with a 25% markup gives
                        // 50.00, and list 80.00 with a 10% discount gives 72.00. Any other
                        // override type leaves the list price in place.
                        if (overrideType == ContractOverrideType.CostMarkup)
                            o.PriceViz = MoneyUtil.Round(o.Cost + (o.Cost * OverridePct));
                        else if (overrideType == ContractOverrideType.PriceDiscount)
                            o.PriceViz = MoneyUtil.Round(o.ListPrice - (o.ListPrice * OverridePct));
                    }
                }
            }


            // Net is the effective unit price times quantity, rounded once. For example, a price
            // of 12.50 for a quantity of 3 gives a net of 37.50. Taxes below are worked from this
            // rounded net.
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.Quantity);

            //CALCULATE TAXES
            //combines both taxA and taxB if they exist using cascading logic (if needed)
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
                    // With tax on tax, tax B is charged on net plus tax A. For example, a net of
                    // 100.00 with A at 5% and B at 7% gives A = 5.00 and B = 7.35. Without tax on
                    // tax, B would be 7.00.
                    if (Tax.TaxOnTax)
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                    else
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
                }
            }

            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;

            //Nullify cost if not permitted - do it at end here to avoid impacting calcs
            if (!UserCanViewPartCosts)
                o.Cost = 0m;

        }//eoftask


        private async Task PartBizActionsAsync(AyaEvent ayaEvent, QuoteItemPart newObj, QuoteItemPart oldObj, IDbContextTransaction transaction = null)
        {
            //ON CREATE OR UPDATE COLLECT RELATED VALUES
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified)
            {
                //LOAD COST AND RETAIL IF NOT SET AND NOT MODIFIED, DONT DO IF SET IN UPDATE TO NON ZERO
                bool requiredPriceValsNull = true;
                // On a modify that keeps the same part, the stored cost is carried forward. List
                // price is not copied back from the old row, so the value in the request body is
                // the one saved. A new line, or one whose part has changed, reloads both cost and
                // list price from the part.
                if (ayaEvent == AyaEvent.Modified && newObj.PartId == oldObj.PartId)
                {
                    //It's a modify with no incoming change to the part id, so not a forced refresh, so set defaults to old values
                    //in case they're not being set in request body update, part changes always
                    //use data from the part item so maintain the current cost and price
                    requiredPriceValsNull = false;
                    newObj.Cost = oldObj.Cost;
                }
                if (requiredPriceValsNull)
                {
                    //load from source
                    newObj.Cost = 0;
                    newObj.ListPrice = 0;
                    Part part = await ct.Part.AsNoTracking().FirstOrDefaultAsync(z => z.Id == newObj.PartId);
                    if (part != null)
                    {
                        newObj.Cost = part.Cost;
                        newObj.ListPrice = part.Retail;
                    }
                }// eoif



            }


        }//eofunc


    }//eoc
}//eons
