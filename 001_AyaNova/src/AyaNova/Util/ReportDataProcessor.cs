using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.Util
{
    /// <summary>
    /// Fetches the data of the selected records for a report from the Biz object of their type.
    /// </summary>
    internal static class ReportDataProcessor
    {
        /// <summary>
        /// One JSON object per id, in the order given; null when the type can't be reported on or
        /// the render job was cancelled. The Biz object works with the user's own roles (a customer
        /// user's work order report thus shows what a customer may see).
        /// </summary>
        internal static async Task<JArray> GetReportData(DataListSelectedRequest selectedRequest, long[] ids, AyContext ct, long userId, long userTranslationId, Guid jobId = default, bool requestIsCustomerWorkOrderReport = false)
        {
            selectedRequest.SelectedRowIds = ids;
            var roles = await ct.User.AsNoTracking().Where(z => z.Id == userId).Select(z => z.Roles).FirstOrDefaultAsync();
            var biz = BizObjectFactory.GetBizObject(selectedRequest.AType, ct, userId, roles, userTranslationId);
            if (biz is not IReportAbleObject reportAble)
                return null;
            return await reportAble.GetReportData(selectedRequest, jobId);
        }
    }
}
