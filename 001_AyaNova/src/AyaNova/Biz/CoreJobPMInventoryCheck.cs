using System;
using System.Threading.Tasks;
using AyaNova.Util;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;


/// <summary>
/// Tells PMInsufficientInventory subscribers which parts upcoming PMs need and the warehouses
/// lack (the work is PMBiz.ProcessInsufficientInventoryNotificationAsync). Runs at most once an
/// hour; JobsBiz calls it only when inventory is in use.
/// </summary>
internal static class CoreJobPMInventoryCheck
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobPMInventoryCheck");
	internal static DateTime lastRun = DateTime.MinValue;
	static TimeSpan RUN_EVERY_INTERVAL = new TimeSpan(1, 0, 0);
	public async static Task DoWorkAsync()
	{
		if ((DateTime.UtcNow - lastRun) < RUN_EVERY_INTERVAL)
			return;
		log.LogDebug("PM inventory check starting");
		using (var ct = ServiceProviderProvider.DBContext)
		{
			await PMBiz.ProcessInsufficientInventoryNotificationAsync(ct, log);
		}
		// Set only after the check succeeds. If it throws, the next call tries again at once.
		lastRun = DateTime.UtcNow;
	}//DoWorkAsync

}//eo core job
