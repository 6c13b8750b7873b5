using System.Threading.Tasks;

namespace AyaNova.Biz
{
    /// <summary>
    /// A biz object whose records can appear in search results.
    /// </summary>
    internal interface ISearchAbleObject
    {
        Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType);
    }
}
