/*
 * Keeps a running stock ledger for each part and warehouse pair. Each new entry reads the latest
 * entry for the same pair, carries its date and balance forward as LastEntryDate and LastBalance,
 * and sets Balance to that balance plus the signed Quantity. ValidateAsync rejects any entry that
 * breaks this running total, leaves the balance below zero, or names a missing part, warehouse or
 * source. Report and export output reload the selected rows in batches and fill display fields
 * from a cache held by the instance. Import sends each row through the internal create path and
 * collects errors record by record.
 */
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Linq.Expressions;
using AyaNova.Models;
using AyaNova.Api.Controllers;
using AyaNova.Util;
using AyaNova.DataList;
namespace AyaNova.Biz
{
    /// <summary>
    /// Business object for part inventory entries; it is searchable, reportable, exportable and
    /// importable.
    /// </summary>
    internal class PartInventoryBiz : BizObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject
    {
        /// <summary>
        /// Translated list of object types, loaded the first time PopulateVizFields needs it and
        /// then kept for the life of this instance.
        /// </summary>
        List<NameIdItem> ayaTypesEnumList;
/// <summary>
/// Cache of display values keyed by a name and an id, shared by every PopulateVizFields call and
/// emptied at the end of GetReportData.
/// </summary>
Util.VizCache vc = new Util.VizCache();
        internal PartInventoryBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.PartInventory;
        }

        /// <summary>
        /// With no HTTP context the object acts as user id 1 with the default translation and
        /// BizAdmin roles.
        /// </summary>
        internal static PartInventoryBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            if (httpContext!=null)
                return new PartInventoryBiz(ct, Api.ControllerHelpers.UserIdFromContext.Id(httpContext.Items), Api.ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items), Api.ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items));
            else
                return new PartInventoryBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.PartInventory.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Creates a manual adjustment inside a transaction, so the read of the previous entry and
        /// the insert of the new one happen together. The latest entry for the same part and
        /// warehouse, by EntryDate, supplies the carried-forward values.
        /// </summary>
        internal async Task<PartInventory> CreateAsync(dtPartInventory newDtObject)
        {

            //Have to do this in a transaction because PartInventory stores certain running totals and so need to be aware of transactions
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                //get prior part inventory if any, check for conditions that changed
                var prevPartInventory = await ct.PartInventory.OrderByDescending(m => m.EntryDate).FirstOrDefaultAsync(m => m.PartId == newDtObject.PartId && m.PartWarehouseId == newDtObject.PartWarehouseId);
                //Create from dt through constructor copy
                var newObject = new PartInventory();
                newObject.Description = newDtObject.Description;
                // Stamping the current time keeps EntryDate at or after the previous entry's date,
                // which ValidateAsync checks.
                newObject.EntryDate = DateTime.UtcNow; //always override on input
                newObject.PartId = newDtObject.PartId;
                newObject.PartWarehouseId = newDtObject.PartWarehouseId;
                // Null source id and type mark the entry as a manual adjustment; validation
                // accepts them only when both are null.
                newObject.SourceId = null;
                newObject.SourceType = null;
                newObject.Quantity = newDtObject.Quantity;
                // Example: a previous balance of 10 and a Quantity of -3 give LastBalance 10 and
                // Balance 7.
                if (prevPartInventory != null)
                {
                    newObject.LastEntryDate = prevPartInventory.EntryDate;
                    newObject.LastBalance = prevPartInventory.Balance;
                    newObject.Balance = prevPartInventory.Balance + newObject.Quantity;
                }
                else
                {
                    // Opening entry: LastEntryDate and LastBalance stay null, so a first Quantity
                    // of 5 gives Balance 5.
                    newObject.Balance = newObject.Quantity;
                }

                await ValidateAsync(newObject);
                // Returning here leaves the using block without a commit, so the transaction is
                // disposed uncommitted; the caller reads the errors from this object.
                if (HasErrors)
                    return null;

                await ct.PartInventory.AddAsync(newObject);
                await ct.SaveChangesAsync();

                //Do special work here, e.g. special indexes, spawning child objects, custom tag handling etc
                await transaction.CommitAsync();
                // The event log and the search index are written after the commit and so are not
                // part of the transaction.
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
                await SearchIndexAsync(newObject, true);
                return newObject;
            }
        }

        /// <summary>
        /// Same running-total logic as the public create, but it copies the source id and type so
        /// an entry can be tied to the object that caused it. It opens no transaction of its own,
        /// and ImportData uses it.
        /// </summary>
        internal async Task<PartInventory> CreateAsync(dtInternalPartInventory newDtObject)
        {
            //get prior part inventory if any, check for conditions that changed
            var prevPartInventory = await ct.PartInventory.OrderByDescending(m => m.EntryDate).FirstOrDefaultAsync(m => m.PartId == newDtObject.PartId && m.PartWarehouseId == newDtObject.PartWarehouseId);
            //Create from dt through constructor copy
            var newObject = new PartInventory();
            newObject.Description = newDtObject.Description;
            newObject.PartId = newDtObject.PartId;
            newObject.PartWarehouseId = newDtObject.PartWarehouseId;
            newObject.SourceId = newDtObject.SourceId;
            newObject.SourceType = newDtObject.SourceType;
            newObject.Quantity = newDtObject.Quantity;
            if (prevPartInventory != null)
            {
                newObject.LastEntryDate = prevPartInventory.EntryDate;
                newObject.LastBalance = prevPartInventory.Balance;
                newObject.Balance = prevPartInventory.Balance + newObject.Quantity;
            }
            else
            {
                newObject.Balance = newObject.Quantity;
            }
            newObject.EntryDate = DateTime.UtcNow; //always override on input, by definition it's created rght now            
            await ValidateAsync(newObject);
            if (HasErrors)
                return null;

            await ct.PartInventory.AddAsync(newObject);
            await ct.SaveChangesAsync();

            //Do special work here, e.g. special indexes, spawning child objects, custom tag handling etc
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            return newObject;
        }

        /// <summary>
        /// Reads without change tracking; a Retrieved event is logged only when the row exists and
        /// logging is requested.
        /// </summary>
        internal async Task<PartInventory> GetAsync(long id, bool logTheGetEvent = true)
        {
            PartInventory ret = await ct.PartInventory.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);

            return ret;
        }

        private async Task SearchIndexAsync(PartInventory obj, bool isNew)
        {
            var searchParams = new Search.SearchIndexProcessObjectParameters(this.UserTranslationId, obj.Id, this.BizType);

            DigestSearchText(obj, searchParams);

            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(searchParams);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(searchParams);
        }

        /// <summary>
        /// The specificType argument is not used. The read skips event logging, and a missing id
        /// yields empty parameters because DigestSearchText returns early on null.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false);
            var searchParams = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, searchParams);
            return searchParams;
        }

        public void DigestSearchText(PartInventory obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj == null)
                return;
            // Only the description is indexed for search.
            searchParams.AddText(obj.Description);
        }

        /// <summary>
        /// A missing description is recorded and checking continues. Every later failure records
        /// one error and returns, so at most one of those errors is reported.
        /// </summary>
        private async Task ValidateAsync(PartInventory proposedObj)
        {
            if (string.IsNullOrWhiteSpace(proposedObj.Description))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Description");

            if (!await BizObjectExistsInDatabase.ExistsAsync(AyaType.Part, proposedObj.PartId, ct))
            {
                AddError(ApiErrorCode.NOT_FOUND, "generalerror", $"PartInventory Part specified doesn't exist [id:{proposedObj.PartId}]");
                return;
            }
            if (!await BizObjectExistsInDatabase.ExistsAsync(AyaType.PartWarehouse, proposedObj.PartWarehouseId, ct))
            {
                AddError(ApiErrorCode.NOT_FOUND, "generalerror", $"PartInventory PartWarehouse specified doesn't exist [id:{proposedObj.PartWarehouseId}]");
                return;
            }
            //IF both null then it's assumed to be a manual adjustment and proposed object SourceId and SourceType will both be null
            //if one is specified the other MUST be specified
            if ((proposedObj.SourceId == null && proposedObj.SourceType != null) || (proposedObj.SourceId != null && proposedObj.SourceType == null))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "generalerror", "Source type and id must be specified or both null for a manual adjustment");
                return;
            }
            //Check for existence if specified
            if (proposedObj.SourceType != null && proposedObj.SourceId != null
                && !await BizObjectExistsInDatabase.ExistsAsync(proposedObj.SourceType.Value, proposedObj.SourceId.Value, ct))
            {
                AddError(ApiErrorCode.NOT_FOUND, "generalerror", $"PartInventory source object causing inventory change specified doesn't exist [type:{proposedObj.SourceType}, id:{proposedObj.SourceId}]");
                return;
            }

            // A zero Quantity is rejected because it would not change the stock.
            if (proposedObj.Quantity == decimal.Zero)
            {
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "Quantity");
                return;
            }
            // Balance must equal Quantity plus LastBalance, with LastBalance counted as 0 on an
            // opening entry; for example 7 = -3 + 10.
            if (proposedObj.Balance != proposedObj.Quantity + (proposedObj.LastBalance ?? 0))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "Balance", "Balance incorrect (LastBalance + Quantity not equal to Balance)");
                return;
            }
            // The error value is the previous balance, so the caller can show how much stock was
            // available.
            if (proposedObj.Balance < decimal.Zero)
            {
                string val = "0";
                if (proposedObj.LastBalance != null)
                {
                    // G29 formatting drops trailing zeros, so 4.500 becomes "4.5"; an opening
                    // entry reports "0".
                    val = ((decimal)proposedObj.LastBalance).ToString("G29");//https://stackoverflow.com/questions/41085405/how-to-get-rid-of-trailing-zeros-with-decimal-format-string/41085471
                }
                AddError(ApiErrorCode.INSUFFICIENT_INVENTORY, "Balance", val);
                return;
            }
            // Rejects an entry dated earlier than the entry it follows.
            if (proposedObj.LastEntryDate != null && proposedObj.LastEntryDate > proposedObj.EntryDate)
            {
                AddError(ApiErrorCode.ENTRYDATE_IN_THE_PAST, "generalerror", $"LastEntryDate ({proposedObj.LastEntryDate.ToString()}) is newer than EntryDate  ({proposedObj.EntryDate.ToString()})");
                return;
            }

            // LastEntryDate and LastBalance must be both null (opening entry) or both set.
            if ((proposedObj.LastEntryDate == null && proposedObj.LastBalance != null) ||
              (proposedObj.LastEntryDate != null && proposedObj.LastBalance == null))
            {
                AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, "generalerror", "Last* entries must be all empty (opening entry) or none of them empty (any later entry)");
                return;
            }

        }

        /// <summary>
        /// Loads the selected ids in batches of 100 and joins each batch back to its id list, so
        /// rows come out in the requested order. Ids with no matching row are dropped.
        /// </summary>
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            //Haven't found a cheaper way to convert long[] to List -- this misses being able to do a batch query with IN
            //so I had to create a record set from id's in a transient collection then join it to the query to get the record set I wanted
            //in batches of 100 since it's a lot of DB hits but I couldn't find a different way by using the LINQ syntax
            //https://stackoverflow.com/questions/3942013/how-to-change-from-long-to-listlong
            long[] idList = dataListSelectedRequest.SelectedRowIds;
            JArray ReportData = new JArray();
            // One command and open connection are passed to every PopulateVizFields call for the
            // direct name lookups.
            using var command = ct.Database.GetDbConnection().CreateCommand();
            ct.Database.OpenConnection();


            while (idList.Any())
            {
                var batch = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                var oList = await ct.PartInventory.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                var sortedData = batch.Join(oList, id => id, z => z.Id, (id, z) => z);
                oList = null;
                foreach (var o in sortedData)
                {
                    // Returns null as soon as the render job is told to stop.
                    if (!ReportRenderManager.KeepGoing(jobId)) return null;
                    await PopulateVizFields(o, command);
                    var j = JObject.FromObject(o);
                    // Custom fields are held as a JSON string; parsing them makes them a nested
                    // object in the report data.
                    if (!JsonUtil.JTokenIsNullOrEmpty(j["CustomFields"]))
                        j["CustomFields"] = JObject.Parse(j["CustomFields"].ToString());

                    ReportData.Add(j);
                }
                sortedData = null;
            }
// Clearing the cache stops the next report on this instance from reusing names loaded now.
vc.Clear();
            return ReportData;

        }

        /// <summary>
        /// Fills the display-only Viz fields of one entry. The enum list and the cache limit
        /// lookups to one per part, warehouse or source object.
        /// </summary>
        private async Task PopulateVizFields(PartInventory o, DbCommand cmd)
        {
             if (ayaTypesEnumList == null)
                ayaTypesEnumList = await EnumListController.GetEnumList(typeof(AyaType).ToString().TrimTypeName(), UserTranslationId, CurrentUserRoles);
// One query loads name, description and UPC for a part, and the three values are cached under
// separate keys with the part id.
if(!vc.Has("partname",o.PartId))
{
        var dt=await ct.Part.AsNoTracking()
        .Where(x=>x.Id==o.PartId)
        .Select(x=> new { x.Description, x.Name, x.UPC})
        .FirstOrDefaultAsync();
vc.Add(dt.Name,"partname",o.PartId);
vc.Add(dt.Description,"partdescription",o.PartId);
vc.Add(dt.UPC,"partupc",o.PartId);
}

o.PartDescriptionViz=vc.Get("partdescription",o.PartId);
o.PartNameViz=vc.Get("partname",o.PartId);
o.PartUpcViz=vc.Get("partupc",o.PartId);
            // A warehouse id of 0 is skipped, and its display field is left unset.
            if (o.PartWarehouseId != 0)
            {
                if (!vc.Has("partwarehouse", o.PartWarehouseId))
                {
                    vc.Add(await ct.PartWarehouse.AsNoTracking().Where(x => x.Id == o.PartWarehouseId).Select(x => x.Name).FirstOrDefaultAsync(), "partwarehouse", o.PartWarehouseId);
                }
                o.PartWarehouseViz = vc.Get("partwarehouse", o.PartWarehouseId);
            }


            // Looks up the translated name of the source type; First throws if the type is not in
            // the list.
            if (o.SourceType != null)
                o.SourceTypeViz = ayaTypesEnumList.Where(x => x.Id == (int)o.SourceType.Value).Select(x => x.Name).First();
            //Get name from source object but could do Viz since you could click through on the work order icon or whatever
            if (o.SourceType != null && o.SourceId != null)
                o.SourceViz = BizObjectNameFetcherDirect.Name(o.SourceType.Value, o.SourceId.Value, UserTranslationId, cmd);
            // The cache key joins "b" with the source type and id, and uses 0 as the id argument,
            // so each source object's name is looked up once per report.
            if (o.SourceType != null && o.SourceId != null)
            {
                if (!vc.Has($"b{o.SourceType}{o.SourceId}", 0))
                {
                    vc.Add(BizObjectNameFetcherDirect.Name(o.SourceType.Value, o.SourceId.Value, UserTranslationId, cmd), $"b{o.SourceType}{o.SourceId}", 0);
                }
                o.SourceViz = vc.Get($"b{o.SourceType}{o.SourceId}", 0);
            }

        }


        /// <summary>
        /// Export output is exactly the report data.
        /// </summary>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, System.Guid jobId)
        {
            JArray ReportData = await GetReportData(dataListSelectedRequest, jobId);
            return ReportData;
        }

    /// <summary>
    /// Returns one message per failed record; an empty list means every row was created.
    /// </summary>
    public async Task<List<string>> ImportData(AyImportData importData)
        {
            List<string> errors = new List<string>();
            LocalIdMap partLookup = null;
            LocalIdMap partWarehouseLookup = null;
            int currentRecordNumber = 1;

            try
            {
                // Local id maps are loaded only when requested; ids not found in a map are kept as
                // given.
                if (importData.ApplyLocalIdRefLookup)
                {
                    partLookup = await ImportLookupHelper.LocalIdLookup(importData.Streamer, "part");
                    partWarehouseLookup = await ImportLookupHelper.LocalIdLookup(importData.Streamer, "partwarehouse");
                }
                foreach (JToken importDataRow in importData.List)
                {
                    var importRowData = importDataRow as JObject;
                    {
                        try
                        {
                            var dt = importRowData.ToObject<PartInventory>();
                            if (importData.ApplyLocalIdRefLookup)
                            {
                                if (importData.ApplyLocalIdRefLookup)
                                {
                                    if (partLookup.ContainsKey(dt.PartId))
                                        dt.PartId = partLookup[dt.PartId];
                                    if (partWarehouseLookup.ContainsKey(dt.PartWarehouseId))
                                        dt.PartWarehouseId = partWarehouseLookup[dt.PartWarehouseId];
                                }
                            }
                            // Resetting Id lets the database assign a new key to each imported
                            // row.
                            dt.Id = 0;

                            // Balances are not taken from the file; the create path recomputes
                            // them from the latest stored entry.
                            var newObject = await CreateAsync(new dtInternalPartInventory(dt));
                            if (HasErrors)
                            {
                                // Validation errors are cleared after each record so the next
                                // record starts with none.
                                string s = $"Import error record {currentRecordNumber}:  " + GetErrorsAsString() + " " + dt.Dump();
                                errors.Add(s);
                                ClearErrors();
                            }


                        }
                        catch (System.Exception ex)//catch inner
                        {
                            // An exception on one row is recorded and the loop goes on to the next
                            // row.
                            string s = $"Import error record {currentRecordNumber}:  " + ex.Message;
                            if (ex.InnerException != null)
                                s += " INNER: " + ex.InnerException.Message;
                            errors.Add(s);
                            ClearErrors();
                        }
                        // Counts every row, including failed ones, so messages match positions in
                        // the import list.
                        currentRecordNumber++;
                    }
                }
            }
            catch (System.Exception ex)//catch outer
            {
                // Exceptions outside the per-row handling, such as a failure while loading the
                // lookups, end the import with one message.
                string s = $"Import error record {currentRecordNumber}:  " + ex.Message;
                if (ex.InnerException != null)
                    s += " INNER: " + ex.InnerException.Message;
                errors.Add(s);
            }

            return errors;
        }

    }}
