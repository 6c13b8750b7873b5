using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Event Notifications for PM item travel
        /// </summary>
        /// <param name="ayaEvent"></param>
        /// <param name="proposedObj"></param>
        /// <param name="currentObj"></param>
        /// <returns></returns>
        private async Task TravelHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var Logger = ApplicationLogging.CreateLogger<PMBiz>();
            // Nothing is raised while seeding or migrating, so bulk data loads fire no
            // notifications.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            Logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            // The caller must pass a PMItemTravel; any other type throws InvalidCastException
            // here.
            var pmItemTravelModel = (PMItemTravel)proposedObj;
            // A travel entry only holds its PMItem id, so this resolves it to the parent schedule
            // id, which is in ParentId.
            var wid = await GetPMIdFromRelativeAsync(AyaType.PMItem, pmItemTravelModel.PMItemId, ct);

            //need to grab populated values from this rather than the PMItem or it comes back empty as we can't count on cache state
            var newItemDetails = await ct.PM.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

            // This overwrites the entry's Name on the object itself, so notifications show the
            // parent schedule's serial as text rather than the entry's own name.
            pmItemTravelModel.Name = newItemDetails.Serial.ToString();
            pmItemTravelModel.Tags = newItemDetails.Tags;

            // The labels set above must be in place before this call, because it is handed the
            // same proposedObj.
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

        /// <summary>
        /// Event Notifications for PM item units
        /// </summary>
        /// <param name="ayaEvent"></param>
        /// <param name="proposedObj"></param>
        /// <param name="currentObj"></param>
        /// <returns></returns>
        private async Task UnitHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var Logger = ApplicationLogging.CreateLogger<PMBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            Logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            var pmItemUnitModel = (PMItemUnit)proposedObj;
            var wid = await GetPMIdFromRelativeAsync(AyaType.PMItem, pmItemUnitModel.PMItemId, ct);
            //need to grab populated values from this rather than the PMItem or it comes back empty as we can't count on cache state
            var newItemDetails = await ct.PM.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // Unit entries take only the schedule serial as their Name; their Tags are left as
            // they are.
            pmItemUnitModel.Name = newItemDetails.Serial.ToString();

            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }
    }
}
