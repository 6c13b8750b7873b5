using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.Common;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.DataList
{

    internal static class DataListFetcher
    {
        //Returns a list of probably no more than 25 objects to display in a table
        //for general purpose uses returning all fields requested by list options
        internal async static System.Threading.Tasks.Task<DataListReturnData>
            GetResponseAsync(AyContext ct, DataListTableProcessingOptions dataListTableProcessingOptions, IDataListProcessing DataList, AuthorizationRoles userRoles, ILogger log, long userId)
        {
            //Class to create query for us from a set of options
            SqlSelectBuilderResult qSelect =
                DataListSqlSelectBuilder.BuildForDataTableListResponse(
                DataList.FieldDefinitions,
                dataListTableProcessingOptions.AllUniqueColumnKeysReferenced);


            string qFrom = DataList.SQLFrom;

            string qCriteria = string.Empty;
            string qOrderBy = string.Empty;

            var qParams = new List<KeyValuePair<string, object>>();
            qCriteria = DataListSqlFilterCriteriaBuilder.DataFilterToSQLCriteria(DataList.FieldDefinitions, dataListTableProcessingOptions, qParams);

            qOrderBy = DataListSqlFilterOrderByBuilder.DataFilterToSQLOrderBy(DataList.FieldDefinitions, dataListTableProcessingOptions);

            // Missing paging values are written back into the options, so later readers see 0 and
            // 25 rather than null.
            dataListTableProcessingOptions.Offset = dataListTableProcessingOptions.Offset != null ? dataListTableProcessingOptions.Offset : 0;
            dataListTableProcessingOptions.Limit = dataListTableProcessingOptions.Limit != null ? dataListTableProcessingOptions.Limit : 25;

            // With the defaults this gives "LIMIT 25 OFFSET 0"; offset counts rows, not pages, so
            // page 3 of 25 is offset 50.
            string qLimitOffset = $"LIMIT {dataListTableProcessingOptions.Limit} OFFSET {dataListTableProcessingOptions.Offset}";

            //--------------
            //Set up the query pieces and build queries
            string qDataQuery = string.Empty;
            string qTotalRecordsQuery = string.Empty;

            //Actually assembling the strings
            qDataQuery = ($"{qSelect.Select} {qFrom} {qCriteria} {qOrderBy} {qLimitOffset}").Replace("  ", " ");
            // The count uses the same FROM and criteria but no ordering or paging, so it reports
            // all matching rows, not just this page.
            qTotalRecordsQuery = ($"SELECT COUNT(*) {qFrom} {qCriteria}").Replace("  ", " ");


            // Rows are built from the requested columns, not from the selected SQL columns, so
            // each row has one entry per found column in request order.
            int returnRowColumnCount = dataListTableProcessingOptions.Columns.Count();

            var rows = new List<List<DataListField>>();
            long totalRecordCount = 0;

            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {

                // Opened through the context so the raw command shares the context connection; the
                // same command is reused for the count query below.
                await ct.Database.OpenConnectionAsync();
                command.CommandText = qDataQuery;
                DataListSqlFilterCriteriaBuilder.AddParameters(command, qParams);
                try
                {
                    using (DbDataReader dr = await command.ExecuteReaderAsync())
                    {
                        while (dr.Read())
                        {
                            var row = new List<DataListField>(returnRowColumnCount);

                            foreach (string TemplateField in dataListTableProcessingOptions.Columns)
                            {

                                // Looked up per row and per column; a key missing from the
                                // definitions is logged and skipped, so that row gets fewer
                                // entries than there are columns.
                                var f = DataList.FieldDefinitions.FirstOrDefault(z => z.FieldKey == TemplateField);
                                if (f == null)
                                {
                                    log.LogError($"DataListFetcher:GetResponseAsync Template field '{TemplateField}' was NOT found in the field definitions for data list {DataList.ToString()}");
                                }
                                else
                                {
                                    // Custom fields are stored together as one JSON object in a
                                    // single column, so each one is pulled out of that object by
                                    // its internal name.
                                    if (f.IsCustomField)
                                    {
                                        //*******************************************************
                                        //CUSTOM FIELD HANDLING
                                        //*******************************************************
                                        DataListField AyaField = new DataListField();

                                        //Have to pull out the slice of the custom object field and return it as a normal return
                                        var OFieldVal = dr.GetValue(qSelect.map[f.GetSqlValueColumnName()]);
                                        // A database null arrives as DBNull rather than null, so
                                        // it reaches the string check below as an empty string and
                                        // yields a null value.
                                        if (OFieldVal != null)
                                        {
                                            var jsonCustomObj = OFieldVal.ToString();
                                            if (!string.IsNullOrWhiteSpace(jsonCustomObj))
                                            {
                                                //Take in the whole object from the result
                                                var CustomFieldsObj = JObject.Parse(jsonCustomObj);
                                                //Figure out the custom fld property name that TemplateField is for, then 
                                                //look into the object for that one
                                                var internalCustomFieldName = FormFieldOptionalCustomizableReference.TranslateLTCustomFieldToInternalCustomFieldName(TemplateField);
                                                // Templates differ per record, so a key absent from
                                                // this object is normal and gives a null value
                                                // rather than an error.
                                                var specificCustomField = CustomFieldsObj[internalCustomFieldName];

                                                if (specificCustomField != null)
                                                {
                                                    AyaField.v = specificCustomField.Value<object>();
                                                }
                                                else
                                                {
                                                    //This can happen when a custom field key doesn't exist in all templates, only in some
                                                    AyaField.v = null;
                                                }
                                            }
                                            else
                                            {
                                                //No value for the field, object is null
                                                AyaField.v = null;
                                            }
                                        }
                                        row.Add(AyaField);

                                        //End custom fld handling
                                        //*******************************************************
                                    }
                                    else
                                    {
                                        //*******************************************************
                                        //NORMAL FIELD HANDLING
                                        //*******************************************************

                                        DataListField AyaField = new DataListField();
                                        // Normal values are passed through as the provider
                                        // returned them, including DBNull for database nulls.
                                        AyaField.v = dr.GetValue(qSelect.map[f.GetSqlValueColumnName()]);

                                        //Attributes that may or may not be null
                                        if (f.IsRowId) AyaField.rid = true; else AyaField.rid = null;


                                        int sl;//SQL column location

                                        //.I value used for row linking, usually the id of the object, or the id of the parent
                                        if (f.SqlIdColumnName != null)
                                        {
                                            sl = qSelect.map[f.SqlIdColumnName];
                                            // Id, type and color columns are optional per row; a
                                            // database null leaves the property null so it is not
                                            // serialized.
                                            if (!await dr.IsDBNullAsync(sl))
                                                AyaField.i = dr.GetInt64(sl);
                                        }

                                        //.AT AType value if necessary
                                        if (f.SqlATypeColumnName != null)
                                        {
                                            sl = qSelect.map[f.SqlATypeColumnName];
                                            if (!await dr.IsDBNullAsync(sl))
                                                AyaField.ot = dr.GetInt32(sl);
                                        }

                                        //.C color value for grid row
                                        if (f.SqlColorColumnName != null)
                                        {
                                            sl = qSelect.map[f.SqlColorColumnName];
                                            if (!await dr.IsDBNullAsync(sl))
                                                AyaField.clr = dr.GetString(sl);
                                        }

                                        row.Add(AyaField);
                                    }//end normal field handling
                                }//end found field in field defs
                            }//end foreach in data row 

                            rows.Add(row);
                        } //end read rows from data reader (DR)

                    } //close data reader, whether by exiting while(dr.read) terminating above or exception will cause it to be closed          

                    // Runs only after the data reader is disposed, because one connection cannot
                    // have two open readers.
                    command.CommandText = qTotalRecordsQuery;
                    using (DbDataReader dr = await command.ExecuteReaderAsync())
                    {
                        if (dr.Read())
                            totalRecordCount = dr.GetInt64(0);
                    }
                }//end first outer try  
                catch (Npgsql.PostgresException pex)
                {
                    log.LogError("DataListFetcher:GetResponseAsync query failed.  Data Query was:");
                    log.LogError(qDataQuery);
                    log.LogError("Count Query was:");
                    log.LogError(qTotalRecordsQuery);
                    log.LogError(pex, "DB Exception");
                    // Both queries are logged before rethrowing so the failing SQL can be seen;
                    // the thrown message deliberately carries no SQL.
                    throw new System.Exception("DataListFetcher:GetResponseAsync - Query failed see log");
                }
                catch (Exception ex)
                {
                    log.LogError("DataListFetcher:GetResponseAsync unexpected failure.  Data Query was:");
                    log.LogError(qDataQuery);
                    log.LogError("Count Query was:");
                    log.LogError(qTotalRecordsQuery);
                    log.LogError(ex, "Exception");
                    throw new System.Exception("DataListFetcher:GetResponseAsync - unexpected failure see log");
                }
            }//end using connection

            JArray jcols = null;
            // Columns are described in the same order as the row entries, skipping unknown keys
            // the same way.
            jcols = DataList.GenerateReturnListColumns(dataListTableProcessingOptions.Columns);

            // Meta filters are internal query criteria only, so they are stripped before the
            // filter is echoed back to the client.
            return new DataListReturnData(rows, totalRecordCount, jcols, dataListTableProcessingOptions.SortBy, dataListTableProcessingOptions.Filter.Where(z => !z.Column.StartsWith("meta")).ToList(), dataListTableProcessingOptions.HiddenAffectiveColumns);

        } // end get response
        //-------------------------------------------------------------------





        //For select mode where a bunch of ids are returned
        //for report designer preview it won't be a whole big return and will require less processing
        internal async static System.Threading.Tasks.Task<long[]>
            GetIdListResponseAsync(AyContext ct, DataListSelectedProcessingOptions dataListSelectionOptions, IDataListProcessing DataList, AuthorizationRoles userRoles, ILogger log, long userId, bool limitForReportDesigner)
        {
            //We are returning a big list of id's as long integers
            string qSelect = DataListSqlSelectBuilder.BuildForIdListResponse(DataList.FieldDefinitions, dataListSelectionOptions);

            string qFrom = DataList.SQLFrom;

            string qCriteria = string.Empty;
            string qOrderBy = string.Empty;

            var qParams = new List<KeyValuePair<string, object>>();
            qCriteria = DataListSqlFilterCriteriaBuilder.DataFilterToSQLCriteria(DataList.FieldDefinitions, dataListSelectionOptions, qParams);

            qOrderBy = DataListSqlFilterOrderByBuilder.DataFilterToSQLOrderBy(DataList.FieldDefinitions, dataListSelectionOptions);

            //Report designer preview is limited to 5 items only
            string qLimit = string.Empty;
            // Without the report designer flag there is no limit at all, so every matching id is
            // returned.
            if (limitForReportDesigner)
            {
                qLimit = "LIMIT 5";
            }

            //--------------
            //Set up the query pieces and build queries
            string qDataQuery = string.Empty;

            //Actually assembling the strings
            qDataQuery = ($"{qSelect} {qFrom} {qCriteria} {qOrderBy} {qLimit} ").Replace("  ", " ");

            var retList = new List<long>();

            using (var command = ct.Database.GetDbConnection().CreateCommand())
            {

                await ct.Database.OpenConnectionAsync();
                command.CommandText = qDataQuery;
                DataListSqlFilterCriteriaBuilder.AddParameters(command, qParams);
                try
                {
                    using (DbDataReader dr = await command.ExecuteReaderAsync())
                    {
                        while (dr.Read())
                        {
                            // Only the first selected column is read; rows whose id is null are
                            // dropped, so the result can be shorter than the row count.
                            if (!dr.IsDBNull(0))
                                retList.Add(dr.GetInt64(0));

                        } //end read rows from data reader (DR)                   
                    }
                }//end first outer try
                catch (Npgsql.PostgresException pex)
                {
                    log.LogError("DataListFetcher:GetIdListResponseAsync query failed unexpectedly.  IDList Query was:");
                    log.LogError(qDataQuery);
                    log.LogError(pex, "DB Exception");
                    throw new System.Exception("DataListFetcher:GetIdListResponseAsync - Query failed see log");
                }
                catch (Exception ex)
                {
                    log.LogError("DataListFetcher:GetIdListResponseAsync unexpected failure.  IDList Query was:");
                    log.LogError(qDataQuery);
                    log.LogError(ex, "Exception");
                    throw new System.Exception("DataListFetcher:GetIdListResponseAsync - unexpected failure see log");
                }
            }//end using connection

            return retList.ToArray();

        } // end get IdList response
        //-------------------------------------------------------------------





    }//end class dataListFetcherRunner
}//emd ns
