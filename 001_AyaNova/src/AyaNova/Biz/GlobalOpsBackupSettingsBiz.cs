/*
 * Reads and updates the single backup settings row (Id 1) and keeps the server's cached backup
 * settings and schedule in step with it. PutAsync loads the tracked row, copies the submitted
 * values onto it, and saves with the client's Concurrency value as the original, so a stale edit
 * fails as a concurrency conflict. After a successful save it logs a Modified event and replaces
 * the cached settings. When the time of day has changed, it also recomputes the next backup.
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

internal class GlobalOpsBackupSettingsBiz : BizObject
{
    internal GlobalOpsBackupSettingsBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
    {
        ct = dbcontext;
        UserId = currentUserId;
        UserTranslationId = userTranslationId;
        CurrentUserRoles = UserRoles;
        BizType = AyaType.Backup;
    }
    internal static GlobalOpsBackupSettingsBiz GetBiz(AyContext ct, HttpContext httpContext = null)
    {
        if (httpContext != null) return new GlobalOpsBackupSettingsBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
        else return new GlobalOpsBackupSettingsBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
    }

    internal async Task<GlobalOpsBackupSettings> GetAsync(bool logTheGetEvent = true)
    {
        var ret = await ct.GlobalOpsBackupSettings.SingleOrDefaultAsync(m => m.Id == 1);

        if (logTheGetEvent && ret != null) await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, 1, BizType, AyaEvent.Retrieved), ct);
        if (ret == null) throw new Exception("GlobalOpsBackupSettings::GetAsync -> Backup settings object not found in database!!");
        return ret;
    }

    internal async Task<GlobalOpsBackupSettings> PutAsync(GlobalOpsBackupSettings putObject)
    {
        var dbObject = await ct.GlobalOpsBackupSettings.FirstOrDefaultAsync(m => m.Id == 1);
        if (dbObject == null) throw new Exception("GlobalOpsBackupSettings::PutAsync -> Global settings object not found in database!!");

        // Only hour and minute are compared: moving 02:00 to 02:30 resets the schedule, while a
        // different date part with the same time does not.
        bool ResetLastBackup = putObject.BackupTime.Hour != dbObject.BackupTime.Hour || putObject.BackupTime.Minute != dbObject.BackupTime.Minute;

        CopyObject.Copy(putObject, dbObject, "Id");
        // Setting the original value to the client's token makes the save check the stored row
        // against what the client last read, not against the row just loaded.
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
        ServerGlobalOpsSettingsCache.Backup = dbObject;
        if (ResetLastBackup)
        {
            // The old scheduled time is cleared before SetNextBackup works out the next one from
            // the new settings.
            ServerGlobalOpsSettingsCache.NextBackup = DateTime.MinValue;
            ServerGlobalOpsSettingsCache.SetNextBackup();
        }

        return dbObject;
    }

    private void Validate(GlobalOpsBackupSettings inObj)
    {
    }

}//eoc
