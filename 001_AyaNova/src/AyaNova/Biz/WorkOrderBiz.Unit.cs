/*
 * Creates, reads, updates and deletes work order item units. Create and update share one sequence
 * after the save: log the event, re-index the keywords, update the tag counts, fill the display
 * fields, then raise notifications. Display fields come from the vc cache, keyed by a name plus an
 * id, so a unit, model or vendor that repeats is read from the database only once. Delete either
 * joins a caller's transaction or opens and commits its own.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace AyaNova.Biz
{
    //Work order item unit members (in the form of PMBiz units; display fields as QuoteBiz.UnitVizFields fills them)
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Used after a save throws a concurrency error, to tell a deleted row apart from a row
        /// that was changed.
        /// </summary>
        internal async Task<bool> UnitExistsAsync(long id)
        {
            return await ct.WorkOrderItemUnit.AnyAsync(z => z.Id == id);
        }


        internal async Task<WorkOrderItemUnit> UnitCreateAsync(WorkOrderItemUnit newObject)
        {

            // A null current object tells the validator this is a new unit. Any error it adds
            // stops the create before anything is saved.
            await UnitValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            newObject.CustomFields = JsonUtil.CompactJson(newObject.CustomFields);

            await ct.WorkOrderItemUnit.AddAsync(newObject);
            // The event log, the search index and the notification all use newObject.Id, so they
            // run only after this save.
            await ct.SaveChangesAsync();
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, newObject.AyaType, AyaEvent.Created), ct);

            await UnitSearchIndexAsync(newObject, true);

            // Null is passed as the previous tags because a new unit has none.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            // False fills only the display fields and leaves out the address and coordinate fields
            // used for reporting.
            await UnitPopulateVizFields(newObject, false);

            await UnitHandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            return newObject;
        }

        internal async Task<WorkOrderItemUnit> UnitGetAsync(long id, bool logTheGetEvent = true)
        {
            // Subcontractor-restricted users get null. Callers then see it as not found:
            // UnitPutAsync adds NOT_FOUND, and delete validation is given null.
            if (UserIsSubContractorRestricted)
                return null;

            // SingleOrDefault returns null when no row matches and throws if more than one does.
            var ret = await ct.WorkOrderItemUnit.AsNoTracking().SingleOrDefaultAsync(z => z.Id == id);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, ret.AyaType, AyaEvent.Retrieved), ct);

            return ret;
        }

        internal async Task<WorkOrderItemUnit> UnitPutAsync(WorkOrderItemUnit putObject)
        {

            // Logging is off here so that an update records only the Modified event.
            var dbObject = await UnitGetAsync(putObject.Id, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }
            // Optimistic concurrency check: the token sent by the client must match the stored
            // one. For example, stored 5 and sent 4 gives CONCURRENCY_CONFLICT and nothing is
            // saved.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT);
                return null;
            }

            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            putObject.CustomFields = JsonUtil.CompactJson(putObject.CustomFields);

            // Validation is given the stored object, so it checks the proposed change against the
            // current state.
            await UnitValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            ct.Replace(dbObject, putObject);

            try
            {
                await ct.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // This exception means the row was deleted or changed again after it was read. The
                // existence check decides which of the two errors to report.
                if (!await UnitExistsAsync(putObject.Id))
                    AddError(ApiErrorCode.NOT_FOUND);
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT);

                return null;
            }

            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, putObject.AyaType, AyaEvent.Modified), ct);

            await UnitSearchIndexAsync(putObject, false);

            // Both the new and the old tag sets are passed, so the tag repository can account for
            // tags that were added and tags that were dropped.
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            await UnitPopulateVizFields(putObject, false);

            // The stored object is passed as the prior state, next to the updated one.
            await UnitHandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);
            return putObject;
        }

        internal async Task<bool> UnitDeleteAsync(long id, IDbContextTransaction parentTransaction = null)
        {
            // With a parent transaction, ownTransaction is null and this method never commits;
            // whoever owns the parent does. Without one, await using disposes the transaction this
            // method opens, so an early return on error ends it uncommitted.
            await using var ownTransaction = parentTransaction == null ? await ct.Database.BeginTransactionAsync() : null;
            IDbContextTransaction transaction = parentTransaction ?? ownTransaction;

            var dbObject = await UnitGetAsync(id, false);
            // dbObject may be null here; the can-delete validation receives it as it is.
            UnitValidateCanDelete(dbObject);
            if (HasErrors)
                return false;

            ct.WorkOrderItemUnit.Remove(dbObject);
            await ct.SaveChangesAsync();

            // The deletion log entry carries the parent item's id after a prefix, for example
            // "woitem:42".
            await EventLogProcessor.DeleteObjectLogAsync(UserId, dbObject.AyaType, dbObject.Id, "woitem:" + dbObject.WorkOrderItemId.ToString(), ct);

            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, dbObject.AyaType, ct);

            if (parentTransaction == null)
                await transaction.CommitAsync();

            // The notification is raised after the commit, using the removed object.
            await UnitHandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }

        /// <summary>
        /// isNew picks between the new-object and updated-object keyword processing. The indexed
        /// text is the same in both cases.
        /// </summary>
        private async Task UnitSearchIndexAsync(WorkOrderItemUnit obj, bool isNew)
        {
            var p = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, obj.AyaType);
            p.AddText(obj.Notes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(p);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(p);
        }
        /// <summary>
        /// Builds the same text set as the index, but without a translation id. An unknown id, or a
        /// restricted user, gets an empty parameter object.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> UnitGetSearchResultSummary(long id)
        {
            var obj = await UnitGetAsync(id, false);
            var p = new Search.SearchIndexProcessObjectParameters();
            if (obj != null)
            {
                p.AddText(obj.Notes).AddText(obj.Wiki).AddText(obj.Tags).AddCustomFields(obj.CustomFields);
            }
            return p;
        }

        private async Task UnitPopulateVizFields(WorkOrderItemUnit o, bool populateForReporting)
        {
            // The "unitdesc" key stands for the whole group of unit keys, because they are always
            // added together. On a miss, the unit is read once and its fields are stored;
            // coordinates and the metered flag are stored as strings, and the coordinates are read
            // back with GetAsDecimal.
            if (!vc.Has("unitdesc", o.UnitId))
            {

                var unitInfo = await ct.Unit.AsNoTracking()
                        .Where(x => x.Id == o.UnitId)
                        .Select(x => new { x.Serial, x.Description, x.UnitModelId, x.Address, x.City, x.Region, x.Country, x.Latitude, x.Longitude, x.Metered })
                        .FirstOrDefaultAsync();

                vc.Add(unitInfo.Serial, "unitserial", o.UnitId);
                vc.Add(unitInfo.Description, "unitdesc", o.UnitId);
                vc.Add(unitInfo.Address, "unitaddr", o.UnitId);
                vc.Add(unitInfo.City, "unitcity", o.UnitId);
                vc.Add(unitInfo.Region, "unitregion", o.UnitId);
                vc.Add(unitInfo.Country, "unitcountry", o.UnitId);
                vc.Add($"{unitInfo.Latitude}", "unitlat", o.UnitId);
                vc.Add($"{unitInfo.Longitude}", "unitlong", o.UnitId);
                vc.Add($"{unitInfo.Metered}", "unitmetered", o.UnitId);

                // The model name and vendor are cached under the model id and under the unit id. A
                // later unit of the same model can then copy them from the model-keyed entries
                // without a query.
                if (unitInfo.UnitModelId != null)
                {
                    // The model is queried only when neither the unit-keyed nor the model-keyed
                    // name is cached.
                    if (!vc.Has("unitsmodelname", o.UnitId) && !vc.Has("unitmodelname", unitInfo.UnitModelId))
                    {

                        var unitModelInfo = await ct.UnitModel.AsNoTracking()
                            .Where(x => x.Id == unitInfo.UnitModelId)
                            .Select(x => new { x.Name, x.VendorId })
                            .FirstOrDefaultAsync();

                        vc.Add(unitModelInfo.Name, "unitmodelname", unitInfo.UnitModelId);
                        vc.Add(unitModelInfo.Name, "unitsmodelname", o.UnitId);
                        if (unitModelInfo.VendorId != null)
                        {
                            // The vendor name is looked up in order: the unit-keyed cache, then
                            // the vendor-keyed cache, then the database. Whatever is found is
                            // copied to the unit-keyed entry.
                            var vendorName = vc.Get("unitsmodelvendorname", o.UnitId);
                            if (vendorName == null)
                            {

                                vendorName = vc.Get("vendorname", unitModelInfo.VendorId);

                                if (vendorName == null)

                                {
                                    vendorName = await ct.Vendor.AsNoTracking()
                                            .Where(x => x.Id == unitModelInfo.VendorId)
                                            .Select(x => x.Name)
                                            .FirstOrDefaultAsync();

                                    vc.Add(vendorName, "vendorname", unitModelInfo.VendorId);

                                    vc.Add(vendorName, "unitsmodelvendorname", o.UnitId);
                                }
                                else
                                {
                                    vc.Add(vendorName, "unitsmodelvendorname", o.UnitId);
                                }
                            }
                        }
                        // The unit's vendor name is also stored under the model id, so the next
                        // unit of this model takes the else branch below.
                        vc.Add(vc.Get("unitsmodelvendorname", o.UnitId), "modelvendorname", unitInfo.UnitModelId);
                    }
                    else
                    {
                        // Another unit of an already cached model: copy the model-keyed name and
                        // vendor under this unit's id.
                        vc.Add(vc.Get("unitmodelname", unitInfo.UnitModelId), "unitsmodelname", o.UnitId);
                        vc.Add(vc.Get("modelvendorname", unitInfo.UnitModelId), "unitsmodelvendorname", o.UnitId);
                    }
                }

            }

            // Units with no model name in the cache leave the model display fields untouched.
            if (vc.Has("unitsmodelname", o.UnitId))
            {
                o.UnitModelNameViz = vc.Get("unitsmodelname", o.UnitId);
                o.UnitModelVendorViz = vc.Get("unitsmodelvendorname", o.UnitId);
            }

            o.UnitViz = vc.Get("unitserial", o.UnitId);
            o.UnitDescriptionViz = vc.Get("unitdesc", o.UnitId);

            if (populateForReporting)
            {
                o.AddressViz = vc.Get("unitaddr", o.UnitId);
                o.CityViz = vc.Get("unitcity", o.UnitId);
                o.RegionViz = vc.Get("unitregion", o.UnitId);
                o.CountryViz = vc.Get("unitcountry", o.UnitId);
                o.LatitudeViz = vc.GetAsDecimal("unitlat", o.UnitId);
                o.LongitudeViz = vc.GetAsDecimal("unitlong", o.UnitId);
            }
        }
    }//eoc
}//eons
