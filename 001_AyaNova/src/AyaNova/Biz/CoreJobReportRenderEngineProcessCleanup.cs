using System;
using System.Threading.Tasks;
using AyaNova.Util;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;


/// <summary>
/// Closes report renders (browser processes) that have outlived the rendering timeout, marking
/// their jobs failed. Checks at most once a minute.
/// </summary>
internal static class CoreJobReportRenderEngineProcessCleanup
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobReportRenderEngineProcessCleanup");
	static DateTime lastRun = DateTime.MinValue;
	static TimeSpan RUN_EVERY_INTERVAL = new TimeSpan(0, 1, 0);
	public async static Task DoWork()
	{
		if ((DateTime.UtcNow - lastRun) < RUN_EVERY_INTERVAL)
			return;
		lastRun = DateTime.UtcNow;
		await ReportRenderManager.KillExpiredRenders(log);
	}//DoWork

}//eo core job
