using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    /// <summary>
    /// Job monitoring: the queued/running server jobs and their log lines, and the test job
    /// (JobType.TestJob) that exercises the job machinery end to end.
    /// </summary>
    internal class JobOperationsBiz : BizObject, IJobObject
    {
        internal JobOperationsBiz(AyContext dbcontext, long currentUserId, AuthorizationRoles userRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;
            CurrentUserRoles = userRoles;
            BizType = AyaType.ServerJob;
        }

        //all jobs, newest first; LastAction is the time of the job's latest log line
        internal async Task<List<JobOperationsFetchInfo>> GetJobListAsync()
        {
            var jobs = await ct.OpsJob.AsNoTracking().OrderByDescending(z => z.Created).ToListAsync();
            var jobIds = jobs.Select(z => z.GId).ToList();
            var lastLogs = await ct.OpsJobLog.AsNoTracking()
                .Where(z => jobIds.Contains(z.JobId))
                .GroupBy(z => z.JobId)
                .Select(g => new { JobId = g.Key, Last = g.Max(x => x.Created) })
                .ToDictionaryAsync(z => z.JobId, z => z.Last);
            return jobs.Select(j => new JobOperationsFetchInfo
            {
                GId = j.GId,
                Created = j.Created,
                LastAction = lastLogs.TryGetValue(j.GId, out var last) ? last : j.Created,
                Name = j.Name,
                JobStatus = j.JobStatus.ToString()
            }).ToList();
        }

        //one job's log in the order written (the last line is the job's final word)
        internal async Task<List<JobOperationsLogInfoItem>> GetJobLogListAsync(Guid jobId)
        {
            return await ct.OpsJobLog.AsNoTracking()
                .Where(z => z.JobId == jobId)
                .OrderBy(z => z.Created)
                .Select(z => new JobOperationsLogInfoItem { Created = z.Created, StatusText = z.StatusText, JobId = z.JobId })
                .ToListAsync();
        }

        //every job's log, newest first
        internal async Task<List<JobOperationsLogInfoItem>> GetAllJobsLogsListAsync()
        {
            return await ct.OpsJobLog.AsNoTracking()
                .OrderByDescending(z => z.Created)
                .Select(z => new JobOperationsLogInfoItem { Created = z.Created, StatusText = z.StatusText, JobId = z.JobId })
                .ToListAsync();
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.TestJob:
                    await ProcessTestJobAsync(job);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("JobOperationsBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }

        //a few timed steps with progress and cancel checks, as a real batch job does
        private async Task ProcessTestJobAsync(OpsJob job)
        {
            const int steps = 5;
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.Name}");
            for (int i = 0; i < steps; i++)
            {
                if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                    break;
                await Task.Delay(1000);
                await JobsBiz.UpdateJobProgressAsync(job.GId, $"{i + 1}/{steps}");
            }
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.Name}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }
    }//eoc
}//eons
