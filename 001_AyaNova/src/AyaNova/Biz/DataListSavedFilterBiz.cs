using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using Microsoft.EntityFrameworkCore;

using Newtonsoft.Json;


namespace AyaNova.Biz
{

    ///<summary>
    ///SavedFilter business logic
    ///</summary>
    internal class DataListSavedFilterBiz : BizObject
    {

        //INTERNAL CONSTRUCTION

        //Don't put things that can't work with only ct in this constructor
        //as the initial setup needs to be able to run before anything else is up
        //hence it can only have the dbcontext in its scope for fetching
        internal DataListSavedFilterBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.DataListSavedFilter;
        }

        internal static DataListSavedFilterBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                return new DataListSavedFilterBiz(ct, UserIdFromContext.Id(httpContext.Items),
                    UserTranslationIdFromContext.Id(httpContext.Items),
                    UserRolesFromContext.Roles(httpContext.Items));
            }
            return new DataListSavedFilterBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }



        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.DataListSavedFilter.AnyAsync(z => z.Id == id);
        }



        ///<summary>
        ///Create the new DataListSavedFilter from scratch
        ///</summary>
        internal async Task<DataListSavedFilter> CreateAsync(DataListSavedFilter inObj)
        {
            //Validate the object for create
            Validate(inObj, true);
            if (HasErrors)
                return null;

            //A save as new logic can be added to a derived class since default is obviously how
            //create works but other objects can override this to handle other creation scenarios
            DataListSavedFilter outObj = inObj;

            //ASSIGN PROPERTIES THAT ARE NOT CLIENT SERVED AND SECURITY AS APPROPRIATE
            outObj.UserId = this.UserId;
            await ct.DataListSavedFilter.AddAsync(outObj);
            await ct.SaveChangesAsync();//this writes it and back fills it onto outObj

            return outObj;
        }


        ///<summary>
        ///Fetch a single saved filter by id that is accessible to this user
        ///</summary>
        internal async Task<DataListSavedFilter> GetAsync(long fetchId)
        {
            // A filter is visible when it is public or owned by this user, so others' public
            // filters can be read but not changed.
            DataListSavedFilter ret = await ct.DataListSavedFilter.AsNoTracking().SingleOrDefaultAsync(z => z.Id == fetchId && (z.Public == true || z.UserId == UserId));
            return ret;
        }




        ///<summary>
        ///Fetch a list of saved filters for a list key accessible to this user, ordered by name
        ///</summary>
        internal async Task<List<NameIdDefaultItem>> GetViewListAsync(string listKey)
        {
            //make sure there's a default view filter
            await EnsureDefaultAsync(listKey);

            // Ensures a default exists first, so the list always contains at least this user's
            // default filter for a valid key.
            return await ct.DataListSavedFilter.AsNoTracking().Where(z => z.ListKey == listKey && (z.Public == true || z.UserId == UserId))
            .OrderBy(z => z.Name)
            .Select(z => new NameIdDefaultItem(z.Id, z.Name, z.DefaultFilter))
            .ToListAsync();
        }

        ///<summary>
        /// Given a listkey, make sure it has a default view filter
        ///</summary>
        internal async Task EnsureDefaultAsync(string listKey)
        {
            //MAKE SURE THERE'S A DEFAULT FOR THIS USER AND LISTKEY
            var hasDefault = await ct.DataListSavedFilter.AnyAsync(z => z.UserId == UserId && z.ListKey == listKey && z.DefaultFilter == true);
            // The default check covers only this user's filters, so another user's public default
            // does not count.
            if (!hasDefault)
            {
                // An invalid list key throws rather than adding a validation error.
                if (!DataList.DataListFactory.ListKeyIsValid(listKey))
                    throw new ArgumentOutOfRangeException("ListKey '" + listKey + "' is not a valid DataListKey");

                var defaultFilter = new DataListSavedFilter();
                defaultFilter.ListKey = listKey;
                // A fixed placeholder name; validation forces default filters to the same name.
                defaultFilter.Name = "-";//Not used anywhere except when saving a new view filter, so blank or something other than blank to prevent duplicate name complaint
                defaultFilter.DefaultFilter = true;
                defaultFilter.Public = false;
                defaultFilter.UserId = this.UserId;
                // An empty JSON array means no filter conditions.
                defaultFilter.Filter = "[]";
                await ct.DataListSavedFilter.AddAsync(defaultFilter);
                //a new default view filter
                await ct.SaveChangesAsync();//this writes it and back fills it onto outObj
            }
        }




        ///<summary>
        ///Update the DataListSavedFilter
        ///NOTE puttable is full returned record w/changed properties to put into existing record
        ///This was needed to propertly handle Owned types for put operations
        ///Less code complexity anyhow
        /// </summary>
        internal async Task<DataListSavedFilter> PutAsync(DataListSavedFilter putObject)
        {
            //It must exist already so retrieve it
            DataListSavedFilter dbObject = await GetAsync(putObject.Id);
            // GetAsync also returns other users' public filters, so the ownership check below is
            // still needed.
            if (dbObject == null) { AddError(ApiErrorCode.NOT_FOUND, "id"); return null; }

            //only the owner can modify a filter, public filters of other users are read only
            if (dbObject.UserId != this.UserId) { AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", "Can't modify another users filter"); return null; }

            //check token
            if (dbObject.Concurrency != putObject.Concurrency) { AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror"); return null; }

            //Fill in values that aren't part of client request that need to be valid for validation
            //(don't trust the client to send back that unchangeable data)
            putObject.UserId = dbObject.UserId;

            //Validate the request
            Validate(putObject, false);
            if (HasErrors)
                return null;

            // Replaces the stored values with the client's whole object, so omitted fields are
            // overwritten.
            ct.Replace<DataListSavedFilter>(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrency failure after the row was deleted is reported as not found instead
                // of a conflict.
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            return putObject;
        }

        ///<summary>
        ///Delete a single saved filter given id with some business sanity/dependency checking
        /// ONLY FOR USER'S OWN FILTERS NOT OTHER USERS
        ///</summary>
        internal async Task<bool> DeleteAsync(DataListSavedFilter dbObject)
        {
            ValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            // Deleting this user's default filter is followed by creating a fresh one, so a user
            // never stays without a default.
            ct.DataListSavedFilter.Remove(dbObject);
            await ct.SaveChangesAsync();


            if (dbObject.DefaultFilter)
            {
                await EnsureDefaultAsync(dbObject.ListKey);
            }

            return true;
        }
        private void ValidateCanDelete(DataListSavedFilter inObj)
        {
            if (inObj.UserId != this.UserId)
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", "Can't delete another users filter");
        }


        /// <summary>
        /// Records errors instead of throwing; on update the stored owner has already been copied
        /// into the object.
        /// </summary>
        private void Validate(DataListSavedFilter inObj, bool isNew)
        {


            //Rules for existing records
            if (!isNew)
            {

                // Only updates require an owner; create sets the owner afterwards.
                if (inObj.UserId == 0) AddError(ApiErrorCode.VALIDATION_REQUIRED, "UserId");
            }

            //IS THIS PUBLIC OR OWNED BY THIS USER
            //As everything is there for a user these two things must be true otherwise exception
            if (inObj.UserId != this.UserId && !inObj.Public)
            {
                // Another user's id is only allowed for public filters; validation stops here
                // since other checks add nothing.
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror", "Can only save private filters for self not other UserId's");
                //no point in continuing
                return;
            }

            //if it's a default view  set the name to "-" since it's not used or displayed
            if (inObj.DefaultFilter)
            {
                // Any name sent for a default filter is replaced, so defaults always share the
                // placeholder name.
                inObj.Name = "-";
            }

            //Require fields for server
            if (string.IsNullOrWhiteSpace(inObj.Name)) AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");
            // Filter must be non-blank and also deserialize as a filter option list below.
            if (string.IsNullOrWhiteSpace(inObj.Filter)) AddError(ApiErrorCode.VALIDATION_REQUIRED, "Filter");
            if (string.IsNullOrWhiteSpace(inObj.ListKey)) AddError(ApiErrorCode.VALIDATION_REQUIRED, "ListKey");

            //listkey validation
            if (!DataList.DataListFactory.ListKeyIsValid(inObj.ListKey))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "ListKey", "ListKey \"" + inObj.ListKey + "\" DataListKey is not valid");
            // Keys over 255 characters are rejected to match the stored length.
            if (inObj.ListKey != null && inObj.ListKey.Length > 255)
                AddError(ApiErrorCode.VALIDATION_LENGTH_EXCEEDED, "ListKey", "255 max");

            //That the JSON for them is valid
            try { JsonConvert.DeserializeObject<List<DataListFilterOption>>(inObj.Filter); }
            catch (Exception ex) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Filter", "Filter is not valid JSON string, can't convert to List<DataListFilterOption>, error: " + ex.Message); }

            //let DB enforce uniqueness, messier way of handling it here in server code actually + cheaper
        }
    }//eoc
}//eons
