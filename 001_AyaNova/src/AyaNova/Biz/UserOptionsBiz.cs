/*
 * Loads and updates the options row that belongs to a user, found by that user's id. PutAsync
 * first checks that the caller may edit another user's options. It then copies the incoming values
 * onto the tracked entity, seeds the concurrency check, validates, saves and logs a modification
 * event. Failures are recorded through AddError and reported by returning false.
 */
using System.Reflection;
using System.Threading.Tasks;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.Biz;

internal class UserOptionsBiz : BizObject
{
    internal UserOptionsBiz(AyContext dbcontext, long currentUserId, AuthorizationRoles userRoles)
    {
        ct = dbcontext;
        UserId = currentUserId;
        CurrentUserRoles = userRoles;
        BizType = AyaType.UserOptions;
    }
    internal async Task<UserOptions> GetAsync(long fetchId)
    {
        // The lookup matches the owning UserId, not the options row's own Id, and gives null when
        // no row exists.
        var e = await ct.UserOptions.SingleOrDefaultAsync(z => z.UserId == fetchId);

        return e;
    }

    internal async Task<bool> PutAsync(UserOptions dbObject, UserOptions inObj)
    {



        //ACL - prevent tampering by disallowing changes if
        //the user is an outside user make first check if this is current user otherwise
        //check that the user is not an outside user AND the user has role access
        if (dbObject.UserId != UserId)
        {
            // This check runs only when the options belong to someone else; editing your own
            // options skips it.
            var user = await ct.User.AsNoTracking().SingleOrDefaultAsync(z => z.Id == dbObject.UserId);
            if (user == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return false;
            }
            // Outside customer-contact users need modify rights on Customer, and any other user
            // needs modify rights on User.
            bool isAuthorized = ((user.IsOutsideCustomerContactTypeUser && AyaNova.Api.ControllerHelpers.Authorized.HasModifyRole(CurrentUserRoles, AyaType.Customer)) || (!user.IsOutsideCustomerContactTypeUser && AyaNova.Api.ControllerHelpers.Authorized.HasModifyRole(CurrentUserRoles, AyaType.User)));

            if (!isAuthorized)
            {
                AddError(ApiErrorCode.NOT_AUTHORIZED, "generalerror");
                return false;
            }
        }

        //Transfer values to db object
        AyaNova.Util.CopyObject.Copy(inObj, dbObject, "Id, UserId", BindingFlags.Instance | BindingFlags.Public);

        // Seeding the original Concurrency value makes EF compare the saved row with the client's
        // value; a value of zero skips this.
        if (inObj.Concurrency > 0)
            ct.Entry(dbObject).OriginalValues["Concurrency"] = inObj.Concurrency;
        Validate(dbObject);
        if (HasErrors)
            return false;

        await ct.SaveChangesAsync();

        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, AyaType.User, AyaEvent.Modified, null), ct);

        return true;
    }


    private void Validate(UserOptions inObj)
    {
        //REQUIRED
        if (inObj.UserId == 0)
        {
            AddError(ApiErrorCode.VALIDATION_REQUIRED, "UserId");
        }
        // For example, "#fff" and "#ff00ff" pass, while "fff" or a 13-character string fail;
        // characters after '#' are not checked.
        if (inObj.UiColor == null || inObj.UiColor.Length > 12 || inObj.UiColor.Length < 4 || inObj.UiColor[0] != '#')
            AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "UiColor", "UiColor must be valid HEX color value");
    }

}//eoc
