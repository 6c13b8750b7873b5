using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Channels;
using Microsoft.Extensions.Configuration;

namespace AyaNova.Util
{
    /// <summary>
    /// Every setting the server reads (config.json, environment, command line; AYANOVA_* names)
    /// plus the in-memory state the server keeps while it runs.
    /// The defaults let a plain start work: http://localhost:7575, a local PostgreSQL, and the
    /// log, backup and attachment folders under one data folder.
    /// </summary>
    internal static class ServerBootConfig
    {
        //============ RUNTIME STATE ============
        //Seeding sample data: the job scheduler stands still while true
        internal static bool SEEDING { get; set; } = false;
        //Migrating data in: background work stands still while true
        internal static bool MIGRATING { get; set; } = false;
        //Diagnostic name/value pairs gathered at boot for the server state screens
        internal static Dictionary<string, string> BOOT_DIAGNOSTIC_INFO { get; set; } = new Dictionary<string, string>();
        internal static Dictionary<string, string> DBSERVER_DIAGNOSTIC_INFO { get; set; } = new Dictionary<string, string>();
        //In-process queue of business events waiting for dispatch
        internal static Channel<ServerEventDispatchItem> AYANOVA_EVENT_DISPATCH_CHANNEL { get; } = Channel.CreateUnbounded<ServerEventDispatchItem>();
        //Resolved from AYANOVA_DEFAULT_TRANSLATION once the translations are validated at boot
        internal static long AYANOVA_DEFAULT_TRANSLATION_ID { get; set; } = 1;
        //Set by Startup from the host's content root
        internal static string AYANOVA_CONTENT_ROOT_PATH { get; set; }

        //============ SETTINGS ============
        internal static string AYANOVA_USE_URLS { get; set; }
        internal static string AYANOVA_DB_CONNECTION { get; set; }
        internal static string AYANOVA_JWT_SECRET { get; set; }
        internal static string AYANOVA_SET_SUPERUSER_PW { get; set; }
        internal static string AYANOVA_DEFAULT_TRANSLATION { get; set; }
        internal static string AYANOVA_DATA_PATH { get; set; }
        internal static string AYANOVA_LOG_PATH { get; set; }
        internal static string AYANOVA_LOG_LEVEL { get; set; }
        internal static bool AYANOVA_LOG_ENABLE_LOGGER_DIAGNOSTIC_LOG { get; set; }
        internal static string AYANOVA_ATTACHMENT_FILES_PATH { get; set; }
        internal static string AYANOVA_BACKUP_FILES_PATH { get; set; }
        internal static string AYANOVA_BACKUP_PG_DUMP_PATH { get; set; }
        internal static int AYANOVA_REPORT_RENDERING_TIMEOUT { get; set; }
        internal static string AYANOVA_REPORT_RENDER_BROWSER_PATH { get; set; }
        internal static string AYANOVA_REPORT_RENDER_BROWSER_PARAMS { get; set; }
        internal static string AYANOVA_REPORT_RENDER_API_URL_OVERRIDE { get; set; }
        internal static bool AYANOVA_PERMANENTLY_ERASE_DATABASE { get; set; }
        internal static bool AYANOVA_REMOVE_LICENSE_FROM_DB { get; set; }

        /// <summary>
        /// Reads every setting, fills in defaults and throws on a value that can't be used
        /// (Program reports the message and stops).
        /// </summary>
        internal static void SetConfiguration(IConfigurationRoot config)
        {
            //a new configuration starts a new boot
            BOOT_DIAGNOSTIC_INFO.Clear();
            DBSERVER_DIAGNOSTIC_INFO.Clear();
            AYANOVA_USE_URLS = Str(config, "AYANOVA_USE_URLS") ?? "http://localhost:7575";
            AYANOVA_DB_CONNECTION = Str(config, "AYANOVA_DB_CONNECTION") ?? "Server=localhost;Port=5432;Username=postgres;Password=postgres;Database=ayanova";
            AYANOVA_JWT_SECRET = Str(config, "AYANOVA_JWT_SECRET");
            AYANOVA_SET_SUPERUSER_PW = Str(config, "AYANOVA_SET_SUPERUSER_PW");
            AYANOVA_DEFAULT_TRANSLATION = Str(config, "AYANOVA_DEFAULT_TRANSLATION") ?? "en";
            AYANOVA_LOG_LEVEL = Str(config, "AYANOVA_LOG_LEVEL") ?? "info";
            AYANOVA_LOG_ENABLE_LOGGER_DIAGNOSTIC_LOG = Bool(config, "AYANOVA_LOG_ENABLE_LOGGER_DIAGNOSTIC_LOG");

            //folders: all default to one data folder
            AYANOVA_DATA_PATH = Path.GetFullPath(Str(config, "AYANOVA_DATA_PATH") ?? "data");
            AYANOVA_LOG_PATH = Path.GetFullPath(Str(config, "AYANOVA_LOG_PATH") ?? Path.Combine(AYANOVA_DATA_PATH, "logs"));
            AYANOVA_ATTACHMENT_FILES_PATH = Path.GetFullPath(Str(config, "AYANOVA_ATTACHMENT_FILES_PATH") ?? Path.Combine(AYANOVA_DATA_PATH, "attachments"));
            AYANOVA_BACKUP_FILES_PATH = Path.GetFullPath(Str(config, "AYANOVA_BACKUP_FILES_PATH") ?? Path.Combine(AYANOVA_DATA_PATH, "backup"));
            AYANOVA_BACKUP_PG_DUMP_PATH = Str(config, "AYANOVA_BACKUP_PG_DUMP_PATH");

            //reports
            var timeout = Str(config, "AYANOVA_REPORT_RENDERING_TIMEOUT");
            if (timeout == null)
                AYANOVA_REPORT_RENDERING_TIMEOUT = 5;
            else if (!int.TryParse(timeout, out int t) || t < 1)
                throw new ArgumentException($"AYANOVA_REPORT_RENDERING_TIMEOUT must be a whole number of minutes, found \"{timeout}\"");
            else
                AYANOVA_REPORT_RENDERING_TIMEOUT = t;
            AYANOVA_REPORT_RENDER_BROWSER_PATH = Str(config, "AYANOVA_REPORT_RENDER_BROWSER_PATH");
            AYANOVA_REPORT_RENDER_BROWSER_PARAMS = Str(config, "AYANOVA_REPORT_RENDER_BROWSER_PARAMS") ?? "--headless --no-sandbox ";
            AYANOVA_REPORT_RENDER_API_URL_OVERRIDE = Str(config, "AYANOVA_REPORT_RENDER_API_URL_OVERRIDE");

            //maintenance switches
            AYANOVA_PERMANENTLY_ERASE_DATABASE = Bool(config, "AYANOVA_PERMANENTLY_ERASE_DATABASE");
            AYANOVA_REMOVE_LICENSE_FROM_DB = Bool(config, "AYANOVA_REMOVE_LICENSE_FROM_DB");
        }

        //null for a missing or blank value
        private static string Str(IConfigurationRoot config, string key)
        {
            var v = config[key];
            return string.IsNullOrWhiteSpace(v) ? null : v.Trim();
        }

        private static bool Bool(IConfigurationRoot config, string key)
        {
            var v = Str(config, key);
            if (v == null) return false;
            if (bool.TryParse(v, out bool b)) return b;
            throw new ArgumentException($"{key} must be true or false, found \"{v}\"");
        }
    }
}
