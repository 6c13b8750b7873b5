using System.Linq;
using System.Threading.Tasks;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Treats proposedObj as a QuoteItemScheduledUser. Any other type passed in throws an
        /// InvalidCastException.
        /// </summary>
        internal async Task ScheduledUserHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var logger = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            // Notifications are skipped entirely while seeding or migrating. The scheduled user's
            // name and tags are left unset in that case.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING) return;
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            #region virtual name for this item type for notifications and listviews

            bool isnew = currentObj == null;
            //special case these types of objects since they are a "child" of a child type and don't really have secondary info 
            //to display like other objects without having to make more SQL joins
            //Special case setting the serial for the worker scheduled
            QuoteItemScheduledUser u = (QuoteItemScheduledUser)proposedObj;
            // The scheduled user only holds its QuoteItemId, so the quote id has to be resolved
            // through the quote item first.
            ParentAndChildItemId pcid = await GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, u.QuoteItemId, this.ct);
            // AsNoTracking is used because only the serial and tags are read. If no quote matches,
            // quoteData is null and the next line throws.
            var quoteData = await this.ct.Quote.AsNoTracking().Where(x => x.Id == pcid.ParentId).Select(x => new { Serial = x.Serial, Tags = x.Tags }).FirstOrDefaultAsync();
            u.Name = $"{quoteData.Serial}";
            // The tags are assigned after the name so the notification sees the quote's number and
            // tags.
            u.Tags = quoteData.Tags;

            #endregion

            //generic handler
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, this.ct);
        }

    }//eoc
}//eons
