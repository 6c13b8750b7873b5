using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// A biz object whose selected records can be exported.
    /// </summary>
    internal interface IExportAbleObject
    {
        Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId);
    }
}
