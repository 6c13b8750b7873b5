using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore.Storage;
using EnumsNET;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using AyaNova.Util;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.Controllers;

using AyaNova.Api.ControllerHelpers;
using System.Linq.Expressions;


namespace AyaNova.Biz
{
    internal class UserBiz : BizObject, IJobObject,
    ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {

        VizCache vc = new VizCache();
        private List<NameIdItem> UserTypesEnumList;

        ///////////////////////////////////
        //
        // new up from inside BizObject factory ONLY
        internal UserBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles userRoles)
        {
            ct = dbcontext;
            //IMPORTANT!
            //Store these things for use in instance 
            //calls to this Biz object from the controller
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = userRoles;
            BizType = AyaType.User;
        }
        ///////////////////////////////////////////////////////////////////////


        //Used by license processor, accesses ct so has to be inside here, notice no auth
        internal static async Task<long> ActiveInternalUserCountAsync()
        {
            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                // Id 1 (the superuser) is never counted against the internal user seat limit,
                // whatever its type.
                return await ct.User.AsNoTracking().Where(z => z.Id != 1 && z.Active == true && z.UserType != UserType.Customer && z.UserType != UserType.HeadOffice).LongCountAsync();
            }
        }

        //Used by license processor, accesses ct so has to be inside here, notice no auth
        internal static async Task<long> ActiveCustomerContactUserCountAsync()
        {
            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                // Contacts count only if they may log in; a contact with AllowLogin off uses no
                // customer seat.
                return await ct.User.AsNoTracking().Where(z => z.AllowLogin == true && z.Active == true && (z.UserType == UserType.Customer || z.UserType == UserType.HeadOffice)).LongCountAsync();
            }
        }

        //Used by login attempt, accesses ct so has to be inside here, notice no auth
        internal static async Task<bool> UserIsActive(long userId)
        {
            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                // FirstAsync throws if the user id does not exist, so the caller must pass an
                // existing id.
                return await ct.User.AsNoTracking().Where(z => z.Id == userId).Select(z => z.Active).FirstAsync();
            }
        }

        // DEACTIVATES users if there are more active ones than the license
        internal static async Task DeActivateExcessiveInternallUsers(long KeepThisManyActiveInternalUsers, Microsoft.Extensions.Logging.ILogger _log)
        {
            // Only internal staff count: the superuser (id 1) and Customer and HeadOffice contacts
            // are left out, matching ActiveInternalUserCountAsync.
            long CurrentActiveInternalUsers = await ActiveInternalUserCountAsync();
            // For example, 12 active with 10 licensed gives 2 to deactivate. Zero or a negative
            // result means the license already fits, so nothing changes.
            int CountOfUsersToSetInactive = (int)(CurrentActiveInternalUsers - KeepThisManyActiveInternalUsers);
            if (CountOfUsersToSetInactive < 1) return;

            await NotifyEventHelper.AddOpsProblemEvent($"New license is a downgrade with fewer Users - deactivating {CountOfUsersToSetInactive} least recently logged in Users automatically so the license can be installed", null);

            using (AyContext ct = ServiceProviderProvider.DBContext)
            {
                /////////////////////////////////////
                //Set by order of lastLogin       
                List<User> InsideUserCanLoginByLastLoginList = await ct.User.Where(z => z.Id != 1 && z.Active == true && z.UserType != UserType.Customer && z.UserType != UserType.HeadOffice).OrderBy(z => z.LastLogin).ToListAsync();
                //first use up the null ones meaning they are new and haven't ever logged in yet so no last login
                foreach (User u in InsideUserCanLoginByLastLoginList)
                {
                    if (CountOfUsersToSetInactive > 0)
                    {
                        if (!u.LastLogin.HasValue)
                        {
                            u.Active = false;
                            CountOfUsersToSetInactive--;
                            await NotifyEventHelper.AddOpsProblemEvent($"User {u.Name} deactivated", null);
                        }
                    }
                }
                //and then work as many as it takes to satisfy the number of users you need to deactivate
                        foreach (User u in InsideUserCanLoginByLastLoginList)
                        {
                            if (CountOfUsersToSetInactive > 0)
                            {
                                if (u.LastLogin.HasValue)
                                {
                                    u.Active = false;
                                    CountOfUsersToSetInactive--;
                        await NotifyEventHelper.AddOpsProblemEvent($"User {u.Name} deactivated", null);
                    }
                            }
                        }
                //This is purposefully not authorized on a user level, server use only
                await ct.SaveChangesAsync();
            }
        }


        //////////////////
        //  RESET SUPERUSER PASSWORD
        //
        //This is used in extreme cases when superuser password loss or the ability to login is lost
        //it's an inside server setting so can't be run remotely, only from within the server
        internal static void ResetSuperUserPassword()
        {

            // Runs without auth and assumes a user with id 1 exists; the superuser keeps its
            // existing salt, and only the hash is replaced.
            using (AyContext c = ServiceProviderProvider.DBContext)
            {
                var dbSuper = c.User.FirstOrDefault(z => z.Id == 1);
                dbSuper.Password = Hasher.hash(dbSuper.Salt, ServerBootConfig.AYANOVA_SET_SUPERUSER_PW);
                c.SaveChanges();
                //Log it as ops issue
                NotifyEventHelper.AddOpsProblemEvent("AYANOVA_SET_SUPERUSER_PW setting was used at most recent server boot to reset SuperUser account password", null).Wait();
            }
        }




        //Calculate effective rights for a customer contact for this user
        private class ContactUserInfo
        {
            public UserType UserType { get; set; }
            public long? HeadOfficeId { get; set; }
            public List<string> Tags { get; set; }
            public long? CustomerId { get; set; }
        }
        /// <summary>
        /// Works out portal rights for a Customer or HeadOffice contact from the global customer
        /// settings. Each right is granted only if its global switch is on and either its tag list
        /// is empty or it shares at least one tag with the contact's tag set. Throws if the user is
        /// not a contact type.
        /// </summary>
        internal static async Task<CustomerRightsRecord> CustomerUserEffectiveRightsAsync(long userId, List<string> thisWorkOrderTags = null)
        {
            using (AyContext ct = ServiceProviderProvider.DBContext)
            {

                // FirstAsync throws when no user has this id, so callers must pass an existing
                // user.
                ContactUserInfo UserInfo = await ct.User
                .AsNoTracking()
                .Where(x => x.Id == userId)
                .Select(x => new ContactUserInfo
            {
                    UserType = x.UserType,
                    HeadOfficeId = x.HeadOfficeId,
                    CustomerId = x.CustomerId,
                    Tags = x.Tags
                }).FirstAsync();

                //verify the user type is indeed CUSTOMER or else you might enable customer rights for someone logged into AyaNova who shouldn't be a customer!
                //i.e. the UserType is checked on login and this will throw if customer rights are attempted to be queried for another type user
                //this is a logic error (dev error) and shouldn't ever happen if properly called, but this is in place to catch any such future errors
                if (UserInfo.UserType != UserType.Customer && UserInfo.UserType != UserType.HeadOffice) throw new NotSupportedException($"UserBiz::CustomerUserEffectiveRights - Requested for non Customer type user with ID {userId} who is UserType: {UserInfo.UserType}");


                //union of tags for this user's customer (if applicable) and user contact
                List<string> contactCustomerHOTagsCombined = new List<string>();

                // Three tag sets are built because different rights match against different
                // sources. The first holds contact plus customer plus head office tags and drives
                // the plain rights. The second holds customer plus work order tags and picks the
                // report. The third holds contact plus customer plus work order tags and drives
                // the per-work-order wiki and attachment flags.
                List<string> contactCustomerHOTagsCombinedWithWOTags = new List<string>();

                // The head office tags never go into this set or the one above, so they can't
                // select a report or unlock wiki or attachments for one work order.
                List<string> contactCustomerHOTagsCombinedWithWOTagsCombinedWithCustomerMatchingTags = new List<string>();
                
                // Tags must not be null here, or AddRange throws.
                contactCustomerHOTagsCombined.AddRange(UserInfo.Tags);
                contactCustomerHOTagsCombinedWithWOTagsCombinedWithCustomerMatchingTags.AddRange(UserInfo.Tags);
                // This stays false when the contact has neither a customer nor a head office link,
                // so the record reports an inactive customer.
                bool customerActive = false;
                //if contact is always security customer
                if (UserInfo.CustomerId != null && UserInfo.CustomerId != 0)
                {
                    var CustomerInfo = await ct.Customer
                    .AsNoTracking()
                    .Where(x => x.Id == UserInfo.CustomerId)
                    .Select(x => new
                    {
                        HeadOfficeId = x.HeadOfficeId,
                        Tags = x.Tags,
                        Active = x.Active
                    }).FirstAsync();


                    contactCustomerHOTagsCombined.AddRange(CustomerInfo.Tags);
                    contactCustomerHOTagsCombinedWithWOTags.AddRange(CustomerInfo.Tags);
                    contactCustomerHOTagsCombinedWithWOTagsCombinedWithCustomerMatchingTags.AddRange(CustomerInfo.Tags);
                    customerActive = CustomerInfo.Active;
                    // A customer contact also inherits its customer's head office tags for the
                    // plain rights. The active flag still comes from the customer, not the head
                    // office.
                    if (CustomerInfo.HeadOfficeId != null && CustomerInfo.HeadOfficeId != 0)
                    {
                        List<string> HOTags = await ct.HeadOffice
                       .AsNoTracking()
                       .Where(x => x.Id == CustomerInfo.HeadOfficeId).Select(x => x.Tags).FirstAsync();
                        contactCustomerHOTagsCombined.AddRange(HOTags);
                    }
                }
                else//else if HO user then if HO has tags honor them for security
                {
                    // This branch runs only when there is no customer link, so a head office
                    // contact takes its tags and active state straight from the head office.
                    if (UserInfo.HeadOfficeId != null && UserInfo.HeadOfficeId != 0)
                    {
                        var HOInfo = await ct.HeadOffice
                        .AsNoTracking()
                        .Where(x => x.Id == UserInfo.HeadOfficeId).Select(x => new { x.Tags, x.Active }).FirstAsync();

                        contactCustomerHOTagsCombined.AddRange(HOInfo.Tags);
                        customerActive = HOInfo.Active;
                    }
                }



                long WorkOrderId = 0;
                // For a Customer contact this holds the customer id and for a HeadOffice contact
                // the head office id. It stays 0 if neither is set.
                if (UserInfo.UserType == UserType.Customer && UserInfo.CustomerId != null)
                {
                    WorkOrderId = UserInfo.CustomerId.GetValueOrDefault();
                }
                if (UserInfo.UserType == UserType.HeadOffice && UserInfo.HeadOfficeId != null)
                {
                    WorkOrderId = UserInfo.HeadOfficeId.GetValueOrDefault();
                }
                bool CustomerAllowViewWO_Allowed = CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowViewWO, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowViewWOInTags);
                long? CustomerDefaultWorkOrderReportId = null;
                bool CustomerAllowWOWiki_Allowed = false;
                bool CustomerAllowWOAttachments_Allowed = false;
                // The report choice and the per-work-order wiki and attachment flags are worked
                // out only when the contact may view work orders at all; otherwise they stay null
                // and false.
                if (CustomerAllowViewWO_Allowed)
                {
                    //Report location logic
                    CustomerDefaultWorkOrderReportId = ServerGlobalBizSettings.Cache.CustomerDefaultWorkOrderReportId;
                    // Work order tags count only when the caller passes them, so with no work
                    // order the report is picked by customer tags alone.
                    if (thisWorkOrderTags != null)
                            if (thisWorkOrderTags.Count > 0)
                    {
                        contactCustomerHOTagsCombinedWithWOTags.AddRange(thisWorkOrderTags);
                        contactCustomerHOTagsCombinedWithWOTagsCombinedWithCustomerMatchingTags.AddRange(thisWorkOrderTags);
                    }

                    // work orders with matching Customer TAG
                    if (ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport5Id != null&&ServerGlobalBizSettings.Cache.CustomerWorkOrderReport5Tags.Count>0)
                    if (ServerGlobalBizSettings.Cache.CustomerWorkOrderReport5Tags.Intersect(contactCustomerHOTagsCombinedWithWOTags).Any())
                        CustomerDefaultWorkOrderReportId = ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport5Id;

                    // work orders with matching Customer TAG
                    if (ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport4Id != null&&ServerGlobalBizSettings.Cache.CustomerWorkOrderReport4Tags.Count>0)
                    if (ServerGlobalBizSettings.Cache.CustomerWorkOrderReport4Tags.Intersect(contactCustomerHOTagsCombinedWithWOTags).Any())
                        CustomerDefaultWorkOrderReportId = ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport4Id;

                    // work orders with matching Customer TAG
                    if (ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport3Id != null&&ServerGlobalBizSettings.Cache.CustomerWorkOrderReport3Tags.Count>0)
                    if (ServerGlobalBizSettings.Cache.CustomerWorkOrderReport3Tags.Intersect(contactCustomerHOTagsCombinedWithWOTags).Any())
                        CustomerDefaultWorkOrderReportId = ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport3Id;

                    // work orders with matching Customer TAG
                    if (ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport2Id != null&&ServerGlobalBizSettings.Cache.CustomerWorkOrderReport2Tags.Count>0)
                    if (ServerGlobalBizSettings.Cache.CustomerWorkOrderReport2Tags.Intersect(contactCustomerHOTagsCombinedWithWOTags).Any())
                        CustomerDefaultWorkOrderReportId = ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport2Id;

                    // work orders with matching Customer TAG
                    if (ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport1Id != null&&ServerGlobalBizSettings.Cache.CustomerWorkOrderReport1Tags.Count>0)
                    if (ServerGlobalBizSettings.Cache.CustomerWorkOrderReport1Tags.Intersect(contactCustomerHOTagsCombinedWithWOTags).Any())
                        CustomerDefaultWorkOrderReportId = ServerGlobalBizSettings.Cache.CustomerTagWorkOrderReport1Id;


                        // Here an empty tag list means open access when the global switch is on,
                        // the same as in CustomerUserEffectiveRightsAllowed, but matching is
                        // against the work order tag set.
                        if (ServerGlobalBizSettings.Cache.CustomerAllowWOWiki)
                    {
                        CustomerAllowWOWiki_Allowed = true;
                        if (ServerGlobalBizSettings.Cache.CustomerAllowWOWikiInTags.Count > 0)
                            CustomerAllowWOWiki_Allowed = ServerGlobalBizSettings.Cache.CustomerAllowWOWikiInTags.Intersect(contactCustomerHOTagsCombinedWithWOTagsCombinedWithCustomerMatchingTags).Any();
                    }
                    if (ServerGlobalBizSettings.Cache.CustomerAllowWOAttachments)
                    {
                        CustomerAllowWOAttachments_Allowed = true;
                        if (ServerGlobalBizSettings.Cache.CustomerAllowWOAttachmentsInTags.Count > 0)
                            CustomerAllowWOAttachments_Allowed = ServerGlobalBizSettings.Cache.CustomerAllowWOAttachmentsInTags.Intersect(contactCustomerHOTagsCombinedWithWOTagsCombinedWithCustomerMatchingTags).Any();
                    }
                }
                // The argument order must match the CustomerRightsRecord constructor. The wiki and
                // attachment rights go in twice: once as general rights from the contact, customer
                // and head office tags, and again at the end as the per-work-order result.
                var result = new CustomerRightsRecord
                (
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowCSR, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowCSRInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowCreateUnit, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowCreateUnitInTags),
                    CustomerAllowViewWO_Allowed,
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowWOWiki, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowWOWikiInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowWOAttachments, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowWOAttachmentsInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowUserSettings, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowUserSettingsInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowNotifyServiceImminent, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowNotifyServiceImminentInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowNotifyCSRAccepted, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowNotifyCSRAcceptedInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowNotifyCSRRejected, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowNotifyCSRRejectedInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowNotifyWOCreated, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowNotifyWOCreatedInTags),
                    CustomerUserEffectiveRightsAllowed(ServerGlobalBizSettings.Cache.CustomerAllowNotifyWOCompleted, contactCustomerHOTagsCombined, ServerGlobalBizSettings.Cache.CustomerAllowNotifyWOCompletedInTags),
                    WorkOrderId,
                    customerActive,
                    CustomerDefaultWorkOrderReportId,
                    CustomerAllowWOWiki_Allowed,
                    CustomerAllowWOAttachments_Allowed

                );
                return result;
            }
        }



        /// <summary>
        /// Rule order matters. First the global switch is off → false. Then an empty tag list →
        /// true, open to every contact. Then a contact with no tags → false. Otherwise the answer
        /// is true only if at least one tag is shared. For example, settings tags [gold] with
        /// contact tags [silver, gold] → true.
        /// </summary>
        static bool CustomerUserEffectiveRightsAllowed(bool globalSettingsAllows, List<string> contactCustomerHOTagsCombined, List<string> inTags)
        {

            if (!globalSettingsAllows) return false;

            //if the security tags list is empty the access is open (not restricted, that's what tags are for)
            if (inTags.Count == 0) return true;

            //if user has no tags- no access since there is a tag list to match
            if (contactCustomerHOTagsCombined.Count == 0) return false;

            //if there are ANY tags that match here, then the user is allowed
            if (contactCustomerHOTagsCombined.Intersect(inTags).Any()) return true;

            //no match no permissions
            return false;
        }

        /// <summary>
        /// With no HttpContext the biz runs as user 1 with BizAdmin roles and the default
        /// translation. Only server-internal callers should omit it.
        /// </summary>
        internal static UserBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            //Internal server calls have no HttpContext so they run as the superuser
            if (httpContext == null)
                return new UserBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);

            //Pull user id from request state
            var UserId = UserIdFromContext.Id(httpContext.Items);

            return new UserBiz(ct, UserId, UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
        }




        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.User.AnyAsync(z => z.Id == id);
        }



        //CREATE
        internal async Task<dtUser> CreateAsync(User newObject)
        {
            //AUTH
            if (!newObject.IsOutsideCustomerContactTypeUser)
            {
                //If it's a normal user must have user create rights
                if (!Authorized.HasCreateRole(CurrentUserRoles, AyaType.User))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return null;
                }
            }
            else
            {
                //if it's an outside customer contact user type must have customer create rights
                if (!Authorized.HasCreateRole(CurrentUserRoles, AyaType.Customer))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return null;
                }
            }
            //init random password if none given
            if (string.IsNullOrWhiteSpace(newObject.Password)) { newObject.Password = Hasher.GenerateSalt(); }
            if (string.IsNullOrWhiteSpace(newObject.Login)) { newObject.Login = Hasher.GenerateSalt(); }

            //Generate salt and hash for password and replace plaintext version
            newObject.Salt = Hasher.GenerateSalt();
            newObject.Password = Hasher.hash(newObject.Salt, newObject.Password);


            //Normalize tag input
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            //COMPACT JSON of custom fields
            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            //Recall new tech has no active object
            if (newObject.UserOptions == null)
            {
                newObject.UserOptions = new UserOptions();
                newObject.UserOptions.TranslationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
            }

            //VALIDATE
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            //SAVE TO DB
            //No attachments yet
            await ct.User.AddAsync(newObject);
            // The save must happen first so newObject.Id is assigned before the event log, search
            // index and notifications use it.
            await ct.SaveChangesAsync();

            //EVENT LOG - LogProcessor will determine if this event and operation should be logged
            //this is now db op since EventLog can get pretty busy
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //SEARCH INDEX
            await SearchIndexAsync(newObject, true);

            //TAGS - list for tag repository
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            //return the notated object with any child objects and extra stuff attached
            dtUser ret = new dtUser();
            // The returned dtUser is a copy, so edits to it don't touch the tracked entity.
            Util.CopyObject.Copy(newObject, ret);
            return ret;

        }//eom






        //INSTANCE GET DTREQ
        //
        internal async Task<dtUser> GetForPublicAsync(long Id, bool logTheGetEvent = true)
        {
            //Pull full object for internal use
            var dbFullUser = await ct.User.AsNoTracking().SingleOrDefaultAsync(z => z.Id == Id);
            if (dbFullUser != null)
            {
                //EVENT LOG - LogProcessor should determine if this event and operation should be logged
                //*NOTE - there are places where you might not want to record this get so have a parameter to control it
                if (logTheGetEvent)
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, Id, BizType, AyaEvent.Retrieved), ct);

                dtUser ret = new dtUser();
                Util.CopyObject.Copy(dbFullUser, ret);
                return ret;
            }
            else
                return null;
        }

        //GET FULL for internal use
        //
        internal async Task<User> GetAsync(long Id, bool logTheGetEvent = true)
        {
            var dbObject = await ct.User.AsNoTracking().SingleOrDefaultAsync(z => z.Id == Id);
            if (dbObject != null)
            {
                //EVENT LOG - LogProcessor should determine if this event and operation should be logged
                //*NOTE - there are places where you might not want to record this get so have a parameter to control it
                if (logTheGetEvent)
                    await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, Id, BizType, AyaEvent.Retrieved), ct);

                return dbObject;
            }
            else
                return null;
        }


        //UPDATE
        //
        internal async Task<User> PutAsync(User putObject)
        {
            // The current row is read untracked so ct.Replace below can attach putObject in its
            // place.
            User dbObject = await GetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //AUTH: outside contacts need customer modify rights, regular users need user modify rights
            if ((dbObject.IsOutsideCustomerContactTypeUser && !Authorized.HasModifyRole(CurrentUserRoles, AyaType.Customer))
                || (!dbObject.IsOutsideCustomerContactTypeUser && !Authorized.HasModifyRole(CurrentUserRoles, AyaType.User)))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return null;
            }

            //Normalize tag input
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            //COMPACT JSON of custom fields
            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            //keep the values that are never set by the client
            putObject.Salt = dbObject.Salt;
            putObject.CurrentAuthToken = dbObject.CurrentAuthToken;
            putObject.DlKey = dbObject.DlKey;
            putObject.DlKeyExpire = dbObject.DlKeyExpire;
            putObject.PasswordResetCode = dbObject.PasswordResetCode;
            putObject.PasswordResetCodeExpire = dbObject.PasswordResetCodeExpire;

            //new password given means hash it, otherwise keep the old one
            if (!string.IsNullOrWhiteSpace(putObject.Password) && putObject.Password != dbObject.Password)
                putObject.Password = Hasher.hash(putObject.Salt, putObject.Password);
            else
                putObject.Password = dbObject.Password;

            // A blank login keeps the stored one, so clients may leave it out.
            if (string.IsNullOrWhiteSpace(putObject.Login))
                putObject.Login = dbObject.Login;

            //going inactive invalidates the current login token
            if (!putObject.Active && dbObject.Active)
                putObject.CurrentAuthToken = Hasher.GenerateSalt();

            //VALIDATE
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            // The concurrency check above compares values already read. A write racing in between
            // surfaces here as DbUpdateConcurrencyException and is reported as not found or a
            // conflict, depending on whether the row still exists.
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            //SEARCH INDEX
            await SearchIndexAsync(putObject, false);

            //TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            // The old row is passed along so role changes can prune notify subscriptions.
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            return putObject;
        }//eom


        //CHANGE PASSWORD
        //
        internal async Task<bool> ChangePasswordAsync(long userId, string newPassword)
        {
            // No auth or null check is done here, so the caller must have checked both; a missing
            // id throws on the next line. Any pending reset code is cleared so it can't be used
            // again after the change.
            var dbObject = await ct.User.FirstOrDefaultAsync(z => z.Id == userId);
            dbObject.Password = Hasher.hash(dbObject.Salt, newPassword);
            dbObject.PasswordResetCode = null;
            dbObject.PasswordResetCodeExpire = null;
            await ct.SaveChangesAsync();

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            return true;
        }


        //SEND PASSWORD RESET CODE
        //
        internal async Task<uint> SendPasswordResetCode(long userId)
        {
            var dbObject = await ct.User.Include(o => o.UserOptions).FirstOrDefaultAsync(z => z.Id == userId);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return 0;
            }

            //AUTH: outside contacts need customer modify rights, regular users need user modify rights
            if ((dbObject.IsOutsideCustomerContactTypeUser && !Authorized.HasModifyRole(CurrentUserRoles, AyaType.Customer))
                || (!dbObject.IsOutsideCustomerContactTypeUser && !Authorized.HasModifyRole(CurrentUserRoles, AyaType.User)))
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED);
                return 0;
            }

            // This needs UserOptions to be loaded, which the Include above does; without an e-mail
            // address the code is not made.
            if (string.IsNullOrWhiteSpace(dbObject.UserOptions.EmailAddress))
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "EmailAddress");
                return 0;
            }

            // The server URL is checked before the reset code is saved, so a missing setting never
            // leaves a live code that no e-mail points to.
            string ServerUrl = ServerGlobalOpsSettingsCache.Notify.AyaNovaServerURL;
            if (string.IsNullOrWhiteSpace(ServerUrl))
            {
                await NotifyEventHelper.AddOpsProblemEvent("User::SendPasswordResetCode - The OPS Notification setting is empty for AyaNova Server URL.  This prevents Notification system from linking events to openable objects.", null);
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "ServerUrl", "Error: no server url configured in notification settings.  Can't direct user to server for login.  Set server URL and try again.");
                return 0;
            }

            //set the reset code, good for 48 hours
            string ResetCode = Hasher.GetRandomAlphanumericString(32);
            dbObject.PasswordResetCode = ResetCode;
            dbObject.PasswordResetCodeExpire = DateTime.UtcNow.AddHours(48);
            await ct.SaveChangesAsync();

            // A trailing slash is trimmed so the link doesn't contain "//home-reset".
            ServerUrl = ServerUrl.Trim().TrimEnd('/');

            //build the message in the user's own language
            List<string> TranslationKeysToFetch = new List<string>();
            TranslationKeysToFetch.Add("PasswordResetMessageBody");
            TranslationKeysToFetch.Add("PasswordResetMessageTitle");
            // A translation id of 0 falls back to the server default.
            long EffectiveTranslationId = dbObject.UserOptions.TranslationId;
            if (EffectiveTranslationId == 0)
                EffectiveTranslationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
            var LT = await TranslationBiz.GetSubsetStaticAsync(TranslationKeysToFetch, EffectiveTranslationId);
            string Subject = LT["PasswordResetMessageTitle"];
            string Body = LT["PasswordResetMessageBody"];
            // The login is URL-escaped because it goes into a query string and may contain
            // characters like & or spaces.
            string EncodedLogin = Uri.EscapeDataString(dbObject.Login);
            // The placeholders {user_name}, {action_link} and {registered_to} in the translated
            // body are filled in here; any other placeholder is left as it is.
            Body = Body.Replace("{user_name}", dbObject.Name).Replace("{action_link}", $"{ServerUrl}/home-reset?rc={ResetCode}&tr={EffectiveTranslationId}&lg={EncodedLogin}").Replace("{registered_to}", AyaNova.Core.License.ActiveKey.RegisteredTo);

            IMailer m = ServiceProviderProvider.Mailer;
            await m.SendEmailAsync(dbObject.UserOptions.EmailAddress, Subject, Body, ServerGlobalOpsSettingsCache.Notify, null, null, null);

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified, "SendPasswordResetCode"), ct);
            return dbObject.Concurrency;
        }




        private async Task SearchIndexAsync(User obj, bool isNew)
        {
            // The index uses the acting user's translation id.
            var SIDX = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);

            DigestSearchText(obj, SIDX);

            if (isNew)
            {
                await Search.ProcessNewObjectKeywordsAsync(SIDX);
            }
            else
            {
                await Search.ProcessUpdatedObjectKeywordsAsync(SIDX);
            }
        }

        //INSTANCE GET FOR REPORT OR EXPORT FROM JOB
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // GetAsync returns null for a missing id, and DigestSearchText then adds nothing, so
            // the summary is empty rather than an error.
            User o = await GetAsync(id, false);
            var SIDX = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(o, SIDX);
            return SIDX;
        }

        public void DigestSearchText(User obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
            {
                searchParams.AddText(obj.Notes);
                searchParams.AddText(obj.Name);
                searchParams.AddText(obj.Wiki);
                searchParams.AddText(obj.Tags);
                searchParams.AddText(obj.EmployeeNumber);
                //Custom fields
                searchParams.AddCustomFields(obj.CustomFields);
            }
        }


        //DELETE
        //
        internal async Task<bool> DeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // A transaction is opened only when the caller gave none. With a parent transaction
            // the commit is left to the caller.
            await using IDbContextTransaction transaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;

            //To delete we need the full object with tags, otherwise tags repository won't know it's being deleted
            var dbObject = await ct.User.SingleOrDefaultAsync(z => z.Id == id);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }
            if (dbObject.IsOutsideCustomerContactTypeUser)
            {
                //AUTH: If it's an outside user contact they must have customer delete rights
                if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.Customer))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return false;
                }
            }
            else
            {
                //AUTH: it's a regular user and they must have user delete rights
                if (!Authorized.HasDeleteRole(CurrentUserRoles, AyaType.User))
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED);
                    return false;
                }
            }
            //CHECK WHAT OBJECTS THIS DB OBJECT IS CURRENTLY IN USE BY
            await ValidateCanDelete(dbObject);


            //HANDLE BLOCKING ERRORS 
            if (HasErrors)
                return false;

            //DELETE SUB OBJECTS

            //OPTIONS
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from auseroptions where userid = {dbObject.Id}");

            //NOTIFY SUBSCRIPTION
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from anotifysubscription where userid = {dbObject.Id}");

            //SAVED FILTERS - only private ones (public stay in case user deleted by mistake)
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from adatalistsavedfilter where public = {false} and userid = {dbObject.Id}");

            //COLUMN VIEWS
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from adatalistcolumnview where userid = {dbObject.Id}");

            //DASHBOARD VIEWS
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from adashboardview where userid = {dbObject.Id}");



            //NOW DELETE THE OBJECT ITSELF
            ct.User.Remove(dbObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateException)
            {
                //This would mean there was a constraint that failed, which is likely because the validation above is lacking something somewhere
                var fkmessage = await Translate("ErrorDBForeignKeyViolation");
                AddError(ApiErrorCode.INVALID_OPERATION, "generalerror", fkmessage);
                return false;
            }

            //LOGEVENT AFTER DELETE in case event logging to database and so can capture name on delete: 
            await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);

            //SEARCH INDEX
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

            //TAGS
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

            //CLEAN ALL ATTACHMENTS FOR THIS OBJECT
            await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

            if (parentTransaction == null)
                await transaction.CommitAsync();

            // This runs after the commit, so notifications go out only for a delete that was
            // saved.
            await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;

        }//eom 



        ////////////////////////////////////////////////////////////////////
        //  VALIDATION
        //
        //ALWAYS CALL THIS BEFORE OPERATING ON any DB object to make sure it's valid
        private async Task ValidateAsync(User proposedObj, User currentObj)
        {
            //no validation while seeding
            if (ServerBootConfig.SEEDING) return;

            //Are we creating?  Current object not set implies this is a new object (create op)
            bool isNew = (currentObj == null);

            if (!isNew)
            {
                //If they are trying to change the outside contact vs internal user type
                // that has other authorization criteria that we check here for PUT (Create and delete handled elsewhere)
                if (currentObj.IsOutsideCustomerContactTypeUser != proposedObj.IsOutsideCustomerContactTypeUser)
                {
                    //If they're switching they must have modify rights of both User and Customer
                    if (!Authorized.HasModifyRole(CurrentUserRoles, AyaType.User) || !Authorized.HasModifyRole(CurrentUserRoles, AyaType.Customer))
                    {
                        AddError(ApiErrorCode.NOT_AUTHORIZED, "UserType");
                    }
                }
            }

            //If this is an active internal user (not a customer contact) then you need to verify counting them against the currently licensed 
            //number of users.  MUST verify for this user whether they WERE NOT active, and or they are NOT changing to outside contact type user
            if (!proposedObj.IsOutsideCustomerContactTypeUser && proposedObj.Active)
            {
                long CurrentActiveCount = await ActiveInternalUserCountAsync();
                long LicensedUserCount = AyaNova.Core.License.ActiveKey.ActiveInternalUsersCount;
                if (isNew)
                    await AddErrorIfAtLicenseLimitAnyBuildType(CurrentActiveCount, LicensedUserCount);
                else
                {
                    //Has user become AN "inside" USER again OR just gone  active so they count
                    if (currentObj.IsOutsideCustomerContactTypeUser || !currentObj.Active)
                        await AddErrorIfAtLicenseLimitAnyBuildType(CurrentActiveCount, LicensedUserCount);
                }
            }


            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

            // Login must be unique across all users; the Id check lets a user keep its own login
            // on update.
            if (await ct.User.AnyAsync(z => z.Login == proposedObj.Login && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Login");

            //Some properties can't be changed by the 1st user superuser
            if (!isNew && proposedObj.Id == 1)
            {
                if (proposedObj.Roles != currentObj.Roles)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "Roles");//Can't change Superuser role permission
                }
                if (proposedObj.Active != currentObj.Active)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "Active");//Can't change superuser active state
                }
                if (proposedObj.AllowLogin != currentObj.AllowLogin)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "AllowLogin");//Can't change superuser login ability
                }
                if (proposedObj.Name != currentObj.Name)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "Name");//Can't change name
                }
                if (proposedObj.UserType != currentObj.UserType)
                {
                    AddError(ApiErrorCode.NOT_AUTHORIZED, "UserType");//Can't change UserType
                }
            }


            //ENUM SANITY CHECK 
            if (!proposedObj.UserType.IsValid())
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UserType");


            //verify CUSTOMER id for customer type user
            if (proposedObj.UserType == UserType.Customer)
            {
                if (proposedObj.CustomerId == null || proposedObj.CustomerId == 0)
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, "CustomerId");
                else
                {
                    //Does lookup to referenced object exist
                    if (!await ct.Customer.AnyAsync(z => z.Id == proposedObj.CustomerId))
                        AddError(ApiErrorCode.NOT_FOUND, "CustomerId");
                }
            }


            //verify HEAD OFFICE id is set and exists for head office contact type user
            if (proposedObj.UserType == UserType.HeadOffice)
            {
                if (proposedObj.HeadOfficeId == null || proposedObj.HeadOfficeId == 0)
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, "HeadOfficeId");
                else
                {
                    //Does lookup to referenced object exist
                    if (!await ct.HeadOffice.AnyAsync(z => z.Id == proposedObj.HeadOfficeId))
                        AddError(ApiErrorCode.NOT_FOUND, "HeadOfficeId");
                }
            }

            //verify VENDOR id is set and exists for ServiceContractor contact type user
            if (proposedObj.UserType == UserType.ServiceContractor)
            {
                if (proposedObj.VendorId == null || proposedObj.VendorId == 0)
                    AddError(ApiErrorCode.VALIDATION_REQUIRED, "VendorId");
                else
                {
                    //Does lookup to referenced object exist
                    if (!await ct.Vendor.AnyAsync(z => z.Id == proposedObj.VendorId))
                        AddError(ApiErrorCode.NOT_FOUND, "VendorId");
                }
            }

            //ENUM SANITY CHECK
            if (!proposedObj.Roles.IsValid())
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Roles");


            /////////////////////////////////////////////////////////////////////
            // CUSTOM FIELD VALIDATION
            string formKey = AyaType.User.ToString();
            // Contacts use the "Contact" custom form and staff use the User form, so required and
            // custom fields differ by type.
            if (proposedObj.UserType == UserType.Customer || proposedObj.UserType == UserType.HeadOffice)
                formKey = "Contact";

            var fieldDefinitions = await ct.FormCustom.SingleOrDefaultAsync(z => z.FormKey == formKey);
            if (fieldDefinitions != null)
            {
                //REQUIRED FIELD VALIDATION
                RequiredFieldsValidator.Validate(this, fieldDefinitions, proposedObj);
                //CUSTOM FIELD VALUE VALIDATION
                CustomFieldsValidator.Validate(this, fieldDefinitions, proposedObj.CustomFields);

            }


        }//eom  


        private async Task AddErrorIfAtLicenseLimitAnyBuildType(long CurrentActiveCount, long LicensedUserCount)
        {
            // The count passed in does not yet include this user, so reaching the limit blocks the
            // change. For example, 10 active with 10 licensed means an eleventh is refused.
            if (CurrentActiveCount >= LicensedUserCount)
            {
                var errmsg = await Translate("ErrorSecurityUserCapacity");
                AddError(ApiErrorCode.INVALID_OPERATION, "generalerror", errmsg);
            }
        }



        //Adds errors if not able to delete
        //
        private async Task ValidateCanDelete(User inObj)
        {
            //Removed Unit/CSR/DLST/DBVIEW foreign keys as we just nuke them as they're just personal user settings for that user

            //MEMOS
            if (await ct.Memo.AnyAsync(m => m.ToId == inObj.Id || m.FromId == inObj.Id))
            {
                var objs = await Translate("Memo");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //REVIEW - assigned to user
            if (await ct.Review.AnyAsync(m => m.AssignedByUserId == inObj.Id))
            {
                var objs = await Translate("Review");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //CUSTOMER NOTE - user this applies only if customer note has customer contact user as creator
            if (await ct.CustomerNote.AnyAsync(m => m.UserId == inObj.Id))
            {
                var objs = await Translate("CustomerNote");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            // PROJECT OVERSEER
            if (await ct.Project.AnyAsync(m => m.ProjectOverseerId == inObj.Id))
            {
                var objs = await Translate("Project");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }



            ///
            /// PART STUFF
            ///

            //PartRequest::RequestedBy
            //if this is a parts technician user who requested something you can't delete
            if (await ct.PurchaseOrderItem.AnyAsync(m => m.PartRequestedById == inObj.Id))
            {
                var objs = await Translate("PurchaseOrderItem");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            ///////////////////////////////////
            ///
            /// WORKORDER / WORKORDER ITEMS
            ///
            /////////////////////////////////

            //
            //WOS: WorkOrderStatus
            //WORKORDER STATUS
            if (await ct.WorkOrderState.AnyAsync(m => m.UserId == inObj.Id))
            {
                var objs = await Translate("WorkOrderStatus");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //WOE: WorkOrderItemExpense
            if (await ct.WorkOrderItemExpense.AnyAsync(m => m.UserId == inObj.Id))
            {
                var objs = await Translate("WorkOrderItemExpense");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //WOI: WorkOrderItemLabor
            if (await ct.WorkOrderItemLabor.AnyAsync(m => m.UserId == inObj.Id))
            {
                var objs = await Translate("WorkOrderItemLabor");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //WOPt: WorkOrderItemPartRequest
            if (await ct.WorkOrderItemPartRequest.AnyAsync(m => m.RequestedByUserId == inObj.Id))
            {
                var objs = await Translate("WorkOrderItemPartRequest");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //WOSCU: WorkOrderItemScheduledUser
            if (await ct.WorkOrderItemScheduledUser.AnyAsync(m => m.UserId == inObj.Id))
            {
                var objs = await Translate("WorkOrderItemScheduledUser");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //WOT: WorkOrderItemTask
            if (await ct.WorkOrderItemTask.AnyAsync(m => m.CompletedByUserId == inObj.Id))
            {
                var objs = await Translate("WorkOrderItemTask");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //WOTrav: : WorkOrderItemTravel
            if (await ct.WorkOrderItemTravel.AnyAsync(m => m.UserId == inObj.Id))
            {
                var objs = await Translate("WorkOrderItemTravel");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }





            ///////////////////////////////////
            ///
            /// QUOTE / QUOTE ITEMS
            ///
            /////////////////////////////////
            string quotetext = await Translate("Quote");
            // Both labels are translated once and reused for every quote and PM check below.
            string pmtext = await Translate("PM");

            //Quote: PreparedBy
            if (await ct.Quote.AnyAsync(m => m.PreparedById == inObj.Id))
            {
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", quotetext);
            }

            //QUOTESTATE: quotestate user
            if (await ct.QuoteState.AnyAsync(m => m.UserId == inObj.Id))
            {
                var objs = await Translate("QuoteQuoteStatusType");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //QuOTE item? : WorkOrderItemExpense
            if (await ct.QuoteItemExpense.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = quotetext;
                var obj2 = await Translate("WorkOrderItemExpense");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //QuOTE item?: WorkOrderItemLabor
            if (await ct.QuoteItemLabor.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = quotetext;
                var obj2 = await Translate("WorkOrderItemLabor");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //QuOTE item?:  WorkOrderItemScheduledUser
            if (await ct.QuoteItemScheduledUser.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = quotetext;
                var obj2 = await Translate("WorkOrderItemScheduledUser");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //QuOTE item?:  WorkOrderItemTask
            if (await ct.QuoteItemTask.AnyAsync(m => m.CompletedByUserId == inObj.Id))
            {
                var obj1 = quotetext;
                var obj2 = await Translate("WorkOrderItemTask");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //QuOTE item? : : WorkOrderItemTravel
            if (await ct.QuoteItemTravel.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = quotetext;
                var obj2 = await Translate("WorkOrderItemTravel");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }





            //PM item?: WorkOrderItemExpense
            if (await ct.PMItemExpense.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = pmtext;
                var obj2 = await Translate("WorkOrderItemExpense");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //PM item?: WorkOrderItemLabor
            if (await ct.PMItemLabor.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = pmtext;
                var obj2 = await Translate("WorkOrderItemLabor");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //PM item?:  WorkOrderItemScheduledUser
            if (await ct.PMItemScheduledUser.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = pmtext;
                var obj2 = await Translate("WorkOrderItemScheduledUser");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //PM item?:  WorkOrderItemTask
            if (await ct.PMItemTask.AnyAsync(m => m.CompletedByUserId == inObj.Id))
            {
                var obj1 = pmtext;
                var obj2 = await Translate("WorkOrderItemTask");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }

            //PM item? : : WorkOrderItemTravel
            if (await ct.PMItemTravel.AnyAsync(m => m.UserId == inObj.Id))
            {
                var obj1 = pmtext;
                var obj2 = await Translate("WorkOrderItemTravel");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", $"{obj1} - {obj2}");
            }



            //CUSTOMER SERVICE REQUEST (Only those from user customer contacts) - some are null if created internally
            if (await ct.CustomerServiceRequest.AnyAsync(m => m.RequestedByUserId == inObj.Id))
            {
                var objs = await Translate("CustomerServiceRequest");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }

            //ATTACHMENT in case is the sole record in an orphaned_attachment list
            if (await ct.FileAttachment.AnyAsync(m => m.AttachedByUserId == inObj.Id))
            {
                var objs = await Translate("FileAttachment");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", objs);
            }




        }//eom of validatecandelete     








        /// <summary>
        /// 
        /// Return user based on token by looking it up
        /// </summary>
        /// <param name="dlToken"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        internal async static Task<User> ValidateDownloadTokenAndReturnUserAsync(string dlToken, AyContext ct)
        {
            if (string.IsNullOrWhiteSpace(dlToken)) return null;
            // Only an active user's token is accepted; SingleOrDefaultAsync throws if two users
            // share one token.
            var dbUser = await ct.User.AsNoTracking().Where(z => z.DlKey == dlToken && z.Active == true).SingleOrDefaultAsync();
            if (dbUser == null) return null;
            // Both sides are compared as UTC wall-clock DateTime values; a token past its expiry
            // returns null.
            if (dbUser.DlKeyExpire < new DateTimeOffset(DateTime.Now.ToUniversalTime(), TimeSpan.Zero).DateTime) return null;
            return dbUser;
        }


        /// <summary>
        /// True only while the superuser still has the built-in default login and password; a
        /// missing superuser row returns false.
        /// </summary>
        internal async static Task<bool> SuperIsDefaultCredsAsync(AyContext ct)
        {
            var result = await ct.User.AsNoTracking().Where(z => z.Id == 1).Select(z => new { z.Salt, z.Login, z.Password }).SingleOrDefaultAsync();
            if (result == null) return false;//should never happen
            //superuser/l3tm3in
            if (result.Login == "superuser" && Hasher.hash(result.Salt, "l3tm3in") == result.Password)
            {
                return true;
            }
            return false;
        }



        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            long[] idList = dataListSelectedRequest.SelectedRowIds;

            var ReportData = new JArray();
            User[] pagedQueryResultSet;

            // Ids are processed in batches of 100 to keep each IN query bounded. The join puts
            // each batch back into the requested order, and ids with no row are dropped.
            while (idList.Any())
            {
                //get the first hundy
                var batch = idList.Take(100);
                //shorten the master list by the batch size
                idList = idList.Skip(100).ToArray();

                //Query for a page from the database
                pagedQueryResultSet =
                    await ct.User.AsNoTracking()
                    .Include(z => z.UserOptions)
                    .Where(z => batch.Contains(z.Id))
                    .ToArrayAsync();

                //put the results back into the order of the requested id list
                var buff = from id in batch join z in pagedQueryResultSet on id equals z.Id select z;
                pagedQueryResultSet = null;

                foreach (User o in buff)
                {
                    //Check if cancel requested
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;

                    await PopulateVizFields(o, UserTypesEnumList);
                    JObject row = JObject.FromObject(o);
                    //UNPACK CUSTOM FIELDS into true subobject from the string it's stored as in the database
                    if (!JsonUtil.JTokenIsNullOrEmpty(row["CustomFields"]))
                        row["CustomFields"] = JObject.Parse((string)row["CustomFields"]);

                    //don't need login credentials in report
                    row.Remove("Login");
                    row.Remove("Password");


                    //IMPORT options as subobject
                    row["UserOptions"] = JObject.FromObject(o.UserOptions);


                    ReportData.Add(row);
                }
                buff = null;
            }
            // The name cache lives on this instance and is cleared after each run so names aren't
            // stale on the next one.
            vc.Clear();
            return ReportData;
        }//eom 

        private async Task PopulateVizFields(User o, List<NameIdItem> userTypesEnumList)
        {
            //prefill these for use within the foreach
            if (userTypesEnumList == null)
                userTypesEnumList = await EnumListController.GetEnumList(StringUtil.TrimTypeName(typeof(UserType).ToString()), UserTranslationId, CurrentUserRoles);


            //customer
            if (o.CustomerId.HasValue)
            {
                // Customer, head office and vendor names are cached by id, so repeated ids cost
                // one query each per run.
                if (!vc.Has("customer", o.CustomerId))
                    vc.Add(
                        await ct.Customer.AsNoTracking()
                        .Where(x => x.Id == o.CustomerId)
                        .Select(x => x.Name)
                        .FirstOrDefaultAsync(), "customer", o.CustomerId);
                o.CustomerViz = vc.Get("customer", o.CustomerId);
            }


            //headoffice
            if (o.HeadOfficeId.HasValue)
            {
                if (!vc.Has("headoffice", o.HeadOfficeId))
                    vc.Add(
                        await ct.HeadOffice.AsNoTracking()
                        .Where(x => x.Id == o.HeadOfficeId)
                        .Select(x => x.Name)
                        .FirstOrDefaultAsync(), "headoffice", o.HeadOfficeId);
                o.HeadOfficeViz = vc.Get("headoffice", o.HeadOfficeId);
            }

            //vendor
            if (o.VendorId.HasValue)
            {
                if (!vc.Has("vendorname", o.VendorId))
                    vc.Add(
                        await ct.Vendor.AsNoTracking()
                        .Where(x => x.Id == o.VendorId)
                        .Select(x => x.Name)
                        .FirstOrDefaultAsync(), "vendorname", o.VendorId);
                o.VendorViz = vc.Get("vendorname", o.VendorId);
            }

            //TYPEviz
            o.UserTypeViz = userTypesEnumList.Where(x => x.Id == (int)o.UserType).Select(x => x.Name).First();
        }


        /// <summary>
        /// Export gives the same rows as the report, so it has the same credential stripping and
        /// ordering.
        /// </summary>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            JArray ret = await GetReportData(dataListSelectedRequest, jobId);
            return ret;
        }


        /// <summary>
        /// Each JSON object goes through CreateAsync, so imported users get the same auth, hashing,
        /// tag normalizing, validation and license seat checks as one created by hand. A failed row
        /// is reported and its errors cleared so they don't carry over to the next row.
        /// </summary>
        public async Task<List<string>> ImportData(AyImportData importData)
        {
            List<string> ImportResult = new List<string>();
            // All users in one import run share this tag, so the whole batch can be found later
            // and batch tagged or deleted together.
            string ImportTag = "imported-" + FileUtil.GetSafeDateFileName();


            //initialize serializer for converting from native JSON
            //This ignores ID and concurrency and customfields
            var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings() { ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" }) };
            var jsset = JsonSerializer.CreateDefault(jsonSettings);

            foreach (JObject o in importData.Data)
            {
                //CONVERT TO correct object type
                var bizobject = o.ToObject<User>(jsset);

                //IMPORT custom field data as subobject
                if (o["CustomFields"] != null)
                {
                    //Keep as string here since that's what biz logic is expecting
                    bizobject.CustomFields = o["CustomFields"].ToString();
                }

                //STAMP with import tag
                bizobject.Tags.Add(ImportTag);

                //ATTEMPT CREATE
                var v = await CreateAsync(bizobject);
                if (v == null)
                {
                    //FAILURE! Report it
                    ImportResult.Add($"* {bizobject.Name} - {GetErrorsAsString()}");
                    ClearErrors();
                }
                else
                {
                    //SUCCESS! Report it
                    ImportResult.Add($"{bizobject.Name} - ok");
                }

            }
            //RETURN REPORT TO CALLEE / CONTROLLER
            return ImportResult;
        }


        ////////////////////////////////////////////////////////////////////////////////////////////////
        //JOB / OPERATIONS
        //
        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"User.HandleJob-> Invalid job type{job.JobType.ToString()}");
            }
        }


        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");
            List<long> idList = new List<long>();
            long FailedObjectCount = 0;
            // Without an idList the job covers every user in the table.
            JObject jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.User.AsNoTracking().Select(z => z.Id).ToListAsync();
            bool SaveIt = false;

            //progress and cancel checks happen at most every few seconds
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting the check time more than a day back makes the first record trigger a
            // progress update and cancel check at once; after that they run at most every 5
            // seconds.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            long CurrentRecord = -1;

            foreach (long id in idList)
            {
                // An exception is logged for its id and the loop moves on, so one bad record
                // doesn't stop the batch.
                try
                {
                    CurrentRecord++;
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                            break;
                        LastProgressCheck = DateTime.UtcNow;
                    }

                    SaveIt = false;
                    // Errors are cleared for each record so one failure isn't reported again for
                    // the next id.
                    ClearErrors();
                    User o = null;
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // A missing id leaves o null, so o.Tags throws and it is caught below
                            // as a per-record error. The tag change is saved only when the
                            // operation reports a change.
                            o = await GetAsync(id, false);
                            SaveIt = TagBiz.ProcessBatchTagOperation(o.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            if (!await DeleteAsync(id))
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        case JobSubType.DirectSMTP:
                            // Mail goes only to active users with an e-mail address; others are
                            // skipped without counting as failures.
                            o = await ct.User.AsNoTracking().Include(z => z.UserOptions).FirstOrDefaultAsync(z => z.Id == id);
                            if (o != null && o.Active && !string.IsNullOrWhiteSpace(o.UserOptions.EmailAddress))
                            {
                                IMailer m = ServiceProviderProvider.Mailer;
                                try
                                {
                                    await m.SendEmailAsync(o.UserOptions.EmailAddress, (string)jobData["subject"], (string)jobData["message"], ServerGlobalOpsSettingsCache.Notify, null, null, null);
                                    //don't flood the mail server
                                    await Task.Delay(500);
                                }
                                catch (Exception ex)
                                {
                                    FailedObjectCount++;
                                    await NotifyEventHelper.AddOpsProblemEvent("SMTP direct message failed", ex);
                                }
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }
                    if (SaveIt)
                    {
                        // Saving through PutAsync means tag batch edits get the same auth,
                        // validation and license checks as a normal edit.
                        o = await PutAsync(o);
                        if (o == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }
                    //delay so we're not tying up all the resources in a tight loop
                    await Task.Delay(200);
                }
                catch (Exception ex)
                {
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }

            // The pre-increment shows the count as a total. For example, 3 ids processed leave
            // CurrentRecord at 2, and this reports 3/3.
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }


        //CALL THIS AFTER EVERY GET, CREATE, UPDATE
        //that was successful if you want to handle potential events
        //
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var _l = ApplicationLogging.CreateLogger<UserBiz>();

            // Notifications are skipped while seeding or migrating.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;


            _l.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            //EVENT BASED NOTIFICATIONS
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);


            //If DELETE then subscriptions are cleaned out in the delete op itself


            //If MODIFY (of roles) then cleanout any subscriptions that the user isn't allowed to have anymore like if they've been removed from viewing Customers then they shouldn't have any customer notifications
            if (ayaEvent == AyaEvent.Modified)
            {

                // A Modified event must pass the old row as currentObj, or this cast gives null
                // and the role check throws.
                User o = (User)currentObj;
                //if roles have changed
                if (o.Roles != ((User)proposedObj).Roles)
                {
                    //delete all notify subscriptions for this user that user can't view anymore
                    List<long> DeleteList = new List<long>();
                    //go through all of their subscriptions 
                    AuthorizationRoles NewRoles = ((User)proposedObj).Roles;
                    // After a role change, subscriptions for object types the new roles can't
                    // access are deleted. Subscriptions with NoType are kept.
                    List<NotifySubscription> subs = await ct.NotifySubscription.Where(z => z.UserId == proposedObj.Id).ToListAsync();
                    foreach (NotifySubscription ns in subs)
                    {
                        // subscriptions not tied to an object type are kept, the rest go if the user can no longer access that type
                        if (ns.AyaType != AyaType.NoType && !Authorized.HasAnyRole(NewRoles, ns.AyaType))
                            DeleteList.Add(ns.Id);
                    }
                    if (DeleteList.Count > 0)
                    {
                        NotifySubscriptionBiz NSB = NotifySubscriptionBiz.GetBiz(ct);
                        foreach (long id in DeleteList)
                            await NSB.DeleteAsync(id);
                    }
                }
            }
        }


    }//eoc


}//eons
