/*
 * Resolves a pick list's display template, turns it into SQL and runs that SQL directly on the
 * context's database connection, returning one id/active/name item per row. A non-blank override
 * template wins; otherwise a stored PickListTemplate row whose Id equals the list's type value is
 * used, and the pick list's built-in default applies when no row exists. Template parsing and
 * column lookup go through the pick list itself, and PickListSqlBuilder produces the query text.
 */
using AyaNova.Biz;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using Microsoft.Extensions.Logging;
using Npgsql;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AyaNova.PickList
{
    /// <summary>
    /// Build and execute the template driven Picklist queries from pickLists
    /// </summary>
    internal static class PickListFetcher
    {

        /// <summary>
        /// Results are capped by the limit clause the builder adds, and preselected ids are added
        /// to the filter rather than replacing it.
        /// </summary>
        internal static async Task<List<NameIdActiveItem>> GetResponseAsync(IAyaPickList PickList, string? autoCompleteQuery, string? tagSpecificQuery, bool includeInactive, long[] preIds, string? variant, AyContext ct, ILogger log = null, string? overrideTemplate = null)
        {
            string template = null;
            if (String.IsNullOrWhiteSpace(overrideTemplate))
            {
                //Check if there is a custom template for this type
                PickListTemplate plTemplate = await ct.PickListTemplate.FirstOrDefaultAsync(z => z.Id == (long)PickList.DefaultListAType);
                if (plTemplate == null)
                    template = PickList.DefaultTemplate;
                else
                    template = plTemplate.Template;
            }
            else
                template = overrideTemplate;

            // The template must be a JSON array, so a malformed override or stored template throws
            // here, before any query runs.
            JArray jArray = JArray.Parse(template);

            var templateColumnNames = PickList.GetFieldListFromTemplate(jArray);

            //build query for the selected fields
            string qstring = PickListSqlBuilder.Build(PickList, templateColumnNames, autoCompleteQuery, tagSpecificQuery, includeInactive, preIds, variant);

            List<NameIdActiveItem> ret = new List<NameIdActiveItem>();

            // supply your own of these via FromSql: https://docs.microsoft.com/en-us/ef/core/querying/raw-sql
            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {
                // The command comes from the raw connection, so the connection has to be opened
                // before the reader can execute.
                await ct.Database.OpenConnectionAsync();
                command.CommandText = qstring;

                //execute the raw sql query manually
                try
                {
                    using (var result = await command.ExecuteReaderAsync())
                    {
                        while (result.Read())
                        {
                            // The ordinals rely on the builder's select order: plId, then
                            // plActive, then the concatenated plname.
                            ret.Add(new NameIdActiveItem
                            {
                                Id = result.GetInt64(0),
                                Active = result.GetBoolean(1),
                                Name = result.GetString(2)
                            });
                        }
                    }
                }
                catch (PostgresException pge)
                {
                    // The logger is created only when a failure happens and the caller did not
                    // supply one.
                    if (log == null)
                        log = AyaNova.Util.ApplicationLogging.CreateLogger("PickListFetcher");
                    log.LogError("PickList query failed unexpectedly.  Query was:");
                    log.LogError(qstring);
                    log.LogError(pge, "DB Exception");
                    // The caller gets only a generic message; the failing query text and the
                    // database error are kept in the log.
                    throw new Exception("PickListFetcher - Query failed see log");
                }
                catch (Exception ex)
                {
                    if (log == null)
                        log = AyaNova.Util.ApplicationLogging.CreateLogger("PickListFetcher");
                    log.LogError("PickListFetcher unexpected failure.  Query was:");
                    log.LogError(qstring);
                    log.LogError(ex, "Exception");
                    throw new Exception("PickListFetcher - unexpected failure see log");
                }
            }
            return ret;
        }
    }
}
