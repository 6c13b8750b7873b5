using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc;

namespace AyaNova.Biz;

internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
{
    private List<NameIdItem> loanUnitRateEnumList;
    private List<NameIdItem> taskCompletionTypeEnumList;
    internal Contract mContractInEffect;
    internal bool mFetchedContractAlready;
    private VizCache vc = new VizCache();
    private ObjectCache oc = new ObjectCache();

    internal PMBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles, UserType currentUserType)
    {
        ct = dbcontext;
        UserId = currentUserId;
        UserTranslationId = userTranslationId;
        CurrentUserRoles = UserRoles;
        BizType = AyaType.PM;
        CurrentUserType = currentUserType;
        UserIsTechRestricted = CurrentUserRoles.HasFlag(AuthorizationRoles.TechRestricted);
        // Subcontractor flags count only when the user type is ServiceContractor; the role bit by
        // itself is not enough.
        UserIsSubContractorFull = CurrentUserType == UserType.ServiceContractor && CurrentUserRoles.HasFlag(AuthorizationRoles.SubContractor);
        UserIsSubContractorRestricted = CurrentUserType == UserType.ServiceContractor && CurrentUserRoles.HasFlag(AuthorizationRoles.SubContractorRestricted);
        // Any one of the three restricted kinds makes the user a restricted type.
        UserIsRestrictedType = UserIsTechRestricted || UserIsSubContractorFull || UserIsSubContractorRestricted;
        UserCanViewPartCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.InventoryRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.Inventory) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
        UserCanViewLaborOrTravelRateCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.Service) || CurrentUserRoles.HasFlag(AuthorizationRoles.ServiceRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
        UserCanViewLoanerCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.Service) || CurrentUserRoles.HasFlag(AuthorizationRoles.ServiceRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
    }

    internal static PMBiz GetBiz(AyContext ct, HttpContext? httpContext = null)
    {
        // With no HTTP context, work runs as user 1 with BizAdmin roles and the default
        // translation, so none of the restricted-user filtering applies.
        if (httpContext is null)
            return new PMBiz(ct, 1, Util.ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin, UserType.NotService);
        return new PMBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items), UserTypeFromContext.Type(httpContext.Items));
    }

    internal UserType CurrentUserType { get; set; }

    internal bool UserIsRestrictedType { get; set; }
    internal bool UserIsTechRestricted { get; set; }
    internal bool UserIsSubContractorFull { get; set; }
    internal bool UserIsSubContractorRestricted { get; set; }
    internal bool UserCanViewPartCosts { get; set; }
    internal bool UserCanViewLaborOrTravelRateCosts { get; set; }
    internal bool UserCanViewLoanerCosts { get; set; }

    internal async Task<bool> PMExistsAsync(long id)
    {

        return await ct.PM.AnyAsync(z => z.Id == id);
    }

    //CREATE
    internal async Task<PM?> PMCreateAsync(PM newObject, bool populateViz = true)
    {
        using var transaction = await ct.Database.BeginTransactionAsync();

        //vital stats & validate the supplied object
        await PMValidateAsync(newObject, null);
        //short-circuit exit if invalid
        if (HasErrors) { return null; }

        //business logic
        await PMBizActionsAsync(AyaEvent.Created, newObject, null, null);

        //remove tags that may have just been deleted in their repository
        newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

        //Clean custom if has
        newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

        //Write
        await ct.PM.AddAsync(newObject);
        await ct.SaveChangesAsync();

        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
        await PMSearchIndexAsync(newObject, true);
        await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

        // With no items there is nothing to price, so the contract lookup and the extra save are
        // skipped.
        if (newObject.Items.Count > 0)
        {
            //need contract rates
            await GetCurrentContractFromContractIdAsync(newObject.ContractId);
            //Run event actions for items
            //must do here because contract must be retrieved before they are processed if this is a new object             
            foreach (var wi in newObject.Items)
            {
                // Part and loan actions run only after the contract is loaded, so contract pricing
                // can apply to them; the second save persists whatever those actions set.
                foreach (var part in wi.Parts)
                    await PartBizActionsAsync(AyaEvent.Created, part, null, null);
                foreach (var loan in wi.Loans)
                    await LoanBizActionsAsync(AyaEvent.Created, loan, null, null);
                    
            }
            await ct.SaveChangesAsync();
        }

        // Viz population, attachment copying and notifications happen after commit, so a failure
        // in them leaves the saved record and its log, search and tag entries in place.
        await transaction.CommitAsync();

        //populate any vizfields as needed
        if (populateViz) await PMPopulateVizFields(newObject);

        //handle any file attachments to copy
        if (newObject.GenCopyAttachmentsFrom is not null && !newObject.GenCopyAttachmentsFrom.IsEmpty)
        {
            // Attachments are copied from the source object to the new one, and the marker is
            // cleared so the returned object does not carry it.
            await AttachmentBiz.DuplicateAttachments(newObject.GenCopyAttachmentsFrom, new AyaTypeId(AyaType.PM, newObject.Id), UserId, ct);
            newObject.GenCopyAttachmentsFrom = null;
        }

        await PMHandlePotentialNotificationEvent(AyaEvent.Created, newObject, null);

        //return dto
        return newObject;
    }

    //Handy routine for getting a PM with all it's children
    private async Task<PM?> PMGetFullAsync(long id)
    {
        return await ct.PM.AsNoTracking().AsSplitQuery().Include(w => w.Items.OrderBy(item => item.Sequence)).ThenInclude(wi => wi.Expenses.OrderBy(z => z.Id))
        .Include(w => w.Items).ThenInclude(wi => wi.Labors.OrderBy(l => l.ServiceStartDate)).Include(w => w.Items).ThenInclude(wi => wi.Loans.OrderBy(z => z.OutDate)).Include(w => w.Items).ThenInclude(wi => wi.Parts.OrderBy(z => z.Id))
        .Include(w => w.Items).ThenInclude(wi => wi.ScheduledUsers.OrderBy(z => z.StartDate)).Include(w => w.Items).ThenInclude(wi => wi.Tasks.OrderBy(t => t.Sequence)).Include(w => w.Items).ThenInclude(wi => wi.Travels.OrderBy(z => z.TravelStartDate))
        .Include(w => w.Items).ThenInclude(wi => wi.Units.OrderBy(z => z.Id)).Include(w => w.Items).ThenInclude(wi => wi.OutsideServices.OrderBy(z => z.SentDate))
        .SingleOrDefaultAsync(z => z.Id == id);
    }


    //GET
    internal async Task<PM?> PMGetAsync(long id, bool populateDisplayFields, bool logTheGetEvent = true, bool populateForReporting = false)
    {
        //multi-tenant safe
        PM? ret = await PMGetFullAsync(id);
        if (ret != null)
        {
            //If user is tech restricted then they can only see their own items, same with subcontractor restricted
            if (UserIsTechRestricted || UserIsSubContractorFull || UserIsSubContractorRestricted)
            {
                //Subcontractors can only see their own item but there is no route there
                //they can access the job only through the technician association system
                var itemsToRemove = new List<Models.PMItem>();
                // An item stays visible to a restricted user only when that user is among its
                // scheduled users; every other item is dropped.
                foreach (var pmi in ret.Items)
                {
                    var foundMatch = false;
                    foreach (var su in pmi.ScheduledUsers)
                    {
                        if (su.UserId == this.UserId)
                        {
                            foundMatch = true;
                            break;
                        }
                    }
                    if (!foundMatch)
                        itemsToRemove.Add(pmi);
                }
                // Removing any item marks the record incomplete, so callers can tell that the
                // returned record is a filtered view and not the whole schedule.
                foreach (var itemToRemove in itemsToRemove)
                {
                    ret.Items.Remove(itemToRemove);
                    ret.IsCompleteRecord = false;
                }

                //schedule assign
                foreach (var wi in ret.Items)
                {
                    // Within the items that remain, scheduled users, labor and travel are narrowed
                    // to the current user's own rows.
                    wi.ScheduledUsers.RemoveAll(x => x.UserId != this.UserId);

                    wi.Labors.RemoveAll(x => x.UserId != this.UserId);

                    wi.Travels.RemoveAll(x => x.UserId != this.UserId);

                    // Restricted technicians keep only their own expenses; full subcontractors
                    // lose all expenses and outside services; restricted subcontractors also lose
                    // units, parts and loans.
                    if (UserIsTechRestricted)
                    {
                        wi.Expenses.RemoveAll(x => x.UserId != this.UserId);
                    }
                    if (UserIsSubContractorFull)
                    {
                        wi.Expenses.RemoveAll(x => true);
                        wi.OutsideServices.RemoveAll(x => true);
                    }
                    if (UserIsSubContractorRestricted)
                    {
                        wi.Units.RemoveAll(x => true);
                        wi.Parts.RemoveAll(x => true);
                        wi.Expenses.RemoveAll(x => true);
                        wi.Loans.RemoveAll(x => true);
                        wi.OutsideServices.RemoveAll(x => true);
                    }
                }
            }
            // Viz fields are filled after filtering, so only rows the user can see get display
            // values.
            if (populateDisplayFields)
                await PMPopulateVizFields(ret, false, populateForReporting);
        }
        // The retrieval is logged only when a record was found.
        if (logTheGetEvent && ret != null)
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
        return ret;
    }

    //PUT
    internal async Task<PM?> PMPutAsync(PM putObject)
    {        
        //get from db and do concurrency check             
        var dbObject = await ct.PM.AsNoTracking().FirstOrDefaultAsync(z => z.Id == putObject.Id);
        if (dbObject == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }
        else
        {
            // The stored concurrency value must match the submitted one; a mismatch stops the
            // update before validation or any write.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
        }

        putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

        //Clean custom if has
        putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

        //validate
        await PMValidateAsync(putObject, dbObject);
        //short-circuit exit if invalid request
        if (HasErrors) return null;

        //biz logic before actual put
        await PMBizActionsAsync(AyaEvent.Modified, putObject, dbObject, null);

        //Update in effect contract if changed
        long? newContractId = default;
        // The contract is reloaded only when the contract id changes, so later pricing uses the
        // new contract.
        if (putObject.ContractId != dbObject.ContractId)
        {
            newContractId = putObject.ContractId;
            //new need contract being used
            await GetCurrentContractFromContractIdAsync(newContractId);
        }

        //Go ahead with the main update
        ct.Replace(dbObject, putObject);
        try
        {
            await ct.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            //Check for deleted record 
            var Exists = await PMExistsAsync(putObject.Id);
            if (!Exists)
                AddError(ApiErrorCode.NOT_FOUND);
            else
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
            return null;
        }

        //log the event
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
        await PMSearchIndexAsync(putObject, false);
        // Both the new and the old tags are passed so the tag repository can adjust for the ones
        // that were added and the ones that were removed.
        await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);
        //update any viz fields if required
        await PMPopulateVizFields(putObject);

        // The stored object is passed with the new one so notification handling can compare the
        // two.
        await PMHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

        return putObject;
    }


    //DELETE
    internal async Task<bool> PMDeleteAsync(long id)
    {
        //Manages it's own transaction because of all the child objects that must be considered in the transaction
        using var transaction = await ct.Database.BeginTransactionAsync();
        // A missing record returns false with NOT_FOUND before anything is deleted; the
        // transaction is then disposed without a commit.
        var dbObject = await ct.PM.AsNoTracking().Where(z => z.Id == id).FirstOrDefaultAsync();
        if (dbObject == null)
        {
            AddError(ApiErrorCode.NOT_FOUND);
            return false;
        }

        //Validate Delete
        await PMValidateCanDelete(dbObject);
        if (HasErrors) { return false; }

        //Don't need delete actions/checks because these will fail when auto-deleting child objects

        //Handle blocking delete reviews and their subitems
        var reviewIds = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.PM && x.ObjectId == id).Select(x => x.Id).ToListAsync();
        if (reviewIds.Count() > 0)
        {
            var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
            foreach (var ItemId in reviewIds)
            {
                if (!await reviewBiz.DeleteAsync(ItemId, transaction))
                {
                    //special case here because there is a chain of biz objects here and you need to know the result of the failure in deeper child
                    AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {reviewBiz.GetErrorsAsString()}");
                    return false;
                }
            }
        }

        // Item ids are loaded before deleting, and each item is deleted through ItemDeleteAsync
        // inside the shared transaction; on failure the errors come from the item delete chain.
        var itemList = await ct.PMItem.AsNoTracking().Where(z => z.PMId == id).Select(z => z.Id).ToListAsync<long>();

        foreach (var ItemId in itemList)
        {
            if (!await ItemDeleteAsync(ItemId, transaction))
                return false;//don't need to add error messages as this will recurse to descendents and find the problem and reveal in this AddError chain                                                  
        }

        // The PM row is removed only after all its items are gone.
        ct.PM.Remove(dbObject);
        await ct.SaveChangesAsync();//<-- need this here so that any dependent validation checks will pass etc (don't need to save again after as using a shared context)

        //Delete any event log entries(always do this last in case of validation stops in delete operation)
        await EventLogProcessor.DeleteObjectLogAsync(this.UserId, dbObject.AyaType, dbObject.Id, dbObject.Serial.ToString(), ct);

        //Delete this object's keyword search
        await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

        await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

        //Delete any attachments for this object
        await FileUtil.DeleteAttachmentsForObjectAsync(dbObject.AyaType, dbObject.Id, ct);

        // Nothing from this delete is committed until every child and side record has been
        // handled; a false return before this point leaves nothing committed.
        await transaction.CommitAsync();

        // The notification uses the copy read before the delete, because the row no longer exists.
        await PMHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject, null);

        return true;
    }



}//eoc
