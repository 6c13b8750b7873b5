using System.Linq;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AyaNova.Biz;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace AyaNova.Util
{
    /// <summary>
    /// Tracks report render jobs from AddJob until removal; a job that is missing from the bag is
    /// treated by KeepGoing as cancelled.
    /// </summary>
    internal static class ReportRenderManager
    {
        //class holding info on each operation being tracked
        internal class ReportRenderInstanceInfo
        {
            //the pid created by the run of the operation in question, returned by .Run
            internal int ReporterProcessId { get; set; }
            //the time at which said pid will be considered hung and will be killed
            internal DateTime Expires { get; set; }
            //the guid job id related to the instance available to the operation IF used
            internal Guid JobId { get; set; }
            internal ReportRenderInstanceInfo(Guid jobId, DateTime expires)
            {
                JobId = jobId;
                Expires = expires;
                // -1 marks that no render process has been started yet, so closing skips the
                // process kill.
                ReporterProcessId = -1; //not set
            }
        }

        //--------------------------------------------------------
        internal static ConcurrentBag<ReportRenderInstanceInfo> _baginstances;
        private static readonly object _lock = new object();
        private static void Remove(ReportRenderInstanceInfo instance)
        {
            lock (_lock) _baginstances = new ConcurrentBag<ReportRenderInstanceInfo>(_baginstances.Where(z => z != instance));
        }
        static ReportRenderManager()
        {
            _baginstances = new ConcurrentBag<ReportRenderInstanceInfo>();
        }

        //Kill any processes that are expired
        internal static async Task KillExpiredRenders(ILogger log)
        {
            log.LogDebug($"Clear potential expired render jobs check");
            //Get a list of all expired renders
            //make a copy of the collection
            var checks = _baginstances.ToArray();
            DateTime dtNow = DateTime.UtcNow;
            foreach (var instance in checks)
            {
                // Expires is in UTC, set by AddJob as now plus the timeout in minutes; a timeout
                // of 5 set at 10:00 expires after 10:05.
                if (instance.Expires < dtNow)
                {
                    //Stop it if it exists, and remove it to the current definition of the list
                    log.LogDebug($"attempting close of expired process {instance.ReporterProcessId} for job {instance.JobId}");
                    await CloseRenderProcess(instance, log, true);
                }
            }
        }


        //--------------------------------------------------------
        /// <summary>
        /// Kill the specified process if it's running and remove it from the collection
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>true if closed</returns>
        internal static async Task<bool> CloseRenderProcess(ReportRenderInstanceInfo instance, ILogger log, bool force)
        {
            // force means the job status is written here as well; a normal close leaves the job
            // record to the caller.
            if (force)
                log.LogDebug($"Force CloseRenderProcess on report render instance id {instance.ReporterProcessId} expiry {instance.Expires.ToString()} utc");
            else
                log.LogDebug($"Normal CloseRenderProcess on report render instance id {instance.ReporterProcessId}");

            try
            {
                if (force)
                {
                    //Timing out
                    if (instance.Expires < DateTime.UtcNow)
                    {
                        string sTimedOut = JsonConvert.SerializeObject(new { result = new { timedout = true, timeoutminutes = ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT } });
                        await JobsBiz.LogJobAsync(instance.JobId, sTimedOut);
                        await JobsBiz.UpdateJobStatusAsync(instance.JobId, JobStatus.Failed);
                    }
                    else
                    {
                        //Completed
                        string sCompletedOk = JsonConvert.SerializeObject(new { result = new { cancelled = true } });
                        await JobsBiz.LogJobAsync(instance.JobId, sCompletedOk);
                        await JobsBiz.UpdateJobStatusAsync(instance.JobId, JobStatus.Completed);
                    }
                }
                // The job status is written before the kill, so it changes even when the kill
                // below fails.
                if (instance.ReporterProcessId != -1)
                {
                    //Have to get a process instance using the id
                    var p = System.Diagnostics.Process.GetProcessById(instance.ReporterProcessId);
                    if (p != null)
                    {

                        // true kills the whole process tree, including child processes the
                        // renderer started.
                        p.Kill(true);

                        // A false return leaves the instance in the bag, so the expiry sweep tries
                        // it again on its next run.
                        if (!p.HasExited)
                        {
                            log.LogWarning($"Expired report render instance id {instance.ReporterProcessId} could not be force closed");
                            return false;
                        }
                    }
                }
                // ConcurrentBag.TryTake would remove an arbitrary item (another job's, which would
                // then stop as cancelled), so this instance itself is removed
                Remove(instance);//attempting to remove it
                return true;
            }
            catch (ArgumentException)
            {
                //the instance is no longer running so it's ok, just remove it and move on!
                //attempting to remove it
                Remove(instance);
                return true;
            }
        }


        /// <summary>
        /// The timeout starts when the job is added, not when its process starts, so setup time
        /// counts against it.
        /// </summary>
        internal static void AddJob(Guid jobId, ILogger log)
        {
            log.LogDebug($"AddJob - {jobId} to the collection");
            var newInstanceInfo = new ReportRenderInstanceInfo(jobId, DateTime.UtcNow.AddMinutes(ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT));
            lock (_lock) _baginstances.Add(newInstanceInfo);
            log.LogDebug($"AddJob - there are currently {_baginstances.Count.ToString()} instances in the collection");
        }

        /// <summary>
        /// A job id that is not found is silently ignored, and only the first match gets the
        /// process id.
        /// </summary>
        internal static void SetProcess(Guid jobId, int processId, ILogger log)
        {
            log.LogDebug($"SetProcess - setting {jobId} to render process id {processId}");
            foreach (ReportRenderInstanceInfo instance in _baginstances)
            {
                if (instance.JobId == jobId)
                {
                    instance.ReporterProcessId = processId;
                    return;
                }
            }
        }

        /// <summary>
        /// Remove an instance info tracker by jobId
        /// </summary>
        /// <param name="jobId"></param>
        internal static async Task RemoveJob(Guid jobId, ILogger log, bool force)
        {
            // Only the first matching instance is closed; an unknown job id does nothing.
            foreach (ReportRenderInstanceInfo instance in _baginstances)
            {
                if (instance.JobId == jobId)
                {
                    await CloseRenderProcess(instance, log, force);
                    return;
                }
            }
        }

        #region Keep going
        /// <summary>
        /// Controller calls this to see if 'told' to stop
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        internal static bool KeepGoing(Guid jobId)
        {
            // Guid.Empty means this isn't tracked or used so always return true
            //
            //  job id still in there is true, otherwise it's false - previously cancelled

            if (jobId == Guid.Empty) { return true; }
            // Removal marks cancellation: once the instance is gone, the renderer sees false and
            // should stop.
            foreach (ReportRenderInstanceInfo instance in _baginstances)
            {
                if (instance.JobId == jobId)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
