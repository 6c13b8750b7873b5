using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AyaNova.Biz;

namespace AyaNova.Models
{
    internal static class DataListSelectedRequestExtensions
    {
        /// <summary>
        /// The ids of the rows a selected request stands for: the rows the client picked, or when
        /// it picked none, every row of its data list under its saved filter.
        /// </summary>
        internal static async Task<long[]> RehydrateIdList(this DataListSelectedRequest selectedRequest, AyContext ct, AuthorizationRoles userRoles, ILogger log, long userId, long userTranslationId)
        {
            if (selectedRequest.SelectedRowIds != null && selectedRequest.SelectedRowIds.Length > 0)
                return selectedRequest.SelectedRowIds;
            return await DataListSelectedProcessingOptions.RehydrateIdList(selectedRequest, ct, userRoles, log, userId, userTranslationId);
        }
    }
}
