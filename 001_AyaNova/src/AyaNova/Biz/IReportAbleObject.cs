using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// A biz object that supplies the data of selected records to a report.
    /// </summary>
    internal interface IReportAbleObject
    {
        Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId);
    }
}
