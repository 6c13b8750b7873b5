/*
 * Reads and updates the single global business settings row (Id 1), either for the user in an HTTP
 * request or, without one, for a fixed administrator context. GetAsync loads the row untracked,
 * optionally logs a Retrieved event, and throws if the row is missing. PutAsync rejects a stale
 * Concurrency value, swaps the stored row for the submitted one and saves. It then refreshes the
 * in-memory ServerGlobalBizSettings, logs a Modified event and updates tag usage from the old and
 * new tag lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz;

internal class GlobalBizSettingsBiz : BizObject
{
    internal GlobalBizSettingsBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
    {
        ct = dbcontext;
        UserId = currentUserId;
        UserTranslationId = userTranslationId;
        CurrentUserRoles = UserRoles;
        BizType = AyaType.Global;
    }
    /// <summary>
    /// Without an HttpContext, as in background work, the object acts as user 1 with the default
    /// translation and BizAdmin roles.
    /// </summary>
    internal static GlobalBizSettingsBiz GetBiz(AyContext ct, HttpContext httpContext = null)
    {
        if (httpContext != null) return new GlobalBizSettingsBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
        else return new GlobalBizSettingsBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
    }

    internal async Task<GlobalBizSettings> GetAsync(bool logTheGetEvent = true)
    {
        var ret = await ct.GlobalBizSettings
        .AsNoTracking()
        .SingleOrDefaultAsync(m => m.Id == 1);

        // Logging runs before the null check, so a missing row is never logged as retrieved; it
        // only throws.
        if (logTheGetEvent && ret != null) await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, 1, BizType, AyaEvent.Retrieved), ct);
        if (ret == null) throw new Exception("GlobalBizSettingsBiz::GetAsync -> Global settings object not found in database!!");
        return ret;
    }

    internal async Task<GlobalBizSettings> PutAsync(GlobalBizSettings putObject)
    {
        var dbObject = await GetAsync(false);
        if (dbObject == null) throw new Exception("GlobalBizSettingsBiz::PutAsync -> Global settings object not found in database. Contact support immediately!");
        // A mismatch means the row changed since the client read it, so the caller gets null with
        // a CONCURRENCY_CONFLICT error.
        if (dbObject.Concurrency != putObject.Concurrency)
        {
            AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
            return null;
        }
        Validate(putObject, dbObject);
        if (HasErrors) return null;

        //Tag processing 
        List<string> originalTags = dbObject.AllTags();
        List<string> newTags = putObject.AllTags();

        ct.Replace(dbObject, putObject);

        try
        {
            await ct.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
            return null;
        }
        //REBUILD STARTUP OBJECTS
        ServerGlobalBizSettings.Initialize(putObject);
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, 1, BizType, AyaEvent.Modified), ct);

        await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newTags, originalTags);

        return putObject;
    }



    private void Validate(GlobalBizSettings proposedObj, GlobalBizSettings currentObj)
    {

    }

}//eoc
