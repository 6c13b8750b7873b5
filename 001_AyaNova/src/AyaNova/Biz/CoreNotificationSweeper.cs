using System;
using System.Threading.Tasks;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;


/// <summary>
/// Deletes in-app notifications and user and customer notification delivery log rows older than
/// ninety days. The delivery log is what stops a repeat notification (see CoreJobNotify and the PM
/// inventory check), so it keeps the same ninety days. Runs at most once every eight hours.
/// </summary>
internal static class CoreNotificationSweeper
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreNotificationSweeper");
	static DateTime lastSweep = DateTime.MinValue;
	internal static TimeSpan DELETE_AFTER_AGE = new TimeSpan(90, 0, 0, 0);
	//sweep every x interval if x interval has elapsed since last sweep
	static TimeSpan SWEEP_EVERY_INTERVAL = new TimeSpan(8, 0, 0);
	public async static Task DoWorkAsync()
	{
		if ((DateTime.UtcNow - lastSweep) < SWEEP_EVERY_INTERVAL)
			return;
		log.LogDebug("Sweep starting");
		await SweepAsync(DateTime.UtcNow - DELETE_AFTER_AGE);
		// Set only after the deletes succeed. If they throw, the next call tries again at once.
		lastSweep = DateTime.UtcNow;
	}//DoWorkAsync

	internal async static Task SweepAsync(DateTime deleteBefore)
	{
		using (var ct = ServiceProviderProvider.DBContext)
		{
			await ct.Database.ExecuteSqlInterpolatedAsync($"delete from ainappnotification where created < {deleteBefore}");
			await ct.Database.ExecuteSqlInterpolatedAsync($"delete from anotifydeliverylog where processed < {deleteBefore}");
			await ct.Database.ExecuteSqlInterpolatedAsync($"delete from acustomernotifydeliverylog where processed < {deleteBefore}");
		}
	}

}//eo core job
