using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        //other lookups used during export
        List<NameIdItem> loanUnitRateEnumList;
        List<NameIdItem> taskCompletionTypeEnumList;


        //Contract in effect on the workorder if any, null if none
        internal Contract mContractInEffect;
        internal bool mFetchedContractAlready = false;
        internal QuoteStatus mCurrentQuoteStatus;

        private Util.VizCache vc = new Util.VizCache();
        private Util.ObjectCache oc = new Util.ObjectCache();

        #region Constructor
        internal QuoteBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles, UserType currentUserType)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Quote;
            CurrentUserType = currentUserType;
            //convenience sub-roles flattened
            UserIsTechRestricted = CurrentUserRoles.HasFlag(AuthorizationRoles.TechRestricted);
            // The subcontractor flags need both the ServiceContractor user type and the role, so a
            // role alone does not make a user a subcontractor.
            UserIsSubContractorFull = CurrentUserType == UserType.ServiceContractor && CurrentUserRoles.HasFlag(AuthorizationRoles.SubContractor);
            UserIsSubContractorRestricted = CurrentUserType == UserType.ServiceContractor && CurrentUserRoles.HasFlag(AuthorizationRoles.SubContractorRestricted);
            // Any one of the three restricted flags turns on item pruning in QuoteGetAsync.
            UserIsRestrictedType = UserIsTechRestricted || UserIsSubContractorFull || UserIsSubContractorRestricted;
            UserCanViewPartCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.InventoryRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.Inventory) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
            UserCanViewLaborOrTravelRateCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.Service) || CurrentUserRoles.HasFlag(AuthorizationRoles.ServiceRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
            UserCanViewLoanerCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.Service) || CurrentUserRoles.HasFlag(AuthorizationRoles.ServiceRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
        }

        internal static QuoteBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            // Without an HTTP context the biz runs as user 1 with the BizAdmin role, so no
            // restricted pruning or cost hiding applies.
            if (httpContext is not null)
                return new QuoteBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items), UserTypeFromContext.Type(httpContext.Items));

            else //CREATE BIZ In Internal Mode with full access
                return new QuoteBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin, UserType.NotService);
        }

        #endregion //constructor

        #region user type and role accessors
        internal UserType CurrentUserType { get; set; }

        //is user a restricted type 
        internal bool UserIsRestrictedType { get; set; }
        internal bool UserIsTechRestricted { get; set; }

        //this is a SC with user with SC full biz access
        internal bool UserIsSubContractorFull { get; set; }

        //this is a SC with SC restricted biz access
        internal bool UserIsSubContractorRestricted { get; set; }

        //user can see/edit part costs in workorder items
        internal bool UserCanViewPartCosts { get; set; }

        //user can see labor costs in workorders
        internal bool UserCanViewLaborOrTravelRateCosts { get; set; }

        //user can see loaner costs in workorders
        internal bool UserCanViewLoanerCosts { get; set; }
        #endregion //user type and role accessors

        #region QuoteExistsAsync
        internal async Task<bool> QuoteExistsAsync(long id)
        {
            return await ct.Quote.AnyAsync(z => z.Id == id);
        }
        #endregion //QuoteExistsAsync


        #region QuoteCreateAsync
        internal async Task<Quote> QuoteCreateAsync(Quote newObject, bool populateViz = true)
        {
            //TRANSACTION
            using var transaction = await ct.Database.BeginTransactionAsync();

            // Validation runs inside the transaction but before anything is added; on errors the
            // method returns null and the transaction is disposed without a commit.
            await QuoteValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            //FINALLY ADD FOR REAL!	
            await QuoteBizActionsAsync(AyaEvent.Created, newObject, null, null);

            //tag handling: normalize tags if any
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            //custom fields handling: compact if any
            newObject.CustomFields = Util.JsonUtil.CompactJson(newObject.CustomFields);

            // The quote must be saved first so it has a generated Id, since the event log, search
            // index and attachment copy all need it.
            await ct.Quote.AddAsync(newObject);
            await ct.SaveChangesAsync();

            //log event
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //search indexing
            await QuoteSearchIndexAsync(newObject, true);

            //tag handling: now that we have the workorderId, update tag index if there are tags
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags);

            //IF THERE ARE INITIAL WORKORDER ITEMS, LOG THEM AS CREATED TOO
            if (newObject.Items.Count > 0)
            {
                //fetch the current contract incase there are any workorder items which we need it for
                await GetCurrentContractFromContractIdAsync(newObject.ContractId);
                //Log item creation for any parts, loans, units etc that might be included with this in the creator
                foreach (var wi in newObject.Items)
                {
                    // The contract in effect is fetched before these calls so that item-level biz
                    // actions can use it. The second SaveChanges persists whatever these actions
                    // change.
                    foreach (var p in wi.Parts) { await PartBizActionsAsync(AyaEvent.Created, p, null); }
                    foreach (var l in wi.Loans) { await LoanBizActionsAsync(AyaEvent.Created, l, null); }
                }
                await ct.SaveChangesAsync();
            }
            // The commit comes only after the item actions have been saved, so a failure anywhere
            // before this point leaves no quote behind.
            await transaction.CommitAsync();

            if (populateViz)
            {
                //fill in any extra viz fields
                await QuotePopulateVizFields(newObject, true);
            }

            //if creation/copy of an existing instance then dupe any attachments to this instance
            //NOTE: this is done outside the transaction, result isn't critical enough to warrant being included perfection over partial job
            //also multiple streams might be used that would prevent writing ot the database this way in a transaction anyway
            if (newObject.GenCopyAttachmentsFrom != null && !newObject.GenCopyAttachmentsFrom.IsEmpty)
            {
                // Attachments are copied only after the commit and outside the transaction, so a
                // failed copy does not undo the already created quote.
                await AttachmentBiz.DuplicateAttachments(newObject.GenCopyAttachmentsFrom, new AyaTypeId(AyaType.Quote, newObject.Id), UserId, ct);
                //clear this value to not keep posting it back in the return headers!
                newObject.GenCopyAttachmentsFrom = null;
            }


            // The notification runs last, after the quote is committed and its viz fields are
            // filled in.
            await QuoteHandlePotentialNotificationEvent(AyaEvent.Created, newObject);
            return newObject;
        }
        #endregion //QuoteCreateAsync

        #region GetQuote

        //INTERNAL INSTANCE CALL with full includes
        private async Task<Quote> QuoteGetFullAsync(long id)
        {

            // The query is AsNoTracking, so the pruning done by callers only changes this
            // in-memory copy and is never saved back. AsSplitQuery loads each child collection in
            // its own query instead of one very wide join.
            var ret = await ct.Quote.AsNoTracking().AsSplitQuery()
            .Include(s => s.States.OrderBy(item => item.Id))
            .Include(w => w.Items.OrderBy(item => item.Sequence))
            .ThenInclude(wi => wi.Expenses.OrderBy(z => z.Id))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.Labors.OrderBy(l => l.ServiceStartDate))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.Loans.OrderBy(z => z.OutDate))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.Parts.OrderBy(z => z.Id))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.ScheduledUsers.OrderBy(z => z.StartDate))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.Tasks.OrderBy(t => t.Sequence))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.Travels.OrderBy(z => z.TravelStartDate))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.Units.OrderBy(z => z.Id))
            .Include(w => w.Items)
            .ThenInclude(wi => wi.OutsideServices.OrderBy(z => z.SentDate))

            .SingleOrDefaultAsync(z => z.Id == id);
            return ret;
        }



        //EXTERNAL INSTANCE CALL ... external callers should always supply these args on get`
        internal async Task<Quote> QuoteGetAsync(long id, bool populateDisplayFields, bool logTheGetEvent = true, bool populateForReporting = false)
        {
            var ret = await QuoteGetFullAsync(id);
            // A missing id yields null, so lock status, pruning, viz fields and the retrieved
            // event are all skipped and the caller receives null.
            if (ret != null)
            {
                //determine lock status for client
                var lockStatus = await GetCurrentQuoteStatusFromRelatedAsync(BizType, ret.Id);
                ret.IsLockedAtServer = lockStatus.Locked;

                //if user is restricted type then we need to possibly remove some detail from the records that are nested
                if (UserIsRestrictedType)
                {
                    // Items are gathered first and removed afterwards, because removing from Items
                    // while the foreach is still walking it would throw.
                    List<QuoteItem> removeIt = new List<QuoteItem>();
                    foreach (var item in ret.Items)
                    {
                        // A restricted user keeps an item only if they are one of its scheduled
                        // users; an item with no scheduled users is always removed for them.
                        bool keepIt = false;
                        foreach (var sched in item.ScheduledUsers)
                        {
                            if (sched.UserId == UserId)
                            {
                                keepIt = true;
                                break;
                            }
                        }
                        if (!keepIt)
                        {
                            removeIt.Add(item);
                        }
                    }
                    foreach (var item in removeIt)
                    {
                        // Removing even one item marks the returned quote as incomplete, so a
                        // client can tell it holds only part of the record and should not be
                        // treated as the whole quote.
                        ret.Items.Remove(item);
                        ret.IsCompleteRecord = false;
                    }
                    //now heavy handed scan and prune any nested items
                    foreach (var item in ret.Items)
                    {

                        // This pass runs only over the items that survived the filter above, so
                        // each kept item is pruned to the user's own schedule, labor and travel
                        // lines.
                        item.ScheduledUsers.RemoveAll((x => x.UserId != UserId));
                        //tasks not restricted and open to all
                        item.Labors.RemoveAll((x => x.UserId != UserId));
                        item.Travels.RemoveAll((x => x.UserId != UserId));
                        // These checks are independent rather than else-if, so a user holding more
                        // than one restricted flag gets every matching pruning applied.
                        if (UserIsTechRestricted)
                        {
                            item.Expenses.RemoveAll((x => x.UserId != UserId));
                        }
                        if (UserIsSubContractorFull)
                        {
                            // A full subcontractor loses every expense and outside service line on
                            // the kept items, not just the lines of other users.
                            item.Expenses.RemoveAll((x => true));
                            item.OutsideServices.RemoveAll((x => true));
                        }
                        if (UserIsSubContractorRestricted)
                        {
                            // A restricted subcontractor is pruned hardest: units, parts,
                            // expenses, loans and outside services are all cleared, leaving only
                            // their own schedule, labor and travel lines plus the tasks.
                            item.Units.RemoveAll((x => true));
                            item.Parts.RemoveAll((x => true));
                            item.Expenses.RemoveAll((x => true));
                            item.Loans.RemoveAll((x => true));
                            item.OutsideServices.RemoveAll((x => true));
                        }
                    }
                }


                if (populateDisplayFields)
                {
                    //fill in any extra viz fields
                    await QuotePopulateVizFields(ret, false, populateForReporting);
                }

                //log event
                if (logTheGetEvent && ret != null)
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            }

            return ret;
        }
        #endregion //GetQuote

        #region QuotePutAsync
        internal async Task<Quote> QuotePutAsync(Quote putObject)
        {
            //get the dbObject
            var dbObject = await ct.Quote.AsNoTracking().FirstOrDefaultAsync(z => z.Id == putObject.Id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //CONCURRENCY HANDLING
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            //tag handling: normalize tags if any now that we have a quoteId
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            //custom fields handling: compact if any
            putObject.CustomFields = Util.JsonUtil.CompactJson(putObject.CustomFields);


            await QuoteValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            await QuoteBizActionsAsync(AyaEvent.Modified, putObject, dbObject, null);

            long? originalContractId = null;
            // The contract is reloaded only when ContractId changes. Otherwise any contract
            // already cached in this instance stays in use.
            if (putObject.ContractId != dbObject.ContractId)
            {
                //we need to update the contract used
                originalContractId = putObject.ContractId;
                //fetch the newly set contract
                await GetCurrentContractFromContractIdAsync(originalContractId);
            }

            //now do the put
            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency exception at save time means either the row was deleted meanwhile
                // or another write changed it; the existence check tells which error to report.
                var exists = await QuoteExistsAsync(putObject.Id);
                if (!exists)
                { AddError(ApiErrorCode.NOT_FOUND, "generalerror"); }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }

                return null;
            }

            //log event
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            //search indexing
            await QuoteSearchIndexAsync(putObject, false);

            //tag handling: process tags if diff between old and new
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            //obtain any viz fields required
            await QuotePopulateVizFields(putObject, true);

            await QuoteHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }
        #endregion //QuotePutAsync
    }
}
