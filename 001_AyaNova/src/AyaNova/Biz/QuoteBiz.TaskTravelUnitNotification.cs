using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz
{

    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        //QUOTE ITEM TASK FIXUPS (quote, serial, tags)
        //
        //NOTE:  For child items this is used to update the name based on the parent ID's obj serial and type
        internal async Task TaskHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj)
        {
            var MyLogger = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            // Returns before any lookup or notification while seeding or migrating, so bulk-loaded
            // quote entries are neither renamed nor announced.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            MyLogger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            // Direct cast: a proposed object of any other type throws InvalidCastException here
            // rather than being skipped.
            var o = (QuoteItemTask)proposedObj;
            //get the name from the quote parent item serial and type code etc 
            var wid = await QuoteBiz.GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, o.QuoteItemId, ct);
            //For this item type there is a hard name, look it up
            var item = await ct.Quote.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // FirstOrDefaultAsync yields null when no quote matches the resolved parent id, so
            // this line throws NullReferenceException for an orphaned entry.
            o.Name = item.Serial.ToString();//<--NOTE: for Type field not applicable type we MUST put something in the proposed object otherwise it shows up as deleted
            // Tags are copied from the quote each time, replacing whatever tags the task itself
            // carried.
            o.Tags = item.Tags;

            //NOTIFICATIONS
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }


        //QUOTE ITEM TRAVEL FIXUPS  (quote, serial, tags)
        internal async Task TravelHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj)
        {
            var MyLogger = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            MyLogger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            // Direct cast: only QuoteItemTravel objects may reach this handler.
            var o = (QuoteItemTravel)proposedObj;
            //get the name from the quote parent item serial and type code etc 
            var wid = await QuoteBiz.GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, o.QuoteItemId, ct);
            //For this item type there is a hard name, look it up
            var item = await ct.Quote.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // Same null case as for tasks: a missing parent quote throws here before notifications
            // run.
            o.Name = item.Serial.ToString();//<--NOTE: for Type field not applicable type we MUST put something in the proposed object otherwise it shows up as deleted
            // Travel likewise takes the quote's tags, overwriting its own.
            o.Tags = item.Tags;

            //NOTIFICATIONS
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }


        //QUOTE ITEM UNIT FIXUPS (quote, serial)
        internal async Task UnitHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj)
        {
            var MyLogger = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            MyLogger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            // Direct cast: only QuoteItemUnit objects may reach this handler.
            var o = (QuoteItemUnit)proposedObj;
            //get the name from the quote parent item serial and type code etc 
            var wid = await QuoteBiz.GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, o.QuoteItemId, ct);
            //For this item type there is a hard name, look it up
            var item = await ct.Quote.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // Units take only the quote serial as name; Tags is queried but never assigned, so
            // unit tags stay as submitted.
            o.Name = item.Serial.ToString();//<--NOTE: for Type field not applicable type we MUST put something in the proposed object otherwise it shows up as deleted

            //NOTIFICATIONS
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

    }//eoc

}//eons
