/*
 * Turns the selected part inventory row ids into a JSON array of rows from the part inventory list
 * view, for reports and exports. GetBiz takes user, translation and roles from the request, or
 * with no HTTP context uses user 1, the default translation and BizAdmin. GetReportData reads ids
 * in batches of 100; GetExportData returns the same data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using Newtonsoft.Json.Linq;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal class PartInventoryDataListBiz : BizObject, IReportAbleObject, IExportAbleObject
    {
        internal PartInventoryDataListBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.PartInventoryDataList;

        }

        internal static PartInventoryDataListBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if(httpContext != null)
                return new PartInventoryDataListBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));

            return new PartInventoryDataListBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId) {

        long[] idList = dataListSelectedRequest.SelectedRowIds;
        JArray ReportData = new JArray();

        while(idList.Any()){
        // The batch keeps reading the array as it was before reassignment, so 250 ids give batches
        // of 100, 100 and 50.
        var batch = idList.Take(100);
        idList = idList.Skip(100).ToArray();

        var dbResult = await ct.ViewPartInventoryList.AsNoTracking().Where(z => batch.Contains(z.PartInventoryId)).ToArrayAsync();        
	// Joining from the batch puts rows back in selection order, drops ids with no row and repeats
	// a row for a repeated id.
	var result = batch.Join(dbResult, id => id, z => z.PartInventoryId, (id, z) => z);

        foreach(var item in result)
        {
		// A stopped render job makes the whole call return null rather than partial data.
		if(!ReportRenderManager.KeepGoing(jobId))
		    return null;
		var jItem = JObject.FromObject(item);		
		ReportData.Add(jItem);
	}
	}
	return ReportData;
        }

	public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId) {
		return await GetReportData(dataListSelectedRequest, jobId);
	}

    }

}
