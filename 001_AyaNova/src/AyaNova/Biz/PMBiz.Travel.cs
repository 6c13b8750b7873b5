using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq.Expressions;
using static AyaNova.Api.ControllerHelpers.HttpContextHelpers;

namespace AyaNova.Biz
{
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        #region TRAVEL

        internal async Task<bool> TravelDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // Runs inside the caller's transaction when one is passed; only a transaction opened
            // here is committed here.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            //get this object
            var dbObject = await TravelGetAsync(id, false);
            //check that it can be deleted, if there are any blocking object, this will block
            TravelValidateCanDelete(dbObject);
            //if errors or warnings return object with messages
            if (HasErrors)
                return false;

            // The row is removed before the log and search cleanup so those steps run inside the
            // same transaction and roll back together.
            ct.PMItemTravel.Remove(dbObject);
            await ct.SaveChangesAsync();

            //remove event log items
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "pmitem:" + dbObject.PMItemId.ToString(), ct);

            //Remove any old search index values
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //commit transaction or not
            if (parentTransaction == null)
                await transaction.CommitAsync();


            //DELETED notification event
            await TravelHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject, null);

            return true;
        }

        #region  TravelSearchIndex
        ///
        /// populate search index with clean data
        /// 
        private async Task TravelSearchIndexAsync(PMItemTravel obj, bool isNew)
        {
            // Only travel details are indexed for travel lines.
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            p.AddText(obj.TravelDetails);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }
        // used by SEARCH index queue background thread to request info NEEDED to complete an index operation 
        // since it can;t hold a context open for the duration of all requests so it loads up context on the fly
        // get only what's used for the search indexing
        public async Task<Search.SearchIndexProcessObjectParameters> TravelGetSearchResultSummary(long id)
        {
            var obj = await TravelGetAsync(id, false);
            // An unknown id still returns an empty parameter set rather than null, so the indexer
            // has nothing to add.
            var p = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                p.AddText(obj.TravelDetails);
            }
            return p;
        }
        #endregion//search

        #region TravelVizFields
        //check the has() cache and if it isn't there look it up and add it, avoid multi lookup of same item
        private async Task TravelPopulateVizFields(PMItemTravel o, bool calculateTotalsOnly = false)
        {

            // Totals-only callers skip the user name lookup but still get full pricing.
            if (!calculateTotalsOnly)
            {
                // The user name is cached per id so repeated lines for the same user query once.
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
                // Rate is read without a null check, so a rate id that no longer matches a row
                // fails here.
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


            // Reset first so a line with no rate and no override prices at zero rather than
            // keeping a stale value.
            o.PriceViz = 0;
            if (Rate != null)
            {
                o.CostViz = Rate.Cost;
                o.ListPriceViz = Rate.Charge;
                o.UnitOfMeasureViz = Rate.Unit;
                o.PriceViz = Rate.Charge;
            }


            // A price override wins over the rate and any contract; the contract lookup is skipped
            // entirely in that case.
            if (o.PriceOverride != null)
            {
                o.PriceViz = (decimal)o.PriceOverride;
            }
            else
            {
                //apply contract if there is one
                Contract contract = await GetCurrentPMContractFromRelatedAsync(AyaType.PMItem, o.PMItemId);
                if (contract != null)
                {
                    decimal contractPct = 0;
                    ContractOverrideType overrideType = ContractOverrideType.PriceDiscount;

                    bool overriden = false;
                    if (contract.ContractTravelRateOverrideItems.Count > 0 && Rate != null)
                    {
                        //check for item based overrides which supercede the default contract override
                        foreach (var item in contract.ContractTravelRateOverrideItems.OrderByDescending(z => z.Tags.Count))
                        {
                            // An override item applies only when every one of its tags is on the
                            // rate; an item with no tags matches any rate. Items are visited
                            // most-tags-first and the first match with a non-zero percent, the
                            // one with the most tags, is what ends up applied.
                            if (item.Tags.All(z => Rate.Tags.Any(x => x == z)))
                            {
                                //This override applies to this item
                                if (item.OverridePct != 0)
                                {
                                    // Percent is stored whole, so 10 becomes 0.10 here; a zero
                                    // percent item is skipped and leaves the previous match or the
                                    // contract default in force.
                                    contractPct = item.OverridePct / 100;
                                    overrideType = item.OverrideType;
                                    overriden = true;
                                    break;
                                }
                            }
                        }
                    }

                    // The contract default is used only when no tag-matched item with a non-zero
                    // percent was found, including when no rate is set.
                    if (!overriden)
                    {
                        //NO SPECIFIC RULES USE DEFAULT
                        if (contract.TravelRatesOverridePct != 0)
                        {
                            contractPct = contract.TravelRatesOverridePct / 100;
                            overrideType = contract.TravelRatesOverrideType;

                        }
                    }
                    // Example: cost 40 with a 25 markup gives 40 + 10 = 50; list 80 with a 25
                    // discount gives 80 - 20 = 60. With no rate, cost and list stay at whatever
                    // they held, so the result rests on those values.
                    if (contractPct != 0)
                    {
                        if (overrideType == ContractOverrideType.CostMarkup)
                        {
                            //cost + cost% = price
                            o.PriceViz = MoneyUtil.Round(o.CostViz + (o.CostViz * contractPct));
                        }
                        else if (overrideType == ContractOverrideType.PriceDiscount)
                        {
                            //listprice - listprice% = price
                            o.PriceViz = MoneyUtil.Round(o.ListPriceViz - (o.ListPriceViz * contractPct));
                        }
                    }
                }

            }//end price override



            //process quantity aspects
            o.NetViz = MoneyUtil.Round(o.PriceViz * o.TravelRateQuantity);

            //Calculate taxes if any
            o.TaxAViz = 0;
            o.TaxBViz = 0;
            if (Tax != null)
            {
                if (Tax.TaxAPct != 0)
                    o.TaxAViz = MoneyUtil.Round(o.NetViz * (Tax.TaxAPct / 100));
                if (Tax.TaxBPct != 0)
                {
                    // With tax on tax, B is charged on net plus A: net 100, A 5, B 10 gives B =
                    // 10.50 instead of 10.
                    if (Tax.TaxOnTax)
                        o.TaxBViz = MoneyUtil.Round((o.NetViz + o.TaxAViz) * (Tax.TaxBPct / 100));
                    else
                        o.TaxBViz = MoneyUtil.Round(o.NetViz * (Tax.TaxBPct / 100));
                }
            }


            // Each part is already rounded, so the total is the sum of rounded amounts and is not
            // rounded again.
            o.LineTotalViz = o.NetViz + o.TaxAViz + o.TaxBViz;

            //finally - kill any costs if they can't view
            if (!UserCanViewLaborOrTravelRateCosts)
                o.CostViz = 0;

        }
        #endregion//TravelVizFields
        #region TravelValidate

        private async Task TravelValidateAsync(PMItemTravel proposedObj, PMItemTravel currentObj)
        {
            //NOTE: currentObj will be null if this is a new object being created so factor for that
            bool isNew = currentObj == null ? true : false;

            //*required to exist
            if (proposedObj.PMItemId == 0)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "PMItemId");
                return;
            }
            // Stops at the first parent error so later checks never run against a missing item.
            if (!await ItemExistsAsync(proposedObj.PMItemId))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "PMItemId");
                return;
            }


            // A restricted user may only create lines assigned to themself, and may only change
            // lines already assigned to themself and kept so.
            if (UserIsRestrictedType)
            {
                //*unless update and not owner
                if (((!isNew) && (currentObj.UserId != UserId)) || (proposedObj.UserId != UserId))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                    return;
                }
            }


            //REQUIRED FIELDS
            var Form = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            // Required field rules are read from the PM form, so travel lines follow the same form
            // setup as their schedule.
            if (Form != null)
                RequiredFieldsValidator.Validate(this, Form, proposedObj);

        }
        #endregion //TravelValidate
        #region TravelValidateCanDelete
        private void TravelValidateCanDelete(PMItemTravel obj)
        {
            // A null means the line was not found or, for the get call, not visible to this user.
            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }
            // A restricted user who owns the line may delete it without the delete role check
            // below.
            if (UserIsRestrictedType)
            {
                if (obj.UserId != UserId)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                }
                return;
            }
            //PERMISSIONS
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemTravel))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

        }
        #endregion //TravelValidateCanDelete
        #region TravelHandlePotentialNotificationEvent

#if AY_OUT // repeat: PMBiz.TravelUnitNotification TravelHandlePotentialNotificationEvent (real body) serves; this copy is empty
        public async Task TravelHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
        }
#endif
        #endregion//TravelHandlePotentialNotificationEvent
        #endregion //.TRAVEL


        #region UNIT

        internal async Task<bool> UnitExistsAsync(long id)
        {
            return await ct.PMItemUnit.AnyAsync(z => z.Id == id);
        }

        internal async Task<PMItemUnit> UnitCreateAsync(PMItemUnit newObject)
        {

            // Validation runs before tags and custom fields are normalized here, unlike the put
            // path.
            await UnitValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            //Normalize tags       		
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            //All good, create
            await ct.PMItemUnit.AddAsync(newObject);
            await ct.SaveChangesAsync();
            //log it
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            // Indexing follows the save so the new id exists.
            await UnitSearchIndexAsync(newObject, true);

            //Handle tag repository
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            await UnitPopulateVizFields(newObject, false);

            await UnitHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        internal async Task<PMItemUnit> UnitGetAsync(long id, bool logTheGetEvent = true)
        {
            // Subcontractor-restricted users get null, which callers treat as not found.
            if (UserIsSubContractorRestricted)
                return null;

            var ret = await ct.PMItemUnit.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            return ret;
        }

        internal async Task<PMItemUnit> UnitPutAsync(PMItemUnit putObject)
        {

            //Needed for concurrency checks, record may not have its children fully loaded so specifically loading here it can see everything
            var dbObject = await UnitGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            //Check for concurrency error
            //the original must have the same concurrency token as the update or error out:
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //Normalize tags       
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            //compact custom fields 
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            //Validate
            await UnitValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            // Replace swaps the stored row for the incoming one; the save can still fail if the
            // row changed or was deleted meanwhile.
            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Existence is rechecked to tell a deleted row apart from a concurrent edit.
                if (!await UnitExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);

                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            await UnitSearchIndexAsync(putObject, false);

            //Tag repository updates
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            await UnitPopulateVizFields(putObject, false);

            await UnitHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> UnitDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            //get this object
            var dbObject = await UnitGetAsync(id, false);
            //check that it can be deleted, if there are any blocking object, this will block
            UnitValidateCanDelete(dbObject);
            //if errors or warnings return object with messages
            if (HasErrors)
                return false;

            ct.PMItemUnit.Remove(dbObject);
            await ct.SaveChangesAsync();

            //remove event log items
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "pmitem:" + dbObject.PMItemId.ToString(), ct);

            //Remove any old search index values
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            //commit transaction or not
            if (parentTransaction == null)
                await transaction.CommitAsync();


            //DELETED notification event
            await UnitHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }

        #region  UnitSearchIndex
        ///
        /// populate search index with clean data
        /// 
        private async Task UnitSearchIndexAsync(PMItemUnit obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            p.AddText(obj.Notes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }
        // used by SEARCH index queue background thread to request info NEEDED to complete an index operation 
        // since it can;t hold a context open for the duration of all requests so it loads up context on the fly
        // get only what's used for the search indexing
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
        #endregion//search

        #region UnitVizFields
        //check the has() cache and if it isn't there look it up and add it, avoid multi lookup of same item
        private async Task UnitPopulateVizFields(PMItemUnit o, bool populateForReporting)
        {

            // A unit shown as name followed by serial in brackets; nothing is cached when the unit
            // row is gone, so the get then reads a missing entry.
            if (o.UnitId > 0)
            {
                if (!vc.Has("unit", o.UnitId))
                {
#nullable enable
                    var uq = await ct.Unit.AsNoTracking().Where(x => x.Id == o.UnitId).Select(x => new { x.Serial, x.Name }).FirstOrDefaultAsync();
                    if (uq != null)
                        vc.Add(uq.Name + "(" + uq.Serial + ")", "unit", o.UnitId);
#nullable restore
                }
                o.UnitViz = vc.Get("unit", o.UnitId);
            }


#if AY_OUT // foreign fragment: PMItemUnit has no service, status or parent-tag fields and no cache serves them
            // Service, status and parent tags are filled only for reports.
            if (!populateForReporting)
                return;

            //--------------------------------
            //customer viz for reporting
            var svzinfo = oc.GetServiceInfoForReport(o.PMItemId, ct, "pm");
            if (svzinfo != null)
            {
                if (svzinfo.ServiceId > 0)
                    o.ServiceViz = svzinfo.ServiceTranslations.Get(UserTranslationId);
                else
                    o.ServiceViz = "";

                o.StatusViz = svzinfo.StatusTranslations.Get(UserTranslationId);
                o.TagsOnParentViz = svzinfo.Tags;
            }
#endif
        }
        #endregion//UnitVizFields


        private async Task UnitValidateAsync(PMItemUnit proposedObj, PMItemUnit currentObj)
        {
            // Restricted users are refused all unit line changes before any other check.
            if (UserIsRestrictedType)
            {
                //guess that there's no circumstance that a SC could have equipment related record to manipulate
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }


            //*required to exist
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


            //*Unit exists
            if (proposedObj.UnitId < 1 || !(await ct.Unit.AnyAsync(x => x.Id == proposedObj.UnitId)))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UnitId");


            //REQUIRED FIELDS
            var Form = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PM.ToString());
            if (Form != null)
            {
                RequiredFieldsValidator.Validate(this, Form, proposedObj);
                //CUSTOM FIELDS
                CustomFieldsValidator.Validate(this, Form, proposedObj.CustomFields, "WorkOrderItemUnitCustom");
            }

        }

        private void UnitValidateCanDelete(PMItemUnit obj)
        {
            // Unlike travel, the restricted check comes before the not found check, so a
            // restricted user gets not authorized even for a missing id.
            if (UserIsRestrictedType)
            {
                //guess that there's no circumstance that a SC could have equipment related record to manipulate
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

            if (obj == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return;
            }
            //PERMISSIONS
            if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.PMItemUnit))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return;
            }

        }

        #region UnitHandlePotentialNotificationEvent

#if AY_OUT // repeat: PMBiz.TravelUnitNotification UnitHandlePotentialNotificationEvent (real body) serves; this copy is empty
        public async Task UnitHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
        }
#endif
        #endregion//UnitHandlePotentialNotificationEvent

        #endregion //.unit


        #region Graph interface
        public async Task<ICoreBizObjectModel> GetPMGraphItem(AyaType ayaType, long id)
        {
         
            switch (ayaType)
            {
                case AyaType.PM:
                    return await PMGetAsync(id, false, true);
                case AyaType.PMItem:
                    return await ItemGetAsync(id, false);            
                case AyaType.PMItemExpense:
                    return await ExpenseGetAsync(id, false);
                case AyaType.PMItemLabor:
                    return await LaborGetAsync(id, false);
                case AyaType.PMItemLoan:
                    return await LoanGetAsync(id,false);
                case AyaType.PMItemPart:
                    return await PartGetAsync(id, false);
                case AyaType.PMItemScheduledUser:
                    return await ScheduledUserGetAsync(id,false);
                case AyaType.PMItemTask:
                    return await TaskGetAsync(id, false);
                case AyaType.PMItemTravel:
                    return await TravelGetAsync(id,false);
                case AyaType.PMItemUnit:
                    return await UnitGetAsync(id, false);
                case AyaType.PMItemOutsideService:
                    return await OutsideServiceGetAsync(id, false);
                default:
                    throw new ArgumentOutOfRangeException($"PM::GetPMGraphItem -> Invalid ayaType{ayaType}");
            }
        }


        //PUT
        public async Task<ICoreBizObjectModel> PutPMGraphItem(AyaType ayaType, ICoreBizObjectModel o)
        {
            // Errors from earlier calls on this instance are cleared so they do not fail this put.
            ClearErrors();
            switch (ayaType)
            {
                case AyaType.PM:
                    // PM and PMItem are copied into fresh instances before the put; the PM copy
                    // leaves out Name.
                    if (o is PM)
                    {//copy the props to a fresh instance so it can be processed
                        var j = new PM();
                        CopyObject.Copy(o, j, "Name");
                        return await PMPutAsync(j);
                    }
                    else
                        return await PMPutAsync((PM)o);
                case AyaType.PMItem:
                    if (o is PMItem)
                    {//copy the props to a fresh instance so it can be processed
                        var j = new PMItem();
                        CopyObject.Copy(o, j);
                        return await ItemPutAsync(j);
                    }
                    else
                        return await ItemPutAsync((PMItem)o);
                case AyaType.PMItemExpense:
                    return await ExpensePutAsync((PMItemExpense)o);
                case AyaType.PMItemLabor:
                    return await LaborPutAsync((PMItemLabor)o);
                case AyaType.PMItemLoan:
                    return await LoanPutAsync((PMItemLoan)o);
                case AyaType.PMItemPart:
                    return await PartPutAsync((PMItemPart)o);
                case AyaType.PMItemScheduledUser:
                    return await ScheduledUserPutAsync((PMItemScheduledUser)o);
                case AyaType.PMItemTask:
                    return await TaskPutAsync((PMItemTask)o);
                case AyaType.PMItemTravel:
                    return await TravelPutAsync((PMItemTravel)o);
                case AyaType.PMItemUnit:
                    return await UnitPutAsync((PMItemUnit)o);
                case AyaType.PMItemOutsideService:
                    return await OutsideServicePutAsync((PMItemOutsideService)o);
                default:
                    throw new ArgumentOutOfRangeException($"PM::PutPMGraphItem -> Invalid ayaType{ayaType}");
            }
        }


        //DELETE
        public async Task<bool> DeletePMGraphItem(AyaType ayaType, long id) 
        {           
            switch (ayaType)
            {
                case AyaType.PM:
                    return await PMDeleteAsync(id);
                case AyaType.PMItem:
                    return await ItemDeleteAsync(id);
                case AyaType.PMItemExpense:
                    return await ExpenseDeleteAsync(id);
                case AyaType.PMItemLabor:
                    return await LaborDeleteAsync(id);
                case AyaType.PMItemLoan:
                    return await LoanDeleteAsync(id);
                case AyaType.PMItemPart:
                    return await PartDeleteAsync(id);
                case AyaType.PMItemScheduledUser:
                    return await ScheduledUserDeleteAsync(id);
                case AyaType.PMItemTask:
                    return await TaskDeleteAsync(id);
                case AyaType.PMItemTravel:
                    return await TravelDeleteAsync(id);
                case AyaType.PMItemUnit:
                    return await UnitDeleteAsync(id);
                case AyaType.PMItemOutsideService:
                    return await OutsideServiceDeleteAsync(id);
                default:
                    // The message names the get method, though this is the delete path.
                    throw new ArgumentOutOfRangeException($"PM::GetPMGraphItem -> Invalid ayaType{ayaType}");
            }


        }
        #endregion
       
    }
}
