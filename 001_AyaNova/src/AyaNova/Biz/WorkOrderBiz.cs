using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

// - The UserIsRestricted bool is true for 'TechRestricted' or 'SubContractorFull' or 'SubContractorRestricted' user roles
// - If user is restricted then
// --The work order can only be viewed if the user is a Scheduled User in one of the work order items
// --After selecting a record, the record is checked
//	 -Items to remove that the user is not assigned to be a scheduled user in (not visible at all)
//   -Then each item is stripped of those records they are not allowed to view
namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        VizCache vc = new VizCache();
        ObjectCache oc = new ObjectCache();
        internal WorkOrderBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles, UserType currentUserType)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.WorkOrder;

            CurrentUserType = currentUserType;

            UserHasInventoryFullRole = CurrentUserRoles.HasFlag(AuthorizationRoles.Inventory);
            UserIsTechRestricted = CurrentUserRoles.HasFlag(AuthorizationRoles.TechRestricted);
            // The subcontractor flags need both the ServiceContractor user type and the role; the
            // role alone on another user type does not restrict.
            UserIsSubContractorFull = (CurrentUserType == UserType.ServiceContractor) && CurrentUserRoles.HasFlag(AuthorizationRoles.SubContractor);
            UserIsSubContractorRestricted = (CurrentUserType == UserType.ServiceContractor) && CurrentUserRoles.HasFlag(AuthorizationRoles.SubContractorRestricted);
            
            // This combined flag has the same meaning as the three-way check used in
            // WorkOrderGetAsync.
            UserIsRestrictedType = UserIsTechRestricted || UserIsSubContractorFull || UserIsSubContractorRestricted;

            // A cost flag is true if any one of the listed roles is present.
            UserCanViewPartCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.InventoryRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.Inventory) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
            UserCanViewLaborOrTravelRateCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.Service) || CurrentUserRoles.HasFlag(AuthorizationRoles.ServiceRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);
            UserCanViewLoanerCosts = CurrentUserRoles.HasFlag(AuthorizationRoles.Service) || CurrentUserRoles.HasFlag(AuthorizationRoles.ServiceRestricted) || CurrentUserRoles.HasFlag(AuthorizationRoles.BizAdmin) || CurrentUserRoles.HasFlag(AuthorizationRoles.Accounting);

        }

        //Biz factory
        internal static WorkOrderBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext? httpContext = null)
        {
            if (httpContext != null)
                return new WorkOrderBiz(ct, AyaNova.Api.ControllerHelpers.UserIdFromContext.Id(httpContext.Items), AyaNova.Api.ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items), AyaNova.Api.ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items), AyaNova.Api.ControllerHelpers.UserTypeFromContext.Type(httpContext.Items));

            // Without an HTTP context the object acts as user 1 with the BizAdmin role and the
            // Service type, so server-side callers get unrestricted rights.
            return new WorkOrderBiz(ct, 1, Util.ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin, UserType.Service);
        }


        internal UserType CurrentUserType { get; set; }//determines if restricted

        internal bool UserIsRestrictedType { get; set; }//determines if restricted
        internal bool UserIsTechRestricted { get; set; }//tech restricted determines view only of their work orders and completed status
        internal bool UserIsSubContractorFull { get; set; }//SubContractorFull determines if full rights to their work orders and full rights to view all records and edit incl statuses
        internal bool UserIsSubContractorRestricted { get; set; }//SubContractorRestricted determines view only of their work orders and completed status

        //Helpers for controller
        internal bool UserCanViewPartCosts { get; set; }
        internal bool UserCanViewLaborOrTravelRateCosts { get; set; }
        internal bool UserCanViewLoanerCosts { get; set; }
        //end of helpers
        internal bool UserHasInventoryFullRole { get; set; }

        //VALIDATE
        internal async Task<bool> WorkOrderExistsAsync(long id)
        {
            return await ct.WorkOrder.AnyAsync(z => z.Id == id);
        }


        internal async Task<AyaNova.Models.WorkOrder?> WorkOrderCreateAsync(AyaNova.Models.WorkOrder newObject, bool populateViz = true)
        {

            //TRANSACTION                                                                 
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                //INTERNAL VALIDATION
                await WorkOrderValidateAsync(newObject);
                if (HasErrors)
                {
                    // Returning inside the using block without a commit lets disposal roll the
                    // transaction back, so nothing from this call is kept.
                    return null;
                }

                //BUSINESS LOGIC
                await WorkOrderBizActionsAsync(AyaEvent.Created, newObject);

                //Tag normalize
                newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

                //Custom field normalize
                newObject.CustomFields = Util.JsonUtil.CompactJson(newObject.CustomFields);

                //WRITE NEW OBJECT
                await ct.AddAsync(newObject);
                //SAVE IT ALL AND RETURN
                await ct.SaveChangesAsync();

                //Log create event
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

                //do a basic index with what we have just to make it available immediately
                await WorkOrderSearchIndexAsync(newObject, true);

                //tags into repository
                await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags);


                //OK now that the work order is saved we can deal with the items that may have been passed in
                //which would then be author/admin created from data conversion or manual insert
                if (newObject.Items.Count > 0)
                {
                    // The contract is resolved only when items were passed in, and the response
                    // deadline overwrites any CompleteByDate sent by the client; a zero
                    // ResponseTime leaves it unchanged, while one of 4 hours gives now UTC plus 4
                    // hours.
                    await GetCurrentContractFromContractIdAsync(newObject.ContractId);
                    if (mContractInEffect != null)
                    {
                        if (mContractInEffect.ResponseTime != TimeSpan.Zero)
                            newObject.CompleteByDate = DateTime.UtcNow.Add(mContractInEffect.ResponseTime);

                    }

                    foreach (AyaNova.Models.WorkOrderItem wi in newObject.Items)
                    {

                        // Part and loan business actions run after the work order has been saved,
                        // so the parent Id already exists when the children are handled.
                        foreach (AyaNova.Models.WorkOrderItemPart wiPart in wi.Parts)
                        {
                            await PartBizActionsAsync(AyaEvent.Created, wiPart);
                        }
                        foreach (AyaNova.Models.WorkOrderItemLoan wiLoan in wi.Loans)
                        {
                            await LoanBizActionsAsync(AyaEvent.Created, wiLoan);
                        }
                    }//for each item


                    //Then save the changes
                    await ct.SaveChangesAsync();

                    if (Util.ServerGlobalBizSettings.Cache.UseInventory)
                    {
                        //DO PARTS STOCK AND SERIALS AND KIT ADJUSTMENTS FOR PARTS NOW THAT PARTS HAVE BEEN SAVED
                        foreach (AyaNova.Models.WorkOrderItem wi in newObject.Items)
                        {
                            foreach (AyaNova.Models.WorkOrderItemPart wiPart in wi.Parts)
                            {
                                // Stock, serial and kit adjustments share this transaction, so a
                                // failure on any part undoes the whole create, including the work
                                // order, its event log entry and its tags.
                                await PartInventoryAdjustmentAsync(AyaEvent.Created, wiPart, null, transaction);
                                if (HasErrors)
                                {
                                    // Rollback happens here because an error at this point comes
                                    // after earlier SaveChanges calls inside the open transaction.
                                    await transaction.RollbackAsync();
                                    return null;
                                }
                            }//foreach part
                        }//for each item
                    }//using inventory
                }//if has items

                // The commit comes before display fields, attachment copy and notification, so
                // those steps see a saved work order but run outside the transaction; a failure
                // there does not undo the create.
                await transaction.CommitAsync();

                //POPULATE DISPLAY FIELDS
                if (populateViz)
                {
                    await WorkOrderPopulateVizFields(newObject, true);
                }

                //OBJECT COPY
                if (!((newObject.GenCopyAttachmentsFrom == null) || (newObject.GenCopyAttachmentsFrom.IsEmpty)))
                {
                    await AttachmentBiz.DuplicateAttachments(newObject.GenCopyAttachmentsFrom, new AyaTypeId(AyaType.WorkOrder, newObject.Id), UserId, ct);
                    // The source is cleared after copying so the returned object does not carry
                    // the copy request back to the client.
                    newObject.GenCopyAttachmentsFrom = null;
                }
                //NOTIFICATION
                await WorkOrderHandlePotentialNotificationEvent(AyaEvent.Created, newObject, null);
                return newObject;
            }//using
        }//eofunc

        ///get the full record ready to be returned to client
        ///uses split query
        ///https://docs.microsoft.com/en-us/ef/core/querying/single-split-queries
        ///https://docs.microsoft.com/en-us/ef/core/querying/
        private async Task<WorkOrder?> WorkOrderGetFullAsync(long id)
        {
            // Split query loads each child collection in its own round trip rather than one wide
            // join; the per-collection OrderBy fixes the order the client sees, for example items
            // by Sequence and labor by ServiceStartDate.
            var ret = await ct.WorkOrder.AsNoTracking()
                .AsSplitQuery()
                .Include(s => s.States.OrderBy(item => item.Id))
                .Include(w => w.Items.OrderBy(item => item.Sequence)).ThenInclude(wi => wi.Expenses.OrderBy(z => z.Id))
                .Include(z => z.Items).ThenInclude(wi => wi.Labors.OrderBy(z => z.ServiceStartDate))
                .Include(z => z.Items).ThenInclude(wi => wi.Loans.OrderBy(z => z.OutDate))
                .Include(z => z.Items).ThenInclude(wi => wi.Parts.OrderBy(z => z.Id))
                .Include(z => z.Items).ThenInclude(wi => wi.PartRequests.OrderBy(z => z.RequestDate))
                .Include(z => z.Items).ThenInclude(wi => wi.ScheduledUsers.OrderBy(z => z.StartDate))
                .Include(z => z.Items).ThenInclude(wi => wi.Tasks.OrderBy(t => t.Sequence))
                .Include(z => z.Items).ThenInclude(wi => wi.Travels.OrderBy(z => z.TravelStartDate))
                .Include(z => z.Items).ThenInclude(wi => wi.Units.OrderBy(z => z.Id))
                .Include(z => z.Items).ThenInclude(wi => wi.OutsideServices.OrderBy(z => z.SentDate))
                .Where(z => z.Id == id)
                .SingleOrDefaultAsync(); //SPLIT QUERY

            return ret;
        }



        //GET
        internal async Task<AyaNova.Models.WorkOrder?> WorkOrderGetAsync(long id, bool populateDisplayFields, bool logTheGetEvent = true, bool populateForReporting = false)
        {
            var ret = await WorkOrderGetFullAsync(id);

            if (ret != null)
            {
                //special interception for restricted type users, if so then just return the record but with these contents
                //  -Disable visibility of inappropriate data
                var woStatus = await GetCurrentWorkOrderStatusFromRelatedAsync(BizType, ret.Id);
                // The lock flag is set before screening and display population so every caller,
                // restricted or not, gets the status lock.
                ret.IsLockedAtServer = woStatus.Locked;
                // Restricted types see only the items they are scheduled on, then lose child rows
                // by role; an item with no scheduled users is always removed for them, because it
                // can never match.
                if (UserIsTechRestricted || UserIsSubContractorFull || UserIsSubContractorRestricted)
                {
                    //SCREEN FOR APPROPRIATE USER VIEW
                    //Remove items where the user is not in the scheduled users for the item
                    List<WorkOrderItem> itemsToRemove = new List<WorkOrderItem>();
                    foreach (var woi in ret.Items)
                    {
                        bool match = false;
                        foreach (var s in woi.ScheduledUsers)
                        {
                            if (s.UserId == UserId)
                            {
                                match = true;
                                break;
                            }
                        }
                        if (!match)
                            itemsToRemove.Add(woi);
                    }
                    //Remove items where the user is not scheduled in
                    foreach (var x in itemsToRemove)
                    {
                        ret.Items.Remove(x);
                        // Any removal marks the record incomplete, so callers can tell the item
                        // list is partial; it stays true when nothing was removed.
                        ret.IsCompleteRecord = false;
                    }

                    //Then remove sceduled users that are not the current user from the items and child elements those don't apply to
                    foreach (var woi in ret.Items)
                    {
                        // Only the current user's own scheduled-user, labor and travel rows stay
                        // on each item, so a restricted user never sees other people's time or
                        // their assignments.
                        woi.ScheduledUsers.RemoveAll(x => x.UserId != UserId);
                        woi.Labors.RemoveAll(x => x.UserId != UserId);
                        woi.Travels.RemoveAll(x => x.UserId != UserId);
                        if (UserIsTechRestricted)
                        {
                            // TechRestricted keeps only its own expenses, unlike the subcontractor
                            // roles, which lose all of them.
                            woi.Expenses.RemoveAll(x => x.UserId != UserId);
                        }
                        if (UserIsSubContractorFull)
                        {
                            // SubContractorFull drops all expenses and outside services, but keeps
                            // parts, units, loans and part requests.
                            woi.Expenses.RemoveAll(x => true);
                            woi.OutsideServices.RemoveAll(x => true);
                        }
                        // SubContractorRestricted loses every cost-bearing and inventory child
                        // collection; only tasks, scheduled users, labor and travel remain, the
                        // last three already limited to this user.
                        if (UserIsSubContractorRestricted)
                        {
                            woi.Units.RemoveAll(x => true);
                            woi.Parts.RemoveAll(x => true);
                            woi.PartRequests.RemoveAll(x => true);
                            woi.Expenses.RemoveAll(x => true);
                            woi.Loans.RemoveAll(x => true);
                            woi.OutsideServices.RemoveAll(x => true);
                        }
                    }//foreach
                }//if tech restricted

                //POPULATE DISPLAY FIELDS
                if (populateDisplayFields)
                    await WorkOrderPopulateVizFields(ret, false, populateForReporting);

                //Log event
                if (logTheGetEvent && ret != null)
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            }//if not null

            return ret;
        }//eofunc

        private List<AyaNova.Models.NameIdItem> loanUnitRateEnumList;
        private List<AyaNova.Models.NameIdItem> taskCompletionTypeEnumList;

        //Contract in effect is stored here as it is used in many places
        //and would generate a read from the database each call
        internal AyaNova.Models.Contract? mContractInEffect = null;
        /// <summary>
        /// This keeps a contract lookup from being repeated within one instance, because each biz
        /// object is built for one request.
        /// </summary>
        internal bool mFetchedContractAlready = false;

        internal AyaNova.Models.WorkOrderStatus mCurrentWorkOrderStatus;
    }//eoc 
}//eons
