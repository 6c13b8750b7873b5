/*
 * Deletes integration log rows older than 90 days, running at most once per eight-hour interval as
 * tracked by an in-memory last-sweep time.
 */
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;

namespace AyaNova.Biz;


internal static class CoreIntegrationLogSweeper
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreIntegrationLogSweeper");
	static DateTime lastSweep = DateTime.MinValue;
	static TimeSpan DELETE_AFTER_AGE = new TimeSpan(90, 0, 0, 0);
	//sweep every x interval if x interval has elapsed since last sweep
	static TimeSpan SWEEP_EVERY_INTERVAL = new TimeSpan(8, 0, 0);
	public async static Task DoWorkAsync()
	{
		// lastSweep starts at DateTime.MinValue, so the first call after startup always sweeps.
		if ((DateTime.UtcNow - lastSweep) < SWEEP_EVERY_INTERVAL)
			return;

		var deleteBefore = DateTime.UtcNow - DELETE_AFTER_AGE;
		var nextSweep = DateTime.UtcNow - SWEEP_EVERY_INTERVAL;
		log.LogDebug("Sweep starting");

		using (var ct = ServiceProviderProvider.DBContext)
		{
			await ct.Database.ExecuteSqlInterpolatedAsync($"delete from aintegrationlog where created < {deleteBefore}");
		}
		// Set only after the delete completes, so if the delete throws, the next call tries again.
		lastSweep = DateTime.UtcNow;

	}//DoWorkAsync

}//eo core job
