/*
 * Stores report definitions and turns a report request into a PDF file. The create, import, update
 * and delete methods validate names, save through the shared database context, write event log
 * entries and keep the search index in step, and deletion runs inside one transaction together
 * with its cleanup. Rendering has two stages: RequestRenderReport checks the report, the caller's
 * rights and the client metadata, then queues an OpsJob whose JobInfo holds the request as JSON.
 * The job runner later reaches DoRenderJob through HandleJobAsync, which rebuilds that request,
 * fetches the data, drives a headless browser through script loading, pre-render, Handlebars
 * compilation and PDF printing, and checks ReportRenderManager between steps so a cancel or time
 * out stops the work. Errors build up on the object through AddError, and callers check HasErrors
 * or a null or false result.
 */
using System.Collections.Immutable;
using Newtonsoft.Json.Linq;
using AyaNova.Models;
using AyaNova.Util;
using AyaNova.Api.ControllerHelpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using EnumsNET;
using System.Text;
using PuppeteerSharp;
using PuppeteerSharp.Media;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;

/// <summary>
/// Business object for Report records, also used as the handler for report render jobs and as a
/// search result source.
/// </summary>
internal class ReportBiz : BizObject, IJobObject, ISearchAbleObject
{
    /// <summary>
    /// Every later call uses the stored user id, translation id and roles for event log entries,
    /// role checks and the search language.
    /// </summary>
    internal ReportBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
    {
        ct = dbcontext;
        UserId = currentUserId;
        UserTranslationId = userTranslationId;
        CurrentUserRoles = UserRoles;
        BizType = AyaType.Report;
    }

    /// <summary>
    /// With an HTTP context the identity comes from the request items. Without one, as in
    /// background work, the object acts as user id 1 with the default translation and BizAdmin
    /// roles.
    /// </summary>
    internal static ReportBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
    {
        if (httpContext != null)
            return new ReportBiz(ct, UserIdFromContext.Id(httpContext.Items), UserTranslationIdFromContext.Id(httpContext.Items), UserRolesFromContext.Roles(httpContext.Items));
        return new ReportBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
    }

    internal async Task<bool> ExistsAsync(long id)
    {
        return await ct.Report.AnyAsync(z => z.Id == id);
    }


    /// <summary>
    /// Validation runs before the add, so nothing reaches the database when there are errors.
    /// SaveChangesAsync runs before the event log entry so that newObject.Id holds the stored
    /// record's id when it is logged and indexed.
    /// </summary>
    internal async Task<Report> CreateAsync(Report newObject)
    {
        //Validate object
        await ValidateAsync(newObject, null);
        // Returns null on validation failure. The caller reads the reasons from the collected
        // errors.
        if (HasErrors) return null;

        //all clear, proceed
        await ct.Report.AddAsync(newObject);

        //SAVE
        await ct.SaveChangesAsync();

        //EVENT LOG ENTRY
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

        // Indexing as new runs after the save so the keywords are tied to the stored id.
        await SearchIndexAsync(newObject, true);

        return newObject;
    }

    /// <summary>
    /// Builds a Report from the JSON, then searches for a free name. Each clash asks
    /// UniqueNameBuilder for a candidate with the counter 1, 2, 3 and so on, capped at 255
    /// characters, until no report has that name. In skip mode the first clash returns true with
    /// nothing saved, so the caller cannot tell a skip from an import by the result.
    /// </summary>
    internal async Task<bool> ImportAsync(JObject o, bool skipIfAlreadyPresent = false)
    {
        var newObject = o.ToObject<Report>();


        //Ensure name unique by adding "(n)" to end if there is a conflict
        var proposedName = (string)o["Name"];
        var newUniqueName = proposedName;
        bool alreadyExists = true;
        long i = 1;
        do
        {
            // This check looks across every report of any AType. ValidateAsync later checks the
            // name only within the report's own AType.
            alreadyExists = await ct.Report.AnyAsync(z => z.Name == newUniqueName);
            if (alreadyExists)
            {
                // In skip mode an existing name counts as done and ends the import at once.
                if (!skipIfAlreadyPresent)
                    newUniqueName = StringUtil.UniqueNameBuilder(proposedName, i++, 255);
                else
                    return true;
            }

        } while (alreadyExists);
        newObject.Name = newUniqueName;

        //Validate object
        await ValidateAsync(newObject, null);
        // Returns false when validation fails, for example on a blank name or a clash within the
        // same AType.
        if (HasErrors) return false;

        //all clear, proceed
        await ct.Report.AddAsync(newObject);

        //SAVE
        await ct.SaveChangesAsync();

        //EVENT LOG ENTRY
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

        // The information log line is written only in skip mode.
        if (skipIfAlreadyPresent)
        {
            var log = ApplicationLogging.CreateLogger<ReportBiz>();
            log.LogInformation($"Stock report '{proposedName}' imported");
        }

        return true;
    }


    /// <summary>
    /// Reads without tracking, so the returned entity is detached from the context. A Retrieved
    /// event is logged only when a record was found and logTheGetEvent is true. Internal callers
    /// pass false so their own reads are not logged.
    /// </summary>
    internal async Task<Report> GetAsync(long id, bool logTheGetEvent = true)
    {
        var ret = await ct.Report.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);
        //EVENT LOG ENTRY
        if (logTheGetEvent && ret != null)
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
        return ret;
    }


    /// <summary>
    /// Uses two concurrency guards. First the caller's Concurrency token is compared with the
    /// stored one, and then a DbUpdateConcurrencyException is caught in case the row changed
    /// between this read and the save.
    /// </summary>
    internal async Task<Report> PutAsync(Report putObject)
    {
        //get dbversion
        Report dbObject = await GetAsync(putObject.Id, false);
        // A missing record stops the update with NOT_FOUND on the id field.
        if (dbObject == null)
        {
            AddError(ApiErrorCode.NOT_FOUND, "id");
            return null;
        }

        //check for concurrency conflict
        if (dbObject.Concurrency != putObject.Concurrency)
        {
            // A token mismatch means the caller edited an older copy, so nothing is written.
            AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
            return null;
        }

        //Validate
        await ValidateAsync(putObject, dbObject);
        // Validation compares the proposed values against the stored record; name uniqueness
        // leaves out the record's own id.
        if (HasErrors) return null;

        //proceed and udate the db object with the caller's changes
        ct.Replace(dbObject, putObject);

        //SAVE
        try
        {
            await ct.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException)
        {
            // After a failed save this existence check tells the two cases apart. If the row was
            // deleted meanwhile the error is NOT_FOUND; if it still exists the error is
            // CONCURRENCY_CONFLICT.
            var stillExists = await ExistsAsync(putObject.Id);
            if (!stillExists)
                AddError(ApiErrorCode.NOT_FOUND, "generalerror");
            else
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
            return null;
        }

        //EVENT LOG ENTRY
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

        // Re-indexes from putObject, which holds the values that were just saved.
        await SearchIndexAsync(putObject, false);

        return putObject;
    }


    /// <summary>
    /// Runs review removal, the report delete, event log cleanup, keyword removal and attachment
    /// removal inside one transaction. Any early return happens before CommitAsync, so disposing
    /// the transaction at the end of the using block rolls back the work done so far.
    /// </summary>
    internal async Task<bool> DeleteAsync(long id)
    {
        using (var txn = await ct.Database.BeginTransactionAsync())
        {
            // The read is not logged as a Retrieved event, because the record is about to be
            // removed.
            var dbObject = await GetAsync(id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                return false;
            }

            // Blocks the delete when a notification subscription or the global default customer
            // work order report setting refers to this report.
            await ValidateCanDelete(dbObject);
            if (HasErrors) return false;

            // Reviews attached to this report are deleted one at a time through ReviewBiz, which
            // is handed the same transaction. The first failure stops the loop and reports that
            // review's errors as a child object error.
            var reviewIds = await ct.Review.AsNoTracking().Where(x => x.AType == AyaType.Report && x.ObjectId == id).Select(x => x.Id).ToListAsync();
            if (reviewIds.Count() > 0)
            {
                var bizReview = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                foreach (var ItemId in reviewIds)
                {
                    if (!await bizReview.DeleteAsync(ItemId, txn))
                    {
                        AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {bizReview.GetErrorsAsString()}");
                        return false;
                    }
                }
            }

            //DELETE THE OBJECT ITSELF
            ct.Report.Remove(dbObject);
            // The report row is removed and saved before its log, keywords and attachments are
            // cleared.
            await ct.SaveChangesAsync();

            //EVENT LOG ENTRY - Object deleted event because there's no handler for delete Biz objects in event logger (there's no biz context to delete)
            await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);

            //remove all search index keywords for this object
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);

            //remove any file attachments for this object
            await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

            // Commits only after every cleanup step has succeeded.
            await txn.CommitAsync();

            return true;
        }
    }


    //FIND report (for selection list, the go to this AyaType)
    internal async Task<List<NameIdItem>> GetReportListAsync(AyaType aType)
    {
        // Selects the active reports of one type, sorted by name in the database. The role filter
        // below runs in memory, because it compares each report's Roles flags with the current
        // user's roles.
        var theList = await ct.Report.AsNoTracking()
        .Where(z => z.AType == aType && z.Active == true)
        .Select(z => new { id = z.Id, name = z.Name, roles = z.Roles })
        .OrderBy(z => z.name)
        .ToListAsync();

        // A report is kept when the user holds at least one of the role flags set on it. The order
        // by name is preserved.
        List<NameIdItem> ret = new List<NameIdItem>();

        //Compare against user roles to exclude any that are restricted
        foreach (var item in theList)
            if (CurrentUserRoles.HasAnyFlags(item.roles))//EnumsNet!
                ret.Add(new NameIdItem { Name = item.name, Id = item.id });

        return ret;
    }

    //SEARCH INDEX UPDATE
    //
    private async Task SearchIndexAsync(Report obj, bool isNew)
    {
        // The parameters carry the user's translation id, and the isNew flag picks between the new
        // and updated keyword processing.
        var searchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, this.BizType);
        DigestSearchText(obj, searchParams);
        if (isNew) await Search.ProcessNewObjectKeywordsAsync(searchParams);
        else await Search.ProcessUpdatedObjectKeywordsAsync(searchParams);
    }


    //--------------------------------------
    /// <summary>
    /// Report search result summary
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
    {
        // Loads without logging a read event. If the report is missing, DigestSearchText adds
        // nothing and an empty parameter object is returned.
        var obj = await GetAsync(id, false);
        var searchParams = new Search.SearchIndexProcessObjectParameters();
        DigestSearchText(obj, searchParams);
        return searchParams;
    }

    /// <summary>
    /// Does nothing for a null report, so GetSearchResultSummary can pass a missing record through
    /// it.
    /// </summary>
    public void DigestSearchText(Report obj, Search.SearchIndexProcessObjectParameters searchParams)
    {
        if (obj != null)
        {
            // Indexes every text field of the report, including template, style and script bodies,
            // so a search can match words inside report code.
            searchParams.AddText(obj.Notes)
                        .AddText(obj.Name)
                        .AddText(obj.Template)
                        .AddText(obj.Style)
                        .AddText(obj.JsPrerender)
                        .AddText(obj.JsHelpers)
                        .AddText(obj.HeaderTemplate)
                        .AddText(obj.FooterTemplate)
                        ;
        }
    }

    //
    //-------------------------------------------------------
    private async Task ValidateAsync(Report proposedObj, Report currentObj)
    {
        // Validation adds errors rather than throwing. Callers check HasErrors afterwards.
        bool isNew = currentObj == null;

        //Name required
        if (string.IsNullOrWhiteSpace(proposedObj.Name))
            AddError(ApiErrorCode.VALIDATION_REQUIRED, "Name");

        //Name unique
        if (!PropertyHasErrors("Name"))
        {
            // A name must be unique only within the same AType, and the record's own id is left
            // out. So "Summary" can exist once for work orders and once for customers, and an
            // update that keeps its name still passes.
            var uniquenessTestResult = await ct.Report.AnyAsync(z => z.Name == proposedObj.Name && z.AType == proposedObj.AType && z.Id != proposedObj.Id);
            if (uniquenessTestResult)
                AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "Name");
        }

    }
    /// <summary>
    /// Both reference checks always run, so a delete can report two referential integrity errors at
    /// once. Each error carries the translated name of the object that blocks it.
    /// </summary>
    private async Task ValidateCanDelete(Report inObj)
    {
        //referential integrity

        var hasThisChild = await ct.NotifySubscription.AnyAsync(z => z.LinkReportId == inObj.Id);
        if (hasThisChild)
        {
            // The blocking object's name is translated for the current user before it goes into
            // the error.
            var blockingObjectName = await Translate("NotifySubscription");
            AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", blockingObjectName);
        }

        // The global settings row's default customer work order report also blocks deletion of the
        // report it points to.
        var hasDefaultSettingsReport = await ct.GlobalBizSettings.AnyAsync(z => z.CustomerDefaultWorkOrderReportId == inObj.Id);
        if (hasDefaultSettingsReport)
        {
            var blockingObjectName = await Translate("GlobalSettings");
            AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", blockingObjectName);
        }
    }


    /// <summary>
    /// Turns the selected request into a concrete id list, filtered by the user's roles, and passes
    /// it to ReportDataProcessor with no job id. It returns the raw data for the designer instead
    /// of a render.
    /// </summary>
    public async Task<JArray> GetReportDataForReportDesigner(DataListSelectedRequest selectedRequest)
    {
        var _log = ApplicationLogging.CreateLogger("UserBiz::GetReportData");
        // The id list is built here under the current user's roles, so the data only covers
        // records that this user's rehydration returns.
        long[] ids = await selectedRequest.RehydrateIdList(ct, CurrentUserRoles, _log, UserId, UserTranslationId);
        return await AyaNova.Util.ReportDataProcessor.GetReportData(selectedRequest, ids, ct, UserId, UserTranslationId);
    }



    /// <summary>
    /// The same data fetch used by a render job, with the job id and the customer work order flag
    /// passed through. The result can be null, which DoRenderJob treats as a failure.
    /// </summary>
    public async Task<JArray> GetReportData(DataListSelectedRequest selectedRequest, System.Guid jobId, bool requestIsCustomerWorkOrderReport = false)
    {
        var log = ApplicationLogging.CreateLogger("UserBiz::GetReportData");

        //Rehydrate selected request
        long[] ids = await selectedRequest.RehydrateIdList(ct, CurrentUserRoles, log, UserId, UserTranslationId);

        // A null result is only logged here. The job error is written by the caller.
        var ReportData = await AyaNova.Util.ReportDataProcessor.GetReportData(selectedRequest, ids, ct, UserId, UserTranslationId, jobId, requestIsCustomerWorkOrderReport);
        if (ReportData == null)
        {
            log.LogDebug("GetReportData finished but returned NULL");
        }
        else
            log.LogDebug($"GetReportData finished with {ids.Length} requested, {ReportData.Count} returned");
        return ReportData;
    }


    //Report render request: queue a render job and return its id
    public async Task<Guid?> RequestRenderReport(DataListReportRequest reportRequest, DateTime renderTimeOutExpiry, string apiUrl, string userName)
    {

        // Returns the queued job's id, or null. Not every null path adds an error: the customer
        // path returns null without one when the work order or its default report is missing.
        var _log = ApplicationLogging.CreateLogger("ReportBiz::RequestRenderReport");
        _log.LogDebug($"report id {reportRequest.ReportId}, timeout @ {renderTimeOutExpiry.ToString()}");

        // When the override is set, apiUrl is replaced by it with trailing whitespace and every
        // trailing slash removed and "/api/v8/" added, so a value ending in "//" still gets a
        // single slash. Requests made under the customer notification user name keep the caller's
        // apiUrl.
        if (!string.IsNullOrWhiteSpace(ServerBootConfig.AYANOVA_REPORT_RENDER_API_URL_OVERRIDE))
        {
            if (userName != "CUSTOMER NOTIFICATION - NO USER")
            {
                apiUrl = ServerBootConfig.AYANOVA_REPORT_RENDER_API_URL_OVERRIDE.TrimEnd().TrimEnd('/') + "/api/v8/";
            }
        }

        //Is this a Customer User WorkOrder report request?
        var customerUserWorkOrderReportRequest = false;

        // A report id of -100 selects the customer user work order path. The first selected row id
        // is treated as a work order id, and the report to use comes from that customer user's
        // effective rights.
        if (reportRequest.ReportId == -100)
        {
            _log.LogDebug("customer user report requested");

            // Reads only the work order's Tags, which the effective rights check takes. No
            // matching row gives null.
            var theWOid = await ct.WorkOrder.AsNoTracking()
            .Where(x => x.Id == reportRequest.SelectedRowIds[0])
            .Select(x => x.Tags).FirstOrDefaultAsync();

            // Returns null without an error when no work order with that id exists.
            if (theWOid == null) return null;  // crap out if WO id was not found

            var effective = await UserBiz.CustomerUserEffectiveRightsAsync(UserId, theWOid);
            // Reading Value on an empty nullable throws InvalidOperationException. That exception
            // is how this path finds out that no default work order report is set, and it returns
            // null.
            try
            {
                reportRequest.ReportId = effective.ThisWOEffectiveWOReportId.Value;
                customerUserWorkOrderReportRequest = true;
            }
            catch (System.InvalidOperationException)
            {
                //Nullable object must have a value. -- no default WO report set for this client
                return null;
            }


        }
        _log.LogDebug("get report from db");

        // Looks up the report that will actually be used, which on the customer path is the id
        // found just above.
        var report = await ct.Report.FirstOrDefaultAsync(z => z.Id == reportRequest.ReportId);
        if (report == null)
        {
            AddError(ApiErrorCode.NOT_FOUND, "id");
            return null;
        }

        //Ensure AType is always correct since the caller expects to get whatever type is the current
        if (reportRequest.AType == AyaType.NoType)
            reportRequest.AType = report.AType;

        //Authorized get user roles
        var userRoles = CurrentUserRoles;
        //Is user authorized
        if ((!customerUserWorkOrderReportRequest) && (!Authorized.HasReadFullRole(userRoles, report.AType)))
        {
            _log.LogDebug("bail: user unauthorized");
            AddError(ApiErrorCode.NOT_AUTHORIZED, null, $"User not authorized for {report.AType} type object");
            return null;
        }
        // ClientMeta is required because the render job embeds it in the page and reads PDFDate
        // and PDFTime from it for headers and footers.
        if (reportRequest.ClientMeta == null)
        {
            _log.LogDebug("bail: ClientMeta parameter is missing");
            AddError(ApiErrorCode.VALIDATION_MISSING_PROPERTY, null, "ClientMeta parameter is missing and required to render report");
            return null;
        }

        //get "include descendants" (really just for WO reports, isn't needed for anything else, still tho it's desirable thing)
        //* from the report so that's it's looked up from there and not hard coded in the client
        reportRequest.IncludeWoItemDescendants = report.IncludeWoItemDescendants;

        //rehydrate the id's
        if (reportRequest.SelectedRowIds.Length == 0)
            reportRequest.SelectedRowIds = await reportRequest.RehydrateIdList(ct, userRoles, _log, UserId, UserTranslationId);

        //create job
        var reportInfo = $"LT:Report id: \"{reportRequest.ReportId}\" LT:{reportRequest.AType} ({reportRequest.SelectedRowIds.Length}) LT:User {userName}";

        // The four property names here are the keys DoRenderJob reads back from JobInfo, so
        // renaming one breaks the job. Because the id list is rehydrated beforehand, the job
        // carries concrete ids rather than a filter.
        var meta = JObject.FromObject(new { reportRequest, requestIsCustomerWorkOrderReport = customerUserWorkOrderReportRequest, apiUrl, userName });

        // The render itself does not run here. It runs when the job runner passes this job to
        // HandleJobAsync.
        var job = new OpsJob
        {
            Name = reportInfo,
            AType = AyaType.Report,
            JobType = JobType.RenderReport,
            SubType = JobSubType.NotSet,
            Exclusive = false,
            JobInfo = meta.ToString()

        };
        // The job is added before the event log entry, and its GId is what the client uses to
        // follow or cancel the render.
        await JobsBiz.AddJobAsync(job);

        //EVENT LOG ENTRY
        await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, 0, AyaType.ServerJob, AyaEvent.Created, reportInfo), ct);

        // The client uses this id to poll the job's log for the output file name or to cancel it.
        return job.GId;
    }

    /// <summary>
    /// Handle report render request
    /// </summary>
    /// <param name="job"></param>
    /// <returns></returns>
    public async Task DoRenderJob(OpsJob job)
    {

        // Runs one queued render from start to finish and records the outcome in the job log and
        // status: Completed with a file name, or Failed with an error, console output or a time
        // out entry.
        var log = ApplicationLogging.CreateLogger("ReportBiz::DoRenderJob");

        //Before anything ELSE
        //set job status to running
        await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
        //register it for later manual cancellation
        ReportRenderManager.AddJob(job.GId, log);


        log.LogDebug("Start; rehydrate job " + job.Name);



        //Break in relevant parts:  (note that contains a list of ID to work on)   : the type of report being requested, wehter it's only a subset ID  (drag and drop)
        var meta = JObject.Parse(job.JobInfo);

        // Reads back the four keys written by RequestRenderReport.
        var reportRequest = meta["reportRequest"].ToObject<DataListReportRequest>();
        var RequestIsCustomerWorkOrderReport = meta["requestIsCustomerWorkOrderReport"].ToObject<bool>();
        var apiUrl = meta["apiUrl"].ToObject<string>();
        var userName = meta["userName"].ToObject<string>();

        //Get report format info for the header footer and stuff all at once
        var report = await ct.Report.FirstOrDefaultAsync(z => z.Id == reportRequest.ReportId);
        // A report deleted since queuing fails the job with a rendererror entry naming the report
        // id.
        if (report == null)
        {
            await JobsBiz.LogJobAsync(job.GId, $"rendererror:error,\"LT:ErrorAPI2010 LT:Report({reportRequest.ReportId})\"");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Failed);
            return;
        }

        // KeepGoing is checked before each costly step. When it reports false the method returns
        // without changing the job status here.
        if (!ReportRenderManager.KeepGoing(job.GId))
        {
            return;
        }

        //Get the data from the DB (it'll take a while potentially)
        log.LogDebug("Getting report data now");

        // Passes the job id so the data fetch can be tied to this render. The customer flag comes
        // from the queued metadata.
        var ReportData = await GetReportData(reportRequest, job.GId, RequestIsCustomerWorkOrderReport);

        if (!ReportRenderManager.KeepGoing(job.GId))
        {
            //Stopped processing because report render was cancelled or timed out
            return;
        }

        // A null data set fails the job, and the log entry holds whatever errors this object has
        // collected.
        if (ReportData == null)
        {
            log.LogDebug("bail: ReportData == null");
            await JobsBiz.LogJobAsync(job.GId, $"rendererror:error,\"{GetErrorsAsString()}\"");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Failed);
            return;
        }

        if (!ReportRenderManager.KeepGoing(job.GId))
            return;

        log.LogDebug("Initializing report rendering system");
        // A blank browser path means the PuppeteerSharp default browser is used and fetched below.
        // Otherwise the configured executable is used.
        var useDownloadedBrowser = true;

        if (string.IsNullOrWhiteSpace(ServerBootConfig.AYANOVA_REPORT_RENDER_BROWSER_PATH))
        {
            log.LogDebug("Using default browser (downloaded)");
        }
        else
        {
            log.LogDebug($"Using user specified browser at {ServerBootConfig.AYANOVA_REPORT_RENDER_BROWSER_PATH}");
            useDownloadedBrowser = false;
        }

        // Folder holding the report JavaScript files that are loaded into every render page.
        var ReportJSFolderPath = Path.Combine(ServerBootConfig.AYANOVA_CONTENT_ROOT_PATH, "resource", "rpt");

        var lo = new LaunchOptions
        {
            Headless = true
        };

        if (!useDownloadedBrowser)
            lo.ExecutablePath = ServerBootConfig.AYANOVA_REPORT_RENDER_BROWSER_PATH;
        else
        {
            log.LogDebug($"Calling browserFetcher download async now:");
            // Downloads the default browser through PuppeteerSharp's BrowserFetcher before
            // launching it.
            await new BrowserFetcher().DownloadAsync();
        }

        // The configured parameters replace these defaults rather than adding to them. Splitting
        // on spaces with empty entries removed means "--a  --b" gives the two arguments "--a" and
        // "--b".
        var browserParams = "--headless --no-sandbox ";
        if (!string.IsNullOrWhiteSpace(ServerBootConfig.AYANOVA_REPORT_RENDER_BROWSER_PARAMS))
        {
            log.LogDebug($"AYANOVA_REPORT_RENDER_BROWSER_PARAMS will be used: {ServerBootConfig.AYANOVA_REPORT_RENDER_BROWSER_PARAMS}");
            lo.Args = ServerBootConfig.AYANOVA_REPORT_RENDER_BROWSER_PARAMS.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }
        else
        {
            log.LogDebug($"AYANOVA_REPORT_RENDER_BROWSER_PARAMS not set, using defaults '{browserParams}'");
            lo.Args = browserParams.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        //will be the catpure from the render page console logs
        StringBuilder PageLog = new StringBuilder();


        if (!ReportRenderManager.KeepGoing(job.GId))
            return;

        log.LogDebug("Launching headless Browser and new page now:");

        // The page that opens with the browser is reused instead of creating a new one. Both are
        // disposed when the using blocks end.
        using (var browser = await Puppeteer.LaunchAsync(lo))
        {
            var pages = await browser.PagesAsync();

            using (var page = pages[0])
            {
                //Register process id now that it's known
                ReportRenderManager.SetProcess(job.GId, browser.Process.Id, log);

                //timeout - 0 = infinite since the rendering is managed by AyaNova anyway
                page.DefaultTimeout = 0;

                // The outer try has a finally that closes the page and browser and unregisters the
                // job whatever happened. The inner catches turn each kind of failure into a job
                // log entry and the Failed status.
                try
                {
                    try
                    {
                        //Capture page console log async
                        page.Console += (sender, args) =>
                        {
                            // Console output from the page is collected into PageLog by severity,
                            // so report script messages can be logged and returned to the client
                            // if the render fails.
                            switch (args.Message.Type)
                            {
                                case ConsoleType.Error:
                                    try { PageLog.AppendLine($"ERROR: {args.Message.Text}"); }
                                    catch { }
                                    break;
                                case ConsoleType.Warning:
                                    PageLog.AppendLine($"WARNING: {args.Message.Text}");
                                    break;
                                default:
                                    PageLog.AppendLine($"INFO: {args.Message.Text}");
                                    break;
                            }
                        };

                        log.LogDebug("Preparing page: adding base reporting scripts to page");

                        if (!ReportRenderManager.KeepGoing(job.GId))
                            return;

                        // The base scripts load in a fixed order: ay-hb, ay-md, ay-pf, ay-bc when
                        // needed, then ay-report. After that ayRegisterHelpers is evaluated, so
                        // the helpers are registered only once all of them are present.
                        await page.AddScriptTagAsync(new AddTagOptions
                        {
                            Path = Path.Combine(ReportJSFolderPath, "ay-hb.js")
                        });

                        await page.AddScriptTagAsync(new AddTagOptions
                        {
                            Path = Path.Combine(ReportJSFolderPath, "ay-md.js")
                        });

                        await page.AddScriptTagAsync(new AddTagOptions
                        {
                            Path = Path.Combine(ReportJSFolderPath, "ay-pf.js")
                        });

                        // ay-bc.js is added only when the text "ayBC " appears in the template or
                        // in the report's helper script.
                        if (report.Template.Contains("ayBC ") || report.JsHelpers.Contains("ayBC "))
                        {
                            await page.AddScriptTagAsync(new AddTagOptions
                            {
                                Path = Path.Combine(ReportJSFolderPath, "ay-bc.js")
                            });
                        }

                        //Data and helper functions for reports specific to reporting
                        await page.AddScriptTagAsync(new AddTagOptions
                        {
                            Path = Path.Combine(ReportJSFolderPath, "ay-report.js")
                        });

                        // Runs only after all base scripts are loaded.
                        await page.EvaluateExpressionAsync("ayRegisterHelpers();");

                        if (!ReportRenderManager.KeepGoing(job.GId))
                            return;

                        log.LogDebug("Preparing page: adding this report's scripts, style and templates to page");
                        //NOTE: JsPrerender is required for the asynchronous pre-render data functionality, if absent then there is no pre-render step
                        //So since it's required give it a default async function to ensure it's there as required
                        if (string.IsNullOrWhiteSpace(report.JsPrerender))
                        {
                            // This default returns the data unchanged, so reports without their
                            // own pre-render step still give ayPreRender a function to call.
                            report.JsPrerender = "async function ayPrepareData(reportData){return reportData;}";
                        }
                        await page.AddScriptTagAsync(new AddTagOptions
                        {
                            Content = report.JsPrerender
                        });
                        //This is optional helpers
                        if (!string.IsNullOrWhiteSpace(report.JsHelpers))
                        {
                            // Helper script content is added only when the report has some. It
                            // loads after the pre-render script.
                            await page.AddScriptTagAsync(new AddTagOptions
                            {
                                Content = report.JsHelpers
                            });
                        }

                        log.LogDebug("Preparing page: adding Client meta data");

                        // Indented JSON of the client metadata, placed directly into the script
                        // text as a JavaScript object literal.
                        var clientMeta = reportRequest.ClientMeta.ToString(Formatting.Indented);

                        //SERVER META DATA GETS ADDED
                        log.LogDebug("Preparing page: adding Server meta data");

                        // SingleOrDefaultAsync expects at most one logo row. Each flag becomes
                        // true only when that size of image is stored.
                        var tplLogo = await ct.Logo.AsNoTracking().SingleOrDefaultAsync();
                        var HasSmallLogo = "false";
                        var HasMediumLogo = "false";
                        var HasLargeLogo = "false";
                        if (tplLogo != null)
                        {
                            // The flags are the strings "true" and "false", written without quotes
                            // into the script so they become JavaScript booleans.
                            if (tplLogo.Small != null) HasSmallLogo = "true";
                            if (tplLogo.Medium != null) HasMediumLogo = "true";
                            if (tplLogo.Large != null) HasLargeLogo = "true";
                        }

                        // The postal and street address flags become true only when the cached
                        // address text is not blank.
                        var carryPostAddress = "false";
                        if (!string.IsNullOrWhiteSpace(ServerGlobalBizSettings.Cache.PostAddress))
                            carryPostAddress = "true";
                        var carryStreetAddress = "false";
                        if (!string.IsNullOrWhiteSpace(ServerGlobalBizSettings.Cache.Address))
                            carryStreetAddress = "true";


                        // Built as a JavaScript object literal rather than JSON. Text values sit
                        // inside backtick template literals, and latitude and longitude are
                        // written as a number or the word null, so a missing latitude gives
                        // "CompanyLatitude:null".
                        var serverMeta = $"{{ayApiUrl:`{apiUrl}`, HasSmallLogo:{HasSmallLogo}, HasMediumLogo:{HasMediumLogo}, HasLargeLogo:{HasLargeLogo},CompanyName: `{AyaNova.Core.License.ActiveKey.RegisteredTo}`,CompanyWebAddress:`{ServerGlobalBizSettings.Cache.WebAddress}`,CompanyEmailAddress:`{ServerGlobalBizSettings.Cache.EmailAddress}`,CompanyPhone1:`{ServerGlobalBizSettings.Cache.Phone1}`,CompanyPhone2:`{ServerGlobalBizSettings.Cache.Phone2}`,HasPostalAddress:{carryPostAddress},CompanyPostAddress:`{ServerGlobalBizSettings.Cache.PostAddress}`,CompanyPostCity:`{ServerGlobalBizSettings.Cache.PostCity}`,CompanyPostRegion:`{ServerGlobalBizSettings.Cache.PostRegion}`,CompanyPostCountry:`{ServerGlobalBizSettings.Cache.PostCountry}`,CompanyPostCode:`{ServerGlobalBizSettings.Cache.PostCode}`,HasStreetAddress:{carryStreetAddress},CompanyAddress:`{ServerGlobalBizSettings.Cache.Address}`,CompanyCity:`{ServerGlobalBizSettings.Cache.City}`,CompanyRegion:`{ServerGlobalBizSettings.Cache.Region}`,CompanyCountry:`{ServerGlobalBizSettings.Cache.Country}`,CompanyAddressPostal:`{ServerGlobalBizSettings.Cache.AddressPostal}`,CompanyLatitude:{(ServerGlobalBizSettings.Cache.Latitude==null ? "null":ServerGlobalBizSettings.Cache.Latitude.ToString())},CompanyLongitude:{(ServerGlobalBizSettings.Cache.Longitude==null ? "null":ServerGlobalBizSettings.Cache.Longitude.ToString())}}}";



                        log.LogDebug("Preparing page: adding Report meta data");
                        string CustomFieldsTemplate = "null";
                        // The custom field definition is found by using the report's type name as
                        // the form key. Its template text is inserted as it is, and the literal
                        // null is used when no record exists.
                        var customFieldsRecord = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == report.AType.ToString());
                        if (customFieldsRecord != null)
                            CustomFieldsTemplate = customFieldsRecord.Template;

                        // DataListKey is serialized by JsonConvert so it becomes a quoted string,
                        // or "" when null. The selected ids become one comma-joined string, so ids
                        // 3, 7 and 9 give `3,7,9`.
                        var reportMeta = $"{{Id:{report.Id},Name:`{report.Name}`,Notes:`{report.Notes}`,AType:`{report.AType}`,CustomFieldsDefinition:{CustomFieldsTemplate},DataListKey:{JsonConvert.SerializeObject(reportRequest.DataListKey ?? "")},SelectedRowIds: `{String.Join(",", reportRequest.SelectedRowIds)}`}}";



                        // Defines a global AYMETA object holding the report, client and server
                        // metadata, so page scripts can reach it outside the pre-render call.
                        await page.AddScriptTagAsync(new AddTagOptions
                        {
                            Content = $"var AYMETA={{ ayReportMetaData:{reportMeta}, ayClientMetaData:{clientMeta}, ayServerMetaData:{serverMeta}  }}"
                        });

                        if (!ReportRenderManager.KeepGoing(job.GId))
                            return;


                        // The data array is written out as JSON text next to the same three
                        // metadata objects, and the whole object is passed as the argument to
                        // ayPreRender.
                        var JSON = $"{{ ayReportData:{ReportData}, ayReportMetaData:{reportMeta}, ayClientMetaData:{clientMeta}, ayServerMetaData:{serverMeta} }}";
                        log.LogDebug($"ReportData object about to be pre-rendered is:{JSON}");
                        log.LogDebug($"PageLog before render:{PageLog.ToString()}");
                        log.LogDebug("Calling ayPreRender...");
                        // The call waits until ayPreRender's result is truthy, with no time limit
                        // because DefaultTimeout is 0. The compile step below reads the global
                        // PreParedReportDataObject, so pre-render has to leave it set.
                        await page.WaitForExpressionAsync($"ayPreRender({JSON})");
                        log.LogDebug($"ayPreRender completed");

                        if (!ReportRenderManager.KeepGoing(job.GId))
                            return;

                        log.LogDebug("Calling Handlebars.compile...");
                        // The template is placed inside a backtick literal, compiled, and applied
                        // to the prepared data in one expression that returns the HTML string.
                        var compileCommand = $"Handlebars.compile(`{report.Template}`)(PreParedReportDataObject);";

                        if (!ReportRenderManager.KeepGoing(job.GId))
                            return;

                        // Evaluated in the page, where Handlebars and the registered helpers
                        // already exist.
                        var compiledHTML = await page.EvaluateExpressionAsync<string>(compileCommand);
                        if (!ReportRenderManager.KeepGoing(job.GId))
                            return;


                        log.LogDebug("Setting render page content style and compiled HTML");

                        // Replaces the page content with the report's style followed by the
                        // compiled HTML. This is the content that gets printed.
                        await page.SetContentAsync("<style>" + report.Style + "</style>" + compiledHTML);
                        //

                        //Render filename

                        var outputFileName = FileUtil.NewRandomFileName;
                        // Removes the last dot from the random name and adds ".pdf", so a name
                        // like "abc.tmp" becomes "abctmp.pdf". The file is written to the
                        // temporary files folder.
                        outputFileName = StringUtil.ReplaceLastOccurrence(outputFileName, ".", "") + ".pdf";
                        var outputFilePath = Path.Combine(FileUtil.TemporaryFilesFolder, outputFileName);


                        //Output options
                        log.LogDebug("Resolving PDF Options from report settings");
                        var PDFOptions = new PdfOptions();

                        // When headers and footers are on, every occurrence of the tokens PDFDate
                        // and PDFTime in both templates is replaced with the client's values for
                        // those keys.
                        PDFOptions.DisplayHeaderFooter = report.DisplayHeaderFooter;
                        if (report.DisplayHeaderFooter)
                        {
                                    //note: These have already been processed in clientside js to replace PDFDate and PDFTime
                                    //which represent date when report was actually initiated to be printed
                                    //(pdfs can be archived and re-printed at any time which is incorrect to have a 'real time' value)
                                    var PDFDate = reportRequest.ClientMeta["PDFDate"].Value<string>();
                            var PDFTime = reportRequest.ClientMeta["PDFTime"].Value<string>();

                            PDFOptions.HeaderTemplate = report.HeaderTemplate.Replace("PDFDate", PDFDate).Replace("PDFTime", PDFTime);
                            PDFOptions.FooterTemplate = report.FooterTemplate.Replace("PDFDate", PDFDate).Replace("PDFTime", PDFTime);
                        }

                        // Maps the stored paper format to the PuppeteerSharp format. A value not
                        // listed here leaves Format at the PdfOptions default.
                        switch (report.PaperFormat)//<--this is backend not frontend here
                        {

                            case ReportPaperFormat.A0:
                                PDFOptions.Format = PaperFormat.A0;
                                break;
                            case ReportPaperFormat.A1:
                                PDFOptions.Format = PaperFormat.A1;
                                break;
                            case ReportPaperFormat.A2:
                                PDFOptions.Format = PaperFormat.A2;
                                break;
                            case ReportPaperFormat.A3:
                                PDFOptions.Format = PaperFormat.A3;
                                break;
                            case ReportPaperFormat.A4:
                                PDFOptions.Format = PaperFormat.A4;
                                break;
                            case ReportPaperFormat.A5:
                                PDFOptions.Format = PaperFormat.A5;
                                break;
                            case ReportPaperFormat.A6:
                                PDFOptions.Format = PaperFormat.A6;
                                break;
                            case ReportPaperFormat.Ledger:
                                PDFOptions.Format = PaperFormat.Ledger;
                                break;
                            case ReportPaperFormat.Legal:
                                PDFOptions.Format = PaperFormat.Legal;
                                break;
                            case ReportPaperFormat.Letter:
                                PDFOptions.Format = PaperFormat.Letter;
                                break;
                            case ReportPaperFormat.Tabloid:
                                PDFOptions.Format = PaperFormat.Tabloid;
                                break;
                        }

                        //PuppeteerSharp wants landscape bool
                        PDFOptions.Landscape = report.Landscape;

                        // Each margin is set only when the report has a non-blank value. The
                        // string is passed through as the report stores it.
                        if (!string.IsNullOrWhiteSpace(report.MarginOptionsBottom))
                        {
                            PDFOptions.MarginOptions.Bottom = report.MarginOptionsBottom;
                        }

                        if (!string.IsNullOrWhiteSpace(report.MarginOptionsLeft))
                        {
                            PDFOptions.MarginOptions.Left = report.MarginOptionsLeft;
                        }

                        if (!string.IsNullOrWhiteSpace(report.MarginOptionsRight))
                        {
                            PDFOptions.MarginOptions.Right = report.MarginOptionsRight;
                        }

                        if (!string.IsNullOrWhiteSpace(report.MarginOptionsTop))
                        {
                            PDFOptions.MarginOptions.Top = report.MarginOptionsTop;
                        }



                        // Page size, background printing and scale are copied directly from the
                        // report record.
                        PDFOptions.PreferCSSPageSize = report.PreferCSSPageSize;


                        //fills paper entirely (with margins for border, but white is replaced) OR if not set paper only covered by content is printed
                        PDFOptions.PrintBackground = report.PrintBackground;
                        PDFOptions.Scale = report.Scale;

                        //--------------------------------------------

                        if (!ReportRenderManager.KeepGoing(job.GId))
                            return;

                        log.LogDebug("Calling render page contents to PDF");
                        // Writes the PDF straight to the temporary file path.
                        await page.PdfAsync(outputFilePath, PDFOptions);

                        log.LogDebug("Closing Page");
                        // Closing the page and browser here lets the finally block see both as
                        // closed and skip closing them again.
                        await page.CloseAsync();
                        log.LogDebug("Closing Browser");
                        await browser.CloseAsync();

                        //
                        //RENDER *SHOULD* BE DONE HERE
                        //


                        log.LogDebug($"Render completed successfully, output filename is: {outputFileName}, logging to job for client");

                        //Render complete
                        //log job success with filename for client so they can get it
                        var cmd = JsonConvert.SerializeObject(new { outputFileName });
                        // The success entry is JSON with an outputFileName property, which the
                        // client uses to fetch the file.
                        await JobsBiz.LogJobAsync(job.GId, cmd);

                        //set job as complete
                        await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);



                    }//TRY
                    catch (ReportRenderTimeOutException)
                    {
                        // A render time out is logged as a time out and the job is marked Failed.
                        await ReportRenderTimeOut(job, log, reportRequest, userName);
                    }
                    catch (TargetClosedException)
                    {
                        //like if you cancel or it times out?
                        log.LogDebug("Caught PuppeteerSharp.TargetClosedException - report was cancelled by user OR timed out");
                        // A closed target is treated the same way as a time out, since cancelling
                        // or timing out closes the browser under the running page.
                        await ReportRenderTimeOut(job, log, reportRequest, userName);

                    }
                    catch (Exception ex)
                    {
                        //something went wrong in libraries or AyaNova internals during rendering
                        log.LogDebug(ex, "Error during report rendering");
                        //error during report render
                        if (PageLog.Length > 0)
                        {
                            // Any other error fails the job. When the page wrote console output,
                            // that output goes into the log and the job entry together with every
                            // exception message. Otherwise only the exception messages are sent.
                            log.LogInformation($"Exception caught while rendering report \"{report.Name}\", report Page console log:");
                            log.LogInformation(PageLog.ToString());
                            var cmd = JsonConvert.SerializeObject(new { log = new { console = PageLog.ToString(), exception = ExceptionUtil.ExtractAllExceptionMessages(ex) } });
                            await JobsBiz.LogJobAsync(job.GId, cmd);
                        }
                        else
                        {
                            var cmd = JsonConvert.SerializeObject(new { log = new { exception = ExceptionUtil.ExtractAllExceptionMessages(ex) } });
                            await JobsBiz.LogJobAsync(job.GId, cmd);
                        }
                        // The Failed status is set after the error entry has been written.
                        await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Failed);
                    }
                }
                finally
                {
                    //reached after success or render cancel, exception or time out
                    //
                    //Ensure the page and the browser are closed if still open
                    log.LogDebug("reached finally block");
                    // Runs after success, an early return, or any caught exception, and closes
                    // whatever is still open.
                    if (!page.IsClosed)
                    {
                        log.LogDebug("Page not closed in finally block, closing now");
                        await page.CloseAsync();
                    }
                    if (!browser.IsClosed)
                    {
                        log.LogDebug("Browser not closed in finally block, closing now");
                        await browser.CloseAsync();
                    }
                    log.LogDebug("Calling ReportRenderManager.RemoveJob to stop tracking this job/process");
                    // Passes false here; CancelJob passes true when the user asks to stop a
                    // render.
                    await ReportRenderManager.RemoveJob(job.GId, log, false);
                }

            }//page

        }//browser


    }//DoRenderJob


    //
    //Easier flow for all the extra handling for manual cancelling or timeout of report render
    //handle client logging, notifications, etc
    //
    internal static async Task ReportRenderTimeOut(OpsJob job, Microsoft.Extensions.Logging.ILogger log, DataListReportRequest reportRequest, string userName)
    {
        // Shared by both time out catch blocks. Whether the user cancelled or the time limit ran
        // out, the entry shows TimeOut true with the configured minutes, and the job becomes
        // Failed.
        log.LogDebug($"Report render cancelled by user OR exceeded timeout setting of {ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT} minutes, report id: {reportRequest.ReportId}, record count:{reportRequest.SelectedRowIds.Length}, user:{userName}");
        // The client reads this log entry to tell a time out apart from other render failures.
        var logCommand = JsonConvert.SerializeObject(new { log = new { TimeOut = true, minutes = ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT } });
        await JobsBiz.LogJobAsync(job.GId, logCommand);
        await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Failed);
    }

    //Attempt to cancel the job, if not possible that's all ok
    public async Task CancelJob(Guid jobId)
    {
        // Hands the stop to ReportRenderManager with true. Whatever ReportRenderManager does with
        // an unknown or finished job id, this method itself adds no error.
        await ReportRenderManager.RemoveJob(jobId, ApplicationLogging.CreateLogger("ReportBiz::CancelJob"), true);
    }


    //BackgroundService handling of jobs
    //
    //NOW HANDLES ALL JOBTYPE variants for this AType
    //
    public async Task HandleJobAsync(OpsJob job)
    {
        // Only RenderReport is handled. Any other job type throws ArgumentOutOfRangeException
        // naming that type.
        switch (job.JobType)
        {
            case JobType.RenderReport:
                await this.DoRenderJob(job);
                break;

            default:
                throw new ArgumentOutOfRangeException($"ReportBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
        }
    }

} //eoc
