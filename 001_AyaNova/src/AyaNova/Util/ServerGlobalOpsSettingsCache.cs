using System;
using System.Linq;
using AyaNova.Models;

namespace AyaNova.Util
{
    /// <summary>
    /// Server-wide operations state and the cached backup and notification (SMTP) settings rows.
    /// </summary>
    internal static class ServerGlobalOpsSettingsCache
    {
        //true from process start until the boot has completed
        internal static bool BOOTING { get; set; } = true;
        //false until the database server has answered; set false again when it is lost
        internal static bool DBAVAILABLE { get; set; } = false;
        //latest released version and its change log, as found by the version check job
        internal static string LATEST_VERSION { get; set; } = "8.2.4";
        internal static string CHANGE_LOG_URL { get; set; } = string.Empty;

        internal static GlobalOpsBackupSettings Backup { get; set; }
        internal static GlobalOpsNotificationSettings Notify { get; set; }
        //UTC time the scheduled backup is next due
        internal static DateTime NextBackup { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Loads the single (id 1) backup and notification settings rows, creating them with
        /// their defaults on a new database, then schedules the next backup.
        /// </summary>
        internal static void Initialize(AyContext ct)
        {
            var backup = ct.GlobalOpsBackupSettings.SingleOrDefault(z => z.Id == 1);
            if (backup == null)
            {
                //daily at 23:59 server local time, keep 3 sets, attachments not included
                backup = new GlobalOpsBackupSettings
                {
                    Id = 1,
                    Active = true,
                    BackupTime = DateTime.Today.AddHours(23).AddMinutes(59).ToUniversalTime(),
                    BackupSetsToKeep = 3,
                    BackupAttachments = false
                };
                ct.GlobalOpsBackupSettings.Add(backup);
                ct.SaveChanges();
            }
            Backup = backup;

            var notify = ct.GlobalOpsNotificationSettings.SingleOrDefault(z => z.Id == 1);
            if (notify == null)
            {
                notify = new GlobalOpsNotificationSettings
                {
                    Id = 1,
                    SmtpDeliveryActive = false
                };
                ct.GlobalOpsNotificationSettings.Add(notify);
                ct.SaveChanges();
            }
            Notify = notify;

            NextBackup = DateTime.MinValue;
            SetNextBackup();
        }

        /// <summary>
        /// Moves NextBackup to the next time of day (Backup.BackupTime's hour and minute, server
        /// local time) that is later than both now and the current NextBackup.
        /// </summary>
        internal static void SetNextBackup()
        {
            var at = Backup.BackupTime.ToLocalTime();
            var now = DateTime.Now;
            var next = new DateTime(now.Year, now.Month, now.Day, at.Hour, at.Minute, 0, DateTimeKind.Local);
            if (next <= now) next = next.AddDays(1);
            var nextUtc = next.ToUniversalTime();
            if (nextUtc <= NextBackup) nextUtc = nextUtc.AddDays(1);
            NextBackup = nextUtc;
        }
    }
}
