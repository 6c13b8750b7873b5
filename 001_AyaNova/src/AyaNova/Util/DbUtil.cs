using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using AyaNova.Models;

namespace AyaNova.Util
{
    /// <summary>
    /// Database server and database level work: finding the server, creating, dropping, checking
    /// and emptying the database.
    /// </summary>
    internal static class DbUtil
    {
        private static string _connectionString;
        //same server and credentials, maintenance database "postgres" (to create or drop ours)
        private static string _adminConnectionString;
        private static string _dbName;

        //connection string with the password hidden, for logs and messages
        internal static string DisplayableConnectionString { get; private set; } = string.Empty;

        #region Connection strings
        internal static void ParseConnectionString(ILogger log, string connectionString)
        {
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            if (string.IsNullOrWhiteSpace(builder.Database))
                throw new ArgumentException("E1000 - the database connection string (AYANOVA_DB_CONNECTION) names no database");
            _connectionString = connectionString;
            _dbName = builder.Database;
            builder.Database = "postgres";
            _adminConnectionString = builder.ConnectionString;
            DisplayableConnectionString = PasswordRedactedConnectionString(connectionString);
            log.LogDebug("Database connection: {0}", DisplayableConnectionString);
        }

        /// <summary>
        /// Hides every "Password=..." (or "Pwd=...") value in the text.
        /// </summary>
        internal static string PasswordRedactedConnectionString(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return Regex.Replace(s, @"(?i)\b(password|pwd)\s*=\s*[^;,]*", "$1=*****");
        }
        #endregion

        #region Server and database
        /// <summary>
        /// Tries to reach the database server for up to 5 minutes (it may still be starting).
        /// </summary>
        internal static bool DatabaseServerExists(ILogger log, string logPrefix)
        {
            var until = DateTime.UtcNow.AddMinutes(5);
            while (true)
            {
                try
                {
                    using (var conn = new NpgsqlConnection(_adminConnectionString))
                    {
                        conn.Open();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (DateTime.UtcNow > until) return false;
                    log.LogInformation(logPrefix + "- " + ex.Message);
                    Thread.Sleep(5000);
                }
            }
        }

        /// <summary>
        /// Creates the database named in the connection string when the server lacks it.
        /// </summary>
        internal static void EnsureDatabaseExists(ILogger log)
        {
            using (var conn = new NpgsqlConnection(_adminConnectionString))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", conn))
                {
                    cmd.Parameters.AddWithValue("name", _dbName);
                    if (cmd.ExecuteScalar() != null) return;
                }
                log.LogInformation("Database \"{0}\" not found, creating it", _dbName);
                using (var cmd = new NpgsqlCommand($"CREATE DATABASE {QuoteIdentifier(_dbName)}", conn))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drops the database (closing other connections to it) and creates it again, empty.
        /// </summary>
        internal static async Task DropAndRecreateDbAsync(ILogger log)
        {
            log.LogWarning("Dropping and recreating database \"{0}\"", _dbName);
            NpgsqlConnection.ClearAllPools();
            using (var conn = new NpgsqlConnection(_adminConnectionString))
            {
                await conn.OpenAsync();
                using (var cmd = new NpgsqlCommand($"DROP DATABASE IF EXISTS {QuoteIdentifier(_dbName)} WITH (FORCE)", conn))
                    await cmd.ExecuteNonQueryAsync();
                using (var cmd = new NpgsqlCommand($"CREATE DATABASE {QuoteIdentifier(_dbName)}", conn))
                    await cmd.ExecuteNonQueryAsync();
            }
        }

        private static string QuoteIdentifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        internal static string DBServerVersion(AyContext ct)
        {
            return ScalarString(ct, "SELECT version()");
        }

        /// <summary>
        /// The server's run time parameters (SHOW ALL) by name.
        /// </summary>
        internal static Dictionary<string, string> DBServerRunTimeParameters(AyContext ct)
        {
            var ret = new Dictionary<string, string>();
            var conn = ct.Database.GetDbConnection();
            ct.Database.OpenConnection();
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SHOW ALL";
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                            ret[r.GetString(0)] = r.IsDBNull(1) ? string.Empty : r.GetString(1);
                }
            }
            finally
            {
                ct.Database.CloseConnection();
            }
            return ret;
        }

        private static string ScalarString(AyContext ct, string sql)
        {
            var conn = ct.Database.GetDbConnection();
            ct.Database.OpenConnection();
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return Convert.ToString(cmd.ExecuteScalar());
                }
            }
            finally
            {
                ct.Database.CloseConnection();
            }
        }

        /// <summary>
        /// Clears the stored licence key (the server is then unlicensed; the agreement flag stays).
        /// </summary>
        internal static void RemoveLicenseFromDB(ILogger log)
        {
            using (var conn = new NpgsqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("SELECT to_regclass('alicense') IS NOT NULL", conn))
                    if (!(bool)cmd.ExecuteScalar())
                    {
                        log.LogInformation("No license table yet, nothing to remove");
                        return;
                    }
                using (var cmd = new NpgsqlCommand("UPDATE alicense SET key = @key", conn))
                {
                    cmd.Parameters.AddWithValue("key", "none");
                    cmd.ExecuteNonQuery();
                }
            }
            log.LogWarning("License key removed from database");
        }

        /// <summary>
        /// Compares the counts of columns, indexes, foreign keys, views and routines in the
        /// database with the counts the schema builder makes; a difference means the database was
        /// changed outside the server, and the boot stops.
        /// </summary>
        internal static async Task CheckFingerPrintAsync(long expectedColumns, long expectedIndexes, long expectedForeignKeys, long expectedViews, long expectedRoutines, ILogger log)
        {
            using (var conn = new NpgsqlConnection(_connectionString))
            {
                await conn.OpenAsync();
                async Task<long> Count(string sql)
                {
                    using (var cmd = new NpgsqlCommand(sql, conn))
                        return Convert.ToInt64(await cmd.ExecuteScalarAsync());
                }
                long columns = await Count("SELECT count(*) FROM information_schema.columns WHERE table_schema = 'public'");
                long indexes = await Count("SELECT count(*) FROM pg_indexes WHERE schemaname = 'public'");
                long fks = await Count("SELECT count(*) FROM information_schema.table_constraints WHERE table_schema = 'public' AND constraint_type = 'FOREIGN KEY'");
                long views = await Count("SELECT count(*) FROM information_schema.views WHERE table_schema = 'public'");
                long routines = await Count("SELECT count(*) FROM information_schema.routines WHERE routine_schema = 'public'");

                if (columns != expectedColumns || indexes != expectedIndexes || fks != expectedForeignKeys || views != expectedViews || routines != expectedRoutines)
                {
                    var msg = $"E1030 - Database integrity check failed (columns {columns}/{expectedColumns}, indexes {indexes}/{expectedIndexes}, foreign keys {fks}/{expectedForeignKeys}, views {views}/{expectedViews}, routines {routines}/{expectedRoutines})";
                    log.LogCritical(msg);
                    throw new ApplicationException(msg);
                }
                log.LogDebug("DB integrity check passed");
            }
        }
        #endregion

        #region Availability while running
        /// <summary>
        /// Called while the database is marked unavailable: marks it available again once the
        /// server answers.
        /// </summary>
        internal static void CheckDatabaseServerAvailable(ILogger log)
        {
            try
            {
                using (var conn = new NpgsqlConnection(_connectionString))
                {
                    conn.Open();
                }
                ServerGlobalOpsSettingsCache.DBAVAILABLE = true;
                log.LogInformation("Database server is available again");
            }
            catch (Exception ex)
            {
                log.LogDebug("Database server still unavailable: " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the database unavailable when the exception (or an inner one) says the server
        /// could not be reached, as opposed to the server refusing a statement.
        /// </summary>
        internal static void HandleIfDatabaseUnavailableTypeException(Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                if ((e is NpgsqlException && e is not PostgresException) || e is SocketException || e is TimeoutException)
                {
                    ServerGlobalOpsSettingsCache.DBAVAILABLE = false;
                    return;
                }
            }
        }
        #endregion

        #region Business data
        //the core business tables: any row in one of them means the database holds business data
        private static readonly string[] BIZ_TABLES = { "acustomer", "aheadoffice", "avendor", "apart", "apartassembly", "aunit", "aunitmodel", "aloanunit", "aworkorder", "aquote", "apm", "aproject", "acontract", "apurchaseorder", "acustomerservicerequest", "amemo", "areminder", "areview", "acustomernote", "aservicerate", "atravelrate", "ataskgroup" };

        /// <summary>
        /// True when the database holds no business data: the superuser is the only user and the
        /// core business tables are empty.
        /// </summary>
        internal static async Task<bool> DBIsEmptyAsync(AyContext ct, ILogger log)
        {
            if (await ct.User.AnyAsync(z => z.Id != 1)) return false;
            var conn = ct.Database.GetDbConnection();
            await ct.Database.OpenConnectionAsync();
            try
            {
                foreach (var table in BIZ_TABLES)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = $"SELECT EXISTS (SELECT 1 FROM {table})";
                        if ((bool)await cmd.ExecuteScalarAsync())
                        {
                            log.LogDebug($"DBIsEmpty: {table} has data");
                            return false;
                        }
                    }
                }
            }
            finally
            {
                await ct.Database.CloseConnectionAsync();
            }
            return true;
        }

        /// <summary>
        /// True when the sample users made by the trial seeder are present.
        /// </summary>
        internal static async Task<bool> DBHasTrialUsersAsync(AyContext ct, ILogger log)
        {
            return await ct.User.AnyAsync(z => z.Login == "BizAdmin");
        }

        //kept by an erase: schema, settings, stock translations (custom ones are removed below), licence, reports, operations records
        private static readonly string[] ERASE_KEEP_TABLES = { "aschemaversion", "aglobalbizsettings", "aglobalopsbackupsettings", "aglobalopsnotificationsettings", "atranslation", "atranslationitem", "alicense", "areport", "aopsjob", "aopsjoblog", "ametricmm", "ametricdd", "aformcustom", "apicklisttemplate" };
        //emptied except for the superuser's rows
        private static readonly string[] ERASE_SUPERUSER_TABLES = { "auseroptions", "aformuseroptions", "adatalistsavedfilter", "adatalistcolumnview", "adashboardview" };

        /// <summary>
        /// Permanently removes all business data (and attachment files), leaving the superuser,
        /// settings, stock translations, reports, licence and the stock warehouse; tax codes stay too
        /// when keepTaxCodes is set (importing into them).
        /// </summary>
        internal static async Task EmptyBizDataFromDatabaseForSeedingOrImportingAsync(ILogger log, bool keepTaxCodes)
        {
            log.LogWarning("Erasing all business data from the database" + (keepTaxCodes ? " (keeping tax codes)" : ""));
            using (var conn = new NpgsqlConnection(_connectionString))
            {
                await conn.OpenAsync();
                async Task Exec(string sql)
                {
                    using (var cmd = new NpgsqlCommand(sql, conn))
                        await cmd.ExecuteNonQueryAsync();
                }

                var tables = new List<string>();
                using (var cmd = new NpgsqlCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = 'public' AND table_type = 'BASE TABLE'", conn))
                using (var r = await cmd.ExecuteReaderAsync())
                    while (await r.ReadAsync())
                        tables.Add(r.GetString(0));
                tables = tables.Where(t => !ERASE_KEEP_TABLES.Contains(t) && !(keepTaxCodes && t == "ataxcode")).ToList();
                var erased = tables.ToArray();

                //the rows that stay must not point at rows that go
                await Exec("UPDATE auser SET customerid = NULL, headofficeid = NULL, vendorid = NULL WHERE id = 1");
                if (!keepTaxCodes)
                    await Exec("UPDATE aglobalbizsettings SET taxpartpurchaseid = NULL, taxpartsaleid = NULL, taxratesaleid = NULL");

                //delete table by table; a table still referenced by rows of another waits for a later pass
                bool referencesCleared = false;
                while (tables.Count > 0)
                {
                    var waiting = new List<string>();
                    PostgresException lastError = null;
                    foreach (var t in tables)
                    {
                        string sql = t switch
                        {
                            "auser" => "DELETE FROM auser WHERE id <> 1",
                            "apartwarehouse" => "DELETE FROM apartwarehouse WHERE id <> 1",
                            _ when ERASE_SUPERUSER_TABLES.Contains(t) => $"DELETE FROM {t} WHERE userid <> 1",
                            _ => $"DELETE FROM {t}"
                        };
                        try
                        {
                            await Exec(sql);
                        }
                        catch (PostgresException ex) when (ex.SqlState == PostgresErrorCodes.ForeignKeyViolation)
                        {
                            waiting.Add(t);
                            lastError = ex;
                        }
                    }
                    if (waiting.Count == tables.Count)
                    {
                        //tables that refer to each other (e.g. a work order item and the service
                        //request it came from): clear the optional references between them once
                        if (referencesCleared)
                            throw new ApplicationException("Erase of business data could not complete: " + lastError?.MessageText, lastError);
                        var refs = new List<(string table, string column)>();
                        using (var cmd = new NpgsqlCommand(@"SELECT c.conrelid::regclass::text, a.attname FROM pg_constraint c
                            JOIN pg_attribute a ON a.attrelid = c.conrelid AND a.attnum = ANY(c.conkey)
                            WHERE c.contype = 'f' AND c.conrelid <> c.confrelid AND NOT a.attnotnull
                            AND c.conrelid::regclass::text = ANY(@t) AND c.confrelid::regclass::text = ANY(@t)", conn))
                        {
                            cmd.Parameters.AddWithValue("t", waiting.ToArray());
                            using (var r = await cmd.ExecuteReaderAsync())
                                while (await r.ReadAsync())
                                    refs.Add((r.GetString(0), r.GetString(1)));
                        }
                        foreach (var (table, column) in refs)
                            await Exec($"UPDATE {QuoteIdentifier(table)} SET {QuoteIdentifier(column)} = NULL WHERE {QuoteIdentifier(column)} IS NOT NULL");
                        referencesCleared = true;
                    }
                    tables = waiting;
                }

                //custom translations go with their items; the stock ones stay
                using (var cmd = new NpgsqlCommand("UPDATE auseroptions SET translationid = @d WHERE translationid IN (SELECT id FROM atranslation WHERE NOT stock)", conn))
                {
                    cmd.Parameters.AddWithValue("d", ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID);
                    await cmd.ExecuteNonQueryAsync();
                }
                await Exec("DELETE FROM atranslationitem WHERE translationid IN (SELECT id FROM atranslation WHERE NOT stock)");
                await Exec("DELETE FROM atranslation WHERE NOT stock");

                //new rows are numbered on from the rows kept, as on a new database (the seeder refers to its rows by those ids)
                var seqs = new List<(string table, string seq)>();
                using (var cmd = new NpgsqlCommand("SELECT table_name, pg_get_serial_sequence(table_name, 'id') FROM information_schema.columns WHERE table_schema = 'public' AND column_name = 'id' AND table_name = ANY(@t)", conn))
                {
                    cmd.Parameters.AddWithValue("t", erased);
                    using (var r = await cmd.ExecuteReaderAsync())
                        while (await r.ReadAsync())
                            if (!r.IsDBNull(1)) seqs.Add((r.GetString(0), r.GetString(1)));
                }
                foreach (var (table, seq) in seqs)
                    using (var cmd = new NpgsqlCommand($"SELECT setval(@s, COALESCE((SELECT MAX(id) FROM {QuoteIdentifier(table)}), 0) + 1, false)", conn))
                    {
                        cmd.Parameters.AddWithValue("s", seq);
                        await cmd.ExecuteScalarAsync();
                    }
            }

            //attachment files went with their records
            foreach (var f in new DirectoryInfo(ServerBootConfig.AYANOVA_ATTACHMENT_FILES_PATH).EnumerateFiles())
                f.Delete();

            //cached settings may have pointed at removed tax codes
            using (var ct = ServiceProviderProvider.DBContext)
                ServerGlobalBizSettings.Initialize(null, ct);
            log.LogWarning("Business data erased");
        }
        #endregion
    }
}
