using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using static AyaNova.Core.License;
using Microsoft.AspNetCore.Http;

namespace AyaNova.Biz
{
    ///<summary>
    ///Workorder business logic
    ///</summary>
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
    }
}
