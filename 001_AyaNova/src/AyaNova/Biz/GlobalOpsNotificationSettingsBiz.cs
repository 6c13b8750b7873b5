/*
 * Reads and updates the single notification settings row (Id 1) and mirrors a saved change into
 * ServerGlobalOpsSettingsCache.Notify. GetAsync returns the tracked row, logging a Retrieved event
 * when asked, and throws if the row is missing. PutAsync copies the submitted values onto the
 * tracked row, except Id, and saves with the client's Concurrency value as the original. It
 * returns null with a CONCURRENCY_CONFLICT error when the row has changed since the client read
 * it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz;

internal class GlobalOpsNotificationSettingsBiz : BizObject
{
    internal GlobalOpsNotificationSettingsBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
    {
        ct = dbcontext;
        UserId = currentUserId;
        UserTranslationId = userTranslationId;
        CurrentUserRoles = UserRoles;
        BizType = AyaType.OpsNotificationSettings;
    }
    /// <summary>
    /// With no HttpContext the object acts as user 1 with the default translation and BizAdmin
    /// roles.
    /// </summary>
    internal static GlobalOpsNotificationSettingsBiz GetBiz(AyContext ct, HttpContext httpContext = null)
    {
        if (httpContext != null) return new GlobalOpsNotificationSettingsBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
        else return new GlobalOpsNotificationSettingsBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
    }

    internal async Task<GlobalOpsNotificationSettings> GetAsync(bool logTheGetEvent = true)
    {
        var ret = await ct.GlobalOpsNotificationSettings.SingleOrDefaultAsync(m => m.Id == 1);

        if (logTheGetEvent && ret != null) await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, 1, BizType, AyaEvent.Retrieved), ct);
        if (ret == null) throw new Exception("GlobalOpsNotificationSettings::GetAsync -> Settings object not found in database!!");
        return ret;
    }

    internal async Task<GlobalOpsNotificationSettings> PutAsync(GlobalOpsNotificationSettings putObject)
    {
        var dbObject = await ct.GlobalOpsNotificationSettings.FirstOrDefaultAsync(m => m.Id == 1);
        if (dbObject == null) throw new Exception("GlobalOpsNotificationSettings::PutAsync -> Settings object not found in database!!");
        CopyObject.Copy(putObject, dbObject, "Id");
        // Overriding the original Concurrency value ties the save to the version the client read
        // rather than the one just loaded.
        ct.Entry(dbObject).Property(p => p.Concurrency).OriginalValue = putObject.Concurrency;
        Validate(dbObject);
        if (HasErrors) return null;

        try
        {
            await ct.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
            return null;
        }
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, 1, BizType, AyaEvent.Modified), ct);
        // The cache is updated only after a successful save and event log, so a conflict leaves
        // the cached settings unchanged.
        ServerGlobalOpsSettingsCache.Notify = dbObject;
        return dbObject;
    }

    private void Validate(GlobalOpsNotificationSettings inObj)
    {
        //No specific validation
    }

}//eoc
