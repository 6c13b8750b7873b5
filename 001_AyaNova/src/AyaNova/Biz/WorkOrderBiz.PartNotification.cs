using System.Linq.Expressions;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;
internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
{
    /// <summary>
    /// Copies the parent work order's serial and tags onto a part before passing it to standard
    /// notification processing. Only WorkOrderItemPart is handled; other types pass through with no
    /// effect.
    /// </summary>
    private async Task PartHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
    {

        var logger = ApplicationLogging.CreateLogger<WorkOrderBiz>();
        // Seeding and migration return before any lookup, so no names, tags or notifications are
        // produced for data written in those modes.
        if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
        logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

        //NOTIFICATION PROCESSING FOR THIS OBJECT



        //NOTIFIABLE EVENTS AND DATA

        bool IsCreationEvent = currentObj == null;

        //Processing to get WO # and tags and put on the child being created:
        if (proposedObj.AyaType == AyaType.WorkOrderItemPart)
        {
            //GET WO ID
            var wIdPart = (WorkOrderItemPart)proposedObj;
            // The part only knows its work order item, so the item id is resolved to the owning
            // work order's id, returned as ParentId.
            var wid = await GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, wIdPart.WorkOrderItemId, ct);
            //GET WO SERIAL # AND TAGS AND POPULATE CHILD ITEM NAME/TAGS

            var WoSerialAndTags = await ct.WorkOrder
            .AsNoTracking()
            .Where(x => x.Id == wid.ParentId)
            .Select(x => new { x.Serial, x.Tags })
                .FirstOrDefaultAsync();
            // The serial becomes the part's Name, so notifications show the order number.
            wIdPart.Name = WoSerialAndTags.Serial.ToString();
            wIdPart.Tags = WoSerialAndTags.Tags;

            // Runs after Name and Tags are set so the notification sees the copied values.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
    }
    /// <summary>
    /// Same as the part handler, but for WorkOrderItemPartRequest, setting Name and Tags through
    /// the ICoreBizObjectModel interface.
    /// </summary>
    private async Task HandlePotentialNotificationEventForChild(ICoreBizObjectModel proposedObj, AyaEvent ayaEvent, ICoreBizObjectModel currentObj)
    {

        var logger = ApplicationLogging.CreateLogger<WorkOrderBiz>();
        if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
        logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

        //NOTIFICATION PROCESSING FOR THIS OBJECT



        //NOTIFIABLE EVENTS AND DATA

        bool IsCreationEvent = currentObj == null;

        //Processing to get WO # and tags and put on the child being created:
        //NOTE: don't use this "ForChild" version if child doesn't have a name property
        if (proposedObj.AyaType == AyaType.WorkOrderItemPartRequest)
        {
            //GET WO ID
            var wIdPart = (WorkOrderItemPartRequest)proposedObj;
            var wid = await GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, wIdPart.WorkOrderItemId, ct);
            //GET WO SERIAL # AND TAGS AND POPULATE CHILD ITEM NAME/TAGS

            var WoSerialAndTags = await ct.WorkOrder
            .AsNoTracking()
            .Where(x => x.Id == wid.ParentId)
            .Select(x => new { x.Serial, x.Tags })
                .FirstOrDefaultAsync();
            proposedObj.Tags = WoSerialAndTags.Tags;
            proposedObj.Name = WoSerialAndTags.Serial.ToString();

            // Called only for part requests, after the order's serial and tags are copied.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
    }
}
