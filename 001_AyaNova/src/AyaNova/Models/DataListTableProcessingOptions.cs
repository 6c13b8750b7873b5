using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.DataList;
using Newtonsoft.Json;

namespace AyaNova.Models
{
    //This class will be filled out from the query and what is held in the various records
    internal sealed class DataListTableProcessingOptions : DataListProcessingBase
    {
        /// <summary>
        /// Paging bounds. The constructor copies Limit and Offset from the request as given,
        /// including nulls.
        /// </summary>
        internal const int MaxPageSize = 1000;
        internal const int DefaultOffset = 0;
        internal const int DefaultLimit = 25;
        internal List<string> Columns { get; set; } = null!;
        internal int? Offset { get; set; } = null!;
        internal int? Limit { get; set; } = null!;
        internal List<string> HiddenAffectiveColumns { get; set; } = new List<string>(); //all columns used in filter or sort that aren't in view


        /// <summary>
        /// Steps run in order: request values, then view columns and sort, then filter, then
        /// built-in criteria. The hidden-column pass comes last because it reads all of these.
        /// </summary>
        internal DataListTableProcessingOptions(DataListTableRequest request, IDataListProcessing dataList, DataListColumnView savedView, DataListSavedFilter savedFilter, long userId, AuthorizationRoles userRoles)
        {
            Limit = request.Limit;
            Offset = request.Offset;
            ClientCriteria = request.ClientCriteria;
            DataListKey = request.DataListKey;
            ClientTimeStamp = request.ClientTimeStamp;

            //COLUMNS
            Columns = JsonConvert.DeserializeObject<List<string>>(savedView.Columns);

            //SORT            
            SortBy = JsonConvert.DeserializeObject<Dictionary<string, string>>(savedView.Sort);

            //FILTER 
            if (request.FilterId != 0 && savedFilter != null)
                Filter = JsonConvert.DeserializeObject<List<DataListFilterOption>>(savedFilter.Filter);

            //Add any internal filter parts
            List<DataListFilterOption> internalFilter = new List<DataListFilterOption>();
            // Built-in criteria are added whether or not a saved filter loaded, so the list's own
            // restrictions always join the user's filter.
            if (dataList is IDataListInternalCriteria)
            {
                internalFilter = ((IDataListInternalCriteria)dataList).DataListInternalCriteria(userId, userRoles, request.ClientCriteria);
            }
            foreach (var item in internalFilter)
                Filter.Add(item);

            SetHiddenAffectiveColumns(dataList);

        }//eo ctor

        //fill this out with columns requested / used by filter and sort
        internal List<string> AllUniqueColumnKeysReferenced
        {
            // Union drops duplicates. For example, view [a,b] and filter columns [b,c] give
            // [a,b,c]. Sort columns are not included.
            get
            {
                return Columns.Union(Filter.Select(z => z.Column).ToList()).ToList();
            }
        }

        /// <summary>
        /// Lists each filter or sort column that is outside the view, skipping "meta" pseudo
        /// columns. For example, view [name] with a filter and sort on city gives [city].
        /// </summary>
        internal void SetHiddenAffectiveColumns(IDataListProcessing dataList)
        {
            //HISTORICAL DATA ISSUE/QUIRK
            //
            //  If a user sends a command for a filter or sort on a column NOT IN VIEW then send over
            //  a SQL snippet for that column too so it works (otherwise we would get a "column not found in the dataset" error here
            //  when using columns from the dataset not in the view
            //
            foreach (string column in Filter.Select(z => z.Column).ToList())
            {
                //allow pseudo columns of any kind and only process valid columns
                if (column.StartsWith("meta")) continue;
                if (Columns.Contains(column)) continue;
                // Checking before adding keeps each column once, even if this method runs again.
                if (HiddenAffectiveColumns.Contains(column)) continue;
                HiddenAffectiveColumns.Add(column);
            }

            //do the same for SORT BY (any columns that have to be sorted by exist in output SQL)

            foreach (string column in SortBy.Keys.Select(z => z).ToList())
            {
                //allow pseudo columns of any kind and only process valid columns
                if (column.StartsWith("meta")) continue;
                if (Columns.Contains(column)) continue;
                if (HiddenAffectiveColumns.Contains(column)) continue;
                HiddenAffectiveColumns.Add(column);
            }

        }


    }//eoc
}//eons
