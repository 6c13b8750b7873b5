/*
 * Boots the server process. It reads and validates configuration, ensures the file folders exist,
 * and builds an NLog setup in code from the configured log level. It then logs a redacted
 * configuration summary and host diagnostics, also storing the diagnostics in a shared boot
 * dictionary. It refuses to start unless the working directory holds wwwroot, then builds and runs
 * the web host. The BOOTING and DBAVAILABLE flags on the shared settings cache are set before
 * anything else runs. After the host stops or fails, a finally block logs the shutdown and flushes
 * NLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Common;
using NLog.Web;
using NLog.Config;
using NLog.Targets;
using System.Globalization;
using Npgsql;
using LogLevel = NLog.LogLevel;

namespace AyaNova
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // CREATE BOOT LOG
            Console.WriteLine("AYANOVA SERVER 8.2.4 BOOTING ...");
            // These shared static flags start as "booting, no database" and stay that way until
            // code elsewhere changes them.
            ServerGlobalOpsSettingsCache.BOOTING = true;
            ServerGlobalOpsSettingsCache.DBAVAILABLE = false;

            // Later providers override earlier ones for the same key, so a command-line argument
            // beats an environment variable, which beats config.json. The file is optional, so a
            // missing config.json is not an error.
            var configurationRoot = new ConfigurationBuilder()
             .AddJsonFile("config.json", true)
             .AddEnvironmentVariables()
             .AddCommandLine(args)
             .Build();

            //VALIDATE CONFIGURATION
            try
            {
                // Logging does not exist yet, so any failure here or in the folder step only
                // reaches the console before Main returns.
                ServerBootConfig.SetConfiguration(configurationRoot);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to boot due to configuration error: " + ex.Message);
                return;
            }

            //HANDLE ERROR IN FILE SYSTEM OR CREATE FOLDERS
            try
            {
                FileUtil.EnsureUserAndUtilityFoldersExistAndAreNotIdentical();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to locate or create server file folders error was: " + ex.Message);
                return;
            }

            //OBSCURE SENSITIVE VALUES IN THE STARTUP MESSAGE:
            var lstConfig = configurationRoot.AsEnumerable()
                .Where(z => z.Key.StartsWith("AYANOVA")
            && z.Key != "AYANOVA_JWT_SECRET"
            && ((z.Key != "AYANOVA_SET_SUPERUSER_PW")))
            .Select(z => z.Key + "=" + z.Value).ToList();

            // Only keys starting with AYANOVA (case-sensitive) get past the filter, and the JWT
            // secret and superuser password keys are dropped entirely. Each remaining pair becomes
            // one "key=value" entry in a comma-separated line.
            string strConfig = string.Join(",", lstConfig);

            // The joined text passes through DbUtil before printing. The build tag is appended
            // afterwards, so that step never alters it.
            strConfig = DbUtil.PasswordRedactedConnectionString(strConfig);
            strConfig += ",Build=Perpetual";

            Console.WriteLine("Config " + strConfig);

            //START LOGGING


            //* Start with what we know
            /*
              Fatal 5 Very serious errors that cause the application to be unusable.
              Error 4 Other runtime errors or unexpected conditions.
              Warn 3 Use of deprecated APIs, poor use of API, almost errors, and other runtime situations that are undesirable or unexpected, but not necessarily wrong.
              Info 2 Interesting runtime events (startup/shutdown).
              Debug 1 Detailed information on the flow through the system.
              Trace 0 
            */
            LogLevel ll;
            bool omitMicrosoft = true;
            // Matching is case-insensitive, and any unrecognised value falls back to Info. Only
            // "trace" clears omitMicrosoft, so "TRACE" gives Trace level with the silencing rules
            // left out and every logger written to the file.
            switch (ServerBootConfig.AYANOVA_LOG_LEVEL.ToLowerInvariant())
            {
                case "fatal":
                    ll = LogLevel.Fatal;
                    break;
                case "error":
                    ll = LogLevel.Error;
                    break;
                case "warn":
                    ll = LogLevel.Warn;
                    break;
                case "info":
                    ll = LogLevel.Info;
                    break;
                case "debug":
                    ll = LogLevel.Debug;
                    break;
                case "trace":
                    ll = LogLevel.Trace;
                    omitMicrosoft = false;
                    break;
                default:
                    ll = LogLevel.Info;
                    break;
            }

            var config = new LoggingConfiguration();

            var fileTarget = new FileTarget();
            config.AddTarget("file", fileTarget);
            var nullTarget = new NullTarget();
            config.AddTarget("blackhole", nullTarget);

            // Logs go to log-ayanova.txt in the configured log path. Past 1,000,000 bytes the file
            // is archived with rolling numbering as log-ayanova-{#}.txt, keeping at most 9
            // archives.
            fileTarget.FileName = Path.Combine(ServerBootConfig.AYANOVA_LOG_PATH, "log-ayanova.txt");
            // Each entry reads timestamp|LEVEL|logger|message, with any exception appended after
            // the ==> separator.
            fileTarget.Layout = "${longdate}|${uppercase:${level}}|${logger}|${message:exceptionSeparator==>:withException=true}";
            fileTarget.ArchiveFileName = Path.Combine(ServerBootConfig.AYANOVA_LOG_PATH, "log-ayanova-{#}.txt");
            fileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            fileTarget.ArchiveAboveSize = 1000000;
            fileTarget.MaxArchiveFiles = 9;
            // Each silencing rule sends its logger pattern, within its level range, to the null
            // target, and Final stops those events from reaching the catch-all file rule. Events
            // above the range still fall through to the file: Warn and up for Microsoft.*, Fatal
            // only for the Entity Framework rules.
            NLog.Config.LoggingRule quietboot = new NLog.Config.LoggingRule("Microsoft.*", LogLevel.Trace, LogLevel.Info, nullTarget)
            {
                Final = true
            };//silence startup messages
              //silence this microsoft TRACE spling which spams a massive amount of pointless junk into the log on trace level only
              //https://github.com/dotnet/aspnetcore/issues/11225
            NLog.Config.LoggingRule silencek = new LoggingRule("System.Net.Http.HttpClient.Default.*", LogLevel.Trace, LogLevel.Info, nullTarget)
            {
                Final = true
            };
            //silence EF query result pollution
            NLog.Config.LoggingRule silenceEF = new LoggingRule("Microsoft.EntityFrameworkCore.Update", LogLevel.Trace, LogLevel.Error, nullTarget)
            {
                Final = true
            };
            //silence EF command result pollution
            NLog.Config.LoggingRule silenceEF3 = new LoggingRule("Microsoft.EntityFrameworkCore.Database.Command", LogLevel.Trace, LogLevel.Error, nullTarget)
            {
                Final = true
            };
            //silence EF update exceptions
            NLog.Config.LoggingRule silenceEF4 = new LoggingRule("Microsoft.EntityFrameworkCore.DbUpdateException", LogLevel.Trace, LogLevel.Error, nullTarget)
            {
                Final = true
            };
            //silence EF query result pollution
            NLog.Config.LoggingRule silenceEF2 = new LoggingRule("Microsoft.EntityFrameworkCore.Query", LogLevel.Trace, LogLevel.Error, nullTarget)
            {
                Final = true
            };

            // Catch-all rule that sends every logger at the chosen minimum level and above to the
            // file.
            var rule = new NLog.Config.LoggingRule("*", ll, fileTarget);//log it all

            // Order matters: the silencing rules must be added before the catch-all rule, so their
            // Final flag takes effect before the file rule is reached.
            if (omitMicrosoft)
            {
                config.LoggingRules.Add(quietboot);
                config.LoggingRules.Add(silenceEF);
                config.LoggingRules.Add(silenceEF3);
                config.LoggingRules.Add(silenceEF4);
                config.LoggingRules.Add(silenceEF2);
                config.LoggingRules.Add(silencek);
            }

            config.LoggingRules.Add(rule);


            if (ServerBootConfig.AYANOVA_LOG_ENABLE_LOGGER_DIAGNOSTIC_LOG)
            {
                // This path is relative, so the logger's own diagnostic file lands in the working
                // directory, not in the configured log path.
                InternalLogger.LogFile = "log-ayanova-logger.txt";
                InternalLogger.LogLevel = LogLevel.Debug;
            }

            // The NLog configuration is loaded only here, after the console-only steps, so "BOOT"
            // and later loggers write through the rules built above.
            var logger = LogManager.Setup()
                                   .LoadConfiguration(config)
                                   .GetLogger("BOOT");


            logger.Info("AYANOVA SERVER 8.2.4 BOOTING");
            logger.Info("Config " + strConfig);
            // The full dump is Debug level only. The two secret keys are shown as [redacted]
            // instead of being removed, and the whole text also passes through DbUtil.
            logger.Debug("Full configuration is " + DbUtil.PasswordRedactedConnectionString(configurationRoot.GetDebugView(z =>
                z.Key == "AYANOVA_JWT_SECRET" || z.Key == "AYANOVA_SET_SUPERUSER_PW" ? "[redacted]" : z.Value)));
            if (ServerBootConfig.AYANOVA_LOG_ENABLE_LOGGER_DIAGNOSTIC_LOG)
            {
                logger.Warn("AYANOVA_LOG_ENABLE_LOGGER_DIAGNOSTIC_LOG is enabled, this will cause the server to run very slowly");
            }


            //GET BOOT INFO FOR DIAGNOSTICS
            //Get available drive space
            long UtilityDriveFreeSpace = 0;
            // A failed drive lookup, such as an empty root for a relative path, is logged and
            // leaves the free space at 0 instead of stopping boot.
            try
            {
                DriveInfo utilityDriveInfo = new DriveInfo(Path.GetPathRoot(ServerBootConfig.AYANOVA_BACKUP_FILES_PATH));
                UtilityDriveFreeSpace = utilityDriveInfo.AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "BOOT::FileUtil::UtilityFilesDriveAvailableSpace error getting available space from [" + Path.GetPathRoot(ServerBootConfig.AYANOVA_BACKUP_FILES_PATH) + "]");
            }

            long UserFilesDriveFreeSpace = 0;
            try
            {
                DriveInfo userFilesDriveInfo = new DriveInfo(Path.GetPathRoot(ServerBootConfig.AYANOVA_ATTACHMENT_FILES_PATH));
                UserFilesDriveFreeSpace = userFilesDriveInfo.AvailableFreeSpace;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "BOOT::FileUtil::AttachmentFilesDriveAvailableSpace error getting available space from [" + Path.GetPathRoot(ServerBootConfig.AYANOVA_ATTACHMENT_FILES_PATH) + "]");
            }



            var curDir = Directory.GetCurrentDirectory();
            logger.Info("Boot path - {0}", curDir);
            logger.Info("OS - {0}", System.Environment.OSVersion.ToString());
            logger.Info("TimeZone - {0}", System.TimeZoneInfo.Local.DisplayName);
            logger.Info("OS Locale - {0}", System.Globalization.CultureInfo.CurrentCulture.EnglishName);
            logger.Info("Machine - {0}", System.Environment.MachineName);
            logger.Info("User - {0}", System.Environment.UserName);
            logger.Info(".Net Version - {0}", System.Environment.Version.ToString());

            logger.Debug("CPU count - {0}", System.Environment.ProcessorCount);
            logger.Debug("RAM - {0}", FileUtil.GetBytesReadable(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes));
            logger.Debug("Backup file space - {0}", FileUtil.GetBytesReadable(UtilityDriveFreeSpace));
            logger.Debug("Attachments file space - {0}", FileUtil.GetBytesReadable(UserFilesDriveFreeSpace));
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("Boot path", curDir);
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("OS", System.Environment.OSVersion.ToString());
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("Machine", System.Environment.MachineName);
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("User", System.Environment.UserName);
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add(".Net Version", System.Environment.Version.ToString());
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("CPU count", System.Environment.ProcessorCount.ToString());
            // Uses the sortable "s" format (yyyy-MM-ddTHH:mm:ss) in local time.
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("AyaNova server boot local time", DateTime.Now.ToString("s"));
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("Server up time", TimeSpan.FromTicks(Environment.TickCount64).ToString());
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("TimeZone", System.TimeZoneInfo.Local.DisplayName);
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("OS Locale", System.Globalization.CultureInfo.CurrentCulture.EnglishName);
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("RAM", FileUtil.GetBytesReadable(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes));
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("Backup space", FileUtil.GetBytesReadable(UtilityDriveFreeSpace));
            ServerBootConfig.BOOT_DIAGNOSTIC_INFO.Add("Attachments space", FileUtil.GetBytesReadable(UserFilesDriveFreeSpace));


            //Checks
            if (!System.IO.Directory.Exists(Path.Combine(curDir, "wwwroot")))
            {
                // This check sits outside the try below, so the exception leaves Main after the
                // Fatal entry without running the shutdown logging in the finally block.
                var sMessage = string.Format("E1010 - AyaNova was not started in the correct folder.  AyaNova must be started from the folder that contains the \"wwwroot\" folder but was started instead from this folder: \"{0}\" which does not contain the wwwroot folder.", curDir);
                logger.Fatal(sMessage);
                throw new ApplicationException(sMessage);
            }

            try
            {
                // Run blocks until the host shuts down. An exception during build or startup is
                // logged as fatal, and the finally block then records the shutdown and flushes
                // NLog.
                BuildHost(args, logger).Build().Run();
            }
            catch (Exception ex)
            {
                logger.Fatal(ex, "E1090 - AyaNova server can't start due to unexpected exception during initialization");
            }
            finally
            {
                logger.Info("AyaNova server shutting down");
                LogManager.Shutdown();
            }
        }


        public static IHostBuilder BuildHost(string[] args, Logger logger)
        {
            logger.Trace("Building host");
            // A second configuration built from the command-line arguments alone is layered onto
            // the web host. The URLs come from the boot configuration validated in Main.
            IConfigurationRoot configuration = new ConfigurationBuilder()
              .AddCommandLine(args)
              .Build();

            return Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseSetting("detailedErrors", "true")
                    .UseUrls(ServerBootConfig.AYANOVA_USE_URLS)
                    .UseConfiguration(configuration)
                    .UseIISIntegration()
                    .UseStartup<Startup>()
                    .ConfigureLogging((context, logging) =>
                    {
                        // Clearing the default providers and then calling UseNLog leaves NLog as
                        // the host's only logging path, so host logs follow the rules set up in
                        // Main.
                        logging.ClearProviders();
                    }).UseNLog();
                });
        }


    }


}
