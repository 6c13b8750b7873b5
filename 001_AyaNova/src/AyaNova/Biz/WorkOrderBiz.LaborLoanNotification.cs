/*
 * Work order labor and loan items are prepared for notification processing. Each method finds the
 * item's parent work order through its work order item, copies that work order's serial and tags
 * onto the item, and then passes it to the standard object event processing. Both methods do
 * nothing while the server is seeding or migrating.
 */
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {

        /// <summary>
        /// Labor items take the name and tags of their work order before standard events are processed
        /// </summary>
        /// <param name="proposedObj"></param>
        /// <returns></returns>
        internal async Task LaborHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {

            var _logger = AyaNova.Util.ApplicationLogging.CreateLogger<WorkOrderBiz>();
            // While seeding or migrating the method returns at once, so no events are processed
            // and nothing is logged.
            if (!ServerBootConfig.SEEDING && !ServerBootConfig.MIGRATING)
            {
                _logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            }
            else
            { return; }

            // proposedObj must be a WorkOrderItemLabor, because a direct cast of any other type
            // throws.
            WorkOrderItemLabor o = (WorkOrderItemLabor)proposedObj;
            // A labor row only refers to its work order item, so the work order is found through
            // that item; ParentId holds the work order id.
            var wid = await GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, o.WorkOrderItemId, ct);
            // The projection reads only Serial and Tags, and AsNoTracking keeps the work order out
            // of the shared context's change tracking.
            var WorkorderInfo = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { Serial = x.Serial, Tags = x.Tags }).FirstOrDefaultAsync();
            // The serial becomes the item's name as text, so serial 1042 gives "1042".
            o.Name = WorkorderInfo.Serial.ToString();
            o.Tags = WorkorderInfo.Tags;

            // The item was changed in place first, so standard event processing sees the work
            // order's name and tags.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

        /// <summary>
        /// Loan items take the name and tags of their work order before standard events are processed
        /// </summary>
        /// <param name="proposedObj"></param>
        /// <returns></returns>
        internal async Task LoanHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {

            var _logger = AyaNova.Util.ApplicationLogging.CreateLogger<WorkOrderBiz>();
            if (!ServerBootConfig.SEEDING && !ServerBootConfig.MIGRATING)
            {
                _logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            }
            else
            { return; }

            // The steps match the labor method, but proposedObj must be a WorkOrderItemLoan.
            WorkOrderItemLoan o = (WorkOrderItemLoan)proposedObj;
            var wid = await GetWorkOrderIdFromRelativeAsync(AyaType.WorkOrderItem, o.WorkOrderItemId, ct);
            var WorkorderInfo = await ct.WorkOrder.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { Serial = x.Serial, Tags = x.Tags }).FirstOrDefaultAsync();
            o.Name = WorkorderInfo.Serial.ToString();
            o.Tags = WorkorderInfo.Tags;

            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

    }    //eoc

}  //eons
