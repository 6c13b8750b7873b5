using System.Collections.Generic;
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.DataList
{
    /// <summary>
    /// A data list that adds its own fixed filter to what the client asks for.
    /// </summary>
    internal interface IDataListInternalCriteria
    {
        List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria);
    }
}
