using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using AyaNova.Biz;

namespace AyaNova.Biz
{
    /// <summary>
    /// Stores one dashboard layout per user as a JSON array string.
    /// </summary>
    internal class DashboardViewBiz : BizObject
    {

        //INTERNAL CONSTRUCTION

        //Don't put things that can't work with only ct in this constructor
        //as the initial setup needs to be able to run before anything else is up
        //hence it can only have the dbcontext in its scope for fetching
        internal DashboardViewBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.DashboardView;
        }

        internal static DashboardViewBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                return new DashboardViewBiz(ct, UserIdFromContext.Id(httpContext.Items),
                    UserTranslationIdFromContext.Id(httpContext.Items),
                    UserRolesFromContext.Roles(httpContext.Items));
            }
            // Without an HTTP context the biz runs as user id 1 with BizAdmin roles and the
            // default translation, for use outside a request.
            return new DashboardViewBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync()
        {
            return await ct.DashboardView.AnyAsync(z => z.UserId == UserId);
        }


        ///<summary>
        /// Return a dashboard for a user, create a default dashboard if it doesn't exist for that user
        ///</summary>
        internal async Task<DashboardView> GetAsync()
        {
            // SingleOrDefault throws if a user ever has more than one dashboard row, so one row
            // per user is assumed.
            var ret = await ct.DashboardView.SingleOrDefaultAsync(z => z.UserId == UserId);
            if (ret == null)
            {
                //return default
                ret = new DashboardView();
                ret.UserId = UserId;
                // Reading a missing dashboard creates and saves an empty one, so a plain fetch can
                // write to the database.
                ct.DashboardView.Add(ret);
                await ct.SaveChangesAsync();
            }
            return ret;
        }



        /// <summary>
        /// The passed object must be tracked by this context, since only SaveChangesAsync is called
        /// to persist the new view.
        /// </summary>
        internal async Task<bool> PutAsync(DashboardView dbObject, string theView)
        {
            dbObject.View = theView;
            Validate(dbObject, false);
            if (HasErrors) return false;
            //Save it
            await ct.SaveChangesAsync();
            return true;
        }


        //VALIDATION
        //
        private void Validate(DashboardView inObj, bool isNew)
        {
            // A blank view is accepted unchecked, so clearing a dashboard is allowed.
            if (string.IsNullOrWhiteSpace(inObj.View)) return;
            //validate json
            try {
                    // The view must be a JSON array; a valid JSON object still fails here with a
                    // reader error.
                    var o = JArray.Parse(inObj.View); 
                }
            catch (JsonReaderException ex)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "DashboardView", "DashboardView is not valid JSON string: " + ex.Message);
            }
        }
    }//eoc
}//eons
