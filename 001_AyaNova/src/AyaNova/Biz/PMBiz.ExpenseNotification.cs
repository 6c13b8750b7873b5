/*
 * Picks a contract for a new PM and prepares PM item expense events for notification. For the
 * contract, the customer's own unexpired contract wins; otherwise the head office's unexpired
 * contract is used; otherwise it stays null. For an expense event, nothing is done while seeding
 * or migrating. Otherwise the expense takes the tags of its parent PM and then goes to the
 * standard event processing.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.Models;
#pragma warning restore 1591

namespace AyaNova.Biz
{
    internal partial class PMBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        private async Task FetchContractIdForNewIfExists(PM newObj)
        {
            //convenience feature, client contract overrides head office contract
            mFetchedContractAlready = false;
            //default
            newObj.ContractId = null;
            // A CustomerId of zero leaves ContractId at the null default set just above.
            if (newObj.CustomerId != 0)
            {
                var cust = await ct.Customer.AsNoTracking().Where(z => z.Id == newObj.CustomerId).Select(z => new { z.HeadOfficeId, z.ContractId, z.ContractExpires }).FirstOrDefaultAsync();
                // Expiry is compared to the current UTC time, so an expired customer contract
                // falls through to the head office check.
                if (cust.ContractId != null && cust.ContractExpires > DateTime.UtcNow)
                {
                    newObj.ContractId = cust.ContractId;
                    return;
                }
                // A customer with no head office keeps a null ContractId.
                if (cust.HeadOfficeId == null)
                {
                    return;
                }
                var head = await ct.HeadOffice.AsNoTracking().Where(z => z.Id == cust.HeadOfficeId).Select(z => new { z.ContractId, z.ContractExpires }).FirstOrDefaultAsync();
                if (head.ContractId != null && head.ContractExpires > DateTime.UtcNow)
                {
                    newObj.ContractId = head.ContractId;
                }
            }
        }

        private async Task ExpenseHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
		{
			var log = ApplicationLogging.CreateLogger<PMBiz>();
			if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
				return; //do not trigger notifications during seed operation

			log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");

			bool isnew = currentObj == null;
			////////////////////////
			// TAGS
			//
			// PMItem expense tags are the tags on this PM
			var pitemex = (PMItemExpense)proposedObj;
			// Walks up from the expense's PMItemId to its PM, and ParentId holds that PM's id.
			var qid=await GetPMIdFromRelativeAsync(AyaType.PMItem, pitemex.PMItemId, ct);
			var pmTags=await ct.PM.AsNoTracking().Where(x=>x.Id==qid.ParentId).Select(x=>new{x.Serial,x.Tags}).FirstOrDefaultAsync();
			pitemex.Tags = pmTags.Tags;

			// EVENT HANDLING
			//Process all events generically - send emails, write notifications, mobile notifications etc
			await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);

		}
    }
}
