using System;
using System.Diagnostics;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Util;


namespace AyaNova.Biz
{
    /// <summary>
    /// Static state is held between calls, so DoWork assumes it is never run concurrently.
    /// </summary>
    internal static class CoreJobMetricsSnapshot
    {
        //Default for retention of metrics data
        private static readonly TimeSpan tsDataRetention = TimeSpan.FromDays(365);

        //Snapshot types: Memory, Performance
        private static ILogger log = ApplicationLogging.CreateLogger("CoreJobMetricsSnapshot");
        /// <summary>
        /// The Process object is cached and refreshed before each read, because its counters are a
        /// snapshot taken when they are first read.
        /// </summary>
        private static readonly Process _process = Process.GetCurrentProcess();
        private static TimeSpan _oldCPUTime = TimeSpan.Zero;
        /// <summary>
        /// Starting one day, one hour and a bit in the past makes both snapshots due on the first
        /// call after startup.
        /// </summary>
        private static DateTime _lastMMSnapshot = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
        private static DateTime _lastDDSnapshot = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));

        /// <summary>
        /// Holds the most recent CPU reading; it is overwritten by every memory snapshot.
        /// </summary>
        private static double _cpu = 0.0;
        private static readonly TimeSpan tsMMFrequency = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan tsDDFrequency = TimeSpan.FromHours(24);


        /// <summary>
        /// Memory and CPU are sampled every 5 minutes, disk and database sizes every 24 hours; each
        /// schedule stamps its own time only after its save succeeds, so a failing save is retried
        /// on the next call.
        /// </summary>
        public static void DoWork()
        {

            ////////////////////////////////////////
            /// MEMORY METRICS
            ///
            if (DateUtil.IsAfterDuration(_lastMMSnapshot, tsMMFrequency))
            {
                log.LogDebug("MM metrics snapshot");

                // One timestamp is used both for the elapsed period and for the next schedule
                // stamp, so periods chain with no gaps.
                var tcNow = DateTime.UtcNow;
                //Update CPU usage
                _process.Refresh();

                //ms since last sample
                double periodMSSinceLastSample = (tcNow.Subtract(_lastMMSnapshot)).TotalMilliseconds;
                //cpu since last sample
                TimeSpan curCPUTime = _process.TotalProcessorTime;

                // On the first sample _oldCPUTime is zero, so this covers all CPU time since
                // process start while the period is only just over a day, which can inflate the
                // first reading.
                double timeUsed = (curCPUTime - _oldCPUTime).TotalMilliseconds;

                //this gives a whole number like 15 for 15% CPU
                _cpu = (timeUsed * 100) / Environment.ProcessorCount / periodMSSinceLastSample;

                _oldCPUTime = curCPUTime;

                //Memory and CPU    
                long gcmem = GC.GetTotalMemory(false);
                long workingset = _process.WorkingSet64;
                long privateMemory = _process.PrivateMemorySize64;
                double cpu = _cpu;
                // Readings above 100 are stored as 0, not clamped to 100.
                if (cpu > 100.00)
                {
                    //out of range reading, ignore it
                    cpu = 0.00;
                }

                using (var ct = ServiceProviderProvider.DBContext)
                {
                    var metric = new MetricMM(gcmem, workingset, privateMemory, cpu);
                    ct.MetricMM.Add(metric);
                    ct.SaveChanges();
                }
                _lastMMSnapshot = tcNow;

            }//eo memory metrics

            ////////////////////////////////////////////////////////////////
            /// 
            ///DISK/DATABASE DAILY METRICS
            /// Db stats are fairly expensive to measure on their own so
            /// that is another reason for the separate schedule these are on
            /// 
            if (DateUtil.IsAfterDuration(_lastDDSnapshot, tsDDFrequency))
            {
                log.LogDebug("DD metrics snapshot");

                var tcNow = DateTime.UtcNow;
                //Utility files folder usage - can take a while since it enumerates all files!
                var UtiliyFolderInfo = FileUtil.GetBackupFolderSizeInfo();
                var attachmentsFolderInfo = FileUtil.GetAttachmentFolderSizeInfo();
                //Utility drive usage
                long UtilityFilesAvailableSpace = 0;
                // Each free-space reading fails independently and is stored as 0 on error, so one
                // bad drive does not stop the daily snapshot.
                try
                {
                    UtilityFilesAvailableSpace = FileUtil.BackupFilesDriveAvailableSpace();
                }
                catch (Exception ex)
                {
                    log.LogError(ex, "Metrics::FileUtil::UtilityFilesDriveAvailableSpace error getting available space");
                }
                long AttachmentFilesAvailableSpace = 0;
                try
                {
                    AttachmentFilesAvailableSpace = FileUtil.AttachmentFilesDriveAvailableSpace();
                }
                catch (Exception ex)
                {
                    log.LogError(ex, "Metrics::FileUtil::AttachmentFilesDriveAvailableSpace error getting available space");
                }

                //Database size

                using (var ct = ServiceProviderProvider.DBContext)
                {
                    long DBTotalSize = 0;

                    using (var command = ct.Database.GetDbConnection().CreateCommand())
                    {
                        command.CommandText = "select pg_database_size(current_database());";
                        // The connection is opened explicitly because the raw command runs outside
                        // EF's own connection handling.
                        ct.Database.OpenConnection();
                        using (var result = command.ExecuteReader())
                        {
                            if (result.HasRows)
                            {
                                // A missing row leaves the size at 0.
                                DBTotalSize = (result.Read()) ? result.GetInt64(0) : 0;
                            }
                            ct.Database.CloseConnection();
                        }
                    }
                    //Write off the metrics
                    var metric = new MetricDD()
                    {
                        AttachmentFileSize = attachmentsFolderInfo.SizeWithChildren,
                        AttachmentFileCount = attachmentsFolderInfo.FileCountWithChildren,
                        AttachmentFilesAvailableSpace = AttachmentFilesAvailableSpace,
                        UtilityFileSize = UtiliyFolderInfo.SizeWithChildren,
                        UtilityFileCount = UtiliyFolderInfo.FileCountWithChildren,
                        UtilityFilesAvailableSpace = UtilityFilesAvailableSpace,
                        DBTotalSize = DBTotalSize
                    };
                    ct.MetricDD.Add(metric);
                    ct.SaveChanges();
                }


                //DATA RETENTION POLICY ENFORCEMENT TIME PERIOD

                var retentionTime = DateTime.UtcNow - tsDataRetention;
                // Old rows are deleted after the new snapshot is saved, once a day, using a cutoff
                // of 365 days before now.
                using (var ct = ServiceProviderProvider.DBContext)
                {
                    //Save as these are the only two metric tables ATM and we don't need a more generic solution for deleting metrics data that old
                    ct.Database.ExecuteSqlInterpolated($"delete from ametricmm where t < {retentionTime.ToUniversalTime()}");
                    ct.Database.ExecuteSqlInterpolated($"delete from ametricdd where t < {retentionTime.ToUniversalTime()}");
                }


                // If the size query, save or delete throws, this is skipped and the whole daily
                // block runs again on the next call.
                _lastDDSnapshot = tcNow;

            }   //eo DD metrics


        }//eo dowork async

    }//eoc
}//eons
