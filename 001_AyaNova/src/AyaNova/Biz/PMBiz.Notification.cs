/*
 * Four hook handlers prepare a PM child object (an item, or an item's labor, loan or outside
 * service record) for notification processing. Each returns early while the server is seeding or
 * migrating and logs the event at debug level. It then reads the parent PM's serial and tags with
 * a read-only query on the shared ct context and copies the serial onto the proposed object as its
 * Name. The labor, loan and outside service handlers also copy the tags. Finally each handler
 * passes the object to NotifyEventHelper.ProcessStandardObjectEvents. Items carry their parent PM
 * id directly, while the other three records first resolve it through GetPMIdFromRelativeAsync
 * from their PMItemId.
 */
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace AyaNova.Biz
{
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        /// <summary>
        /// Handles a PMItem, and unlike the other three handlers it copies only the serial, not the
        /// tags, from the parent PM.
        /// </summary>
        internal async Task ItemHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj = null, ICoreBizObjectModel currentObj = null)
        {
            var _logger = AyaNova.Util.ApplicationLogging.CreateLogger<PMBiz>();
            // Skipping here means no notifications are raised for records created or changed in
            // bulk during seeding or migration.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            // proposedObj is dereferenced here before the cast, so callers pass a non-null object.
            _logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            bool isNew = currentObj == null;
            var wObj = (PMItem)proposedObj;
            // The item carries its parent PMId directly, which selects the PM row below.
            var qid = wObj.PMId;
            //We need to get PM serial another way because wobj.PM will be empty
            var PMSerial = await ct.PM.AsNoTracking().Where(x => x.Id == qid).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // The serial becomes the display name; a PM with serial 42 gives Name "42", and a
            // missing PM row gives "??".
            wObj.Name = PMSerial != null ? PMSerial.Serial.ToString() : "??";
            // Called only after Name is set, so any notification built from proposedObj shows the
            // parent PM's serial.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }//eo handlenotificationevent



        //hook handler
        internal async Task LaborHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj = null, ICoreBizObjectModel currentObj = null)
        {
            var _logger = AyaNova.Util.ApplicationLogging.CreateLogger<PMBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            _logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            bool isNew = currentObj == null;
            var wObj = (PMItemLabor)proposedObj;
            // Labor refers to its PMItem rather than the PM, so the PM id is found from the item;
            // the returned ParentId selects the PM row below.
            var wid = await GetPMIdFromRelativeAsync(AyaType.PMItem, wObj.PMItemId, ct);
            //We need to get PM serial another way because wobj.PM will be empty
            var PMSerial = await ct.PM.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            wObj.Name = PMSerial != null ? PMSerial.Serial.ToString() : "??";
            // The parent PM's tags replace the record's own, so tag-based subscriptions are
            // matched against the PM's tags.
            wObj.Tags = PMSerial.Tags;
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }//eo handlenotificationevent


        //hook handler
        internal async Task LoanHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj = null, ICoreBizObjectModel currentObj = null)
        {
            var _logger = AyaNova.Util.ApplicationLogging.CreateLogger<PMBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            _logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            bool isNew = currentObj == null;
            var wObj = (PMItemLoan)proposedObj;
            // A loan record resolves its PM from its PMItemId the same way as labor.
            var wid = await GetPMIdFromRelativeAsync(AyaType.PMItem, wObj.PMItemId, ct);
            //We need to get PM serial another way because wobj.PM will be empty
            var PMSerial = await ct.PM.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            wObj.Name = PMSerial.Serial.ToString();
            wObj.Tags = PMSerial.Tags;
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }//eo handlenotificationevent



        //hook handler
        internal async Task OutsideServiceHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj = null, ICoreBizObjectModel currentObj = null)
        {
            var _logger = AyaNova.Util.ApplicationLogging.CreateLogger<PMBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            _logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            bool isNew = currentObj == null;
            var wObj = (PMItemOutsideService)proposedObj;
            // Outside service records resolve their PM through the item in the same way.
            var wid = await GetPMIdFromRelativeAsync(AyaType.PMItem, wObj.PMItemId, ct);
            //We need to get PM serial another way because wobj.PM will be empty
            var PMSerial = await ct.PM.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            wObj.Name = PMSerial.Serial.ToString();
            wObj.Tags = PMSerial.Tags;
            // The hand-off comes last, after both Name and Tags have been overwritten from the PM.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }//eo handlenotificationevent


    }//eoc
}//eons
