/*
 * Resolves a selected-rows datalist request to the matching row ids. RehydrateIdList loads the
 * user's saved column view and, when a filter id is given, the saved filter. It then looks up the
 * datalist by key, checks the user's roles, builds these options and passes them to
 * DataListFetcher.GetIdListResponseAsync.
 */
using AyaNova.Biz;
using AyaNova.DataList;
using EnumsNET;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AyaNova.Models
{
    /// <summary>
    /// Processing options for the selected rows of a datalist
    /// </summary>
    public class DataListSelectedProcessingOptions : DataListProcessingBase
    {
        internal DataListSelectedProcessingOptions(DataListSelectedRequest request, IDataListProcessing dataList, DataListColumnView savedView, DataListSavedFilter savedFilter, long userId, AuthorizationRoles userRoles)
        {
            ClientCriteria = request.ClientCriteria;
            DataListKey = request.DataListKey;
            ClientTimeStamp = request.ClientTimeStamp;
            // Sort comes only from the saved view's JSON, so savedView must not be null here.
            SortBy = JsonConvert.DeserializeObject<Dictionary<string, string>>(savedView.Sort);

            // The saved filter replaces the base constructor's empty list only when a filter id
            // was sent and the filter was found. Otherwise the empty list stays, so the AddRange
            // below still has a list to append to.
            if (request.FilterId != 0 && savedFilter != null)
                Filter = JsonConvert.DeserializeObject<List<DataListFilterOption>>(savedFilter.Filter);

            //criteria the list itself requires for this user
            var internalCriteria = new List<DataListFilterOption>();
            // Only lists that implement IDataListInternalCriteria add per-user criteria; for any
            // other list nothing is appended.
            if (dataList is IDataListInternalCriteria criteriaList)
                internalCriteria = criteriaList.DataListInternalCriteria(userId, userRoles, request.ClientCriteria);
            // The list's own criteria are appended after the saved filter, so both sets are
            // applied together.
            Filter.AddRange(internalCriteria);
        }

        /// <summary>
        /// Get the id list of the rows matching a selected datalist request
        /// </summary>
        public static async Task<long[]> RehydrateIdList(DataListSelectedRequest selectedRequest, AyContext ct, AuthorizationRoles userRoles, ILogger log, long userId, long userTranslationId)
        {
            var viewBiz = new DataListColumnViewBiz(ct, userId, userTranslationId, userRoles);
            var savedView = await viewBiz.GetAsync(userId, selectedRequest.DataListKey, true);

            DataListSavedFilter savedFilter = null;
            if (selectedRequest.FilterId != 0)
            {
                var filterBiz = new DataListSavedFilterBiz(ct, userId, userTranslationId, userRoles);
                savedFilter = await filterBiz.GetAsync(selectedRequest.FilterId);
            }

            var dataList = DataListFactory.GetAyaDataList(selectedRequest.DataListKey, userTranslationId);
            if (dataList == null)
                throw new ArgumentOutOfRangeException($"DataList \"{selectedRequest.DataListKey}\" specified does not exist");

            // The user needs at least one of the list's allowed roles, not all of them.
            if (!userRoles.HasAnyFlags(dataList.AllowedRoles))
                throw new UnauthorizedAccessException($"DataList \"{selectedRequest.DataListKey}\" required Roles not found for this user");

            var processingOptions = new DataListSelectedProcessingOptions(selectedRequest, dataList, savedView, savedFilter, userId, userRoles);
            return await DataListFetcher.GetIdListResponseAsync(ct, processingOptions, dataList, userRoles, log, userId, selectedRequest.ReportDesignerSample);
        }
    }
}
