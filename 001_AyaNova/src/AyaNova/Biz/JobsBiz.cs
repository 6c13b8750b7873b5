/*
 * Runs background operations jobs stored in the OpsJob table and records their history in
 * OpsJobLog. ProcessJobsAsync is the entry point for each pass: it runs a fixed sequence of core
 * maintenance jobs, calling KeepOnWorking between steps, then runs ready exclusive jobs one at a
 * time and, only when the server is open, starts ready non-exclusive jobs on their own tasks.
 * ProcessJobAsync runs one job by its JobType, either doing the work itself or handing the job to
 * a business object through IJobObject.HandleJobAsync. Each data method opens its own AyContext
 * and saves at once, so status, progress and log writes are stored independently of each other. A
 * static flag makes a pass return at once while an earlier pass is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    internal static class JobsBiz
    {
        private static ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger("JobsBiz");

        internal static async Task<List<OpsJob>> GetReadyJobsExclusiveOnlyAsync()
        {
            return await GetReadyJobsAsync(true);
        }

        internal static async Task<List<OpsJob>> GetReadyJobsNotExlusiveOnlyAsync()
        {
            return await GetReadyJobsAsync(false);
        }

        /// <summary>
        /// Picks jobs that are Sleeping, whose StartAfter is already past in UTC, and whose
        /// Exclusive flag equals the argument exactly, oldest Created first. The rows are read
        /// without tracking, so any change to them has to go through the GId-based update methods
        /// below.
        /// </summary>
        private static async Task<List<OpsJob>> GetReadyJobsAsync(bool exclusiveOnly)
        {
            using AyContext ct = ServiceProviderProvider.DBContext;
            return await ct.OpsJob.AsNoTracking()
                .Where(z => z.StartAfter < DateTime.UtcNow && z.Exclusive == exclusiveOnly && z.JobStatus == JobStatus.Sleeping)
                .OrderBy(z => z.Created)
                .ToListAsync();
        }



        /// <summary>
        /// The creation log entry is written in its own context before the job row is added, using
        /// newJob.GId as it stands at that moment.
        /// </summary>
        internal static async Task AddJobAsync(OpsJob newJob)
        {
            using AyContext ct = ServiceProviderProvider.DBContext;
            log.LogDebug("Adding new job:" + newJob.ToString());
            await LogJobAsync(newJob.GId, "LT:JobCreated \"" + newJob.Name + "\"");
            await ct.OpsJob.AddAsync(newJob);
            await ct.SaveChangesAsync();
        }

        /// <summary>
        /// Only marks the job as CancelRequested and logs it; nothing here stops running work. If
        /// no job has this id, the status update does nothing but the log entry is still written.
        /// </summary>
        internal static async Task RequestCancelAsync(Guid jobId)
        {
            await UpdateJobStatusAsync(jobId, JobStatus.CancelRequested);
            await LogJobAsync(jobId, "LT:Cancel");
        }



        /// <summary>
        /// Both deletes share one transaction, so if either statement throws, the transaction is
        /// disposed without a commit and neither delete is kept.
        /// </summary>
        internal static async Task RemoveJobAndLogsAsync(Guid jobIdToBeDeleted)
        {
            using AyContext ct = ServiceProviderProvider.DBContext;
            await using var transaction = await ct.Database.BeginTransactionAsync();
            try
            {
                log.LogDebug($"RemoveJobAndLogs for job id:{jobIdToBeDeleted}");
                await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aopsjoblog where jobid = {jobIdToBeDeleted}");
                await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aopsjob where gid = {jobIdToBeDeleted}");
                await transaction.CommitAsync();
            }
            catch
            {
                throw;
            }
        }







        /// <summary>
        /// Blank or whitespace-only text is replaced with a placeholder so every entry has readable
        /// text; each call adds one row and saves it at once.
        /// </summary>
        internal static async Task LogJobAsync(Guid jobId, string statusText)
        {
            using AyContext ct = ServiceProviderProvider.DBContext;
            if (string.IsNullOrWhiteSpace(statusText))
                statusText = "No status provided";

            OpsJobLog newLog = new OpsJobLog();
            newLog.JobId = jobId;
            newLog.StatusText = statusText;
            await ct.OpsJobLog.AddAsync(newLog);
            await ct.SaveChangesAsync();
        }

        /// <summary>
        /// A missing job is ignored silently. SingleOrDefaultAsync throws if more than one row has
        /// this GId.
        /// </summary>
        internal static async Task UpdateJobStatusAsync(Guid jobId, JobStatus newStatus)
        {
            using AyContext ct = ServiceProviderProvider.DBContext;
            var job = await ct.OpsJob.SingleOrDefaultAsync(z => z.GId == jobId);
            if (job == null)
                return;
            job.JobStatus = newStatus;
            await ct.SaveChangesAsync();
        }

        /// <summary>
        /// Reports a missing job as JobStatus.Absent instead of returning null, so callers can poll
        /// for a job that has been swept away.
        /// </summary>
        internal static async Task<JobStatus> GetJobStatusAsync(Guid jobId)
        {
            using AyContext ct = ServiceProviderProvider.DBContext;
            var job = await ct.OpsJob.AsNoTracking().SingleOrDefaultAsync(z => z.GId == jobId);
            if (job == null)
                return JobStatus.Absent;
            return job.JobStatus;
        }


        internal static async Task UpdateJobProgressAsync(Guid jobId, String progress)
        {
            using AyContext ct = ServiceProviderProvider.DBContext;
            var job = await ct.OpsJob.SingleOrDefaultAsync(z => z.GId == jobId);
            if (job == null)
                return;
            job.Progress = progress;
            await ct.SaveChangesAsync();
        }

/// <summary>
/// For a missing job, returns Absent with an empty progress string rather than null.
/// </summary>
internal static async Task<JobProgress> GetJobProgressAsync(Guid jobId)
{
    using AyContext ct = ServiceProviderProvider.DBContext;
    var job = await ct.OpsJob.AsNoTracking().SingleOrDefaultAsync(z => z.GId == jobId);
    if (job == null)
        return new JobProgress() { JobStatus = JobStatus.Absent, Progress = string.Empty };

    return new JobProgress() { JobStatus = job.JobStatus, Progress = job.Progress };
}



/// <summary>
/// Returns false while the system is locked or in migrate mode. It is checked between steps, so a
/// lock that starts during a pass stops the pass after the current step.
/// </summary>
internal static bool KeepOnWorking()
{
    var serverState = ServiceProviderProvider.ServerState;
    if (serverState.IsSystemLocked)
    {
        return false;
    }

    if (serverState.IsMigrateMode)
    {
        log.LogDebug("Server is in migrate mode, skipping processing jobs");
        return false;
    }
    return true;
}


private static bool ActivelyProcessing = false; //A sempaphore local copy for use here (quick way to tell if processing is currently underway) so other instances don't start, when done they reset this value


internal static async Task ProcessJobsAsync()
{

    if (ActivelyProcessing) //A sempaphore local copy for use here (quick way to tell if processing is currently underway) so other instances don't start, when done they reset this value
        return;

    // While the database is flagged unavailable, the pass only rechecks the server and ends; the
    // busy flag has not been set yet, so the next pass can try again.
    if (!ServerGlobalOpsSettingsCache.DBAVAILABLE)
    {
        DbUtil.CheckDatabaseServerAvailable(log);
        return;
    }

    // Set just before the try so that the finally clears it on every exit, including each early
    // return below.
    ActivelyProcessing = true;

    log.LogTrace("Processing internal jobs");


    try
    {



        try
        {


            //Level 1 internal jobs
            log.LogTrace("Processing level 1 internal jobs");
            //update avail days
            await CoreJobLicense.DoWorkAsync();

            //Snapshot global metrics
            CoreJobMetricsSnapshot.DoWork();

            // The license and metrics steps above run before any KeepOnWorking check, so they run
            // on every pass with the database available, even when locked or in migrate mode.
            if (KeepOnWorking() == false)
                return;

            //Level 2 internal jobs
            log.LogTrace("Processing level 2 internal jobs");
            //BACKUP
            await CoreJobBackup.DoWorkAsync(false);
            if (KeepOnWorking() == false)
                return;
            //notify events of the business events queued for dispatch
            await CoreJobEventDispatch.DoWorkAsync();
            // Queued business events are dispatched before the notify step, in the same step and
            // with no check between them.
            await CoreJobNotify.DoWorkAsync();
            if (KeepOnWorking() == false)
                return;

            //Sweep up old notification entries
            await CoreNotificationSweeper.DoWorkAsync();
            if (KeepOnWorking() == false)
                return;

            //PM auto generator
            await CoreJobPMGenerate.DoWorkAsync();
            if (KeepOnWorking() == false)
                return;

            // PM inventory check — only if the inventory feature is enabled
            if (ServerGlobalBizSettings.Cache.UseInventory)
            {
                await CoreJobPMInventoryCheck.DoWorkAsync();
            }
            if (KeepOnWorking() == false)
                return;


            //Sweep up old jobs
            await CoreJobSweeper.DoWorkAsync();
            if (KeepOnWorking() == false)
                return;

            //Check for and delete anything old from the temp folder
            CoreJobTempFolderCleanup.DoWork();
            if (KeepOnWorking() == false)
                return;

            // Check for unreferenced ReportRenderEngine processes and kill them
            await CoreJobReportRenderEngineProcessCleanup.DoWork();
            // After this check, customer notification is started on its own task and not awaited,
            // so its exceptions never reach the catch below and the pass goes on without waiting
            // for it.
            if (KeepOnWorking() == false)
                return;

            //CUSTOMER NOTIFY
            //The processor for these is spawned as a separate thread to not mess with other processing
            Task.Run(() => CoreJobCustomerNotify.DoWorkAsync()).Forget();

            //Sweep up old integration api and outbound logs
            await CoreIntegrationLogSweeper.DoWorkAsync();
            if (KeepOnWorking() == false)
                return;


            //ONLINE VERSION CHECK
            await CoreJobVersionCheck.DoWorkAsync();



            //Check for dynamic EXCLUSIVE jobs
            //These are processed one at a time to prevent things like DB backup while REPORT is in progress
            log.LogTrace("Processing exclusive dynamic jobs");
            // Exclusive jobs are awaited one after another. ProcessJobAsync catches failures in
            // its own switch and handler, so this catch sees errors that escape it, such as a
            // failure of its first log write. In that case the job is logged, marked Failed, and
            // the loop goes on to the next job.
            List<OpsJob> List = await GetReadyJobsExclusiveOnlyAsync();

            foreach (OpsJob j in List)
            {
                if (KeepOnWorking() == false)
                    return;

                try
                {
                    await ProcessJobAsync(j); //Awaited to prevent conflicts
                }
                catch (Exception ex)
                {
                    log.LogError(ex, $"ProcessJobs::Exclusive -> job {j.Name} failed with exception");
                    await LogJobAsync(j.GId, "LT:JobFailed");
                    await LogJobAsync(j.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                    await UpdateJobStatusAsync(j.GId, JobStatus.Failed);
                }
            }

            //DO NOT PROCEED WITH DYNAMIC NON EXCLUSIVE JOBS IF SERVER STATE ISN'T OPEN
            var s = ServiceProviderProvider.ServerState;
            // Exclusive jobs above run whatever the open state is, as long as KeepOnWorking allows
            // it; non-exclusive jobs need the server to be open.
            if (!s.IsOpen)
            {
                log.LogDebug("Server state is NOT open, skipping processing non-exclusive dynamic jobs");
                return;
            }



            //Check for dynamic NON EXCLUSIVE jobs
            log.LogTrace("Processing non-exclusive dynamic jobs");
            if (KeepOnWorking() == false)
                return;
            List = await GetReadyJobsNotExlusiveOnlyAsync();
            // Each job is started on a task and not awaited, so this catch only sees exceptions
            // thrown while starting the task. Failures inside a job are handled by ProcessJobAsync
            // itself.
            foreach (OpsJob j in List)
            {
                if (KeepOnWorking() == false)
                    return;
                try
                {
                    //Each of these get's it own thread to process in since they are not exclusive.
                    Task.Run(() => ProcessJobAsync(j)).Forget();
                }
                catch (Exception ex)
                {
                    log.LogError(ex, $"ProcessJobs::Shared -> job {j.Name} failed with exception");
                    await LogJobAsync(j.GId, "LT:JobFailed");
                    await LogJobAsync(j.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                    await UpdateJobStatusAsync(j.GId, JobStatus.Failed);
                }
            }





        }
        catch (Exception ex)
        {

            // Unexpected errors are logged, checked for a database-unavailable cause, and raised
            // as an ops problem event. They are not rethrown, so the caller of ProcessJobsAsync
            // sees a normal completion.
            var msg = "Server::ProcessJobsAsync unexpected error during processing";
            log.LogError(ex, msg);
            DbUtil.HandleIfDatabaseUnavailableTypeException(ex);
            await NotifyEventHelper.AddOpsProblemEvent(msg, ex);
        }
    }
    finally
    {
        ActivelyProcessing = false;
    }
}



internal static async Task ProcessJobAsync(OpsJob job)
{
    // Example: a job named "Nightly" of type Backup with SubType 0 gives "Nightly - Backup"; with
    // SubType 3 it gives "Nightly - Backup:3".
    string JobDescription = job.Name + " - " + job.JobType.ToString();
    if (job.SubType != 0)
        JobDescription += $":{job.SubType}";

    await LogJobAsync(job.GId, "LT:ProcessingJob \"" + JobDescription + "\"");

    log.LogDebug($"ProcessJobAsync -> Processing job {JobDescription}");

    IJobObject? bizObj = null;
    try
    {

        // This context is passed to the business object factory with id 1 and the BizAdmin role.
        // Only the Backup case sets Completed here; for every other type, the status after the
        // work is left to the handler.
        using (AyContext ct = ServiceProviderProvider.DBContext)
        {
            switch (job.JobType)
            {
                case JobType.Backup:
                    await CoreJobBackup.DoWorkAsync(true);
                    await UpdateJobStatusAsync(job.GId, JobStatus.Completed);
                    break;
                case JobType.TestJob:
                    bizObj = (IJobObject)BizObjectFactory.GetBizObject(AyaType.ServerJob, ct, 1, AuthorizationRoles.BizAdmin);
                    break;
                case JobType.SeedTestData:
                    bizObj = (IJobObject)BizObjectFactory.GetBizObject(AyaType.TrialSeeder, ct, 1, AuthorizationRoles.BizAdmin);
                    break;
                case JobType.AttachmentMaintenance:  //IF ALL THE "USING STATEMENTS ISN"T IN SCOPE FOR THE CALL THIS FAILS
                    bizObj = (IJobObject)BizObjectFactory.GetBizObject(AyaType.FileAttachment, ct, 1, AuthorizationRoles.BizAdmin);
                    break;
                case JobType.BatchCoreObjectOperation:	//IF ALL THE "USING STATEMENTS ISN"T IN SCOPE FOR THE CALL THIS FAILS
                    // The business object type is taken from the job's AType instead of a fixed
                    // type. A type that does not implement IJobObject throws, which the catch
                    // below turns into a Failed status.
                    var bo = BizObjectFactory.GetBizObject(job.AType, ct, 1, AuthorizationRoles.BizAdmin);
                    if (!(bo is IJobObject))
                    {
                        throw new NotSupportedException($"ProcessJobAsync type {job.JobType.ToString()} is not supported for Batch operations");
                    }
                    bizObj = (IJobObject)bo;
                    break;

                case JobType.RenderReport:
                    bizObj = (IJobObject)BizObjectFactory.GetBizObject(AyaType.Report, ct, 1, AuthorizationRoles.BizAdmin);
                    break;


                // An unknown JobType throws, and the catch below logs it and marks the job Failed.
                default:
                    throw new NotSupportedException($"ProcessJobAsync type {job.JobType.ToString()} is not supported");

            }

            if (bizObj != null)
            {
                await bizObj.HandleJobAsync(job);
            }
        }
        log.LogDebug($"ProcessJobAsync -> Job completed {JobDescription}");


    }
    catch (Exception ex)
    {
        // Failures are recorded in the job log and as Failed status, and are not rethrown, so
        // neither loop in ProcessJobsAsync sees handler errors.
        await LogJobAsync(job.GId, "LT:BatchJob \"" + JobDescription + "\" - LT:Failed ");
        log.LogError(ex, $"ProcessJobAsync -> job failed {JobDescription}");
        await UpdateJobStatusAsync(job.GId, JobStatus.Failed);
    }
}



}//eoc
}//eons
