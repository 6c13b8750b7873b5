/*
 * Manages the outside-service and part line records of a preventive-maintenance item as part of
 * the PMBiz business object. The update, create and delete methods share one sequence. They read
 * the stored row without tracking and compare its Concurrency value, then validate and save. After
 * that they write the event log and search index, fill display-only "Viz" fields and raise a
 * notification. Errors build up through AddError, and callers check HasErrors after each stage,
 * returning null or false as soon as one is set. The vc and oc lookup caches are shared across
 * calls on the same instance, so a name, part or tax code fetched once is reused for later lines.
 * Part pricing has two stages: PartBizActionsAsync copies cost and list price from the part
 * catalog before saving, and PartPopulateVizFields later applies overrides, contract rates and tax
 * to produce the totals returned to the client.
 */
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data.Common;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz;

internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
{
    #region PM Outside Service

    /// <summary>
    /// Runs without an explicit transaction, so the SaveChangesAsync call below persists the change
    /// on its own, before the event log and search index are updated. Returns null whenever an
    /// error has been added.
    /// </summary>
    internal async Task<PMItemOutsideService> OutsideServicePutAsync(PMItemOutsideService putObject)
    {
        PMItemOutsideService dbObject = await OutsideServiceGetAsync(putObject.Id, false);
        if (dbObject == null)
        {
            AddError(ApiErrorCode.NOT_FOUND, "id");
            return null;
        }

        // A mismatched Concurrency value means the client edited an older copy of the record, so
        // the update is refused before validation runs.
        if (dbObject.Concurrency != putObject.Concurrency)
        {
            AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
            return null;
        }

        await OutsideServiceValidateAsync(putObject, dbObject);
        if (HasErrors) { return null; }

        ct.Replace(dbObject, putObject);

        try
        {
            await ct.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            // A concurrency exception at save time means the row changed or disappeared after it
            // was read; checking existence picks NOT_FOUND rather than CONCURRENCY_CONFLICT.
            var exists = await OutsideServiceExistsAsync(putObject.Id);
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

        //process new event log entry
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

        //Update search index
        await OutsideServiceSearchIndexAsync(putObject, false);

        // Display fields are filled after saving so the object returned to the client carries
        // names and computed totals.
        await OutsideServicePopulateVizFields(putObject);

        // Both the new and the stored version are passed so the notification handler can compare
        // them.
        await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

        return putObject;
    }
    /// <summary>
    /// Joins the caller's transaction when one is passed; otherwise it opens its own, commits it at
    /// the end and disposes it when the method exits, including on an early return.
    /// </summary>
    internal async Task<bool> OutsideServiceDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
    {
        await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
        // Commits use whichever transaction is in effect, whether the caller's or this method's
        // own.
        var transaction = parentTransaction ?? ownTransaction;
        PMItemOutsideService dbObject = await OutsideServiceGetAsync(id, false);
        // The delete check also handles a null record, so an unknown id produces NOT_FOUND instead
        // of an exception further down.
        OutsideServiceValidateCanDelete(dbObject);

        if (HasErrors)
        {
            return false;
        }


        ct.PMItemOutsideService.Remove(dbObject);
        await ct.SaveChangesAsync();

        // The extra text is built from the parent PM item id; for example, PMItemId 42 gives
        // "pmitem:42".
        await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "pmitem:" + dbObject.PMItemId.ToString(), ct);

        await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);


        // Commits only when this method owns the transaction; with a parent transaction the caller
        // decides when to commit.
        if (parentTransaction == null)
        {
            await transaction.CommitAsync();
        }

        // Raised after the commit, with only the deleted record available.
        await OutsideServiceHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

        return true;
    }


    /// <summary>
    /// Notes, RMANumber and TrackingNumber are the indexed text; isNew chooses between adding
    /// keywords and replacing existing ones.
    /// </summary>
    private async Task OutsideServiceSearchIndexAsync(PMItemOutsideService obj, bool isNew)
    {
        var search = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
        search.AddText(obj.Notes).AddText(obj.RMANumber).AddText(obj.TrackingNumber);

        if (isNew)
            await Search.ProcessNewObjectKeywordsAsync(search);
        else
            await Search.ProcessUpdatedObjectKeywordsAsync(search);
    }

    /// <summary>
    /// Builds summary text from the same three fields used for indexing; an unknown id returns an
    /// empty parameters object rather than null.
    /// </summary>
    public async Task<Search.SearchIndexProcessObjectParameters> OutsideServiceGetSearchResultSummary(long id)
    {
        var obj = await OutsideServiceGetAsync(id, false);
        var p = new Search.SearchIndexProcessObjectParameters();
        if (obj != null)
        {
            p.AddText(obj.Notes).AddText(obj.RMANumber).AddText(obj.TrackingNumber);
        }
        return p;
    }



    //handle updating calculated fields in object used by client
    private async Task OutsideServicePopulateVizFields(PMItemOutsideService o, bool calculateTotalsOnly = false)
    {

        // When calculateTotalsOnly is true the name lookups are skipped and only the money fields
        // below are recomputed.
        if (!calculateTotalsOnly)
        {
            if (o.UnitId != 0)
            {
                // vc caches each looked-up name by key and id, so several lines with the same unit
                // or vendor query the database once per instance.
                if (!vc.Has("unitserial", o.UnitId))
                {
                    vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.UnitId).Select(x => x.Serial).FirstOrDefaultAsync(), "unitserial", o.UnitId);
                }
                o.UnitViz = vc.Get("unitserial", o.UnitId);
            }

            // Both vendor ids share the "vendorname" cache key, so a vendor used for both sent-to
            // and sent-via is fetched once.
            if (o.VendorSentToId != null)
            {
                if (!vc.Has("vendorname", o.VendorSentToId))
                {
                    vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.VendorSentToId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.VendorSentToId);
                }
                o.VendorSentToViz = vc.Get("vendorname", o.VendorSentToId);
            }
            if (o.VendorSentViaId != null)
            {
                if (!vc.Has("vendorname", o.VendorSentViaId))
                {
                    vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.VendorSentViaId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.VendorSentViaId);
                }
                o.VendorSentViaViz = vc.Get("vendorname", o.VendorSentViaId);
            }
        }

        // =======================  TAX  =======================
        TaxCode Tax = null;
        // oc caches whole TaxCode objects by id; the full object is needed because its rates are
        // used in the totals below.
        if (o.TaxCodeId != null)
        {
            if (!oc.Has("tax", o.TaxCodeId))
            {
                var Taxtemp = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeId);
                Tax = Taxtemp;
                oc.Add(Tax, "tax", o.TaxCodeId);
            }
            else
            {
                Tax = (TaxCode)oc.Get("tax", o.TaxCodeId);
            }
        }
        if (Tax != null)
            o.TaxCodeViz = Tax.Name;



        // ======================= Calculate COST total ==================
        o.CostViz = o.ShippingCost + o.RepairCost;

        // ======================= Calculate PRICE total =================
        o.PriceViz = o.ShippingPrice + o.RepairPrice;

        // ======================= Calculate TAX total and line total =======
        o.NetViz = o.PriceViz; //no discount for outside service
        // The tax fields are cleared first so that a removed or changed tax code does not leave
        // earlier amounts in place.
        o.TaxAViz = 0;  //reset in case tax changes
        o.TaxBViz = 0;  //reset in case tax changes
        if (Tax != null)
        {

            // ======================= Calculate TAX totals =======
            if (Tax.TaxAPct != 0)
            {
                o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
            }
            if (Tax.TaxBPct != 0)
            {
                // Worked example with net 100, TaxAPct 5 and TaxBPct 7: TaxAViz is 5. With
                // TaxOnTax, TaxBViz is (100+5)×0.07 = 7.35 and the line total is 112.35. Without
                // TaxOnTax, TaxBViz is 7 and the line total is 112.
                if (Tax.TaxOnTax)
                    o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                else
                    o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
            }
        }

        // ======================= Calculate LINE total ==================
        o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;
    }

    private async Task OutsideServiceValidateAsync(PMItemOutsideService proposedObj, PMItemOutsideService currentObj)
    {
        // Checks run in order: a restricted user is rejected first, and a missing or unknown
        // PMItemId stops validation. A bad UnitId adds an error but lets the form rules still run.
        bool isNew = currentObj == null;

        if (UserIsRestrictedType)
        {
            AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
            return;
        }

        if (proposedObj.PMItemId == 0)
        {
            AddError(ApiErrorCode.VALIDATION_REQUIRED, "PMItemId");
            return;
        }
        if (!await ItemExistsAsync(proposedObj.PMItemId))
        {
            AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PMItemId");
            return;
        }

        // A UnitId below 1 is rejected without a query because the || short-circuits before
        // AnyAsync.
        if (proposedObj.UnitId < 1 || !await ct.Unit.AnyAsync(x => x.Id == proposedObj.UnitId))
        {
            AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UnitId");
        }

        //REQUIRED FIELD BY FORM CONFIG
        var requiredFields = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
        // Required-field rules come from the FormCustom row keyed by the PM type name; when no row
        // exists, no extra rules apply.
        if (requiredFields != null)
        {
            RequiredFieldsValidator.Validate(this, requiredFields, proposedObj);
        }
    }


    /// <summary>
    /// Reports only the first failing check, in this order: restricted user, missing record, no
    /// delete role for outside services.
    /// </summary>
    private void OutsideServiceValidateCanDelete(PMItemOutsideService obj)
    {
        //Restricted user check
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

        if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemOutsideService))
        {
            AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
            return;
        }
    }


    #endregion //pm outside service


    #region PM Part

    internal async Task<bool> PartExistsAsync(long id)
    {
        return await ct.PMItemPart.AnyAsync(z => z.Id == id);
    }
    /// <summary>
    /// Validation and catalog pricing run before the insert, so the stored Cost and ListPrice come
    /// from the part rather than from the client.
    /// </summary>
    internal async Task<PMItemPart> CreatePartAsync(PMItemPart newObject)
    {
        using (var transaction = await ct.Database.BeginTransactionAsync())
        {
            await PartValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            await PartBizActionsAsync(AyaEvent.Created, newObject, null, null);

            await ct.PMItemPart.AddAsync(newObject);
            await ct.SaveChangesAsync();
            if (HasErrors)
            {
                await transaction.RollbackAsync();
                return null;  //can't return Ok(newObject); after a rollback as newObject has been wiped of it's key
            }


            //process new event log entry
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);


            //Update search index
            await PartSearchIndexAsync(newObject, true);

            // Committed before display fields and notification, so those steps run outside the
            // transaction.
            await transaction.CommitAsync();

            //Populate any viz fields on the return object that the client is expecting
            await PartPopulateVizFields(newObject);

            await PartHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }
    }

    /// <summary>
    /// Subcontractor-restricted users get null, which PartPutAsync and PartDeleteAsync turn into a
    /// NOT_FOUND error.
    /// </summary>
    internal async Task<PMItemPart> PartGetAsync(long id, bool logTheGetEvent = true)
    {
        if(UserIsSubContractorRestricted)
        {
            return null;
        }
        PMItemPart ret = await ct.PMItemPart.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
        // A Retrieved event is logged only for a found record and only when the caller asks for
        // it.
        if (logTheGetEvent && ret != null)
        {
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
        }
        return ret;
    }


    /// <summary>
    /// Same flow as the outside-service update, but wrapped in a transaction. Each early return
    /// leaves that transaction uncommitted while the using block disposes it.
    /// </summary>
    internal async Task<PMItemPart> PartPutAsync(PMItemPart putObject)
    {
        using (var transaction = await ct.Database.BeginTransactionAsync())
        {
            PMItemPart dbObject = await PartGetAsync(putObject.Id, false);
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

            await PartValidateAsync(putObject, dbObject);
            if (HasErrors) { return null; }

            // Catalog pricing runs before Replace so that putObject's Cost and ListPrice are
            // settled before being written.
            await PartBizActionsAsync(AyaEvent.Modified, putObject, dbObject, null);
            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
                if (HasErrors)
                {
                    await transaction.RollbackAsync();
                    return null;  //can't return Ok(newObject); after a rollback as newObject has been wiped of it's key
                }
            }
            catch (DbUpdateConcurrencyException)
            {
                var exists = await PartExistsAsync(putObject.Id);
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

            //process new event log entry
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            //Update search index
            await PartSearchIndexAsync(putObject, false);

            await transaction.CommitAsync();

            await PartPopulateVizFields(putObject);

            await PartHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);


            return putObject;
        }
    }
    internal async Task<bool> PartDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
    {
        await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
        var transaction = parentTransaction ?? ownTransaction;
        PMItemPart dbObject = await PartGetAsync(id, false);
        PartValidateCanDelete(dbObject);

        if (HasErrors)
        {
            return false;
        }

        // PartBizActionsAsync returns at once for Deleted events, so this call changes nothing on
        // delete.
        await PartBizActionsAsync(AyaEvent.Deleted, null, dbObject, transaction);

        ct.PMItemPart.Remove(dbObject);
        await ct.SaveChangesAsync();

        if (HasErrors)
        {
            await transaction.RollbackAsync();
            return false;  //can't return Ok(newObject); after a rollback as newObject has been wiped of it's key
        }


        await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "pmitem:" + dbObject.PMItemId.ToString(), ct);

        await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);


        if (parentTransaction == null)
        {
            await transaction.CommitAsync();
        }

        await PartHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

        return true;
    }


    /// <summary>
    /// Description and Serials are the indexed text for part lines.
    /// </summary>
    private async Task PartSearchIndexAsync(PMItemPart obj, bool isNew)
    {
        var search = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
        search.AddText(obj.Description).AddText(obj.Serials);
        if (isNew)
            await Search.ProcessNewObjectKeywordsAsync(search);
        else
            await Search.ProcessUpdatedObjectKeywordsAsync(search);
    }

    public async Task<Search.SearchIndexProcessObjectParameters> PartGetSearchResultSummary(long id)
    {
        var obj = await PartGetAsync(id, false);
        var p = new Search.SearchIndexProcessObjectParameters();
        if (obj != null)
        {
            p.AddText(obj.Description).AddText(obj.Serials);
        }
        return p;
    }



    //handle updating calculated fields in object used by client
    private async Task PartPopulateVizFields(PMItemPart o, bool calculateTotalsOnly = false)
    {
        //Viz fields
        if (!calculateTotalsOnly && o.PartWarehouseId != 0)
        {
            // Warehouse names are cached under "partwarehouse"; a PartWarehouseId of 0 skips the
            // lookup.
            if (!vc.Has("partwarehouse", o.PartWarehouseId))
            {
                vc.Add(await ct.PartWarehouse.AsNoTracking().Where(x => x.Id == o.PartWarehouseId).Select(x => x.Name).FirstOrDefaultAsync(), "partwarehouse", o.PartWarehouseId);
            }
            o.PartWarehouseViz = vc.Get("partwarehouse", o.PartWarehouseId);
        }

        Part part = null;
        // A PartId of 0 returns here, before any price or total is recomputed, so those fields
        // keep whatever values they held.
        if (o.PartId != 0)
        {
            if (!oc.Has("part", o.PartId))
            {
                var parttemp = await ct.Part.AsNoTracking().FirstOrDefaultAsync(x => x.Id == o.PartId);
                part = parttemp;
                oc.Add(part, "part", o.PartId);
            }
            else
            {
                part = (Part)oc.Get("part", o.PartId);
            }
        }
        else return;
        o.PartDescriptionViz = part.Description;
        o.PartNameViz = part.Name;
        o.UpcViz = part.UPC;

        TaxCode Tax = null;
        if (o.TaxPartSaleId != null)
        {
            if (!oc.Has("tax", o.TaxPartSaleId))
            {
                var Taxtemp = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxPartSaleId);
                Tax = Taxtemp;
                oc.Add(Tax, "tax", o.TaxPartSaleId);
            }
            else
            {
                Tax = (TaxCode)oc.Get("tax", o.TaxPartSaleId);
            }
        }
        if (Tax != null)
            o.TaxCodeViz = Tax.Name;

        // The starting price is the ListPrice copied from the catalog at save time, not the part's
        // current retail price.
        o.PriceViz = 0;
        if (part != null)
        {
            o.UnitOfMeasureViz = part.UnitOfMeasure;
            o.PriceViz = o.ListPrice;
        }

        // check for overrides on the client first
        if (o.PriceOverride != null)
        {
            o.PriceViz = (decimal)o.PriceOverride;
        }
        else //check for contract first
        {
            // The contract is resolved from the parent PM item, so every part line on the same
            // item gets the same contract.
            var contract = await GetCurrentPMContractFromRelatedAsync(AyaType.PMItem, o.PMItemId);

            if (contract != null)
            {
                // Start with default parts to override
                decimal overridePCT = 0;
                ContractOverrideType overrideType = ContractOverrideType.PriceDiscount;  //can only be one of these two soooo....
                bool partSpecificOverrideApplied = false;

                if (contract.ContractPartOverrideItems.Count > 0)
                {
                    // Overrides with more tags are tried first, so the most specific match wins.
                    // For example, with overrides {a,b} at 10% and {a} at 5%, a part tagged
                    // {a,b,c} gets 10%. An override with no tags matches every part, and a
                    // matching override with a 0% rate is skipped.
                    foreach (var cpo in contract.ContractPartOverrideItems.OrderByDescending(z => z.Tags.Count))
                    {
                        // check if all the tags from the override are present on the part
                        if (cpo.Tags.All(z => part.Tags.Any(x => x == z)))
                        {
                            if (cpo.OverridePct != 0)
                            {
                                overridePCT = cpo.OverridePct / 100;
                                overrideType = cpo.OverrideType;
                                partSpecificOverrideApplied = true;
                                break;
                            }
                        }
                    }
                }
                // The contract-wide parts rate is used only when no part-specific override applied. A
                // zero rate leaves the list price unchanged.
                if (!partSpecificOverrideApplied && contract.PartsOverridePct != 0)
                {
                    overridePCT = contract.PartsOverridePct / 100;
                    overrideType = contract.PartsOverrideType;
                }
                if (overridePCT != 0)
                {
                    // Worked example: CostMarkup at 20% on cost 50 gives 50 + 10 = 60.
                    // PriceDiscount at 10% on list price 80 gives 80 − 8 = 72.
                    if (overrideType == ContractOverrideType.CostMarkup)
                    {
                        o.PriceViz = MoneyUtil.Round(o.Cost + (o.Cost * overridePCT));
                    }
                    else if (overrideType == ContractOverrideType.PriceDiscount)
                    {
                        o.PriceViz = MoneyUtil.Round(o.ListPrice - (o.ListPrice * overridePCT));
                    }
                }
            }
        }

        // Net is the unit price times quantity, rounded; for example, 72 × 3 = 216.
        o.NetViz = MoneyUtil.Round(o.PriceViz * o.Quantity);
        o.TaxAViz = 0;  //reset in case tax changes
        o.TaxBViz = 0;  //reset in case tax changes
        if (Tax != null)
        {
            // ======================= Calculate TAX totals =======
            if (Tax.TaxAPct != 0)
            {
                o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
            }
            if (Tax.TaxBPct != 0)
            {
                if (Tax.TaxOnTax)
                    o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                else
                    o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
            }
        }
        // ======================= Calculate LINE total ==================
        o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;
        // Cost is cleared only after all totals are computed, so hiding it from users without cost
        // rights does not change any amount.
        if (!UserCanViewPartCosts)
            o.Cost = 0;
    }

    private async Task PartBizActionsAsync(AyaEvent ayaEvent, PMItemPart newObj, PMItemPart oldObj, IDbContextTransaction transaction)
    {

        // Only creation and modification set prices; deletion passes through untouched.
        if (ayaEvent != AyaEvent.Created && ayaEvent != AyaEvent.Modified)
            return;

        bool doPartPriceUpdateLookup = true;

        // When a modified line keeps the same part, the stored Cost is kept and any client-sent
        // Cost is discarded. ListPrice is left as the client sent it.
        if (ayaEvent == AyaEvent.Modified && newObj.PartId == oldObj.PartId)
        {
            doPartPriceUpdateLookup = false;
            newObj.Cost = oldObj.Cost;
        }


        if (doPartPriceUpdateLookup)
        {
            // Both fields are zeroed first so that an unknown part leaves them at 0 rather than at
            // client-supplied values.
            newObj.Cost = 0;
            newObj.ListPrice = 0;
            var part = await ct.Part.AsNoTracking().FirstOrDefaultAsync(z => z.Id == newObj.PartId);
            if (part != null)
            {
                newObj.Cost = part.Cost;
                newObj.ListPrice = part.Retail;
            }
        }
    }

    private async Task PartValidateAsync(PMItemPart proposedObj, PMItemPart currentObj)
    {
        // A restricted user, a missing or unknown PMItemId, or an unknown PartId stops validation.
        // A negative quantity only adds an error, so form rules still run; a quantity of zero is
        // accepted.
        bool isNew = currentObj == null;

        if (UserIsRestrictedType)
        {
            AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
            return;
        }

        if (proposedObj.PMItemId == 0)
        {
            AddError(ApiErrorCode.VALIDATION_REQUIRED, "PMItemId");
            return;
        }
        if (!await ItemExistsAsync(proposedObj.PMItemId))
        {
            AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PMItemId");
            return;
        }

        if (!await BizObjectExistsInDatabase.ExistsAsync(AyaType.Part, proposedObj.PartId, ct))
        {
            AddError(ApiErrorCode.NOT_FOUND, "PartId");
            return;
        }

        if (proposedObj.Quantity < 0)
        {
            AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Quantity");
        }

        //REQUIRED FIELD BY FORM CONFIG
        var requiredFields = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
        if (requiredFields != null)
        {
            RequiredFieldsValidator.Validate(this, requiredFields, proposedObj);
        }
    }
    #endregion //PMPart

}
