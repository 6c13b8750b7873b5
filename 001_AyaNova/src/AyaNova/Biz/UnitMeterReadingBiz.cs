/*
 * Handles unit meter readings: creating them after validation, fetching them, indexing them for
 * search, supplying report and export rows, and raising notifications when the meter changes by a
 * large amount. CreateAsync validates first and stops if any error was recorded. Otherwise it
 * saves the reading, logs a Created event, indexes the Notes and Meter text, and then checks
 * notification subscriptions. Reports and exports share one path, which loads the selected rows in
 * batches of 100 and fills display fields through a per-instance lookup cache. GetBiz takes the
 * user from the request, or uses user 1 with BizAdmin roles when there is no HTTP context.
 */
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using AyaNova.Api.Controllers;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz
{

    internal class UnitMeterReadingBiz : BizObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        //Visualization cache
        private VizCache vc = new VizCache();



        //************************************************
        //****** CRUD ********


        //CONSTRUCTOR
        internal UnitMeterReadingBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            // These base-class fields supply the user, translation and roles used by event
            // logging, search indexing and error handling in every method below.
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.UnitMeterReading;
        }

    
        //STANDARD BIZ OBJECT FACTORY GET BIZ
        internal static UnitMeterReadingBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
            {
                // The user id, translation id and roles are all read from the request's Items
                // collection.
                return new UnitMeterReadingBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
            }
            else
            {
                //Background service context? default to admin
                return new UnitMeterReadingBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
            }
        }


      
        //EXISTS
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.UnitMeterReading.AnyAsync(z => z.Id == id);
        }


        //CREATE
        internal async Task<UnitMeterReading> CreateAsync(UnitMeterReading newObject)
        {
            // ValidateAsync records problems through AddError instead of throwing, so HasErrors is
            // the only signal; on failure the caller gets null and nothing is saved.
            await ValidateAsync(newObject);
            if (HasErrors)
                return null;
            //All good, create the event
            await ct.UnitMeterReading.AddAsync(newObject);

            // The event log, search index and notification check below all use newObject.Id, so
            // they run after the save.
            await ct.SaveChangesAsync();

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            //INDEX THIS FOR SEARCH
            await SearchIndexAsync(newObject, true);

            // This must come after the save, because the notification check reads the stored
            // readings and skips the newest one, expecting it to be this reading.
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }



        //GET
        internal async Task<UnitMeterReading> GetAsync(long id, bool logTheGetEvent = true)
        {
            // Returns null when no row has this id, and the entity comes back untracked.
            UnitMeterReading ret = await ct.UnitMeterReading.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);

            // A Retrieved event is logged only for a found row when the flag is true;
            // GetSearchResultSummary passes false so that building summaries logs nothing.
            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);

            return ret;
        }




        //INDEX AND SEARCH
        private async Task SearchIndexAsync(UnitMeterReading obj, bool isNew)
        {
            Search.SearchIndexProcessObjectParameters parms = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            //customize the object digest to suit this 
            DigestSearchText(obj, parms);

            // The flag chooses between first-time keyword processing and updated keyword
            // processing; CreateAsync passes true.
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(parms);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(parms);
        }


        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            // If the id is not found, obj is null and DigestSearchText adds nothing, so an empty
            // parameter set is returned.
            DigestSearchText(obj, p);
            return p;
        }


        public void DigestSearchText(UnitMeterReading obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
            {
                searchParams.AddText(obj.Notes)
                    .AddText(obj.Meter);
            }
        }





        #region REPORT
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            //LOOP the idlist and sideload the data
            var ReportData = new JArray();

            // Ids are consumed 100 at a time; for example, 250 selected ids give queries of 100,
            // 100 and 50.
            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();

                var d = await ct.UnitMeterReading.AsNoTracking().Where(z =>
                                    batch.Contains(z.Id)
                                ).ToArrayAsync();

                // The join puts the rows back in the order of the selected ids. Ids with no row
                // drop out, and an id repeated within a batch yields its row once per repeat.
                var dWithGuaranteedOrder = from id in batch
                                           join z in d on id equals z.Id
                                           select z;
                d = null;

                foreach (var p in dWithGuaranteedOrder)
                {
                    //Bail if report cancelled
                    if (!Util.ReportRenderManager.KeepGoing(jobId))
                        return null;
                    await PopulateVizFields(p);
                    ReportData.Add(JObject.FromObject(p));
                }
            }
            vc.Clear();
            return ReportData;
        }

        //Populate the Viz values for special fields
        private async Task PopulateVizFields(UnitMeterReading o)
        {
            //SERIAL (CONTAINER)
            if (!vc.Has("unitserial", o.UnitId))
            {
                // Stores the unit's serial, or null if no unit matches, so later readings for the
                // same unit reuse it.
                vc.Add(await ct.Unit.AsNoTracking().Where(x => x.Id == o.UnitId).Select(x => x.Serial).FirstOrDefaultAsync(), "unitserial", o.UnitId);
            }
            o.UnitViz = vc.Get("unitserial", o.UnitId);

            // WorkOrderViz is filled only for readings linked to a work order item unit; otherwise
            // it keeps its loaded value.
            if (o.WorkOrderItemUnitId != null)
            {
                if (!vc.Has("woserial", o.WorkOrderItemUnitId))
                {
                    vc.Add((await WorkOrderBiz.GetWorkOrderSerialFromRelativeAsync(AyaType.WorkOrderItemUnit, o.WorkOrderItemUnitId.Value, ct)).ToString(), "woserial", o.WorkOrderItemUnitId);
                }
                o.WorkOrderViz = vc.Get("woserial", o.WorkOrderItemUnitId);
            }
        }
        #endregion //IReportableObject

        #region IExportAbleObject
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            // Export rows are identical to report rows, including the cancellation and viz
            // behaviour.
            return await GetReportData(dataListSelectedRequest, jobId);
        }
        #endregion IExportAbleObject


        //************************************************
        //****** VALIDATION ********

        //VALIDATION

        private async Task ValidateAsync(UnitMeterReading proposedObj)
        {
            // The checks run in order, and each of the first three returns on failure, so at most
            // one of those errors is recorded and the meter check runs only if they pass.
            var u = await ct.Unit.AsNoTracking().FirstOrDefaultAsync(z => z.Id == proposedObj.UnitId);

            if (u == null)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.UnitId), "Unit not found with that id");
                return;
            }

            if (!u.Metered)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.UnitId), "This is not a metered unit, reading cannot be saved");
                return;
            }

            if (proposedObj.WorkOrderItemUnitId is not null)
            {
                bool exists = await ct.WorkOrderItemUnit.AnyAsync(z => z.Id == proposedObj.WorkOrderItemUnitId);
                if (!exists)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.WorkOrderItemUnitId), "work order item unit record was not found");
                    return;
                }
            }

            // Zero is accepted; only values below zero are rejected.
            if (proposedObj.Meter < 0)
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, nameof(proposedObj.Meter), "Negative meter readings not supported");
            }
        }


        //handle notify events
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, UnitMeterReading proposedObj)
        {
            var log = Util.ApplicationLogging.CreateLogger<UnitMeterReadingBiz>();

            // No notifications are raised while the server is seeding or migrating data.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            // Loads every subscription for this event type; the active-user and tag filters are
            // applied per subscription below.
            var subscriptions = await ct.NotifySubscription.AsNoTracking().Where(z =>
                                        z.EventType == NotifyEventType.UnitMeterReadingMultipleExceeded).ToListAsync();

            if (subscriptions.Count == 0)
                return;


            var unit = await ct.Unit.AsNoTracking().Where(x => x.Id == proposedObj.UnitId).Select(x => new { x.Name, x.Serial, x.Tags }).FirstOrDefaultAsync();
            foreach (var sub in subscriptions)
            {
                if (!await UserBiz.UserIsActive(sub.UserId)) continue;
                if (!NotifyEventHelper.ObjectHasAllSubscriptionTags(unit.Tags, sub.Tags))
                    continue;
                // Takes the second-newest reading for the unit by MeterDate, which is the one
                // before the newly saved reading when that reading carries the latest date.
                var prevReading = await ct.UnitMeterReading.AsNoTracking()
                    .Where(z => z.UnitId == proposedObj.UnitId)
                    .OrderByDescending(z => z.MeterDate)
                    .Skip(1)
                    .Take(1)
                    .FirstOrDefaultAsync();

                // With no earlier reading the comparison is against zero, so a first reading of
                // 150 meets a threshold of 100.
                long prevReadingMeterVal = 0;
                if (prevReading != null)
                    prevReadingMeterVal = prevReading.Meter;

                //get the difference which will be the meter 'units' dependent on unit units of measure
                var metdif = Math.Abs(proposedObj.Meter - prevReadingMeterVal);
                if (metdif >= sub.DecValue)
                {
                    var men = new NotifyEvent();
                    men.EventType = NotifyEventType.UnitMeterReadingMultipleExceeded;
                    men.UserId = sub.UserId;
                    men.AyaType = AyaType.UnitMeterReading;
                    men.ObjectId = proposedObj.Id;
                    men.NotifySubscriptionId = sub.Id;
                    men.Name = unit.Serial + ", " + unit.Name;
                    men.DecValue = metdif;
                    await ct.NotifyEvent.AddAsync(men);
                    log.LogDebug($"Adding NotifyEvent:  [{men.ToString()}]");

                    // The save happens inside the loop, once for each subscription that triggers.
                    await ct.SaveChangesAsync();
                }
            }
        }

    }//eoc
}
