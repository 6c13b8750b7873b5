using System.Collections.Generic;
using System.Threading.Tasks;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// A biz object that imports records; returns one line of text per problem or result.
    /// </summary>
    internal interface IImportAbleObject
    {
        Task<List<string>> ImportData(AyImportData importData);
    }
}
