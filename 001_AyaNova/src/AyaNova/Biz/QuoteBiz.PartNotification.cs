/*
 * Prepares quote child records (loans, outside services and parts) for notification processing.
 * Each of the three handlers follows the same steps. It skips all work while the server seeds or
 * migrates. It then finds the parent quote, copies that quote's serial and tags onto the record
 * passed in, and hands the record to the standard object event processing.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.DataList;
namespace AyaNova.Biz
{

    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Casts the proposed object to QuoteItemLoan, so callers must pass that type. The object
        /// is changed in place before notification.
        /// </summary>
        private async Task LoanHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            Microsoft.Extensions.Logging.ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            // Returns before any lookup or notification during seeding or migration, so no events
            // are raised then.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            var quoteItem = (QuoteItemLoan)proposedObj;
            // Resolves the parent quote of the record's quote item. Its ParentId is used to read
            // only Serial and Tags, untracked, so nothing read here is held for a later save.
            ParentAndChildItemId wid = await GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, quoteItem.QuoteItemId, ct);
            var quote = await ct.Quote.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // Name becomes the quote serial as text, so serial 1042 gives "1042". Tags become the
            // quote's tags, so the event carries the parent quote's identity.
            quoteItem.Name = quote.Serial.ToString();
            quoteItem.Tags = quote.Tags;

            //Notify standard object events happen here
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

        }//eoф
        /// <summary>
        /// Same steps as the loan handler, applied to QuoteItemOutsideService records.
        /// </summary>
        private async Task OutsideServiceHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            Microsoft.Extensions.Logging.ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            var quoteItem = (QuoteItemOutsideService)proposedObj;
            ParentAndChildItemId wid = await GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, quoteItem.QuoteItemId, ct);
            var quote = await ct.Quote.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            // Must come before event processing so notifications see the quote's serial and tags.
            quoteItem.Name = quote.Serial.ToString();
            quoteItem.Tags = quote.Tags;

            //Notify standard object events happen here
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

        }//eoф
        /// <summary>
        /// Same steps as the loan handler, applied to QuoteItemPart records.
        /// </summary>
        private async Task PartHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            Microsoft.Extensions.Logging.ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            var quoteItem = (QuoteItemPart)proposedObj;
            ParentAndChildItemId wid = await GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, quoteItem.QuoteItemId, ct);
            var quote = await ct.Quote.AsNoTracking().Where(x => x.Id == wid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
            quoteItem.Name = quote.Serial.ToString();
            quoteItem.Tags = quote.Tags;

            //Notify standard object events happen here
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

        }//eoф
    }//eoc
}//eons
