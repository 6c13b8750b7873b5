/*
 * Handles the single job type queued for seeding trial data. It marks the job Running, reads the
 * seed level and optional settings from JobInfo, runs the Seeder, then marks the job Completed.
 * The timezone falls back to 0 and e2e to false when absent, and forceEmail and appendPassword may
 * be null.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    /// <summary>
    /// Runs the SeedTestData job queued by TrialController: reads the options it put in JobInfo and
    /// hands them to the Seeder.
    /// </summary>
    internal class TrialBiz : BizObject, IJobObject
    {
        internal TrialBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.TrialSeeder;
        }

        public async Task HandleJobAsync(OpsJob job)
        {
            // Any other job type throws before the job status is touched.
            if (job.JobType != JobType.SeedTestData)
                throw new NotSupportedException($"TrialBiz can't handle job type {job.JobType}");
            var info = JObject.Parse(job.JobInfo);
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await new Seeder().SeedDatabaseAsync(
                info["seedLevel"].ToObject<Seeder.Level.SeedLevel>(),
                job.GId,
                info["timezone"]?.ToObject<decimal>() ?? 0,
                (string)info["forceEmail"],
                (string)info["appendPassword"],
                info["e2e"]?.ToObject<bool>() ?? false);
            // Completed is set only after SeedDatabaseAsync returns; an exception from the seeder
            // leaves this method before this line runs.
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }
    }
}
