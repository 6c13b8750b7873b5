using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AyaNova.Util;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;

namespace AyaNova.Biz
{
    ///<Summary>
    ///BIZ layer object
    ///For managing WorkOrders, sub items and units
    ///Pretty high security object
    ///</Summary>
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        /// <summary>
        /// Labels a changed item task with its work order's serial and tags, then runs standard
        /// notification processing.
        /// </summary>
        public async Task TaskHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var logger = ApplicationLogging.CreateLogger<WorkOrderBiz>();
            // Seeding and migrating write data in bulk, so no notification events are raised then.
            if ((ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING))
                return;
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            var isNew = currentObj == null;

            //WORK ORDER STANDARD PROCESSING
            WorkOrderItemTask o = (WorkOrderItemTask)proposedObj;
            // Tasks hang off a work order item, so the item id is resolved to its parent work
            // order.
            var wid = await WorkOrderBiz.GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, o.WorkOrderItemId, ct);
            // Only Serial and Tags are read, untracked, because they are copied rather than saved
            // back.
            var r = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

            // Serial becomes the name shown in notifications, so serial 1042 gives "1042".
            o.Name = r.Serial.ToString();
            // Copying the work order's tags lets tag-filtered subscriptions match the task.
            o.Tags = r.Tags;

            // Runs after labeling so the standard processing sees the new name and tags.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

        /// <summary>
        /// Same labeling and processing as for tasks, for travel entries.
        /// </summary>
        public async Task TravelHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var logger = ApplicationLogging.CreateLogger<WorkOrderBiz>();
            if ((ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING))
                return;
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            var isNew = currentObj == null;

            //WORK ORDER STANDARD PROCESSING
            WorkOrderItemTravel o = (WorkOrderItemTravel)proposedObj;
            var wid = await WorkOrderBiz.GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, o.WorkOrderItemId, ct);
            var r = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

            o.Name = r.Serial.ToString();
            o.Tags = r.Tags;

            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

        /// <summary>
        /// Same serial labeling and processing, for units.
        /// </summary>
        public async Task UnitHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var logger = ApplicationLogging.CreateLogger<WorkOrderBiz>();
            if ((ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING))
                return;
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            var isNew = currentObj == null;

            //WORK ORDER STANDARD PROCESSING
            WorkOrderItemUnit o = (WorkOrderItemUnit)proposedObj;
            var wid = await WorkOrderBiz.GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, o.WorkOrderItemId, ct);
            var r = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

            o.Name = r.Serial.ToString();

            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

#if AY_OUT // foreign fragment (Core.CustomField, RSC/RC/RNM, ParseMapToFirstHandAsync); no caller
        //ENSURE ALL REPORTABLE PROPS ARE INITIALIZED
        async Task InitializeReportableProps(WorkOrderItemUnit o, bool populateForReporting)
        {
            //Stringize the custom fields if there are any
            o.RSC = o.ServiceCustom == null ? null : AyaNova.Core.CustomField.Stringize(null, o.ServiceCustom, populateForReporting);
            // A null custom field stays null instead of becoming an empty string.
            o.RC = o.Custom == null ? null : AyaNova.Core.CustomField.Stringize(null, o.Custom, populateForReporting);

            //other simple properties
            var otask = await ct.WorkOrderItem.AsNoTracking().Where(z => z.Id == o.WorkOrderItemId).FirstOrDefaultAsync<WorkOrderItem>();
            // A work order item's ParentId is its work order id.
            o.WorkOrderId = otask.ParentId;
            o.WorkOrderItemId = otask.Id;
            // Item name fills the item descriptor shown on reports.
            o.WorkOrderItemDescriptor = otask.Name;

            //notes map
            if (o.Notes?.Count > 0)
                o.RNM = await ParseMapToFirstHandAsync(NoteBiz.GetFirstNoteIdByAttachment(ct, AyaType.WorkOrderItemUnit, o.Id));
        }
#endif
    }//eoc
}//eons
