using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace AyaNova.Biz
{
    /// <summary>
    /// Keeps each user's column list and sort order for a data list, one row per user and list key.
    /// </summary>
    internal class DataListColumnViewBiz : BizObject
    {

        //INTERNAL CONSTRUCTION

        //Don't put things that can't work with only ct in this constructor
        //as the initial setup needs to be able to run before anything else is up
        //hence it can only have the dbcontext in its scope for fetching
        internal DataListColumnViewBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.DataListColumnView;
        }

        internal static DataListColumnViewBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                return new DataListColumnViewBiz(ct, UserIdFromContext.Id(httpContext.Items),
                    UserTranslationIdFromContext.Id(httpContext.Items),
                    UserRolesFromContext.Roles(httpContext.Items));
            }
            // Without an HTTP context the biz runs as user id 1 with BizAdmin roles and the
            // default translation.
            return new DataListColumnViewBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.DataListColumnView.AnyAsync(z => z.Id == id);
        }

        ///<summary>
        /// Create the new object from scratch given a default view structure
        /// basic new create
        ///</summary>
        internal async Task<DataListColumnView> CreateAsync(DataListColumnView newObject)
        {
            // Validation errors accumulate on this instance, so a caller reusing it after an
            // earlier failure gets null here too.
            ValidateAsync(newObject);
            if (HasErrors)
                return null;
            //Is there an existing view with same Key for this user?
            //if so delete it
            var holdView = await GetAsync(newObject.UserId, newObject.ListKey, false);
            // Any existing view for the same user and list key is deleted first, keeping one view
            // per pair; the delete is saved before the add.
            if (holdView != null)
            {
                ct.DataListColumnView.Remove(holdView);
                await ct.SaveChangesAsync();
            }
            await ct.DataListColumnView.AddAsync(newObject);
            await ct.SaveChangesAsync();
            return newObject;
        }


        ///<summary>
        ///Set's the sort order for a list, usually when header clicked
        ///</summary>
        internal async Task<bool> SetSort(DataListSortRequest newObject)
        {
            //does it exist, in which case just update sort order
            DataListColumnView theView = await ct.DataListColumnView.SingleOrDefaultAsync(z => z.UserId == this.UserId && z.ListKey == newObject.ListKey);
            // Sorting a list with no saved view first creates and saves the default view, then
            // overwrites its sort.
            if (theView == null)
            {
                //create a default view
                //No this view, create one
                theView = await this.CreateDefaultColumnView(newObject.ListKey);
            }
            //plow it in
            //well what is it currently?
            var theSort = new Dictionary<string, string>();
            // sortDesc is indexed in step with sortBy, so it must be at least as long; a repeated
            // column name throws from Dictionary.Add.
            for (int i = 0; i < newObject.sortBy.Length; i++)
            {
                // Stored as column name to "+" or "-", e.g. sortBy ["Name"], sortDesc [true] gives
                // {"Name":"-"}.
                theSort.Add(newObject.sortBy[i], newObject.sortDesc[i] ? "-" : "+");
            }

            // Replaces the whole sort rather than merging, so columns not in the request lose
            // their sort.
            theView.Sort = JsonConvert.SerializeObject(theSort);//"app store format because it's just sitting there as string in server and as object in domain
            await ct.SaveChangesAsync();
            return true;
        }

        ///<summary>
        /// Return a view for a user, userId must be a valid user id
        /// This is an internal op, think twice about including validation at this level:  Why do we need it for biz request which are already vetted
        /// This is nothing but data server side.  The objects are controlled and it is supposed to be stupid fast, and it gets called a LOT
        /// May want to cache this but it's actually only a single item btw and most likely own async AsNoTracking query
        /// SO... adding validation is SLOW in 2 ways, additional queries and slow UI
        ///</summary>
        internal async Task<DataListColumnView> GetAsync(long userId, string listKey, bool createDefaultIfNecessary)
        {
            // Returned without tracking, so callers must reattach or remove it by key before
            // saving changes.
            DataListColumnView ret = await ct.DataListColumnView.AsNoTracking().SingleOrDefaultAsync(z => z.UserId == userId && z.ListKey == listKey);
            if (ret == null && createDefaultIfNecessary)
            {
                // The default is created for this biz's own user, not the userId argument, so the
                // two must match or validation rejects it.
                return await CreateDefaultColumnView(listKey);
            }
            return ret;
        }
        internal async Task<DataListColumnView> CreateDefaultColumnView(string listKey)
        {
            // An unknown list key throws here rather than adding a validation error like
            // CreateAsync does.
            if (!DataList.DataListFactory.ListKeyIsValid(listKey))
                throw new ArgumentOutOfRangeException("ListKey '" + listKey + "' is not a valid DataListKey");
            var newView = new DataListColumnView();
            newView.UserId = UserId;
            newView.ListKey = listKey;

            //Here the default struct is obtained from the datalist generator
            var theList = DataList.DataListFactory.GetAyaDataList(listKey, 0);

            //COLUMNS
            newView.Columns = JsonConvert.SerializeObject(theList.DefaultColumns);//"app store format because it's just sitting there as string in server and as object in domain
            //SORT
            newView.Sort = JsonConvert.SerializeObject(theList.DefaultSortBy);//"app store format because it's just sitting there as string in server and as object in domain

            // CreateAsync returns null if validation fails, so this can return null.
            return await CreateAsync(newView);
        }



        ///<summary>
        /// Delete a single view for a user, if it's successfully deleted it will reset it back to default
        ///</summary>
        internal async Task<DataListColumnView> DeleteAsync(long userId, string listKey)
        {
            //get it first
            var currentView = await GetAsync(userId, listKey, false);
            if (currentView != null)
            {
                // Removing an untracked entity attaches it by key and marks it deleted.
                ct.DataListColumnView.Remove(currentView);
                await ct.SaveChangesAsync();
                //When views are reset it autogenerates the default for the next request when user navigates to view (or via average request)
                currentView = await GetAsync(userId, listKey, true);
            }
            // After a reset the freshly generated default is returned; if nothing existed, null is
            // returned and no default is created.
            return currentView;
        }


        //VALIDATION
        //
        private void ValidateAsync(DataListColumnView inObj)
        {
            // Views are always created for this biz's own user; another user's id is refused.
            if (inObj.UserId != this.UserId)
                AddError(ApiErrorCode.NOT_AUTHORIZED, "UserId", "Only own view can be modified");

            if (string.IsNullOrWhiteSpace(inObj.ListKey))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "ListKey");

            // Runs even when the key is blank, so a blank key also gets an invalid-value error.
            if (!DataList.DataListFactory.ListKeyIsValid(inObj.ListKey))
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "ListKey", "ListKey \"" + inObj.ListKey + "\" DataListKey is not valid");

            //Validate properly JSON strings
            //SORT
            try { JsonConvert.DeserializeObject<Dictionary<string, string>>(inObj.Sort); }
            catch (Exception ex) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Sort", "Sort is not valid JSON string, can't convert to valid Dictionary<string, string> SortBy, error: " + ex.Message); }

            //COLUMNS
            try { JsonConvert.DeserializeObject<List<string>>(inObj.Columns); }
            catch (Exception ex) { AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Sort", "Sort is not valid JSON string, can't convert to valid Dictionary<string, string> SortBy, error: " + ex.Message); }
        }
    }//eoc
}//eons
