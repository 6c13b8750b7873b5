using System;
using System.Threading.Tasks;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;


/// <summary>
/// Deletes finished jobs (completed, completed with errors, failed) and their logs once they are
/// older than fourteen days, and job log rows left without a job. It runs at most once an hour,
/// however often DoWorkAsync is called.
/// </summary>
internal static class CoreJobSweeper
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobSweeper");
	static DateTime lastSweep = DateTime.MinValue;
	internal static TimeSpan DELETE_AFTER_AGE = new TimeSpan(14, 0, 0, 0);
	//sweep every x interval if x interval has elapsed since last sweep
	static TimeSpan SWEEP_EVERY_INTERVAL = new TimeSpan(1, 0, 0);
	public async static Task DoWorkAsync()
	{
		if ((DateTime.UtcNow - lastSweep) < SWEEP_EVERY_INTERVAL)
			return;
		log.LogDebug("Sweep starting");
		await SweepAsync(DateTime.UtcNow - DELETE_AFTER_AGE);
		// Set only after the sweep succeeds. If it throws, the next call tries again at once.
		lastSweep = DateTime.UtcNow;
	}//DoWorkAsync

	/// <summary>
	/// Removes finished jobs created before deleteBefore with their logs, then old logs whose job
	/// is gone. Jobs still sleeping or running are never touched.
	/// </summary>
	internal async static Task SweepAsync(DateTime deleteBefore)
	{
		int completed = (int)JobStatus.Completed, withErrors = (int)JobStatus.CompletedWithErrors, failed = (int)JobStatus.Failed;
		using (var ct = ServiceProviderProvider.DBContext)
		{
			await using var transaction = await ct.Database.BeginTransactionAsync();
			await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aopsjoblog where jobid in (select gid from aopsjob where created < {deleteBefore} and jobstatus in ({completed}, {withErrors}, {failed}))");
			var jobs = await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aopsjob where created < {deleteBefore} and jobstatus in ({completed}, {withErrors}, {failed})");
			var orphans = await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aopsjoblog where created < {deleteBefore} and not exists (select 1 from aopsjob where aopsjob.gid = aopsjoblog.jobid)");
			await transaction.CommitAsync();
			log.LogDebug($"Sweep removed {jobs} old jobs and {orphans} orphaned job log rows");
		}
	}

}//eo core job
