/*
 * Runs one KPI request end to end: KPIFactory resolves the name, the caller's roles are checked
 * against the KPI's AllowedRoles, the KPI builds its SQL through BuildQuery, and the data query
 * and then any meta query run on the context's database connection. Authorization and criteria
 * problems come back as an ApiMessageString rather than an exception; database and other failures
 * are logged with both query texts and rethrown as a generic exception. Successful results are
 * wrapped in an ApiMessageDataList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using AyaNova.Util;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Primitives;
using AyaNova.Models;

namespace AyaNova.KPI
{
    internal static class KPIFetcher
    {
        /// <summary>
        /// Used as the LIMIT of list KPIs such as CSROpenList and WorkOrderByStatusList; the chart
        /// queries shown have no limit.
        /// </summary>
        internal const int KPI_LIST_MAX_ITEMS_TO_RETURN=100;

        //date_trunc field names accepted for the 'interval' criteria
        internal static readonly HashSet<string> ValidIntervals = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "microseconds", "milliseconds", "second", "minute", "hour", "day", "week",
            "month", "quarter", "year", "decade", "century", "millennium"
        };

        /// <summary>
        /// Chart KPIs check this before writing the interval between quotes in DATE_TRUNC('...').
        /// Null or any name not in the set fails, so "days" or "1 day" are rejected, while "Month"
        /// passes because the comparison ignores case.
        /// </summary>
        internal static bool IsValidInterval(string interval)
        {
            return interval != null && ValidIntervals.Contains(interval);
        }


        //This will fetch query results into a JSON output (one way to do it, there are others)
        // https://www.npgsql.org/doc/types/json.html#writing-json-directly-with-ado-net    
        internal static async Task<JObject> GetResponseAsync(AyContext ct, KPIRequestOptions options, AuthorizationRoles userRoles, ILogger log, long userId)
        {
            var validatedKPI = KPIFactory.GetAyaKPI(options.KPIName);


            //AUTH
            if (!Authorized.HasAnyRole(userRoles, validatedKPI.AllowedRoles))
            {
                return JObject.FromObject(new ApiMessageString("NOT AUTHORIZED"));
            }

            //BUILD THE QUERY
            validatedKPI.BuildQuery(options, userId);
            // BuildQuery reports a missing or bad criterion through ErrorMessage and returns early
            // without setting DataQuery, so this check must come before execution.
            if (!string.IsNullOrWhiteSpace(validatedKPI.ErrorMessage))
            {
                return JObject.FromObject(new ApiMessageString(validatedKPI.ErrorMessage));
            }

            //to hold query results (ApiSerializerSettings doesn't like it with 'RAW' and ok with it if enclosed in an obj even though it's the same data)
            JArray jData = new JArray();
            JArray jMeta = new JArray();

            //EXECUTE THE QUERY
            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {
                await ct.Database.OpenConnectionAsync();
                command.CommandText = validatedKPI.DataQuery;
                try
                {
                    // Every KPI query returns one column, res, holding one row's row_to_json text;
                    // null values are skipped and each other value is parsed into one JObject.
                    using (var result = await command.ExecuteReaderAsync())
                    {
                        //copy data into structure
                        while (result.Read())
                            if (!result.IsDBNull(0))
                                  jData.Add(Newtonsoft.Json.Linq.JObject.Parse(result.GetString(0)));

                    }
                    // The KPIs shown set MetaQuery to an empty string, so for them this block is
                    // skipped and the meta array stays empty. The first reader is disposed before
                    // the command is reused because a connection serves one open reader at a time.
                    if (!string.IsNullOrWhiteSpace(validatedKPI.MetaQuery))
                    {
                        command.CommandText = validatedKPI.MetaQuery;
                        using (var result = await command.ExecuteReaderAsync())
                        {
                            //copy data into structure
                            while (result.Read())
                                if (!result.IsDBNull(0))
                                    jMeta.Add(Newtonsoft.Json.Linq.JObject.Parse(result.GetString(0)));

                        }
                    }
                }
                catch (Npgsql.PostgresException ex)
                {
                    
                    log.LogError($"KPIFetcher:GetResponseAsync query failed.  Data Query was:");
                    log.LogError(validatedKPI.DataQuery);
                    log.LogError("Meta Query was:");
                    log.LogError(validatedKPI.MetaQuery);
                    log.LogError(ex, "DB Exception");
                    // The caller sees only this generic message; the failing SQL and the database
                    // error are in the log entries above.
                    throw new Exception("KPIFetcher:GetResponseAsync - Query failed see log");
                }
                catch (Exception ex)
                {
                    log.LogError($"KPIFetcher:GetResponseAsync unexpected failure.  Data Query was:");
                    log.LogError(validatedKPI.DataQuery);
                    log.LogError("Meta Query was:");
                    log.LogError(validatedKPI.MetaQuery);
                    log.LogError(ex, "Exception");
                    throw new Exception("KPIFetcher:GetResponseAsync - unexpected failure see log");
                }
                // Meta array first, data array second; a query that matches nothing still yields
                // an empty data array rather than an error.
                return JObject.FromObject(new ApiMessageDataList(jMeta, jData));
            }
        }




    }
}
