using System;
using System.Threading.Tasks;
using System.IO;
using AyaNova.Util;
using Microsoft.Extensions.Logging;

namespace AyaNova.Biz;


/// <summary>
/// Deletes files in the temporary files folder (rendered reports and other passing files) that
/// were last written more than two hours ago. Runs at most once every thirty minutes.
/// </summary>
internal static class CoreJobTempFolderCleanup
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobTempFolderCleanup");
	static DateTime lastSweep = DateTime.MinValue;
	internal static TimeSpan DELETE_AFTER_AGE = new TimeSpan(2, 0, 0);
	static TimeSpan SWEEP_EVERY_INTERVAL = new TimeSpan(0, 30, 0);
	public static void DoWork()
	{
		if ((DateTime.UtcNow - lastSweep) < SWEEP_EVERY_INTERVAL)
			return;
		lastSweep = DateTime.UtcNow;
		Sweep(FileUtil.TemporaryFilesFolder, DateTime.UtcNow - DELETE_AFTER_AGE);
	}//DoWork

	/// <summary>
	/// Returns how many files were deleted. A file that can't be deleted (still open) is left for
	/// the next sweep.
	/// </summary>
	internal static int Sweep(string folder, DateTime deleteBefore)
	{
		if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
			return 0;
		int count = 0;
		foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
		{
			try
			{
				if (File.GetLastWriteTimeUtc(file) < deleteBefore)
				{
					File.Delete(file);
					count++;
				}
			}
			catch (IOException ex)
			{
				log.LogDebug(ex, $"Temp file {file} not deleted this time");
			}
			catch (UnauthorizedAccessException ex)
			{
				log.LogDebug(ex, $"Temp file {file} not deleted this time");
			}
		}
		if (count > 0)
			log.LogDebug($"Deleted {count} old temporary files");
		return count;
	}

}//eo core job
