using System;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.Controllers;
using System.Data;
using System.Data.Common;

namespace AyaNova.Biz
{
    internal static class EventLogProcessor
    {
        private const int DEFAULT_EVENT_LIMIT = 20;

        /// <summary>
        /// Create a new event in the database
        /// </summary>
        /// <param name="newEvent"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        internal static async Task LogEventToDatabaseAsync(Event newEvent, AyContext ct)
        {
            await ct.Event.AddAsync(newEvent);
            await ct.SaveChangesAsync();
        }

        /// <summary>
        /// Deletes the eventlog for an object being deleted
        /// </summary>
        /// <param name="ayaType"></param>
        /// <param name="ayId"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        internal static async Task DeleteObjectLogAsync(long userId, AyaType ayaType, long ayId, string textra, AyaNova.Models.AyContext ct)
        {
            // The delete runs straight against the database and is not part of the tracked
            // changes, so it takes effect before the Deleted event below is saved. That Deleted
            // event is therefore the only entry left for the object afterwards.
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aevent where ayatype = {ayaType} and ayid={ayId}");

            // The id goes into the text because the object is gone, and a name lookup on this log
            // could no longer find it.
            await ct.Event.AddAsync(new Event(userId, ayId, ayaType, AyaEvent.Deleted, $"{textra} (id {ayId})"));

            await ct.SaveChangesAsync();
        }


        /// <summary>
        /// Get log from database for specified AyaNova object
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        internal static async Task<EventLogController.ObjectEventLog> GetLogForObjectAsync(EventLogController.EventLogOptions opt, long translationId, AyaNova.Models.AyContext ct)
        {
            var ret = new EventLogController.ObjectEventLog();

            // When no limit is given, a page holds 20 events. An offset of 40 with the default
            // limit returns events 41 to 60, newest first.
            int useLimit = opt.Limit ?? DEFAULT_EVENT_LIMIT;
            int useOffset = opt.Offset ?? 0;

            // AsNoTracking is used because these rows are only read for display and never saved
            // back.
            var query = ct.Event.Select(z => z).AsNoTracking();

            //Filter by
            query = query.Where(z => z.AyId == opt.AyId && z.AyaType == opt.AyaType);

            //order by decending
            query = query.OrderByDescending(z => z.Created);


            //LIMIT AND PAGING using SKIP AND TAKE            
            query = query.Skip(useOffset).Take(useLimit);

            //EXECUTE
            var dbevents = await query.ToArrayAsync();

            //get the name of the user who did the event
            //USE RAW DIRECT DISPOSABLE CONNECTION TO DB for performance and load scalability
            using (DbCommand command = ct.Database.GetDbConnection().CreateCommand())
            {
                //Will reuse EXISTING CONNECTION even when opening a new
                ct.Database.OpenConnection();

                // Each item looks up its user's name through the same command, so a page of 20
                // makes 20 name lookups plus one for the object itself.
                ret.Events = dbevents.Select(z => new EventLogController.ObjectEventLogItem() 
                    { 
                        Date = z.Created, 
                        UserId = z.UserId, 
                        Event = z.AyEvent, 
                        Textra = z.Textra, 
                        Name = BizObjectNameFetcherDirect.Name(AyaType.User, z.UserId, translationId, command) 
                    })
                    .ToArray();
                // The object's own name is looked up once, separately from the per-event user
                // names.
                ret.Name = BizObjectNameFetcherDirect.Name(opt.AyaType, opt.AyId, translationId, command);
                return ret;
            }
        }


        /// <summary>
        /// Get log from database for specified user
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        internal static async Task<EventLogController.UserEventLog> GetLogForUserAsync(EventLogController.UserEventLogOptions opt, long translationId, AyaNova.Models.AyContext ct)
        {
            var ret = new EventLogController.UserEventLog();

            int useLimit = opt.Limit ?? DEFAULT_EVENT_LIMIT;
            int useOffset = opt.Offset ?? 0;

            var query = ct.Event.Select(z => z).AsNoTracking();

            //Filter by
            query = query.Where(z => z.UserId == opt.UserId);

            //order by decending
            query = query.OrderByDescending(z => z.Created);


            //LIMIT AND PAGING using SKIP AND TAKE            
            query = query.Skip(useOffset).Take(useLimit);

            //EXECUTE
            var dbevents = await query.ToArrayAsync();

            //USE RAW DIRECT DISPOSABLE CONNECTION TO DB for performance and load scalability
            using (DbCommand command = ct.Database.GetDbConnection().CreateCommand())
            {
                //Will reuse EXISTING CONNECTION even when opening a new
                ct.Database.OpenConnection();
                ret.Events = dbevents.Select(z => new EventLogController.UserEventLogItem()
                {
                    Date = z.Created,
                    AType = z.AyaType,
                    ObjectId = z.AyId,
                    Event = z.AyEvent,
                    Textra = z.Textra,
                    Name = BizObjectNameFetcherDirect.Name(z.AyaType, z.AyId, translationId, command)
                })
                .ToArray();
                // The log's title is the user's name, while each item above names the object that
                // was acted on.
                ret.Name = BizObjectNameFetcherDirect.Name(AyaType.User, opt.UserId, translationId, command);
                return ret;
            }
        }


        /// <summary>
        /// Delete all existing events for object in question and replace with two new created and modified events with original timestamps
        /// and named creator and modifier
        /// Used for importing v7 data which does not contain the eventlog log
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        internal static async Task V7_Modify_LogAsync(EventLogController.V7Event ev, AyaNova.Models.AyContext ct)
        {
            //first kill any/all evenlogs for this object in question
            //ok now create a new create event and a modification event
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aevent where ayatype = {ev.AyaType} and ayid={ev.AyId}");

            // Each call saves on its own, so the Created event is stored before the Modified one.
            // The SaveChanges after them has nothing left to write.
            await LogEventToDatabaseAsync(new Event(ev.Creator, ev.AyId, ev.AyaType, AyaEvent.Created, ev.Created), ct);
            await LogEventToDatabaseAsync(new Event(ev.Modifier, ev.AyId, ev.AyaType, AyaEvent.Modified, ev.Modified), ct);

            await ct.SaveChangesAsync();
        }









    }//eo class EventLogProcessor




}//eons
