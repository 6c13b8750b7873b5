using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using Microsoft.Extensions.Logging;
using Npgsql;
using System.Runtime.InteropServices;
using AyaNova.Biz;

namespace AyaNova.Biz;

/// <summary>
/// Runs pg_dump and, if configured, an attachment backup, while the API is closed.
/// </summary>
internal static class CoreJobBackup
{
	static ILogger log = ApplicationLogging.CreateLogger("CoreJobBackup");
	static bool BackupIsRunning = false;
	private const int MAXIMUM_MS_ALLOWED_FOR_PROCESSING = 600000;
	public async static Task DoWorkAsync(bool OnDemand = false)
	{
		// Static flag with no lock. It only stops re-entry when calls don't overlap between this
		// check and it being set.
		if (BackupIsRunning)
			return;

		if (!OnDemand)
		{
			//not on demand so check if it's time for a backup via schedule
			log.LogTrace("Checking if backup should run");

			//are backups turned on at all?
			if (!ServerGlobalOpsSettingsCache.Backup.Active)
			{
				log.LogDebug($"Automatic backup is set to INACTIVE - not backing up");
				return;
			}
			//is it past the time for a backup?
			if (DateTime.UtcNow < ServerGlobalOpsSettingsCache.NextBackup)
			{
				log.LogTrace($"Not past backup time yet");
				return;
			}
		}

		ApiServerState apiServerState = null;
		try
		{
			// Set inside the try so that finally always clears it, even if startup fails.
			BackupIsRunning = true;
			//Stop accepting api requests etc
			apiServerState = (ApiServerState)ServiceProviderProvider.Provider.GetService(typeof(ApiServerState));
			// The API is closed so that no writes happen while the dump runs. finally restores the
			// prior state, including a manual close made earlier.
			apiServerState.SetClosed("BACKUP RUNNING");

			//Log start
			string sOut = "LT:Backup LT:StartJob " + (OnDemand ? "manual / on demand" : "scheduled") + " ";
			await JobsBiz.LogJobAsync(Guid.Empty, sOut);

			DateTime dtStartBackup = DateTime.Now;
			log.LogDebug("Backup starting");
			//pg_dump --dbname=postgresql://{username}@{host}:{port}/{database-name} -Fc > outputfile
			var csBuilder = new NpgsqlConnectionStringBuilder(ServerBootConfig.AYANOVA_DB_CONNECTION);
			// The user travels on the pg_dump command line as a postgresql URI; the password goes in
			// PGPASSWORD, which pg_dump inherits, so it is not shown in the process list.
			Environment.SetEnvironmentVariable("PGPASSWORD", csBuilder.Password);
			var connectionString = $"--dbname=postgresql://{Uri.EscapeDataString(csBuilder.Username ?? string.Empty)}@{csBuilder.Host}:{csBuilder.Port}/{csBuilder.Database}";
			var fileName = "db-" + FileUtil.GetSafeDateFileName() + ".backup";
			fileName = FileUtil.GetFullPathForBackupFile(fileName);

			string pg_dump = "pg_dump";

			//If postgresql bin location specified
			if (!string.IsNullOrWhiteSpace(ServerBootConfig.AYANOVA_BACKUP_PG_DUMP_PATH))
				pg_dump = Path.Combine(ServerBootConfig.AYANOVA_BACKUP_PG_DUMP_PATH, pg_dump);

			//on windows spaces need to be handled specifically
			//check for windows and then check for any spaces in paths and quote them
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				if (pg_dump.Contains(' '))
					pg_dump = "\"" + pg_dump + "\"";
				// Quoting applies only on Windows. Paths with spaces are passed unquoted on other
				// platforms.
				if (fileName.Contains(' '))
					fileName = "\"" + fileName + "\"";
			}

			var args = $"{connectionString} -Fc > {fileName}";

			// RunProgram returns a non-empty string on failure. pg_dump is given up to 600000 ms,
			// which is ten minutes.
			string Result = Util.RunProgram.Run(pg_dump, args, log, MAXIMUM_MS_ALLOWED_FOR_PROCESSING);
			if (!String.IsNullOrWhiteSpace(Result))
			{
				var msg = $"Error during data backup \"{Result}\"";
				await JobsBiz.LogJobAsync(Guid.Empty, msg);
				log.LogError("BACKUP ERROR: " + Result);

				await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.BackupStatus, msg, "Backup");

			}
			else
			{
				log.LogDebug("Backup of database completed OK");
				if (ServerGlobalOpsSettingsCache.Backup.BackupAttachments)
				{
					await JobsBiz.LogJobAsync(Guid.Empty, "LT:Backup LT:Attachments");
					FileUtil.BackupAttachments();
					log.LogDebug("Backup of file attachments completed OK");
				}

				//Delete old ones if so advised
				await JobsBiz.LogJobAsync(Guid.Empty, "LT:BackupDeleteOld");
				// Old backups are pruned only after a successful dump, so a failed run never
				// removes a good set.
				FileUtil.DatabaseBackupCleanUp(AyaNova.Util.ServerGlobalOpsSettingsCache.Backup.BackupSetsToKeep);

				log.LogDebug($"Backup completed");
				//Log completion
				TimeSpan dtDuration = DateTime.Now - dtStartBackup;
				var msg = $"Backup ({(OnDemand ? "manual / on demand" : "scheduled")}) completed successfully, duration (h:m:s.ms): {dtDuration.ToString()}, server re-opened";

				await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.BackupStatus, msg, "Backup");
			}

		}
		catch (Exception ex)
		{
			await JobsBiz.LogJobAsync(Guid.Empty, "LT:JobFailed");
			await JobsBiz.LogJobAsync(Guid.Empty, Util.ExceptionUtil.ExtractAllExceptionMessages(ex));
			log.LogError(ex, "Backup failed");
			await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.BackupStatus, "Backup failed", "Backup", ex);
			// The exception is rethrown after it is logged and notified, so the caller also sees
			// the failure. finally still reopens the server.
			throw;
		}
		finally
		{
			// Rescheduling happens even after a failure, so a broken scheduled backup is retried
			// at the next slot instead of on every check. On-demand runs leave the schedule alone.
			if (!OnDemand)//if not on demand then update next backup time 
				ServerGlobalOpsSettingsCache.SetNextBackup();

			//Open for business again... or return to prior manually closed state
			apiServerState.ResumePriorState();

			//clear isrunning
			BackupIsRunning = false;

			await JobsBiz.LogJobAsync(Guid.Empty, "LT:JobCompleted");

		}
	}//DoWorkAsync

}//eo core job
