/*
 * Handles the business rules and storage for parts: create, read, update and delete with
 * validation, concurrency checks, event logging, search indexing, tag bookkeeping and
 * notifications. It also manages a part's serial numbers and its per-warehouse minimum stock
 * levels by comparing a submitted list with the stored rows, changes the cost on its own, builds
 * report and export JSON in batches, imports JSON rows through CreateAsync, and runs batch tag and
 * delete jobs. Failures are recorded with AddError and shown by HasErrors, alongside a null or
 * false return, so callers must check both. Batch jobs and imports call ClearErrors between items
 * so one failure does not mark the next item as failed. All reads and writes go through the shared
 * context ct.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Api.Controllers;
using AyaNova.Util;
using AyaNova.Models;

namespace AyaNova.Biz
{
    internal class PartBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, IImportAbleObject, INotifiableObject
    {
        /// <summary>
        /// Caches vendor names under the "vendorname" key and a vendor id while a report is built,
        /// so each vendor is queried once per report; GetReportData clears it after the last batch.
        /// </summary>
        private VizCache vc = new VizCache();


        /// <summary>
        /// Stores the context, the acting user, the translation and the roles in the base fields;
        /// BizType is fixed to Part and is used for event log entries, search keywords and
        /// notifications.
        /// </summary>
        internal PartBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.Part;
        }

        //GET HANDLER
        internal static PartBiz GetBiz(AyContext ct, HttpContext httpContext = null)
        {
            // With a request, identity comes from the request items; without one, the object acts
            // as user 1 with the default translation and the BizAdmin role.
            if (httpContext != null)
                return new PartBiz(ct, AyaNova.Api.ControllerHelpers.UserIdFromContext.Id(httpContext.Items), AyaNova.Api.ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items), AyaNova.Api.ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items));
            else
                return new PartBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        /// <summary>
        /// Used after a concurrency exception to tell a row that was deleted meanwhile (NOT_FOUND)
        /// from one that was changed (CONCURRENCY_CONFLICT).
        /// </summary>
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.Part.AnyAsync<Part>(z => z.Id == id);
        }

        /// <summary>
        /// Validation runs first and returns null with errors recorded; otherwise the part is saved
        /// before logging, indexing and tagging, because those steps need the id that the save
        /// assigns.
        /// </summary>
        internal async Task<Part> CreateAsync(Part newObject)
        {
            // A null current object makes ValidateAsync treat this as a new part.
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            //SAVE IT
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            // Custom fields are compacted before storage, as PutAsync also does, so the stored
            // JSON has one form.
            newObject.CustomFields = AyaNova.Util.JsonUtil.CompactJson(newObject.CustomFields);
            await ct.Part.AddAsync(newObject);
            // EF Core fills newObject.Id here; every later step in this method uses that id.
            await ct.SaveChangesAsync();

            //EVENT LOG
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);

            // true selects new-keyword processing, not the update path used by PutAsync.
            await SearchIndexAsync(newObject, true);

            //TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            //Check role against event to see if user allowed to see it then spool a background job to process the notification
            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            //Everything A OK
            return newObject;
        }



        /// <summary>
        /// Returns null when no row matches, and logs a Retrieved event only for a found part when
        /// asked; internal callers pass false so their own reads are not logged as user views.
        /// </summary>
        internal async Task<Part> GetAsync(long id, bool logTheGetEvent = true)
        {
            var ret = await ct.Part.AsNoTracking().SingleOrDefaultAsync(m => m.Id == id);
            //EVENT LOG THIS IF REQUESTED
            if (logTheGetEvent && ret != null)
            {
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);
            }
            return ret;
        }

        //get a list of all PartS as name/id/active/charge/cost quad for choosers
        internal async Task<List<NameIdActiveChargeCostItem>> GetNameIdActiveChargeCostItemsAsync()
        {
            // Sorted by name for chooser lists; the Charge column is filled from the part's Retail
            // price.
            return await ct.Part.AsNoTracking().OrderBy(z => z.Name).Select(x =>
            new NameIdActiveChargeCostItem
            {
                Name = x.Name,
                Id = x.Id,
                Active = x.Active,
                Cost = x.Cost,
                Charge = x.Retail
            }).ToListAsync();
        }


        /// <summary>
        /// Loads the stored part without logging, rejects a missing id or a stale Concurrency value
        /// before any validation, normalizes tags and compacts custom fields so validation sees the
        /// form that will be stored, then replaces and saves. Logging, reindexing, the tag
        /// difference against the old tags and notifications follow only after a successful save.
        /// </summary>
        internal async Task<Part> PutAsync(Part putObject)
        {
            //get db object
            var dbObject = await GetAsync(putObject.Id, false);

            // Missing part: the error is tied to the "id" field and nothing is changed.
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            //check concurrency
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                // The client's Concurrency value must equal the stored one; for example a stored 7
                // and a submitted 6 means someone saved in between, so the request is refused.
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            //Assign tags
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            // Compacting happens before ValidateAsync, so custom field validation works on the
            // stored form.
            putObject.CustomFields = AyaNova.Util.JsonUtil.CompactJson(putObject.CustomFields);

            //VALIDATE
            await ValidateAsync(putObject, dbObject);
            // Validation compares against dbObject, so the name uniqueness check skips this part's
            // own id.
            if (HasErrors)
                return null;

            //ASSIGN THE PUTTED OBJECT PROPERTIES
            ct.Replace(dbObject, putObject);
            // A concurrent change between the load and this save raises
            // DbUpdateConcurrencyException, which is mapped to an error rather than thrown.
            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // Rechecks existence so the caller learns whether the part was deleted or only
                // changed by someone else.
                var exists = await ExistsAsync(putObject.Id);
                if (!exists)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return null;
            }
            // dbObject.Id equals putObject.Id here, since the load used putObject.Id.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            // false selects the update path, which replaces the part's old keywords.
            await SearchIndexAsync(putObject, false);

            //TAGS
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            //Check role against event to see if user allowed to see it then spool a background job to process the notification
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);

            // Returns the submitted object as saved; it is not read back from the database.
            return putObject;
        }

        //DELETE HANDLER
        internal async Task<bool> DeleteAsync(long id)
        {
            // The transaction covers the review deletions and the part removal; returning before
            // CommitAsync disposes it uncommitted, which rolls back any review already deleted.
            using (var transaction = await ct.Database.BeginTransactionAsync())
            {
                // Loaded without logging a Retrieved event, because this read is part of the
                // delete.
                var dbObject = await GetAsync(id, false);
                if (dbObject == null)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                    return false;
                }

                // Serials, assembly items, inventory, stock levels or purchase order items that
                // point at the part each block the delete.
                await ValidateCanDeleteAsync(dbObject);
                if (HasErrors)
                    return false;


                //time to remove the object and dependents

                //Child objects (Reviews etc) get delted first, if there is an error at that level we stop not delete the parent
                var dependentIds = await ct.Review.AsNoTracking()
                            .Where(x => x.AType == AyaType.Part && x.ObjectId == id)
                            .Select(x => x.Id)
                            .ToListAsync();
                // Reviews are deleted one at a time through ReviewBiz on the same transaction; the
                // first failure records CHILD_OBJECT_ERROR with that review's id and errors, and
                // stops.
                if (dependentIds.Count() > 0)
                {
                    //review
                    ReviewBiz reviewBiz = new ReviewBiz(ct, this.UserId, this.UserTranslationId, this.CurrentUserRoles);
                    foreach (var ItemId in dependentIds)
                    {
                        // Passing the transaction keeps the review deletes in the same unit of
                        // work as the part removal.
                        var result = await reviewBiz.DeleteAsync(ItemId, transaction);
                        if (!result)
                        {
                            AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {reviewBiz.GetErrorsAsString()}");
                            return false;
                        }
                    }
                }



                //now the main object
                ct.Part.Remove(dbObject);
                // The part row is removed first; the event log, search keywords, tags and
                // attachments are then cleaned up, all before the commit.
                await ct.SaveChangesAsync();

                //EVENT LOG - DELETED
                await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Name, ct);

                //SEARCH INDEX
                await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
                //TAGS
                await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

                //FILES
                await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);


                //COMMIT TRANSACTION
                await transaction.CommitAsync();

                //Check role against event to see if user allowed to see it then spool a background job to process the notification
                await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);
                // The Deleted notification is raised only after the commit, so nothing is
                // announced for a delete that rolled back.
                return true;
            }
        }

        /// <summary>
        /// Replaces the whole serial set: stored serials missing from the list are removed and
        /// listed serials not yet stored are added. Example: stored {A,B}, submitted {B,C} removes
        /// A, adds C and logs "(+1, -1)". Matching uses exact string equality.
        /// </summary>
        internal async Task<List<string>> PutSerialsAsync(long id, List<string> serials)
        {
            var nAdded = 0;
            var nRemoved = 0;
            //Okay the mean old purge and load
            var existing = await ct.PartSerial.Where(z => z.PartId == id).OrderBy(z => z.Serial).ToListAsync();

            // Removal uses the stored list loaded above; additions in the next loop also compare
            // against that list, not against what has been removed.
            foreach (var s in existing)
            {
                if (!serials.Contains(s.Serial))
                {
                    ct.PartSerial.Remove(s);
                    nRemoved++;
                }
            }

            foreach (var s in serials)
            {
                if (!existing.Any(z => z.Serial == s))
                {
                    ct.PartSerial.Add(new PartSerial { Serial = s, PartId = id });
                    nAdded++;
                }
            }

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                var exists = await ExistsAsync(id);
                if (!exists)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                // null signals a failure; the recorded error tells whether the part is gone or was
                // changed.
                return null;
            }

            // The event text carries the add and remove counts so the log shows the size of the
            // change.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Modified, $"LT:PartSerialNumbersAvailable change (+{nAdded}, -{nRemoved})"), ct);

            //Return results
            return await ct.PartSerial.Where(z => z.PartId == id).OrderBy(z => z.Serial).Select(z => z.Serial).ToListAsync();
        }

        /// <summary>
        /// Static so it can be called without a PartBiz; it records no errors and has no
        /// concurrency handling, so exceptions from the save reach the caller. It only adds
        /// serials; nothing is removed.
        /// </summary>
        internal static async Task AppendSerialsAsync(long partId, string serialText, AyContext ct, long UserId)
        {
            // Empty or blank text is a no-op: no save and no event is logged.
            if (String.IsNullOrWhiteSpace(serialText))
                return;
            //remove crap off it and split it and sort it and remove duplicates
            var serials = Regex.Split(serialText, @"[\s,]+", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(2000))
                .Select(x => x.Trim())
                .Where(x => !String.IsNullOrWhiteSpace(x))
                .Distinct().OrderBy(x => x).Select(x => x).ToArray();

            var nAdded = 0;
            var existing = await ct.PartSerial.Where(z => z.PartId == partId).OrderBy(z => z.Serial).ToListAsync();
            foreach (var s in serials)
            {
                // Serials already stored for the part are skipped, so repeating an append adds
                // nothing the second time.
                if (!existing.Any(z => z.Serial == s))
                {
                    ct.PartSerial.Add(new PartSerial { Serial = s, PartId = partId });
                    nAdded++;
                }
            }

            // Saves even when nothing was added, so a "+0" Modified event is still logged.
            await ct.SaveChangesAsync();

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, partId, AyaType.Part, AyaEvent.Modified, $"LT:PartSerialNumbersAvailable change (+{nAdded})"), ct);
        }

        /// <summary>
        /// Uses the same parsing as AppendSerialsAsync, but removes stored serials that appear in
        /// the text; listed serials that are not stored are ignored, and blank text returns without
        /// logging.
        /// </summary>
        internal static async Task RemoveSerialsAsync(long partId, string serialText, AyContext ct, long UserId)
        {
            if (String.IsNullOrWhiteSpace(serialText))
                return;
            //remove crap off it and split it and sort it and remove duplicates
            var serials = Regex.Split(serialText, @"[\s,]+", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(2000))
                .Select(x => x.Trim())
                .Where(x => !String.IsNullOrWhiteSpace(x))
                .Distinct().OrderBy(x => x).Select(x => x).ToArray();

            var nRemoved = 0;
            //Okay the mean old purge and load
            var existing = await ct.PartSerial.Where(z => z.PartId == partId).OrderBy(z => z.Serial).ToListAsync();

            // Only the stored rows are walked, so the removed count never exceeds the number of
            // serials the part had.
            foreach (var s in existing)
            {
                if (serials.Contains(s.Serial))
                {
                    ct.PartSerial.Remove(s);
                    nRemoved++;
                }
            }

            await ct.SaveChangesAsync();

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, partId, AyaType.Part, AyaEvent.Modified, $"LT:PartSerialNumbersAvailable change (-{nRemoved})"), ct);
        }

        /// <summary>
        /// Syncs stock levels by warehouse: a stored row whose warehouse is missing from the list
        /// is removed, a matched row gets the new MinimumQuantity, and an unmatched warehouse is
        /// added. Example: stored W1(5), W2 and submitted W1(8), W3(2) give W1=8, W2 removed, W3
        /// added, logged "(+1, -1)"; in-place updates are not counted.
        /// </summary>
        internal async Task<List<PartStockLevel>> PutStockLevelsAsync(long id, List<PartStockLevel> putPartStockLevels)
        {
            var nAdded = 0;
            var nRemoved = 0;

            //Okay the mean old purge and load
            var existingPartStockLevel = await ct.PartStockLevel.Where(z => z.PartId == id).ToListAsync();

            foreach (var existingPS in existingPartStockLevel)
            {
                // If a warehouse appears more than once in the submitted list, the first entry
                // supplies the minimum.
                var putPS = putPartStockLevels.Where(z => z.PartWarehouseId == existingPS.PartWarehouseId).FirstOrDefault();
                if (putPS == null)
                {
                    ct.PartStockLevel.Remove(existingPS);
                    nRemoved++;
                }
                else
                {
                    existingPS.MinimumQuantity = putPS.MinimumQuantity;
                }
            }

            foreach (var putPS in putPartStockLevels)
            {
                // Compares against the rows loaded before any removal, so a warehouse stored
                // before is never added a second time.
                if (!existingPartStockLevel.Any(z => z.PartWarehouseId == putPS.PartWarehouseId))
                {
                    ct.PartStockLevel.Add(new PartStockLevel
                    {
                        PartWarehouseId = putPS.PartWarehouseId,
                        PartId = id,
                        MinimumQuantity = putPS.MinimumQuantity
                    });
                    nAdded++;
                }
            }

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                var exists = await ExistsAsync(id);
                if (!exists)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                // null signals a failure; the recorded error tells whether the part is gone or was
                // changed.
                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Modified, $"LT:PartStockingLevels change (+{nAdded}, -{nRemoved})"), ct);

            // Re-read untracked and sorted by warehouse id; each row then gets its warehouse name
            // with one extra query per row.
            var ret = await ct.PartStockLevel.OrderBy(z => z.PartWarehouseId).AsNoTracking().Where(z => z.PartId == id).ToListAsync();
            foreach (var ps in ret)
            {
                ps.PartWarehouseDisplay = await ct.PartWarehouse.AsNoTracking().Where(z => z.Id == ps.PartWarehouseId).Select(z => z.Name).FirstOrDefaultAsync();
            }
            return ret;
        }


        /// <summary>
        /// Changes only the cost on a tracked load, without validation, a Concurrency check against
        /// the client, reindexing or notifications; only a Modified event is logged.
        /// </summary>
        internal async Task<bool> PutPartCostAsync(long id, decimal newCost)
        {
            // Loaded with tracking, so setting Cost marks just that change for the save below.
            var dbObject = await ct.Part.FirstOrDefaultAsync(x => x.Id == id);

            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return false;
            }

            dbObject.Cost = newCost;

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                var exists = await ExistsAsync(id);
                if (!exists)
                {
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                }
                else
                {
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                }
                return false;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);
            return true;
        }

        //SEARCH INDEX
        private async Task SearchIndexAsync(Part obj, bool isNew)
        {
            // Carries the user's translation, the part id and the type, so the keywords are stored
            // against this part.
            var searchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, searchParams);
            if (isNew)
            {
                await Search.ProcessNewObjectKeywordsAsync(searchParams);
            }
            else
            {
                await Search.ProcessUpdatedObjectKeywordsAsync(searchParams);
            }
        }

        /// <summary>
        /// Get a summary for search indexing
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            // If the part is not found, DigestSearchText adds nothing and an empty parameter set
            // is returned.
            var obj = await GetAsync(id, false);
            var searchParams = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, searchParams);
            return searchParams;
        }



        /// <summary>
        /// Feeds notes, name, descriptions, the various numbers, unit, UPC, wiki, tags and custom
        /// fields into the parameters; a null part adds nothing.
        /// </summary>
        public void DigestSearchText(Part obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
                searchParams.AddText(obj.Notes)
                            .AddText(obj.Name)
                            .AddText(obj.Description)
                            .AddText(obj.ManufacturerNumber)
                            .AddText(obj.WholeSalerNumber)
                            .AddText(obj.AlternativeWholeSalerNumber)
                            .AddText(obj.UnitOfMeasure)
                            .AddText(obj.UPC)
                            .AddText(obj.Wiki)
                            .AddText(obj.Tags)
                            .AddCustomFields(obj.CustomFields)
                            ;
        }



        //VALIDATION
        //
        private async Task ValidateAsync(Part proposedObj, Part currentObj)
        {
            //Validate the request based on rules, does the object exist etc

            bool isNew = currentObj == null;


            //NAME REQUIRED
            if (String.IsNullOrWhiteSpace(proposedObj.Name))
                AddError(ApiErrorCode.VALIDATION_REQUIRED, "PartName");


            // Uniqueness is checked only when the name passed the required check; excluding the
            // part's own id lets an update keep its current name.
            if (!PropertyHasErrors(nameof(proposedObj.Name)))
            {
                if (await ct.Part.AnyAsync<Part>(m => m.Name == proposedObj.Name && m.Id != proposedObj.Id))
                    AddError(ApiErrorCode.VALIDATION_NOT_UNIQUE, "PartName");
            }

            //CUSTOM FIELDS VALIDATION
            var CustomFormDef = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(x => x.FormKey == AyaType.Part.ToString());
            // Without a custom form definition for Part, no custom required or custom field rules
            // apply.
            if (CustomFormDef != null)
            {
                //Custom required test if applicable
                RequiredFieldsValidator.Validate(this, CustomFormDef, proposedObj);
                //Custom fields validation and interpretation as new or current object
                CustomFieldsValidator.Validate(this, CustomFormDef, proposedObj.CustomFields);
            }
        }

        /// <summary>
        /// Each kind of dependent record adds its own error with a translated label, so every
        /// reason the delete is blocked is reported in one response.
        /// </summary>
        private async Task ValidateCanDeleteAsync(Part inObj)
        {
            if (await ct.PartSerial.AnyAsync<PartSerial>(m => m.PartId == inObj.Id))
            {
                var action = await Translate("PartSerial");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", action);
            }

            //ASSEMBLIES
            if (await ct.PartAssemblyItem.AnyAsync(z => z.PartId == inObj.Id))
            {
                var action = await Translate("PartAssembly");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", action);
            }

            //INVENTORY
            if (await ct.PartInventory.AnyAsync(z => z.PartId == inObj.Id))
            {
                var action = await Translate("PartInventoryDataList");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", action);
            }

            //PARTSTOCKING
            if (await ct.PartStockLevel.AnyAsync(m => m.PartId == inObj.Id))
            {
                var action = await Translate("PartStockingLevels");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", action);
            }

            //PURCHASE ORDER
            if (await ct.PurchaseOrderItem.AnyAsync<PurchaseOrderItem>(m => m.PartId == inObj.Id))
            {
                var action = await Translate("PurchaseOrder");
                AddError(ApiErrorCode.VALIDATION_REFERENTIAL_INTEGRITY, "generalerror", action);
            }

            //REVIEW ARE DELETED IN CHILD OBJECT DEPENDENT DELETE OPERATION in DeleteAsync above
        }

        /// <summary>
        /// Loads the selected ids in batches of 100, fills display fields, and turns each part into
        /// a JObject. Each batch is fetched in one query and then joined back to the batch ids, so
        /// the output keeps the selection order; ids with no row drop out. Returns null when the
        /// job is cancelled.
        /// </summary>
        public async Task<Newtonsoft.Json.Linq.JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            //pass back JArray and let the controller return it... it will get formatted then on the way to the client
            Newtonsoft.Json.Linq.JArray ReportData = new Newtonsoft.Json.Linq.JArray();

            while (idList.Any())
            {
                var batch = idList.Take(100); //docs recommend about this amount to let the data get returned in a timely manner
                // Example: 250 ids give batches of 100, 100 and 50; the remainder is copied to an
                // array so the loop condition sees the shrinking list.
                idList = idList.Skip(100).ToArray();

                var dbObjects = await ct.Part.AsNoTracking().Where(z => batch.Contains(z.Id)).ToArrayAsync();
                var sortedObjects = (from id in batch
                                     join z in dbObjects on id equals z.Id
                                     select z).ToArray();

                dbObjects = null; //clean up


                foreach (var o in sortedObjects)
                {
                    // Cancellation is checked before each part, so a stopped job ends without
                    // finishing the batch.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;//User may have cancelled it, callers job to handle

                    await PopulateVizFields(o);

                    // CustomFields is stored as a JSON string; parsing it back into an object
                    // keeps the report from encoding it twice.
                    JObject j = JObject.FromObject(o);
                    //Need to convert custom fields into an object again to avoid double encoding on render for report
                    if (!j["CustomFields"].JTokenIsNullOrEmpty())
                        j["CustomFields"] = JObject.Parse((string)j["CustomFields"]);

                    ReportData.Add(j);
                }

            }

            // Clears the vendor name cache once all batches are done.
            vc.Clear();

            //clean up
            return ReportData;
        }


        /// <summary>
        /// Wholesaler, manufacturer and alternative wholesaler are all vendor rows, so they share
        /// one "vendorname" cache space; a vendor that fills two roles, or appears on many parts,
        /// is queried only once.
        /// </summary>
        private async Task PopulateVizFields(Part o)
        {
            if (o.WholeSalerId != null)
            {
                if (!vc.Has("vendorname", o.WholeSalerId))
                    vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.WholeSalerId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.WholeSalerId);
                o.WholeSalerViz = vc.Get("vendorname", o.WholeSalerId);
            }

            if (o.ManufacturerId != null)
            {
                if (!vc.Has("vendorname", o.ManufacturerId))
                    vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.ManufacturerId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.ManufacturerId);
                o.ManufacturerViz = vc.Get("vendorname", o.ManufacturerId);
            }

            if (o.AlternativeWholeSalerId != null)
            {
                if (!vc.Has("vendorname", o.AlternativeWholeSalerId))
                    vc.Add(await ct.Vendor.AsNoTracking().Where(x => x.Id == o.AlternativeWholeSalerId).Select(x => x.Name).FirstOrDefaultAsync(), "vendorname", o.AlternativeWholeSalerId);
                o.AlternativeWholeSalerViz = vc.Get("vendorname", o.AlternativeWholeSalerId);
            }

            //add serialnumbers string 
            o.PartSerialsViz = string.Join(", ",
                await ct.PartSerial.AsNoTracking().Where(z => z.PartId == o.Id)
                .OrderBy(z => z.Serial)
                .Select(z=>z.Serial)
                .ToListAsync()
                );

        }

        /// <summary>
        /// Retrieves data for export and returns it as a JArray
        /// </summary>
        /// <param name="dataListSelectedRequest"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<Newtonsoft.Json.Linq.JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            //Now true all objects, masked or not, so just return the same report data
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        #region Job processing

        /// <summary>
        /// Handle batch jobs
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        #region Import data

        public async Task<List<string>> ImportData(AyImportData importData)
        {
            // Collects one line per row: "name - ok" on success, or "* name - errors" on failure.
            List<string> ImportResult = new List<string>();
            // One tag for the whole run, so all parts from this import can be found together.
            string ImportTag = "imported-" + FileUtil.GetSafeDateFileName();
            //don't want the readonly or secret stuff
            var jsset = JsonSerializer.CreateDefault(new JsonSerializerSettings()
            {
                ContractResolver = new JsonUtil.ShouldSerializeContractResolver(new string[] { "Concurrency", "Id", "CustomFields" })
            });
            foreach (JObject jObj in importData.Data)
            {
                var i = jObj.ToObject<Part>(jsset);
                // Custom fields are kept as their raw JSON text, which CreateAsync then compacts
                // and validates.
                if (jObj["CustomFields"] != null)
                    i.CustomFields = jObj["CustomFields"].ToString();
                i.Tags.Add(ImportTag);
                // Each row goes through the full create path; on failure the errors are recorded
                // and cleared so the next row starts clean.
                if (await CreateAsync(i) == null)
                {
                    ImportResult.Add("* " + i.Name + " - " + GetErrorsAsString());
                    ClearErrors();
                }
                else
                    ImportResult.Add(i.Name + " - ok");
            }
            return ImportResult;
        }
        #endregion import data

        /// <summary>
        /// Only batch core object operations are handled; any other job type throws.
        /// </summary>
        public async Task HandleJobAsync(OpsJob job)
        {
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;

                //unexpected job type
                default:
                    throw new ArgumentOutOfRangeException("ProjectBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }//switch               
        }//HandleJobAsync

        /// <summary>
        /// Process BATCH JOBS
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            //Mark job as running by worker
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);

            //Job start
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");

            //init final results
            List<long> idList = new List<long>();
            // Counts parts whose delete or save failed; it is added to the final job log entry
            // only when above zero.
            long FailedObjectCount = 0;

            //retrieve JobInfo data
            var jobData = JObject.Parse(job.JobInfo);

            //use the id list if provided, otherwise all objects
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            else
                idList = await ct.Part.AsNoTracking().Select(z => z.Id).ToListAsync();

            //Do work!
            bool SaveIt = false;
            //likely to be very fast so we'll
            // only update job status and check for cancellation at intervals vs every object
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting more than a day in the past makes the first item report progress and check
            // for cancellation at once.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));

            long TotalRecords = idList.LongCount();
            // Starts at -1 and is raised at the start of each item, so progress shows a zero-based
            // position. Example: with 3 ids, the first report is "0/3" and the final line after
            // the loop shows "3/3".
            long CurrentRecord = -1;

            foreach (long id in idList)
            {
                //Loop tasks
                try
                {
                    CurrentRecord++;

                    //store progress
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");

                        //Check for job cancellation request every time we store progress
                        JobStatus s = await JobsBiz.GetJobStatusAsync(job.GId);
                        // Cancellation stops the loop; the job still gets its final progress and
                        // is marked Completed below.
                        if (s == JobStatus.CancelRequested)
                        {
                            break; //bail out now!
                        }

                        //reset savespan
                        LastProgressCheck = DateTime.UtcNow;
                    }

                    // Reset for each item so a previous item's save flag and errors don't carry
                    // over.
                    SaveIt = false;
                    ClearErrors();

                    //The layout of special fields in the data and how to retrieve/use them by task:
                    //Frequently in the job info will be:
                    //Value:		tag, clone etc
                    //FieldName: 	"tag"
                    //ValueType: 	string

                    Part o = null;

                    // Delete loads the part itself inside DeleteAsync, so it is only fetched here
                    // for the other operations.
                    if (job.SubType != JobSubType.Delete)
                    {
                        //get current
                        o = await GetAsync(id, false);
                    }

                    switch (job.SubType)
                    {
                        //ADD TAG
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // Changes o.Tags in place and returns whether anything changed; an id
                            // with no part leaves o null, and the exception from o.Tags is logged
                            // by the catch below.
                            SaveIt = TagBiz.ProcessBatchTagOperation(o.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;


                        //DELETE
                        case JobSubType.Delete:
                            // Each delete runs in its own transaction, with its own dependency
                            // checks and review removal.
                            var result = await DeleteAsync(id);
                            if (!result)
                            {
                                //log these errors to joblog and continue
                                await JobsBiz.LogJobAsync(job.GId, "LT:Errors " + GetErrorsAsString() + " id " + id);
                                FailedObjectCount++;
                            }
                            break;

                        //unexpected job type
                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }//switch on job.subtype

                    //SAVE? (batch operations decide this themselves)
                    if (SaveIt)
                    {
                        // The part was just loaded, so its Concurrency value matches unless it was
                        // changed in between; a failure is logged and counted.
                        o = await PutAsync(o);
                        if (o == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, "LT:Errors " + GetErrorsAsString() + " id " + id);
                            FailedObjectCount++;
                        }
                    }

                    // Pauses 200 ms after every item, which spreads the batch's database work over
                    // time.
                    await Task.Delay(200);
                    o = null;
                }
                catch (Exception ex)
                {
                    // An exception is logged with the id and its messages, and the loop moves on
                    // to the next id.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }

            }//foreach id

            // Pre-increment turns the last zero-based position into a count for the final progress
            // report.
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }

        #endregion

        #region Notification support  

        /// <summary>
        /// Skipped entirely while the server is seeding or migrating; otherwise the standard object
        /// event handling in NotifyEventHelper decides what to send.
        /// </summary>
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            var logger = AyaNova.Util.ApplicationLogging.CreateLogger<PartBiz>();
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            logger.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");
            bool isNew = currentObj == null;
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
        }

        #endregion

    }//eoc
}//eons
