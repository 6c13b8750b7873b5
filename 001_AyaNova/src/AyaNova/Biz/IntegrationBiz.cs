/*
 * Stores integration records for add-on apps and appends status lines to their logs, using the
 * BizObject error list to report failures. Each write validates first and then saves through the
 * AyContext. On a failure it returns null or false and leaves the reason in that list; on success
 * it logs an event. Integrations can be reached by database id or by app GUID, and the GUID delete
 * looks up the id and then reuses the id path. Log lines are only accepted for an integration that
 * exists, and they are read back newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.AspNetCore.Http;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    /// <summary>
    /// Records kept by external add-on apps: one integration per app (found by its app GUID) and its
    /// status log. Mapped items and log rows cascade with the integration in the database;
    /// old log rows are swept by CoreIntegrationLogSweeper.
    /// </summary>
    internal class IntegrationBiz : BizObject
    {
        /// <summary>
        /// BizType is fixed to Integration, so every event this instance logs is filed under that
        /// type together with the given user id.
        /// </summary>
        internal IntegrationBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Integration;
        }

        /// <summary>
        /// With an HTTP context, the user id, translation and roles come from the request items.
        /// Without one, the instance acts as user 1 with BizAdmin roles and the server's default
        /// translation.
        /// </summary>
        internal static IntegrationBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new IntegrationBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            return new IntegrationBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Integration.AnyAsync(z => z.Id == id);
        }

        internal async Task<bool> ExistsByIntegrationAppIdAsync(Guid integrationAppId)
        {
            return await ct.Integration.AnyAsync(z => z.IntegrationAppId == integrationAppId);
        }

        /// <summary>
        /// Validation runs before AddAsync, so a rejected object is never tracked by the context.
        /// The Created event is logged after saving so that it carries the id the database
        /// assigned.
        /// </summary>
        internal async Task<Integration> CreateAsync(Integration newObject)
        {
            await ValidateAsync(newObject);
            if (HasErrors)
                return null;
            await ct.Integration.AddAsync(newObject);
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            return newObject;
        }

        /// <summary>
        /// SingleOrDefaultAsync throws if two rows share the app GUID; ValidateAsync rejects
        /// duplicate GUIDs so this lookup stays unique. A Retrieved event is logged only when a row
        /// is found and logTheGetEvent is true.
        /// </summary>
        internal async Task<Integration> GetAsync(Guid integrationAppId, bool logTheGetEvent = true)
        {
            var ret = await ct.Integration.AsNoTracking().SingleOrDefaultAsync(z => z.IntegrationAppId == integrationAppId);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, ret.Id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<Integration> GetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.Integration.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            return ret;
        }

        internal async Task<Integration> PutAsync(Integration putObject)
        {
            // The current row is read without logging a Retrieved event. Its Concurrency token is
            // compared with the client's copy: a client holding 5 while the row holds 6 is
            // rejected before validation or any write.
            var dbObject = await GetAsync(putObject.Id, false);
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
            await ValidateAsync(putObject);
            if (HasErrors)
                return null;
            ct.Replace(dbObject, putObject);
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // The row changed or vanished between the read and the save, so a fresh existence
                // check decides between NOT_FOUND and CONCURRENCY_CONFLICT.
                if (!await ExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            return putObject;
        }

        internal async Task<bool> DeleteAsync(Guid integrationAppId)
        {
            // Selecting a long with FirstOrDefaultAsync yields 0 when no row has that GUID, so 0
            // is treated as not found.
            var id = await ct.Integration.AsNoTracking().Where(z => z.IntegrationAppId == integrationAppId).Select(z => z.Id).FirstOrDefaultAsync();
            if (id == 0)
            {
                AddError(ApiErrorCode.NOT_FOUND);
                return false;
            }
            return await DeleteAsync(id);
        }

        internal async Task<bool> DeleteAsync(long id)
        {
            // The row delete and the deletion of its event log share one transaction. Returning
            // before CommitAsync disposes the transaction uncommitted, and EF Core then rolls it
            // back.
            using (IDbContextTransaction transaction = await ct.Database.BeginTransactionAsync())
            {
                var dbObject = await ct.Integration.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND);
                    return false;
                }
                ct.Integration.Remove(dbObject);
                await ct.SaveChangesAsync();
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);
                await transaction.CommitAsync();
                return true;
            }
        }

        //LOG: Id is the integration's database id, Name the status text
        internal async Task<bool> LogAsync(NameIdItem logItem)
        {
            // A log line needs non-blank text and an existing integration id. Its Created time is
            // the server's UTC clock, not anything the caller supplies.
            if (string.IsNullOrWhiteSpace(logItem.Name))
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");
                return false;
            }
            if (!await ExistsAsync(logItem.Id))
            {
                AddError(ApiErrorCode.NOT_FOUND, "Id");
                return false;
            }
            await ct.IntegrationLog.AddAsync(new IntegrationLog() { IntegrationId = logItem.Id, Created = DateTime.UtcNow, StatusText = logItem.Name });
            await ct.SaveChangesAsync();
            return true;
        }

        //newest first
        internal async Task<List<IntegrationLog>> GetLogAsync(long id)
        {
            // Ordering by Id as well gives a fixed order when several lines share the same Created
            // time.
            return await ct.IntegrationLog.AsNoTracking().Where(z => z.IntegrationId == id).OrderByDescending(z => z.Created).ThenByDescending(z => z.Id).ToListAsync();
        }

        private async Task ValidateAsync(Integration proposedObj)
        {
            // Name uniqueness is only checked when Name passed the required check, so a blank name
            // yields one error rather than two.
            if (string.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");
            // Excluding the object's own Id lets an update keep its current name and app GUID. A
            // new object has Id 0, which matches no stored row.
            if (!PropertyHasErrors("Name") && await ct.Integration.AnyAsync(z => z.Name == proposedObj.Name && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");
            // Guid.Empty counts as a missing app id, and the uniqueness query runs only when a
            // real GUID was given.
            if (proposedObj.IntegrationAppId == Guid.Empty)
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "IntegrationAppId");
            else if (await ct.Integration.AnyAsync(z => z.IntegrationAppId == proposedObj.IntegrationAppId && z.Id != proposedObj.Id))
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "IntegrationAppId");
        }
    }//eoc
}//eons
