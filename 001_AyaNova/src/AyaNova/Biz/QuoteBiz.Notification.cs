/*
 * Adds data from the parent quote to the child records of a quote (items, expenses, labor and
 * loans) before they go to standard notification processing. For each handled type, it finds the
 * parent quote id with GetQuoteIdFromRelativeAsync, using the shared context ct. It then reads
 * that quote's Serial and Tags without tracking and copies some of them onto the proposed object.
 * Finally it hands the object to NotifyEventHelper.ProcessStandardObjectEvents.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.Models;
using Newtonsoft.Json.Linq;

namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {


        internal async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj)
        {
            var logger = AyaNova.Util.ApplicationLogging.CreateLogger<QuoteBiz>();
            // Returns before any lookup or notification while the server is seeding or migrating,
            // so those runs raise no notifications.
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

            switch (proposedObj.AyaType)
            {
                case AyaType.QuoteItem:
                    {
                        var ent = (QuoteItem)proposedObj;
                        // For a QuoteItem, the lookup starts from AyaType.Quote with the item's
                        // own QuoteId; ParentId of the result is the quote id queried next.
                        var qid = await GetQuoteIdFromRelativeAsync(AyaType.Quote, ent.QuoteId, ct);
                        // The read is untracked and projected to Serial and Tags only;
                        // FirstOrDefaultAsync yields null when no quote matches.
                        var obj = await ct.Quote.AsNoTracking().Where(x => x.Id == qid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();
                        // A found quote with serial 1005 gives Name "1005"; a missing quote gives
                        // "??". Tags are not copied for items.
                        if (obj != null)
                            ent.Name = obj.Serial.ToString();
                        else
                            ent.Name = "??";

                        await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
                        break;
                    }
                case AyaType.QuoteItemExpense:
                    {
                        var ent = (QuoteItemExpense)proposedObj;
                        // Expense, labor and loan records start the lookup from their QuoteItemId
                        // with AyaType.QuoteItem to reach the owning quote.
                        var qid = await GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, ent.QuoteItemId, ct);
                        var obj = await ct.Quote.AsNoTracking().Where(x => x.Id == qid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

                        // Only Tags are copied for expenses; Name is left unchanged.
                        ent.Tags = obj.Tags;

                        await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
                        break;
                    }

                case AyaType.QuoteItemLabor:
                    {
                        var ent = (QuoteItemLabor)proposedObj;
                        var qid = await GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, ent.QuoteItemId, ct);
                        var obj = await ct.Quote.AsNoTracking().Where(x => x.Id == qid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

                        // Labor and loan records get both the quote serial as Name and the quote's
                        // Tags.
                        ent.Name = obj.Serial.ToString();
                        ent.Tags = obj.Tags;

                        await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
                        break;
                    }
                case AyaType.QuoteItemLoan:
                    {
                        var ent = (QuoteItemLoan)proposedObj;
                        var qid = await GetQuoteIdFromRelativeAsync(AyaType.QuoteItem, ent.QuoteItemId, ct);
                        var obj = await ct.Quote.AsNoTracking().Where(x => x.Id == qid.ParentId).Select(x => new { x.Serial, x.Tags }).FirstOrDefaultAsync();

                        ent.Name = obj.Serial.ToString();
                        ent.Tags = obj.Tags;

                        await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
                        break;
                    }

                // Any other type raises no notification from this method.
                default: break;
            }
        }


    }//eoc
}//eons
