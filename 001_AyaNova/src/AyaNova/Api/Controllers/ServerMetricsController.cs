/*
 * Serves stored server metric history for charting, in three groups: memory and CPU, attachment
 * and utility file storage, and database size. Each endpoint checks in the same order: it returns
 * 503 if the server is closed, then 403 without full read rights on ServerMetrics, then 400 on
 * invalid query values. It then loads rows within an inclusive UTC time window, ordered by
 * timestamp, and downsamples each series with LargestTriangleThreeBuckets using OLE Automation
 * dates as x. The results go back as time/value points, with byte values scaled to MB, and a
 * Retrieved event is logged before the response. The db endpoint also asks PostgreSQL directly for
 * current per-table and whole-database sizes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Asp.Versioning;

namespace AyaNova.Api.Controllers
{


    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/server-metric")]
    [Authorize]
    public class ServerMetricsController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<LogFilesController> log;
        private readonly ApiServerState serverState;

        /// <summary>
        /// Bucket count used when the caller sends no maxRecords.
        /// </summary>
        const int DEFAULT_MAX_RECORDS = 400;

        /// <summary>
        /// Bytes per megabyte (1024 * 1024); byte series are divided by this before they are
        /// returned.
        /// </summary>
        const long MB = 1048576;
        /// <summary>
        /// Bytes per kilobyte; the table and database sizes read straight from PostgreSQL are
        /// divided by this.
        /// </summary>
        const long KB = 1024;
        
        public ServerMetricsController(AyContext dbcontext, ILogger<LogFilesController> logger, ApiServerState apiServerState)
        {
            ct = dbcontext;
            log = logger;
            serverState = apiServerState;
        }


        /// <summary>
        /// Chart point whose y is cast from double, which truncates toward zero; for example
        /// 3,145,727 bytes / MB is 2.99999..., which is stored as 2.
        /// </summary>
        public class MetricLong
        {
            public DateTime x { get; set; }
            public long y { get; set; }
            public MetricLong(DateTime px, double py)
            {
                x = px;
                y = (long)py;
            }
        }

        public class MetricInt
        {
            public DateTime x { get; set; }
            public int y { get; set; }
            /// <summary>
            /// The cast truncates the fractional part, as in MetricLong, but into an int range.
            /// </summary>
            public MetricInt(DateTime px, double py)
            {
                x = px;
                y = (int)py;
            }
        }

        /// <summary>
        /// Chart point that keeps the fractional y value; CPU figures use this type.
        /// </summary>
        public class MetricDouble
        {
            public DateTime x { get; set; }
            public double y { get; set; }
            public MetricDouble(DateTime px, double py)
            {
                x = px;
                y = py;
            }
        }
        /// <summary>
        /// Get memory usage and CPU utilization metrics
        /// </summary>
        /// <param name="tsStart">Metrics from</param>
        /// <param name="tsEnd">Metrics to</param>
        /// <param name="maxRecords">Reduce results to number of buckets - default is 400, -1 means return full results</param>
        /// <returns></returns>
        [HttpGet("memcpu")]
        public async Task<IActionResult> GetMemCPUMetrics([FromQuery][Required] DateTime? tsStart, [FromQuery][Required] DateTime? tsEnd, [FromQuery] int? maxRecords)
        {
            // The closed-server check comes first, so a closed server answers 503 even to callers
            // who lack rights.
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.ServerMetrics))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            // An omitted maxRecords falls back to 400; an explicit value is passed through
            // unchanged.
            if (!maxRecords.HasValue)
            {
                maxRecords = DEFAULT_MAX_RECORDS;
            }

            List<MetricMM> metricsMM = new List<MetricMM>();
            // Both bounds are inclusive and converted to UTC. An Unspecified-kind DateTime is
            // treated as local time by ToUniversalTime. Ascending order by t matters because the
            // downsampler walks the points in x order.
            metricsMM = await ct.MetricMM.AsNoTracking().Where(z => z.t >= tsStart.Value.ToUniversalTime() && z.t <= tsEnd.Value.ToUniversalTime()).OrderBy(z => z.t).ToListAsync();


            //downsample
            var DSCPU = metricsMM.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.CPU)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);
            // Each series is downsampled on its own, so the points kept for CPU, allocated,
            // working set and private bytes can fall at different timestamps.
            var DSAlloc = metricsMM.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.Allocated)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);
            var DSWorking = metricsMM.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.WorkingSet)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);
            var DSPrivate = metricsMM.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.PrivateBytes)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);

            // x values are turned back from OA dates to DateTime. The three memory series are
            // divided by MB and truncated, while CPU stays a double.
            var ret = new { datacpu = DSCPU.Select(z => new MetricDouble(DateTime.FromOADate(z.Item1), z.Item2)).ToArray(), dataalloc = DSAlloc.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray(), dataworking = DSWorking.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray(), dataprivate = DSPrivate.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray() };
            // Object id 0 is logged because the request targets the metrics as a whole, not a
            // single record.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerMetrics, AyaEvent.Retrieved), ct);
            return Ok(ApiOkResponse.Response(ret));
        }



        /// <summary>
        /// Get storage utilization metrics
        /// </summary>
        /// <param name="tsStart">Metrics from</param>
        /// <param name="tsEnd">Metrics to</param>
        /// <param name="maxRecords">Reduce results to number of buckets - default is 400, -1 means return full results</param>
        /// <returns></returns>

        [HttpGet("storage")]
        public async Task<IActionResult> GetStorageMetrics([FromQuery][Required] DateTime? tsStart, [FromQuery][Required] DateTime? tsEnd, [FromQuery] int? maxRecords)
        {
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.ServerMetrics))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

           
            if (!maxRecords.HasValue)
            {
                maxRecords = DEFAULT_MAX_RECORDS;
            }

            List<MetricDD> metricsDD = new List<MetricDD>();
            // Reads the MetricDD rows in the same inclusive UTC window and order as the memory
            // query.
            metricsDD = await ct.MetricDD.AsNoTracking().Where(z => z.t >= tsStart.Value.ToUniversalTime() && z.t <= tsEnd.Value.ToUniversalTime()).OrderBy(z => z.t).ToListAsync();

            var DSFileCount = metricsDD.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.AttachmentFileCount)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);
            var DSFileSize = metricsDD.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.AttachmentFileSize)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);
            var DSFileAvail = metricsDD.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.AttachmentFilesAvailableSpace)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);

            var DSUtilityFileCount = metricsDD.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.UtilityFileCount)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);
            var DSUtilityFileSize = metricsDD.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.UtilityFileSize)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);
            var DSUtilityFilesAvailableSpace = metricsDD.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.UtilityFilesAvailableSpace)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);


            // The two file-count series pass through unscaled, apart from truncation to long. The
            // size and available-space series are converted from bytes to whole MB.
            var ret = new
            {
                datafilecount = DSFileCount.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2)).ToArray(),
                datafilesize = DSFileSize.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray(),
                datafileavail = DSFileAvail.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray(),
                datautilityfilecount = DSUtilityFileCount.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2)).ToArray(),
                datautilityfilesize = DSUtilityFileSize.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray(),
                datautilityfileavail = DSUtilityFilesAvailableSpace.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray(),
            };

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerMetrics, AyaEvent.Retrieved), ct);
            return Ok(ApiOkResponse.Response(ret));
        }

        /// <summary>
        /// Name/value pair for one table's total size, with value in KB.
        /// </summary>
        public class MetricNameLongValue
        {
            public string name { get; set; }
            public long value { get; set; }
        }

        /// <summary>
        /// Returns the downsampled history of total database size plus a snapshot of current table
        /// sizes. The snapshot does not depend on tsStart or tsEnd.
        /// </summary>
        [HttpGet("db")]
        public async Task<IActionResult> GetDBMetrics([FromQuery][Required] DateTime? tsStart, [FromQuery][Required] DateTime? tsEnd, [FromQuery] int? maxRecords)
        {
            if (serverState.IsClosed) return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            if (!Authorized.HasReadFullRole(HttpContext.Items, AyaType.ServerMetrics))
                return StatusCode(StatusCodes.Status403Forbidden, new ApiNotAuthorizedResponse());

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            if (!maxRecords.HasValue)
            {
                maxRecords = DEFAULT_MAX_RECORDS;
            }

            List<MetricDD> metricsDD = new List<MetricDD>();
            metricsDD = await ct.MetricDD.AsNoTracking().Where(z => z.t >= tsStart.Value.ToUniversalTime() && z.t <= tsEnd.Value.ToUniversalTime()).OrderBy(z => z.t).ToListAsync();

            // Only the stored DB total size series is time-windowed and downsampled; the table
            // list below is live.
            var DSDBTotalSize = metricsDD.Select(z => new Tuple<double, double>(z.t.ToOADate(), z.DBTotalSize)).ToList().LargestTriangleThreeBuckets(maxRecords.Value);

            //db sizes


            //Get all tables in the DB
            int tableCount = 0;
            var tableSizes = new List<MetricNameLongValue>();
            // Uses a raw ADO.NET command on the EF Core connection to run PostgreSQL size
            // functions.
            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {
                // Each name is built as "schema"."table" so that pg_total_relation_size resolves
                // it with exact case. That total includes indexes and TOAST data. System schemas
                // are excluded, and rows come back largest first.
                command.CommandText = @"SELECT
        table_name,        
        pg_total_relation_size(table_name) AS total_size
    FROM (
        SELECT ('""' || table_schema || '"".""' || table_name || '""') AS table_name
        FROM information_schema.tables
		where table_schema not in('pg_catalog','information_schema')
    ) AS all_tables
	ORDER BY total_size DESC";

                // OpenConnection is paired with CloseConnection below, so EF Core returns the
                // connection to its prior state.
                ct.Database.OpenConnection();
                using (var result = command.ExecuteReader())
                {

                    if (result.HasRows)
                    {
                        while (result.Read())
                        {
                            tableCount++;
                            // Column 1 is the byte size and column 0 is the quoted qualified name.
                            long val = result.GetInt64(1);
                            string name = result.GetString(0);
                            // Removes the quotes and then every "public.a" occurrence; for example
                            // "public"."aworkorder" becomes workorder.
                            name = name.Replace("\"", "").Replace("public.a", "");
                            // Integer division to whole KB; for example 16,384 bytes becomes 16
                            // and 1,000 bytes becomes 0.
                            if (val > 0)
                                val = val / KB;
                            tableSizes.Add(new MetricNameLongValue() { name = name, value = val });
                        }

                    }
                    ct.Database.CloseConnection();
                }
            }

            // Keeps only tables larger than 48 KB; a table of exactly 48 KB is dropped. The
            // subtraction gives how many tables were filtered out.
            tableSizes = tableSizes.Where(z => z.value > 48).ToList();
            var otherTablesCount = tableCount - tableSizes.Count();

            long dbSize = 0;
            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {
                command.CommandText = @"select pg_database_size(current_database());";

                ct.Database.OpenConnection();
                using (var result = command.ExecuteReader())
                {
                    if (result.HasRows)
                    {
                        // Database size in KB, taken from the single result row, or 0 if no row is
                        // read.
                        dbSize = result.Read() ? result.GetInt64(0) / KB : 0;
                    }
                    ct.Database.CloseConnection();
                }
            }
            long datasetTotalSize = 0;
            // Sums the KB sizes of the tables that passed the 48 KB filter.
            foreach (var ts in tableSizes)
            {
                datasetTotalSize += ts.value;
            }


            // model lists the kept tables by size in KB, largest first. dataDBSize is the
            // downsampled total-size history in whole MB.
            var ret = new
            {
                model = tableSizes.OrderByDescending(z => z.value).ToList(),
                dataDBSize = DSDBTotalSize.Select(z => new MetricLong(DateTime.FromOADate(z.Item1), z.Item2 / MB)).ToArray()
            };

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserIdFromContext.Id(HttpContext.Items), 0, AyaType.ServerMetrics, AyaEvent.Retrieved), ct);
            return Ok(ApiOkResponse.Response(ret));
        }






    }//eoc
}//eons
