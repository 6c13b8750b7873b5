using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.AspNetCore.Http;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Newtonsoft.Json;

//Work Order pricing notes:
//WO ITEM level quantity and prices are LIST quantity and prices
//For PARTS: Part Line Item = WorkOrderItemPart.Qty * Part Retail (Uses tax code of the part so each line can have differing tax codes)


namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        //OUTSIDE SERVICE
        private async Task OutsideServicePopulateVizFields(WorkOrderItemOutsideService o, bool calculateTotalsOnly = false)
        {
            // Display names are skipped when only totals are needed; the tax lookup below still
            // runs because totals depend on it.
            if (!calculateTotalsOnly)
            {
                if (o.UnitId != 0)
                {
                    if (!vc.Has("unitserial", o.UnitId))
                    {
                        vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.UnitId).Select(x => x.Serial).FirstOrDefaultAsync(), "unitserial", o.UnitId);
                    }
                    o.UnitViz = vc.Get("unitserial", o.UnitId);
                }

                //VENDOR TO VENDOR
                if (o.VendorSentToId.HasValue)
                {
                    if (!vc.Has("vendorname", o.VendorSentToId))
                    {
                        vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.VendorSentToId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.VendorSentToId);
                    }
                    o.VendorSentToViz = vc.Get("vendorname", o.VendorSentToId);
                }
                if (o.VendorSentViaId.HasValue)
                {
                    if (!vc.Has("vendorname", o.VendorSentViaId))
                    {
                        vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.VendorSentViaId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.VendorSentViaId);
                    }
                    o.VendorSentViaViz = vc.Get("vendorname", o.VendorSentViaId);
                }
            }

            //TAX TO TAX
            TaxCode Tax = null;
            if (o.TaxCodeId.HasValue)
            {
                // A missing tax code is cached as null, so Tax stays null and no tax is applied.
                if (!oc.Has("tax", o.TaxCodeId))
                {
                    Tax = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxCodeId);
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

            //LINE TOTAL
            o.CostViz = o.ShippingCost + o.RepairCost;
            // Outside service has no quantity; the line price is shipping plus repair as entered,
            // with no contract override.
            o.PriceViz = o.ShippingPrice + o.RepairPrice;

            //NO TAX PRE-CALC
            o.NetViz = o.PriceViz;   //This is used so the UI can show the Net calc without tax incl

            //TAX CALC
            o.TaxAViz = 0.0m;
            o.TaxBViz = 0.0m;
            if (Tax != null)
            {
                if (Tax.TaxAPct != 0.0m)
                {
                    o.TaxAViz = MoneyUtil.Round((o.NetViz) * (Tax.TaxAPct / 100.0m));
                }
                if (Tax.TaxBPct != 0.0m)
                {
                    if (Tax.TaxOnTax)
                    {
                        // Tax on tax: net 100.00, A 5 percent gives 5.00, B 8 percent on 105.00
                        // gives 8.40.
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100.0m));
                    }
                    else
                    {
                        o.TaxBViz = MoneyUtil.Round((o.NetViz) * (Tax.TaxBPct / 100.0m));
                    }
                }
            }
            // The components are already rounded, so their sum is exact.
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;   //NOTE no rounding performed as each component already is
        }//eoo

        //VALIDATE OBJECT
        //
        private async Task OutsideServiceValidateAsync(WorkOrderItemOutsideService proposedObj, WorkOrderItemOutsideService currentObj)
        {
            var isNew = currentObj == null;
            //check user type authorized at all to perform this action
            if (UserIsRestrictedType)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            //Required prop: WorkOrderItemId
            if (proposedObj.WorkOrderItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "WorkOrderItemId");
                return;
            }

            //Required prop: WorkOrderItemId valid
            if (!await ItemExistsAsync(proposedObj.WorkOrderItemId))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "WorkOrderItemId");
                return;
            }

            //Can object be changed? check original object status if this is set to non editable then...
            //ISLOCKED CHECK
            if (!isNew)
            {
                // The lock is checked only for existing lines; a new line is not blocked by a
                // locked order here.
                var woStatus = await GetCurrentWorkOrderStatusFromRelatedAsync(proposedObj.AyaType, proposedObj.Id);
                if (woStatus.Locked)
                {
                    var msg = await Translate("WorkOrderErrorLocked");
                    AddError(ApiErrorCode.VALIDATION_NOT_CHANGEABLE, "generalerror", msg);
                    return;   //<-- NOTE:  early exit
                }
            }

            //Required: Unit
            if (proposedObj.UnitId < 1 || !(await ct.Unit.AnyAsync(x => x.Id == proposedObj.UnitId)))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.UnitId));
            }

            //REQUIRED FROM FORM FIELDS
            //fetch the form def for this type of object and check the required fields against the object
            var formDef = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.WorkOrder.ToString());
            if (formDef != null)
            {
                RequiredFieldsValidator.Validate(this, formDef, proposedObj);
            }
        }//eoo  Validate

        //VALIDATE ON DELETE
        //
        private void OutsideServiceValidateCanDelete(WorkOrderItemOutsideService obj)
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
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.WorkOrderItemOutsideService))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror"); return;
            }
        }//eof



#if AY_OUT // foreign fragment (Models.Notification, NotificationEngine); WorkOrderBiz.OutsideServiceNotification OutsideServiceHandlePotentialNotificationEvent serves
        //HANDLE POTENTIAL NOTIFICATION EVENT
        //
        public async Task OutsideServiceHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            //THIS IS VERY SIMILAR TO THE SAME FUNCTION IN THE CORECRUD biz, except it has a different way of handling the objects type because
            //this biz object type doesn't have it's own Data context so it cannot use the stock function from the template

            //Basically this needs to:
            //See if there are any notifications set and ask each one if it's relevant
            //pass them off if so to temp Q
            try
            {

                var notifyList = ct.Notification.AsNoTracking().Where(m => m.Active && m.Event == ayaEvent);
                // Count runs one query and the loop below runs another.
                if (notifyList.Count() == 0)
                    return; //Nobody cares

                //call each to see if they are relevant
                var notificationsTriggered = new List<AyaNova.Models.Notification>();
                foreach (AyaNova.Models.Notification notify in notifyList)
                {
                    // Each notification's matching rule is stored as JSON state and decides for
                    // itself whether this change is relevant.
                    var n = Newtonsoft.Json.JsonConvert.DeserializeObject<AyaNova.Biz.BizObjectNotificationState>(notify.State);
                    if (n.IsNotificationMatch(ayaEvent, proposedObj, currentObj))
                        notificationsTriggered.Add(notify);
                }
                if (notificationsTriggered.Count == 0)
                    return;

                //add to to notification queue for later processing
                foreach (AyaNova.Models.Notification n in notificationsTriggered)
                    await NotificationEngine.AddAsync(ct, n, proposedObj, ServiceProvider);
            }
            catch (Exception ex)
            {
                //NEVER throw on notifications, log it but don't throw or cancel the triggering operation
                NLog.LogManager.GetCurrentClassLogger().Error(ex, $"BIZ NOTIFICATION FAILURE: {ayaEvent}, {proposedObj.ToString()}");
            }
        }//eof
#endif


        //
        //PART
        //PART
        //PART
        //PART
        //PART

        internal async Task<bool> PartExistsAsync(long id)
        {
            return await ct.WorkOrderItemPart.AnyAsync(z => z.Id == id);
        }

        //CREATE
        internal async Task<WorkOrderItemPart> PartCreateAsync(WorkOrderItemPart newObject)
        {
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                // Validation runs inside the transaction so a failure rolls back before anything
                // is written.
                await PartValidateAsync(newObject, null);
                if (HasErrors)
                {
                    await transaction.RollbackAsync();
                    return null;
                }
                await PartBizActionsAsync(AyaEvent.Created, newObject, null);
                await ct.WorkOrderItemPart.AddAsync(newObject);
                // The line must be saved first so it has an Id before the inventory adjustment and
                // event log use it.
                await ct.SaveChangesAsync();               
                //NOTE: HAS TO BE BEFORE P2FA ADJUSTMENT!
                if (ServerGlobalBizSettings.Cache.UseInventory)
                    await PartInventoryAdjustmentAsync(AyaEvent.Created, newObject, null, transaction);

                // The inventory adjustment can add errors, such as not enough stock; rolling back
                // here undoes the saved line as well.
                if (HasErrors)
                {
                    await transaction.RollbackAsync();
                    return null;
                }

                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);
                await PartSearchIndexAsync(newObject, true);
                // The commit comes before viz fields and notifications so that those reads and the
                // queue never hold the transaction open.
                await transaction.CommitAsync();

                // Viz fields are filled after the commit, so any cost hiding affects only the
                // returned object, never the stored row.
                await PartPopulateVizFields(newObject);
                await PartHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
                return newObject;
            }//using
        }//eoo

        //GET
        internal async Task<WorkOrderItemPart> PartGetAsync(long id, bool logTheGetEvent = true)
        {
            // Subcontractor-restricted users always get null, which callers treat as not found.
            if (UserIsSubContractorRestricted) return null;
            var ret = await ct.WorkOrderItemPart.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        //PUT
        internal async Task<WorkOrderItemPart> PartPutAsync(WorkOrderItemPart putObject)
        {
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                //Get original
                var dbObject = await PartGetAsync(putObject.Id, false);
                // Returning here without a rollback leaves the transaction to end when the using
                // block disposes it.
                if (dbObject == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }

                //Check for concurrency conflict - some other user save first
                if (dbObject.Concurrency != putObject.Concurrency) { AddError(ApiErrorCode.CONCURRENCY_CONFLICT); return null; }

                //VALIDATE
                await PartValidateAsync(putObject, dbObject);
                if (HasErrors) return null;

                //BIZ LOGIC & RELATED ACTIONS
                await PartBizActionsAsync(AyaEvent.Modified, putObject, dbObject);

                //SAVE
                ct.Replace(dbObject, putObject);
                try
                {
                    await ct.SaveChangesAsync();

                    //NOTE: HAS TO BE BEFORE P2FA ADJUSTMENT!
                    if (ServerGlobalBizSettings.Cache.UseInventory)
                        await PartInventoryAdjustmentAsync(AyaEvent.Modified, putObject, dbObject, transaction);

                    if (HasErrors)
                    {
                        await transaction.RollbackAsync();
                        return null;
                    }
                }
                catch (DbUpdateConcurrencyException)
                {
                    // A concurrency exception is either a delete or a newer save by someone else;
                    // the existence check tells them apart.
                    var exists = await PartExistsAsync(putObject.Id);
                    if (!exists)
                        AddError(ApiErrorCode.NOT_FOUND);
                    else
                        AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                    return null;
                }

                //EVENT LOG
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, putObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

                //SEARCH INDEX
                await PartSearchIndexAsync(putObject, false);

                await transaction.CommitAsync();

                //VIZ FIELDS POPULATE
                await PartPopulateVizFields(putObject);

                //POTENTIAL NOTIFICATION
                await PartHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

                return putObject;
            }//using
        }//eoo

        // DELETE
        internal async Task<bool> PartDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // When a parent transaction is given, that caller owns the commit or rollback; this
            // method commits only a transaction it began itself.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            var transaction = parentTransaction ?? ownTransaction;
            //Get object
            var dbObject = await PartGetAsync(id, false);

            //Check Access Rights
            PartValidateCanDelete(dbObject);
            // An error here returns without rolling back, so a transaction begun here is left for
            // the caller or connection to clean up.
            if (HasErrors) return false;

            await PartBizActionsAsync(AyaEvent.Deleted, null, dbObject);


            //Remove from database
            ct.WorkOrderItemPart.Remove(dbObject);


            // The delete is saved before the inventory adjustment so stock is computed without
            // this line.
            await ct.SaveChangesAsync();

            //NOTE: HAS TO BE BEFORE P2FA ADJUSTMENT!
            if (ServerGlobalBizSettings.Cache.UseInventory)
                await PartInventoryAdjustmentAsync(AyaEvent.Deleted, null, dbObject, transaction);
            if (HasErrors)
            {
                await transaction.RollbackAsync();
                return false;
            }
            //EVENT LOG                                           
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId.ToString(), ct);

            //SEARCH INDEX
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            if (parentTransaction == null)
                await transaction.CommitAsync();

            //POTENTIAL NOTIFICATION
            await PartHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
            return true;
        }//eoo


        /// <summary>
        /// Process search keyword indexing for this object
        /// </summary>
        /// <param name="obj">Object in question</param>
        /// <param name="isNew">If true keywords are created from scratch and old ones removed, otherwise they will be updated using best practice</param>
        private async Task PartSearchIndexAsync(WorkOrderItemPart obj, bool isNew)
        {
            //SEARCH INDEX
            Search.SearchIndexProcessObjectParameters parms = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            // Only description and serials are indexed, so search matches nothing else on a part
            // line.
            parms.AddText(obj.Description).AddText(obj.Serials);

            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(parms);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(parms);
        }//eoo

        /// <summary>
        /// Get the name and any associated text properties of this object used in global search results summary
        /// Shold return: Object name, identifies which items matched the search
        /// </summary>
        /// <param name="id">the object ID</param>
        /// <returns>A string value indicating a summary of this objet suitable for a search result display</returns>
        public async Task<Search.SearchIndexProcessObjectParameters> PartGetSearchResultSummary(long id)
        {
            var obj = await PartGetAsync(id, false);
            Search.SearchIndexProcessObjectParameters parms = new Search.SearchIndexProcessObjectParameters();
            // An unknown id, or a restricted user, gets an empty summary rather than null.
            if (obj != null)
            {
                parms.AddText(obj.Description).AddText(obj.Serials);
            }
            return parms;
        }

        //POPULATE VIZ FIELDS
        private async Task PartPopulateVizFields(WorkOrderItemPart o, bool calculateTotalsOnly = false)
        {
            // The warehouse name is skipped when only totals are wanted, but part and tax lookups
            // still run because pricing depends on them.
            if (!calculateTotalsOnly && o.PartWarehouseId != 0)
            {
                if (!vc.Has("partwarehouse", o.PartWarehouseId))
                {
                    vc.Add(await ct.PartWarehouse.AsNoTracking().Where(x => x.Id == o.PartWarehouseId).Select(x => x.Name).FirstOrDefaultAsync(), "partwarehouse", o.PartWarehouseId);
                }
                o.PartWarehouseViz = vc.Get("partwarehouse", o.PartWarehouseId);
            }

            //PART INFO
            var part = (Part)null;
            // A PartId of 0 ends the method here, so every later viz field, tax and total keeps
            // whatever value it already had.
            if (o.PartId != 0)     //0 means deleted
            {
                // Parts and tax codes are cached in oc for reuse across many lines; a missing row
                // is cached as null too, so it is not queried again.
                if (!oc.Has("part", o.PartId))
                {

                    part = await ct.Part.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.PartId);
                    oc.Add(part, "part", o.PartId);
                }
                else
                {
                    part = (Part)oc.Get("part", o.PartId);
                }
            }
            else
            {
                //it's been deleted so it's no longer possible to access any related info because there isn't any related info
                return;
            }
            // If the part row is missing, part is null and these lines throw, so the null check
            // below does not guard them.
            o.PartDescriptionViz = part.Description;
            o.PartNameViz = part.Name;
            o.UpcViz = part.UPC;

            //TAX
            TaxCode Tax = null;
            if (o.TaxPartSaleId.HasValue)
            {
                if (!oc.Has("tax", o.TaxPartSaleId))
                {
                    Tax = await ct.TaxCode.AsNoTracking().FirstOrDefaultAsync(z => z.Id == o.TaxPartSaleId);
                    oc.Add(Tax, "tax", o.TaxPartSaleId);
                }
                else
                {
                    Tax = (TaxCode)oc.Get("tax", o.TaxPartSaleId);
                }
            }
            if (Tax != null)
            {
                o.TaxCodeViz = Tax.Name;
            }


            o.PriceViz = 0.0m;

            if (part != null)
            {
                o.UnitOfMeasureViz = part.UnitOfMeasure;
                o.PriceViz = o.ListPrice;


            }


            //PRICE OVERRIDE CALCULATED
            if (o.PriceOverride.HasValue)
            {
                // A fixed per-line override replaces list price and bypasses all contract rules.
                o.PriceViz = o.PriceOverride.Value;
            }
            else
            {

                //If part is the same price as listed in the part then apply contract overrides if any in part of service rate override (same thing)
                var woContract = await GetCurrentWorkOrderContractFromRelatedAsync(AyaType.WorkOrderItem, o.WorkOrderItemId);

                if (woContract != null)
                {

                    //Override in parts section?
                    decimal overridepct = 0.0m;
                    ContractOverrideType overrideType = ContractOverrideType.PriceDiscount;
                    bool overriden = false;
                    if (woContract.ContractPartOverrideItems.Count > 0)
                    {
                        //Apply first override that matches tag if there is one
                        foreach (var z in woContract.ContractPartOverrideItems.OrderByDescending((z) => z.Tags.Count))
                        {
                            // A rule matches only when every one of its tags is on the part, so a
                            // rule with no tags matches every part. Rules are tried from most tags
                            // to fewest, so the most specific match wins; a zero percent rule is
                            // skipped and never blocks a later one.
                            if (z.Tags.All((z) => part.Tags.Any(x => x == z)) && z.OverridePct != 0)
                            {
                                // Percentages are stored as whole numbers, so 15 becomes 0.15
                                // here.
                                overridepct = z.OverridePct / 100;
                                overrideType = z.OverrideType;
                                overriden = true;
                                break;
                            }
                        }
                    }
                    // The contract-wide parts override is the fallback only when no part
                    // rule matched.
                    if (!overriden)
                    {
                        if (woContract.PartsOverridePct != 0)
                        {
                            //apply 
                            overridepct = woContract.PartsOverridePct / 100;
                            overrideType = woContract.PartsOverrideType;
                        }
                    }
                    // A zero percentage means no override, so PriceViz keeps the list price set
                    // above.
                    if (overridepct != 0.0M)
                    {

                        if (overrideType == ContractOverrideType.CostMarkup)
                        {
                            // Markup is applied to cost, not list: cost 40.00 with 25 gives 50.00,
                            // even if that is above list.
                            o.PriceViz = MoneyUtil.Round(o.Cost + (o.Cost * overridepct));
                        }
                        else if (overrideType == ContractOverrideType.PriceDiscount)
                        {
                            // Discount is applied to list: list 80.00 with 15 gives 68.00.
                            o.PriceViz = MoneyUtil.Round(o.ListPrice - (o.ListPrice * overridepct));
                        }
                    }

                }

            }//endif no fixed override for this line


            //--PRE TAX CALCUATION POPULATE - NO TAX INCLUDED

            //NO TAX pre-calc
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.Quantity);

            //CALCULATE TAX
            o.TaxAViz = 0.0m;
            o.TaxBViz = 0.0m;

            if (Tax != null)
            {
                if (Tax.TaxAPct != 0.0m)
                {
                    // Each tax is rounded on its own; with net 204.00 and 5 percent, TaxA is
                    // 10.20.
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100.0m));
                }
                if (Tax.TaxBPct != 0.0m)
                {
                    if (Tax.TaxOnTax)
                    {
                        // Tax on tax compounds B over A: net 204.00, A 10.20, B 7 percent gives
                        // 14.99 instead of 14.28.
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100.0m));
                    }
                    else
                    {
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100.0m));
                    }
                }
            }


            // No further rounding is needed because each component is already rounded.
            o.LineTotalViz = (o.NetViz + o.TaxAViz + o.TaxBViz);
            //if caller doesn't have Cost access don't show them the cost!!!
            if (!UserCanViewPartCosts)
            {
                // This runs last so the markup above can still use the real cost before it is
                // hidden from the caller.
                o.Cost = 0.0m;
            }
        }//EOF PopulateVizFieldsAsync







        //PART BIZ LOGIC
        //
        private async Task PartBizActionsAsync(AyaEvent ayaEvent, WorkOrderItemPart newObj, WorkOrderItemPart oldObj = null)
        {
            // Only create and modify set pricing; delete and any other event leave the object
            // untouched.
            if (ayaEvent != AyaEvent.Created && ayaEvent != AyaEvent.Modified) return;

            var updateJustPartQty = true;
            // On modify with the same part, the stored cost is carried over because the client
            // does not send it; ListPrice is left as sent. Any other case (create, or a changed
            // part) re-reads Cost and ListPrice from the current part.
            if (ayaEvent == AyaEvent.Modified && newObj.PartId == oldObj.PartId)
            {
                updateJustPartQty = false;
                //Put back original cost if part is the same as old because during put client doesn't send 
                //the cost, it's internal so it may not be initialized
                newObj.Cost = oldObj.Cost;
            }

            if (updateJustPartQty)
            {
                // Both are zeroed first so that a PartId with no matching part leaves a line
                // priced at zero rather than keeping client-supplied values.
                newObj.Cost = 0.0m;
                newObj.ListPrice = 0.0m;

                //Set pricing from current values in part
                var part = await ct.Part.AsNoTracking().FirstOrDefaultAsync(z => z.Id == newObj.PartId);
                if (part != null)
                {
                    newObj.Cost = part.Cost;
                    newObj.ListPrice = part.Retail;
                }
            }
        }//end of WOIPartBizActions



    }//eoc
}//eons
