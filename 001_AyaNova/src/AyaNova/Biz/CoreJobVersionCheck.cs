using System;
using System.Net.Http;
using System.Threading.Tasks;
using AyaNova.Util;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace AyaNova.Biz;


/// <summary>
/// Once a day asks the release server for the latest version and its change log address and keeps
/// them in ServerGlobalOpsSettingsCache (LATEST_VERSION, CHANGE_LOG_URL) for the "new version"
/// notice. An unreachable server is logged and the values already held are kept.
/// </summary>
internal static class CoreJobVersionCheck
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobVersionCheck");
	//answers {"version":"8.2.4","changeLogUrl":"https://..."}
	private const string VERSION_CHECK_URL = "https://release.example/latest.json";
	static DateTime lastCheck = DateTime.MinValue;
	static TimeSpan CHECK_EVERY_INTERVAL = new TimeSpan(24, 0, 0);
	public async static Task DoWorkAsync()
	{
		if ((DateTime.UtcNow - lastCheck) < CHECK_EVERY_INTERVAL)
			return;
		// Set before the request so an unreachable server is tried once a day, not every cycle.
		lastCheck = DateTime.UtcNow;
		try
		{
			var client = ServiceProviderProvider.HttpClientFactory.CreateClient();
			client.Timeout = TimeSpan.FromSeconds(15);
			var text = await client.GetStringAsync(VERSION_CHECK_URL);
			ApplyAnswer(text);
			log.LogDebug($"Version check: latest version is {ServerGlobalOpsSettingsCache.LATEST_VERSION}");
		}
		catch (Exception ex)
		{
			log.LogInformation($"Version check: release server could not be reached ({ex.Message}); keeping latest version {ServerGlobalOpsSettingsCache.LATEST_VERSION}");
		}
	}//DoWorkAsync

	/// <summary>
	/// Takes the version and change log address from the server's answer; a missing value keeps
	/// the one already held.
	/// </summary>
	internal static void ApplyAnswer(string text)
	{
		var o = JObject.Parse(text);
		var version = (string)o["version"];
		var changeLog = (string)o["changeLogUrl"];
		if (!string.IsNullOrWhiteSpace(version)) ServerGlobalOpsSettingsCache.LATEST_VERSION = version.Trim();
		if (!string.IsNullOrWhiteSpace(changeLog)) ServerGlobalOpsSettingsCache.CHANGE_LOG_URL = changeLog.Trim();
	}

}//eo core job
