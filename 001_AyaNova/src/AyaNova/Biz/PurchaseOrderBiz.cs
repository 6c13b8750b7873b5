/*
 * Manages purchase orders end to end: creating, reading, updating and deleting them, and turning
 * the received quantities on their line items into part inventory entries and serial number
 * changes. CreateAsync, PutAsync and DeleteAsync each validate and then save inside a database
 * transaction. Inside that transaction, BizActionsAsync posts inventory deltas and collects
 * updates for linked work order part requests, and UpdateWorkOrderItemPartRequestsAsync applies
 * those updates before commit. After commit they write the event log, search index, tag counts and
 * notifications. PopulateVizFields fills display-only fields from related customers, vendors,
 * parts, warehouses, users and tax codes, caching lookups on the instance; GetReportData clears
 * those caches after a report run. Batch jobs reuse one instance across many ids and clear its
 * errors between records.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using AyaNova.Util;
using AyaNova.Models;
using Newtonsoft.Json.Linq;
using PuppeteerSharp;

namespace AyaNova.Biz
{
    /// <summary>
    /// Business object for the PurchaseOrder type. One instance carries the caller's user id,
    /// translation and roles, plus lookup caches and an error list that persist across calls, so
    /// state left by one call on an instance is visible to later calls on the same instance.
    /// </summary>
    internal class PurchaseOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject, INotifiableObject
    {
        /// <summary>
        /// Translated names of the PurchaseOrderStatus values, loaded on first use in
        /// PopulateVizFields and then kept for the life of the instance, so a batch of orders needs
        /// only one lookup.
        /// </summary>
        private List<NameIdItem> PoStatusEnumList;
        /// <summary>
        /// Display strings stored under a key string plus a record id, as in Add(value, "vndname",
        /// vendorId). PopulateVizFields checks Has before each query, so each related record is
        /// read from the database once per instance. GetReportData empties it at the end of a run.
        /// </summary>
        private VizCache vc = new VizCache();
        /// <summary>
        /// Same key scheme as vc but holding whole objects; here it keeps TaxCode rows so their
        /// percentages and TaxOnTax flag can be reused for the line tax math, not just their names.
        /// </summary>
        private ObjectCache oc = new ObjectCache();

        /// <summary>
        /// Stores the context and caller identity used by every query, event log entry and
        /// translation in this class; BizType tags events, search entries, reviews and attachments
        /// as PurchaseOrder.
        /// </summary>
        internal PurchaseOrderBiz(AyContext dbcontext, long currentUserId, long userTranslationId, AuthorizationRoles UserRoles)
        {
            ct = dbcontext;
            UserId = currentUserId;
            UserTranslationId = userTranslationId;
            CurrentUserRoles = UserRoles;
            BizType = AyaType.PurchaseOrder;
        }

        /// <summary>
        /// Builds an instance from the user id, translation id and roles stored in the HTTP context
        /// items. Without a context it uses user id 1, the server's default translation and
        /// BizAdmin roles.
        /// </summary>
        internal static PurchaseOrderBiz GetBiz(AyContext ct, Microsoft.AspNetCore.Http.HttpContext httpContext = null)
        {
            if (httpContext != null)
                return new PurchaseOrderBiz(ct, AyaNova.Api.ControllerHelpers.UserIdFromContext.Id(httpContext.Items),
                                                AyaNova.Api.ControllerHelpers.UserTranslationIdFromContext.Id(httpContext.Items),
                                                AyaNova.Api.ControllerHelpers.UserRolesFromContext.Roles(httpContext.Items));
            else return new PurchaseOrderBiz(ct, 1, ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, AuthorizationRoles.BizAdmin);
        }

        /// <summary>
        /// Used after a DbUpdateConcurrencyException in PutAsync to tell an order that was deleted
        /// from one that was changed by someone else.
        /// </summary>
        internal async Task<bool> ExistsAsync(long id)
        {
            return await ct.PurchaseOrder.AnyAsync(z => z.Id == id);
        }

        /// <summary>
        /// Returns null with errors set if validation fails, before any transaction is opened.
        /// Otherwise the order is saved first so the database assigns the order and item ids, and
        /// only then BizActionsAsync runs, because its inventory entries reference the order id and
        /// its part request updates reference item ids.
        /// </summary>
        internal async Task<PurchaseOrder> CreateAsync(PurchaseOrder newObject, bool populateDisplayFields)
        {
            await ValidateAsync(newObject, null);
            if (HasErrors)
                return null;

            using var transaction = await ct.Database.BeginTransactionAsync();

            // Tags are normalized before saving so the tag repository update after commit counts
            // exactly the list that was stored.
            newObject.Tags = TagBiz.NormalizeTags(newObject.Tags);

            //compact customfields
            newObject.CustomFields = AyaNova.Util.JsonUtil.CompactJson(newObject.CustomFields);

            // This first save assigns generated keys to the order and its items; anything that
            // fails later is undone by rolling back the transaction, including this insert.
            await ct.PurchaseOrder.AddAsync(newObject);
            await ct.SaveChangesAsync();

            // Posts each positive receipt to inventory and appends serials; it also fills vendor
            // part numbers and costs on the items, which is why a second save follows.
            var RequestsToUpdate = await BizActionsAsync(AyaEvent.Created, newObject, null, transaction);
            // An inventory failure discards the inserted order along with any inventory entries
            // already posted.
            if (HasErrors)
            {
                await transaction.RollbackAsync();
                return null;
            }

            // Persists the item defaults that BizActionsAsync set after the first save.
            await ct.SaveChangesAsync();

            // Runs before commit so the part request links are stored in the same transaction as
            // the order.
            await UpdateWorkOrderItemPartRequestsAsync(RequestsToUpdate);

            await transaction.CommitAsync();
            // Logging, search indexing, tag counts and notifications run after commit, so they
            // happen only for an order that was actually stored.
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, newObject.Id, BizType, AyaEvent.Created), ct);
            await SearchIndexAsync(newObject, true);
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, newObject.Tags, null);

            await HandlePotentialNotificationEvent(AyaEvent.Created, newObject);

            // Display fields are filled last, on the returned object, after all saves, so they are
            // not written to the database.
            if (populateDisplayFields)
                await PopulateVizFields(newObject, false);

            return newObject;
        }


        /// <summary>
        /// Loads the order with its items without change tracking, so the returned object can be
        /// altered without EF saving it. Returns null when no row matches; display fields are then
        /// skipped and no Retrieved event is logged.
        /// </summary>
        internal async Task<PurchaseOrder> GetAsync(long id, bool populateDisplayFields, bool logTheGetEvent)
        {
            var ret = await ct.PurchaseOrder.AsNoTracking().Include(z => z.Items).SingleOrDefaultAsync(z => z.Id == id);

            if (populateDisplayFields)
                await PopulateVizFields(ret, false);

            if (logTheGetEvent && ret != null)
                await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, id, BizType, AyaEvent.Retrieved), ct);

            return ret;
        }



        /// <summary>
        /// Fills the non-persisted display and summary fields of an order and its items. With
        /// forReporting the full address, phone and contact fields of the drop-ship customer and
        /// vendor are copied; without it only their names and the vendor alert notes are set. Line
        /// totals and the order-level Has flags are computed here as well.
        /// </summary>
        private async Task PopulateVizFields(PurchaseOrder po, bool forReporting)
        {
            // GetAsync returns null for a missing id and passes it straight here, so a null order
            // is simply left alone.
            if (po == null)
                return;

            // Warehouse selection only matters when more than one warehouse exists; a database
            // with a single warehouse gives false.
            po.HasSelectableWarehouses = await ct.PartWarehouse.CountAsync() > 1;
            // These summary flags start false and are switched to true by any item in the loop
            // below that meets their condition, so they describe the order as a whole.
            po.HasPartRequest = false;
            po.HasTaxes = false;
            po.HasReceipt = false;
            po.HasVendorNumber = false;
            po.HasUnreceived = false;

            //DROP SHIP?
            if (po.DropShipToCustomerId != null)
            {
                // All customer fields are cached on the first lookup for a customer, whatever
                // forReporting is, so a later reporting call for the same customer reads every
                // field from the cache.
                var pid = po.DropShipToCustomerId;
                //CHECK INTERNAL CACHE FIRST (some customer names probably show more than once on a given page load)
                if (!vc.Has("custname", po.DropShipToCustomerId))
                {
                    var custobj = await ct.Customer.AsNoTracking().FirstOrDefaultAsync(x => x.Id == pid);
                    vc.Add(custobj.Name, "custname", pid);
                    vc.Add(custobj.Address, "custaddr", pid);
                    vc.Add(custobj.City, "custcity", pid);
                    vc.Add(custobj.Region, "custregion", pid);
                    vc.Add(custobj.Country, "custcountry", pid);
                    vc.Add(custobj.AddressPostal, "custaddresspostal", pid);
                    // Latitude and longitude are cached as strings and read back below through
                    // GetAsDecimal.
                    vc.Add(custobj.Latitude.ToString(), "custlat", pid);
                    vc.Add(custobj.Longitude.ToString(), "custlong", pid);
                    vc.Add(custobj.PostAddress, "custpostaddr", pid);
                    vc.Add(custobj.PostCity, "custpostcity", pid);
                    vc.Add(custobj.PostRegion, "custpostregion", pid);
                    vc.Add(custobj.PostCountry, "custpostcountry", pid);
                    vc.Add(custobj.PostCode, "custpostcode", pid);
                    vc.Add(custobj.Phone1, "custp1", pid);
                    vc.Add(custobj.Phone2, "custp2", pid);
                    vc.Add(custobj.Phone3, "custp3", pid);
                    vc.Add(custobj.Phone4, "custp4", pid);
                    vc.Add(custobj.Phone5, "custp5", pid);
                    vc.Add(custobj.EmailAddress, "custemail", pid);
                }
                // The customer name is set on every call; the remaining drop-ship fields are
                // copied only for reports.
                po.DropShipToCustomerViz = vc.Get("custname", pid);
                if (forReporting)
                {
                    po.DropShipToCustomerAddressViz = vc.Get("custaddr", pid);
                    po.DropShipToCustomerCityViz = vc.Get("custcity", pid);
                    po.DropShipToCustomerRegionViz = vc.Get("custregion", pid);
                    po.DropShipToCustomerCountryViz = vc.Get("custcountry", pid);
                    po.DropShipToCustomerAddressPostalViz = vc.Get("custaddresspostal", pid);
                    po.DropShipToCustomerLatitudeViz = vc.GetAsDecimal("custlat", pid);
                    po.DropShipToCustomerLongitudeViz = vc.GetAsDecimal("custlong", pid);
                    po.DropShipToCustomerPostAddressViz = vc.Get("custpostaddr", pid);
                    po.DropShipToCustomerPostCityViz = vc.Get("custpostcity", pid);
                    po.DropShipToCustomerPostRegionViz = vc.Get("custpostregion", pid);
                    po.DropShipToCustomerPostCountryViz = vc.Get("custpostcountry", pid);
                    po.DropShipToCustomerPostCodeViz = vc.Get("custpostcode", pid);
                    po.DropShipToCustomerPhone1Viz = vc.Get("custp1", pid);
                    po.DropShipToCustomerPhone2Viz = vc.Get("custp2", pid);
                    po.DropShipToCustomerPhone3Viz = vc.Get("custp3", pid);
                    po.DropShipToCustomerPhone4Viz = vc.Get("custp4", pid);
                    po.DropShipToCustomerPhone5Viz = vc.Get("custp5", pid);
                    po.DropShipToCustomerEmailAddressViz = vc.Get("custemail", pid);
                }
            }
            //VENDOR 
            var vid = po.VendorId;
            // Vendor name and alert notes are cached on the first lookup for a vendor; the
            // address, phone, contact and account fields are added to the cache only when that
            // first lookup is a reporting call.
            if (!vc.Has("vndname", vid))
            {
                var vndobj = await ct.Vendor.AsNoTracking().FirstOrDefaultAsync(x => x.Id == vid);
                vc.Add(vndobj.Name, "vndname", vid);
                vc.Add(vndobj.AlertNotes, "vndalert", vid);
                if (forReporting)
                {
                    vc.Add(vndobj.Address, "vndaddr", vid);
                    vc.Add(vndobj.City, "vndcity", vid);
                    vc.Add(vndobj.Region, "vndregion", vid);
                    vc.Add(vndobj.Country, "vndcountry", vid);
                    vc.Add(vndobj.AddressPostal, "vndaddresspostal", vid);
                    vc.Add(vndobj.Latitude.ToString(), "vndlat", vid);
                    vc.Add(vndobj.Longitude.ToString(), "vndlong", vid);
                    vc.Add(vndobj.PostAddress, "vndpostaddr", vid);
                    vc.Add(vndobj.PostCity, "vndpostcity", vid);
                    vc.Add(vndobj.PostRegion, "vndpostregion", vid);
                    vc.Add(vndobj.PostCountry, "vndpostcountry", vid);
                    vc.Add(vndobj.PostCode, "vndpostcode", vid);
                    vc.Add(vndobj.Phone1, "vndp1", vid);
                    vc.Add(vndobj.Phone2, "vndp2", vid);
                    vc.Add(vndobj.Phone3, "vndp3", vid);
                    vc.Add(vndobj.Phone4, "vndp4", vid);
                    vc.Add(vndobj.Phone5, "vndp5", vid);
                    vc.Add(vndobj.EmailAddress, "vndemail", vid);
                    vc.Add(vndobj.Contact, "vndcontact", vid);
                    vc.Add(vndobj.ContactNotes, "vndcontactnotes", vid);
                    vc.Add(vndobj.AccountNumber, "vndacct", vid);
                }
            }
            // Name and alert notes are copied on every call; the block below reads the report-only
            // keys.
            po.VendorViz = vc.Get("vndname", vid);
            po.VendorAlertNotesViz = vc.Get("vndalert", vid);
            if (forReporting)
            {
                po.VendorAddressViz = vc.Get("vndaddr", vid);
                po.VendorCityViz = vc.Get("vndcity", vid);
                po.VendorRegionViz = vc.Get("vndregion", vid);
                po.VendorCountryViz = vc.Get("vndcountry", vid);
                po.VendorAddressPostalViz = vc.Get("vndaddresspostal", vid);
                po.VendorLatitudeViz = vc.GetAsDecimal("vndlat", vid);
                po.VendorLongitudeViz = vc.GetAsDecimal("vndlong", vid);
                po.VendorPostAddressViz = vc.Get("vndpostaddr", vid);
                po.VendorPostCityViz = vc.Get("vndpostcity", vid);
                po.VendorPostRegionViz = vc.Get("vndpostregion", vid);
                po.VendorPostCountryViz = vc.Get("vndpostcountry", vid);
                po.VendorPostCodeViz = vc.Get("vndpostcode", vid);
                po.VendorPhone1Viz = vc.Get("vndp1", vid);
                po.VendorPhone2Viz = vc.Get("vndp2", vid);
                po.VendorPhone3Viz = vc.Get("vndp3", vid);
                po.VendorPhone4Viz = vc.Get("vndp4", vid);
                po.VendorPhone5Viz = vc.Get("vndp5", vid);
                po.VendorEmailAddressViz = vc.Get("vndemail", vid);
                po.VendorContactViz = vc.Get("vndcontact", vid);
                po.VendorContactNotesViz = vc.Get("vndcontactnotes", vid);
                po.VendorAccountNumberViz = vc.Get("vndacct", vid);
            }

            // STATUS
            if (PoStatusEnumList == null)
                PoStatusEnumList = await Api.Controllers.EnumListController.GetEnumList(AyaNova.Util.StringUtil.TrimTypeName(typeof(PurchaseOrderStatus).ToString()), this.UserTranslationId, this.CurrentUserRoles);
            // Maps the status to its translated name by integer value; First requires the list to
            // contain an entry for that value.
            po.StatusViz = PoStatusEnumList.Where(x => x.Id == (int)po.Status).Select(x => x.Name).First();

            //LOAD PROJECT IF POPULATED
            if (po.ProjectId != null)
            {
                po.ProjectViz = await ct.Project.AsNoTracking().Where(x => x.Id == po.ProjectId).Select(x => x.Name).FirstOrDefaultAsync();
            }

            if (po.ProjectId != null)
            {
                // Project names are cached under "projname" by project id, so orders sharing a
                // project are resolved with one query.
                if (!vc.Has("projname", po.ProjectId))
                {
                    vc.Add(await ct.Project.AsNoTracking().Where(x => x.Id == po.ProjectId).Select(x => x.Name).FirstOrDefaultAsync(), "projname", po.ProjectId);
                }
                po.ProjectViz = vc.Get("projname", po.ProjectId);
            }


            //get part names and descriptions for each item
            foreach (PurchaseOrderItem item in po.Items)
            {
                // Name, description, UPC, unit of measure and manufacturer number are read in one
                // projection per part and cached under five keys with the part id, so repeated
                // parts across items and orders cost no further queries.
                if (!vc.Has("partname", item.PartId))
                {
                    var partinfo = await ct.Part.AsNoTracking().Where(x => x.Id == item.PartId).Select(x => new
                    {
                        description = x.Description,
                        name = x.Name,
                        upc = x.UPC,
                        unitofmeasure = x.UnitOfMeasure,
                        manufacturernumber = x.ManufacturerNumber
                    }).FirstOrDefaultAsync();

                    vc.Add(partinfo.name, "partname", item.PartId);
                    vc.Add(partinfo.description, "partdescription", item.PartId);
                    vc.Add(partinfo.upc, "partupc", item.PartId);
                    vc.Add(partinfo.unitofmeasure, "partuofm", item.PartId);
                    vc.Add(partinfo.manufacturernumber, "partmanunum", item.PartId);
                }

                item.PartDescriptionViz = vc.Get("partdescription", item.PartId);
                item.PartNameViz = vc.Get("partname", item.PartId);
                item.UpcViz = vc.Get("partupc", item.PartId);
                item.PartUnitOfMeasureViz = vc.Get("partuofm", item.PartId);
                item.PartManufacturerNumberViz = vc.Get("partmanunum", item.PartId);

                //WAREHOUSE
                if (item.PartWarehouseId != 0)
                {
                    if (!vc.Has("partwarehouse", item.PartWarehouseId))
                    {
                        vc.Add(await ct.PartWarehouse.AsNoTracking().Where(x => x.Id == item.PartWarehouseId).Select(x => x.Name).FirstOrDefaultAsync(), "partwarehouse", item.PartWarehouseId);
                    }
                    item.WarehouseViz = vc.Get("partwarehouse", item.PartWarehouseId);
                }
                //PartRequest
                if (item.WorkOrderItemPartRequestId != null)
                {
                    // Any item linked to a part request marks the whole order as having part
                    // requests.
                    po.HasPartRequest = true;
                    item.WorkOrderItemPartRequestViz = (await WorkOrderBiz.GetWorkOrderSerialFromRelativeAsync(AyaType.WorkOrderItemPartRequest, (long)item.WorkOrderItemPartRequestId, ct)).ToString();
                    if (!vc.Has("woserial", item.WorkOrderItemPartRequestId))
                    {
                        vc.Add((await WorkOrderBiz.GetWorkOrderSerialFromRelativeAsync(AyaType.WorkOrderItemPartRequest, (long)item.WorkOrderItemPartRequestId, ct)).ToString(), "woserial", item.WorkOrderItemPartRequestId);
                    }
                    // The request is shown as the serial of its work order, cached under
                    // "woserial" by request id.
                    item.WorkOrderItemPartRequestViz = vc.Get("woserial", item.WorkOrderItemPartRequestId);

                    // The requesting user's name is looked up only when a requester id is set, and
                    // cached under "user" by user id.
                    if (item.PartRequestedById != null)
                    {
                        if (!vc.Has("user", item.PartRequestedById))
                        {
                            vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == item.PartRequestedById).Select(x => x.Name).FirstOrDefaultAsync(), "user", item.PartRequestedById);
                        }
                        item.PartRequestedByViz = vc.Get("user", item.PartRequestedById);
                    }
                }

                //TAXCODE
                TaxCode tc = null;
                // The whole TaxCode row is cached in oc because its percentages and TaxOnTax flag
                // are needed for the totals below. tc stays null for untaxed items, which leaves
                // both taxes at zero.
                if (item.PurchaseTaxCodeId != null)
                {
                    if (!oc.Has("tax", item.PurchaseTaxCodeId))
                    {
                        var tcod = await ct.TaxCode.AsNoTracking().Where(z => z.Id == item.PurchaseTaxCodeId).FirstOrDefaultAsync();
                        oc.Add(tcod, "tax", item.PurchaseTaxCodeId);
                    }
                    tc = (TaxCode)oc.Get("tax", item.PurchaseTaxCodeId);
                    item.PurchaseTaxCodeViz = tc.Name;
                    po.HasTaxes = true;
                }

                // One item with a vendor part number is enough to set the order flag.
                if (!string.IsNullOrWhiteSpace(item.VendorPartNumber))
                {
                    po.HasVendorNumber = true;
                }

                // HasReceipt needs any positive receipt; HasUnreceived needs any item received
                // below its ordered quantity, for example 3 received of 5 ordered.
                if (item.QuantityReceived > 0)
                {
                    po.HasReceipt = true;
                }

                if (item.QuantityReceived < item.QuantityOrdered)
                {
                    po.HasUnreceived = true;
                }

                // Totals are computed only when both quantity and cost are nonzero; otherwise the
                // item's total fields keep whatever values they already had.
                if (item.QuantityOrdered != decimal.Zero && item.PurchaseOrderCost != decimal.Zero)
                {
                    //Calc line total for refurb report and for display in no-open mode in track app
                    var NetTotal = item.QuantityOrdered * item.PurchaseOrderCost;
                    decimal TaxA = decimal.Zero;
                    decimal TaxB = decimal.Zero;
                    // Tax A is a percentage of net. Example: 2 at 10.00 gives net 20.00, Tax A at
                    // 5 gives 1.00, and Tax B at 7 gives 1.40 for a total of 22.40. With TaxOnTax,
                    // Tax B is taken on 21.00, giving 1.47 and a total of 22.47.
                    if (tc != null)
                    {
                        TaxA = (tc.TaxAPct / 100) * NetTotal;
                        if (!tc.TaxOnTax)
                        {
                            //Normal situation:  B tax is on net and is additive
                            TaxB = (tc.TaxBPct / 100) * NetTotal;
                        }
                        else
                        {
                            //Tax B is on Net + Tax A
                            TaxB = (NetTotal + TaxA) * (tc.TaxBPct / 100);
                        }
                    }
                    item.TaxAViz = TaxA;
                    item.TaxBViz = TaxB;
                    item.NetTotalViz = NetTotal;
                    item.LineTotalViz = NetTotal + TaxA + TaxB;
                }
            }
        }




        //-----------------------------------------------------------------------------------------
        //UPDATE


        internal async Task<PurchaseOrder> PutAsync(PurchaseOrder putObject)
        {
            //initial fetch and check
            var dbObject = await GetAsync(putObject.Id, false, false);

            // dbObject is read untracked and kept as the previous state: BizActionsAsync diffs its
            // items against putObject's, and tags and notifications compare the two afterwards. A
            // missing row returns null with NOT_FOUND.
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "id");
                return null;
            }

            // The client must send back the Concurrency value it read; a different value means
            // another save happened in between, and the update is refused before anything is
            // written.
            if (dbObject.Concurrency != putObject.Concurrency)
            {
                AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            // Tags and custom fields are normalized before validation, so validation sees the form
            // that will be stored.
            putObject.Tags = TagBiz.NormalizeTags(putObject.Tags);

            //compact customfields
            putObject.CustomFields = AyaNova.Util.JsonUtil.CompactJson(putObject.CustomFields);

            //validate
            await ValidateAsync(putObject, dbObject);
            if (HasErrors)
                return null;

            // The save, the inventory posting and the part request updates share one transaction,
            // so an inventory failure also undoes the order update.
            using var transaction = await ct.Database.BeginTransactionAsync();

            //copy values from PUTOBJECT => dbObject
            ct.Replace(dbObject, putObject);
            try
            {
                // A DbUpdateConcurrencyException from this save is caught below, where ExistsAsync
                // decides between NOT_FOUND and CONCURRENCY_CONFLICT.
                await ct.SaveChangesAsync();


                //additional actions, keep this as a standard and always do this check in case something is added in the future
                //which might cause an error
                var RequestsToUpdate = await BizActionsAsync(AyaEvent.Modified, putObject, dbObject, transaction);
                // Rolling back undoes the saved order changes and any inventory entries posted
                // before the failure.
                if (HasErrors)
                {
                    await transaction.RollbackAsync();
                    return null;
                }
                // Part request links are written before commit, using the item ids in putObject.
                await UpdateWorkOrderItemPartRequestsAsync(RequestsToUpdate);
                await transaction.CommitAsync();

            }
            catch (DbUpdateConcurrencyException)
            {
                var exists = await ExistsAsync(putObject.Id);
                if (!exists)
                    AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                else
                    AddError(ApiErrorCode.CONCURRENCY_CONFLICT, "generalerror");
                return null;
            }

            //Log modified
            await EventLogProcessor.LogEventToDatabaseAsync(new Event(UserId, dbObject.Id, BizType, AyaEvent.Modified), ct);

            //create the search result record
            await SearchIndexAsync(putObject, false);

            //handle tags
            await TagBiz.ProcessUpdateTagsInRepositoryAsync(ct, putObject.Tags, dbObject.Tags);

            //handle potential notification event
            await HandlePotentialNotificationEvent(AyaEvent.Modified, putObject, dbObject);


            // Display fields are filled only on the object returned to the caller.
            await PopulateVizFields(putObject, false);

            //return the object
            return putObject;
        }

        //-----------------------------------------------------------------------------------------
        //DELETE
        internal async Task<bool> DeleteAsync(long id)
        {
            // The transaction is opened before the read. Every early return leaves it uncommitted,
            // and disposing an uncommitted EF Core transaction rolls it back.
            using var transaction = await ct.Database.BeginTransactionAsync();
            var dbObject = await GetAsync(id, false, false);
            if (dbObject == null)
            {
                AddError(ApiErrorCode.NOT_FOUND, "generalerror");
                return false;
            }

            //Validate can delete
            await ValidateCanDeleteAsync(dbObject);
            //If there are dependencies then stop
            if (HasErrors)
                return false;

            //Delete all dependencies
            //Delete all reviews
            var ReviewIdList = await ct.Review.AsNoTracking().Where(x => x.AType == BizType && x.ObjectId == id).Select(x => x.Id).ToListAsync();
            // Reviews attached to this order are deleted first through ReviewBiz, within the same
            // transaction. The first review that fails stops the delete, with that review's errors
            // wrapped in a CHILD_OBJECT_ERROR.
            if (ReviewIdList.Count() > 0)
            {
                var reviewBiz = new ReviewBiz(ct, UserId, UserTranslationId, CurrentUserRoles);
                foreach (long ItemId in ReviewIdList)
                {
                    var ok = await reviewBiz.DeleteAsync(ItemId, transaction);
                    if (!ok)
                    {
                        AddError(ApiErrorCode.CHILD_OBJECT_ERROR, null, $"Review [{ItemId}]: {reviewBiz.GetErrorsAsString()}");
                        return false;
                    }

                }
            }

            //Now delete the object
            ct.PurchaseOrder.Remove(dbObject);

            // Removal is only staged at this point. BizActionsAsync then posts a negative entry
            // for every item with a receipt and removes its serials, and the next save applies
            // everything together. For example, an item with 4 received posts -4 for its part and
            // warehouse.
            var RequestsToUpdate = await BizActionsAsync(AyaEvent.Deleted, null, dbObject, transaction);
            if (HasErrors)
            {
                await transaction.RollbackAsync();
                return false;
            }
            await ct.SaveChangesAsync();
            await UpdateWorkOrderItemPartRequestsAsync(RequestsToUpdate);

            //Log delete last so can note any sub object deletions in the log before removing everything
            //Done AFTER save because in  the event of an error during save, the delete log wouldn't be needed
            await transaction.CommitAsync();
            // The deletion is logged with the serial as text, after commit, so nothing is logged
            // for a delete that failed to save.
            await EventLogProcessor.DeleteObjectLogAsync(UserId, BizType, dbObject.Id, dbObject.Serial.ToString(), ct);

            // Search keywords, tag counts and attachment files are removed after commit, followed
            // by a Deleted notification built from dbObject.
            await Search.ProcessDeletedObjectKeywordsAsync(dbObject.Id, BizType, ct);
            //handle tags
            await TagBiz.ProcessDeleteTagsInRepositoryAsync(ct, dbObject.Tags);

            //Delete any attachments and their disk files
            await FileUtil.DeleteAttachmentsForObjectAsync(BizType, dbObject.Id, ct);

            //handle potential notification event
            await HandlePotentialNotificationEvent(AyaEvent.Deleted, dbObject);

            return true;
        }




        //----------------------------------
        // SEARCH
        private async Task SearchIndexAsync(PurchaseOrder obj, bool isNew)
        {
            // Collects the order's text in the user's translation, then adds keyword entries for a
            // new order or updates the existing ones for an edited order.
            var searchParams = new Search.SearchIndexProcessObjectParameters(UserTranslationId, obj.Id, BizType);
            DigestSearchText(obj, searchParams);
            if (isNew)
                await Search.ProcessNewObjectKeywordsAsync(searchParams);
            else
                await Search.ProcessUpdatedObjectKeywordsAsync(searchParams);
            return;
        }

        /// <summary>
        /// Produces the same text that DigestSearchText indexes, for use in a search result
        /// summary; a missing order yields empty parameters.
        /// </summary>
        public async Task<Search.SearchIndexProcessObjectParameters> GetSearchResultSummary(long id, AyaType specificType)
        {
            var obj = await GetAsync(id, false, false);
            var searchParams = new Search.SearchIndexProcessObjectParameters();
            DigestSearchText(obj, searchParams);
            return searchParams;
        }

        /// <summary>
        /// Only header fields, tags and custom fields are indexed; item text is not added. A null
        /// order adds nothing.
        /// </summary>
        public void DigestSearchText(PurchaseOrder obj, Search.SearchIndexProcessObjectParameters searchParams)
        {
            if (obj != null)
            {
                searchParams.AddText(obj.Serial)
                .AddText(obj.Notes)
                .AddText(obj.VendorMemo)
                .AddText(obj.ReferenceNumber)
                .AddText(obj.Text1)
                .AddText(obj.Text2)
                .AddText(obj.Wiki)
                .AddText(obj.Tags)
                .AddCustomFields(obj.CustomFields);
            }
        }

        //----------------------------------
        private async Task ValidateAsync(PurchaseOrder proposedObj, PurchaseOrder currentObj)
        {
            var isNew = currentObj == null;

            //IS the purchase items receipt quantity negative or more than was ordered?
            for (int i = 0; i < proposedObj.Items.Count; i++)
            {
                // Each receipt must lie between 0 and the quantity ordered. For example, 6
                // received on 5 ordered adds an error keyed Items[i].QuantityReceived, and
                // checking continues so every bad line is reported.
                var item = proposedObj.Items[i];
                if (item.QuantityReceived < 0 || item.QuantityReceived > item.QuantityOrdered)
                {
                    AddError(ApiErrorCode.VALIDATION_INVALID_VALUE, $"Items[{i}].QuantityReceived", "LT:PurchaseOrderReceiptItemQuantityReceivedErrorInvalid");
                }
            }


            //VALIDATE REQUIRED FIELDS VIA CUSTOMIZATION
            var fc = await ct.FormCustom.AsNoTracking().SingleOrDefaultAsync(z => z.FormKey == AyaType.PurchaseOrder.ToString());
            // Required-field and custom-field rules apply only when a form customization record
            // exists for the PurchaseOrder form key.
            if (fc != null)
            {
                RequiredFieldsValidator.Validate(this, fc, proposedObj);

                CustomFieldsValidator.Validate(this, fc, proposedObj.CustomFields, null);
            }

        }

        private async Task ValidateCanDeleteAsync(PurchaseOrder inObj)
        {
            //DELETE VALIDATION BUSINESS LOGIC IN ADDITION TO FK RESTRICTS
            await Task.CompletedTask;
        }

        //----------------------------------------------------------------------
        //PURCHASE ORDER EVENTS
        //
        private async Task<List<RequestUpdate>> BizActionsAsync(AyaEvent ayaEvent, PurchaseOrder newObj, PurchaseOrder oldObj, IDbContextTransaction transaction)
        {
            // Translates the difference between the old and new order into PartInventoryBiz
            // entries and serial changes, and returns the part request updates for the caller to
            // apply. On any inventory failure it adds an API_SERVER_ERROR and returns at once with
            // the list built so far; callers check HasErrors and roll back. Created and Modified
            // also fill item defaults from their part records.
            var RequestsToUpdate = new List<RequestUpdate>();

            // All inventory entries go through one PartInventoryBiz built on the same context ct
            // and the caller's identity.
            var pib = new PartInventoryBiz(ct, UserId, UserTranslationId, CurrentUserRoles);

            //DELETE EVENT
            //  -> remove all recorded inventory for this PO

            if (ayaEvent == AyaEvent.Deleted)
            {
                // Deleted: every item with a positive receipt gets a negative entry for its part
                // and warehouse, carrying no source type or id, and its serials are removed.
                foreach (var poItem in oldObj.Items.Where(z => z.QuantityReceived > decimal.Zero).ToList())
                {
                    //remove received inventory
                    var i = new dtInternalPartInventory
                    {
                        PartId = poItem.PartId,
                        PartWarehouseId = poItem.PartWarehouseId,
                        Quantity = poItem.QuantityReceived * decimal.MinusOne,
                        SourceType = null,
                        SourceId = null,
                        Description = await Translate("PurchaseOrder") + $" {oldObj.Serial} " + await Translate("EventDeleted")
                    };

                    var inv = await pib.CreateAsync(i);
                    if (inv == null)
                    {
                        AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                        return RequestsToUpdate;
                    }
                    await PartBiz.RemoveSerialsAsync(poItem.PartId, poItem.Serials, ct, UserId);
                }
                return RequestsToUpdate;
            }

            //######################################
            //NOT DELETED, SO EARLY CHECK IF THE PART LIST IS INVALID BECAUSE
            //PART INVENTORY WILL NOT SAVE WITHOUT VALID PARTS BUT IT ALL RELIES ON THAT BEING ACCURATE HERE, SO CHECK
            // OTHERWISE DOESN'T SAVE AND FAULTS BECAUSE IT GETS DEEPER IN THE STACK BEFORE FAULTING BUT THERE ARE NO ERRORS
            List<long> listOfPoPartIds = newObj.Items.Select(x => x.PartId).ToList();
            // Part rows for every item are loaded once, up front. SetPoItemDefaultPartValues uses
            // Single on this list, so each item's part must exist.
            List<Part> PoParts = await ct.Part.AsNoTracking().Where(x => listOfPoPartIds.Contains(x.Id)).ToListAsync();
            //
            //######################################


            //CREATE EVENT
            //  -> add all recorded received quantities of any parts to inventory for wh, part receipt date is PO date, note that this came in as part of 
            // the PO and is the quantity received into stock

            if (ayaEvent == AyaEvent.Created)
            {
                // Created: each positive receipt becomes a positive entry sourced from the new
                // order id, which exists because the caller saved before this call.
                foreach (var poItem in newObj.Items.Where(z => z.QuantityReceived > decimal.Zero).ToList())
                {
                    //add received inventory
                    var i = new dtInternalPartInventory
                    {
                        PartId = poItem.PartId,
                        PartWarehouseId = poItem.PartWarehouseId,
                        Quantity = poItem.QuantityReceived,
                        SourceType = AyaType.PurchaseOrder,
                        SourceId = newObj.Id,
                        Description = await Translate("PurchaseOrder") + $" {newObj.Serial} " + await Translate("EventCreated")
                    };

                    var inv = await pib.CreateAsync(i);
                    if (inv == null)
                    {
                        AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                        return RequestsToUpdate;
                    }
                    await PartBiz.AppendSerialsAsync(poItem.PartId, poItem.Serials, ct, UserId);
                }
                //New part may be added with default warehouse in which case it should fall back into place before the items are added
                //however if the default is fubar it should have been noticed by now
                foreach (var poItem in newObj.Items)
                {
                    // Every new item gets a vendor part number if it is blank, and gets the part's
                    // cost if its cost is zero.
                    SetPoItemDefaultPartValues(poItem, PoParts, newObj.VendorId, true);
                }

                // Every item linked to a part request is reported, including items with nothing
                // received yet, so the request records which PO item covers it.
                foreach (var item in newObj.Items)
                {
                    if (item.WorkOrderItemPartRequestId != null)
                    {
                        RequestsToUpdate.Add(new RequestUpdate
                        {
                            PartRequestId = (long)item.WorkOrderItemPartRequestId,
                            POItemId = item.Id,
                            ReceivedQuantity = item.QuantityReceived
                        });
                    }
                }
                return RequestsToUpdate;
            }

            //MODIFIED EVENT
            //DELTA QUANTITIES TO OPERATE ON INVENTORY
            //NEW LINE ITEM -> add receipt into inventory as per above CREATED event STYLE
            //DELETE LINE ITEM -> remove receipt from inventory as per above DELETED event STYLE
            //UPDATED LINE ITEM 
            //  -> EXCHANGE PART -> add new receipt for new part/wh and remove everything for old part/wh
            //  -> QUANTITY CHANGE -> adjust inventory by that amount and leave part and warehouse alone

            if (ayaEvent == AyaEvent.Modified)
            {
                //DELETE ITEMS NOT IN NEW LIST
                foreach (var oldItem in oldObj.Items)
                {
                    // Old items whose id is missing from the new list were removed. Those with
                    // receipts have them reversed and their serials removed; those without
                    // receipts need no inventory change.
                    var item = newObj.Items.FirstOrDefault(z => z.Id == oldItem.Id);
                    if (item == null && oldItem.QuantityReceived > decimal.Zero)
                    {
                        //remove received inventory
                        var i = new dtInternalPartInventory
                        {
                            PartId = oldItem.PartId,
                            PartWarehouseId = oldItem.PartWarehouseId,
                            Quantity = oldItem.QuantityReceived * decimal.MinusOne,
                            SourceType = AyaType.PurchaseOrder,
                            SourceId = oldObj.Id,
                            Description = await Translate("PurchaseOrder") + $" {oldObj.Serial} " + await Translate("PurchaseOrderItem") + " " + await Translate("EventDeleted")
                        };

                        var inv = await pib.CreateAsync(i);
                        if (inv == null)
                        {
                            AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                            return RequestsToUpdate;
                        }
                        await PartBiz.RemoveSerialsAsync(oldItem.PartId, oldItem.Serials, ct, UserId);
                    }
                }

                //LOOK AT EACH NEW ITEM (might be created, changed, or just an item that didn't change)
                foreach (var newItem in newObj.Items)
                {
                    // Old and new items are matched by id; no match means the item was added in
                    // this update.
                    var item = oldObj.Items.FirstOrDefault(z => z.Id == newItem.Id);

                    //PO VENDOR CHANGED
                    //if the vendor was changed then there might be default values to brought over
                    if (oldObj.VendorId != newObj.VendorId)
                    {
                        SetPoItemDefaultPartValues(newItem, PoParts, newObj.VendorId, false);
                    }

                    //NEW ADDITION
                    if (item == null)
                    {
                        //MAYBE receipt that has to be added right now
                        if (newItem.QuantityReceived > decimal.Zero)
                        {
                            //add received inventory
                            var i = new dtInternalPartInventory
                            {
                                PartId = newItem.PartId,
                                PartWarehouseId = newItem.PartWarehouseId,
                                Quantity = newItem.QuantityReceived,
                                SourceType = AyaType.PurchaseOrder,
                                SourceId = newObj.Id,
                                Description = await Translate("PurchaseOrder") + $" {newObj.Serial} " + await Translate("PurchaseOrderItem") + " " + await Translate("EventCreated")
                            };

                            // A new line's receipt is posted in full as a positive entry, the same
                            // way a created order posts its receipts.
                            var inv = await pib.CreateAsync(i);
                            if (inv == null)
                            {
                                AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                                return RequestsToUpdate;
                            }
                            await PartBiz.AppendSerialsAsync(newItem.PartId, newItem.Serials, ct, UserId);

                        }
                        //New part may be added with default warehouse in which case it should fall back into place before the item is added
                        //however if the default is fubar it should have been noticed by now
                        SetPoItemDefaultPartValues(newItem, PoParts, newObj.VendorId, false);

                        //handle part request
                        if (newItem.WorkOrderItemPartRequestId != null)
                        {
                            RequestsToUpdate.Add(new RequestUpdate
                            {
                                PartRequestId = (long)newItem.WorkOrderItemPartRequestId,
                                POItemId = newItem.Id,
                                ReceivedQuantity = newItem.QuantityReceived
                            });
                        }

                        // continue skips the change checks below, which all need an old item to
                        // compare with.
                        continue;
                    }

                    //CHANGED - different part or warehouse
                    if (item.PartId != newItem.PartId || item.PartWarehouseId != newItem.PartWarehouseId)
                    {
                        //inventory DELETED FIRST BEFORE 
                        if (item.QuantityReceived > decimal.Zero)
                        {
                            //remove received inventory
                            var i = new dtInternalPartInventory
                            {
                                PartId = item.PartId,
                                PartWarehouseId = item.PartWarehouseId,
                                Quantity = item.QuantityReceived * decimal.MinusOne,
                                SourceType = AyaType.PurchaseOrder,
                                SourceId = oldObj.Id,
                                Description = await Translate("PurchaseOrder") + $" {oldObj.Serial} " + await Translate("PurchaseOrderItem") + " " + await Translate("EventModified") + " " + await Translate("Part") + "/" + await Translate("PartWarehouse")
                            };

                            // When the part or warehouse changed, the whole old receipt is
                            // reversed before the whole new receipt is added, rather than posting
                            // a delta. For example, 4 received moved from warehouse 1 to warehouse
                            // 2 posts -4 to 1 and +4 to 2.
                            var inv = await pib.CreateAsync(i);
                            if (inv == null)
                            {
                                AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                                return RequestsToUpdate;
                            }
                            await PartBiz.RemoveSerialsAsync(item.PartId, item.Serials, ct, UserId);
                        }


                        //then inventory ADDED
                        if (newItem.QuantityReceived > decimal.Zero)
                        {
                            //add received inventory
                            var i = new dtInternalPartInventory
                            {
                                PartId = newItem.PartId,
                                PartWarehouseId = newItem.PartWarehouseId,
                                Quantity = newItem.QuantityReceived,
                                SourceType = AyaType.PurchaseOrder,
                                SourceId = newObj.Id,
                                Description = await Translate("PurchaseOrder") + $" {newObj.Serial} " + await Translate("PurchaseOrderItem") + " " + await Translate("EventModified") + " " + await Translate("Part") + "/" + await Translate("PartWarehouse")
                            };

                            var inv = await pib.CreateAsync(i);
                            if (inv == null)
                            {
                                AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                                return RequestsToUpdate;
                            }
                            await PartBiz.AppendSerialsAsync(newItem.PartId, newItem.Serials, ct, UserId);

                            //handle part request
                            if (newItem.WorkOrderItemPartRequestId != null)
                            {
                                // In this branch a part request update is reported only when the
                                // new receipt is positive.
                                RequestsToUpdate.Add(new RequestUpdate
                                {
                                    PartRequestId = (long)newItem.WorkOrderItemPartRequestId,
                                    POItemId = newItem.Id,
                                    ReceivedQuantity = newItem.QuantityReceived
                                });
                            }

                        }

                        // Defaults are refilled only when the part or vendor changed; a
                        // warehouse-only move keeps the item's cost and vendor part number.
                        if (item.PartId != newItem.PartId || oldObj.VendorId != newObj.VendorId)
                        {
                            //New part may be added with default warehouse in which case it should fall back into place before the item is added
                            SetPoItemDefaultPartValues(newItem, PoParts, newObj.VendorId, false);
                        }
                        continue;
                    }

                    //COST OR QUANTITY CHANGED - same part and warehouse, difference in quantity received
                    if (item.QuantityReceived != newItem.QuantityReceived)
                    {
                        //post quantity adjustment in some shape or form to inventory

                        decimal InventoryQuantityAdjustment = default(decimal);

                        // The adjustment is the signed difference, new minus old: going from 3 to
                        // 5 posts +2, and going from 5 to 2 posts -3.
                        if (item.QuantityReceived < newItem.QuantityReceived)
                        {
                            //getting more
                            InventoryQuantityAdjustment = newItem.QuantityReceived - item.QuantityReceived;
                        }
                        else
                        {
                            //getting less
                            InventoryQuantityAdjustment = newItem.QuantityReceived - item.QuantityReceived;
                        }
                        var i = new dtInternalPartInventory
                        {
                            PartId = newItem.PartId,
                            PartWarehouseId = newItem.PartWarehouseId,
                            Quantity = InventoryQuantityAdjustment,
                            SourceType = AyaType.PurchaseOrder,
                            SourceId = newObj.Id,
                            Description = await Translate("PurchaseOrder") + $" {newObj.Serial} " + await Translate("PurchaseOrderItem") + " " + await Translate("EventModified") + " " + await Translate("PurchaseOrderItemQuantityReceived")
                        };

                        var inv = await pib.CreateAsync(i);
                        if (inv == null)
                        {
                            AddError(ApiErrorCode.API_SERVER_ERROR, "generalerror", "Error updating inventory (" + i.Description + "):" + pib.GetErrorsAsString());
                            return RequestsToUpdate;
                        }
                        //New part may be added with default warehouse in which case it should fall back into place before the item is added
                        //however if the default is fubar it should have been noticed by now

                        //in the case of a vendor change, we may not recalculate the
                        //PO item default values when doing a vendor switch, in which case we DO need to recalc the defaults for the new vendor
                        //but ONLY if this isn't a "quantity receipt" related modification because
                        //otherwise they can set a special cost on a quantity receipt and it will be overwritten here.
                        if (oldObj.VendorId != newObj.VendorId)
                        {
                            // Refilling defaults replaces the cost with the part's cost, so it
                            // happens here only when the vendor changed.
                            SetPoItemDefaultPartValues(newItem, PoParts, newObj.VendorId, false);
                        }

                        //ADJUST RECEIVED COST IF QUANTITY EXIST BUT NO SPECIAL COST
                        if (newItem.QuantityReceived > decimal.Zero && newItem.ReceivedCost == decimal.Zero && newItem.PurchaseOrderCost != decimal.Zero)
                        {
                            // A receipt without its own received cost takes the ordered cost: cost
                            // 10.00 with received cost 0 becomes 10.00, while a nonzero received
                            // cost is kept.
                            newItem.ReceivedCost = newItem.PurchaseOrderCost;
                        }

                        //SERIALS
                        if (item.Serials != newItem.Serials)
                        {
                            //Different serial - first remove the old receipted serial and then add the new one
                            await PartBiz.RemoveSerialsAsync(item.PartId, item.Serials, ct, UserId);
                            // Serials are compared as whole values; any difference removes all the
                            // old serials and appends all the new ones.
                            await PartBiz.AppendSerialsAsync(newItem.PartId, newItem.Serials, ct, UserId);
                        }

                        //handle part request
                        if (newItem.WorkOrderItemPartRequestId != null)
                        {
                            // Each quantity change is reported, so the request's Received value
                            // follows the item's current receipt.
                            RequestsToUpdate.Add(new RequestUpdate
                            {
                                PartRequestId = (long)newItem.WorkOrderItemPartRequestId,
                                POItemId = newItem.Id,
                                ReceivedQuantity = newItem.QuantityReceived
                            });
                        }

                        continue;
                    }

                    //SERIALS ONLY
                    if (item.Serials != newItem.Serials)
                    {
                        //Different serial - first remove the old receipted serial and then add the new one
                        await PartBiz.RemoveSerialsAsync(item.PartId, item.Serials, ct, UserId);
                        // With the same part, warehouse and quantity, only the serials can still
                        // differ; if they do they are swapped, and otherwise the item posts
                        // nothing.
                        await PartBiz.AppendSerialsAsync(newItem.PartId, newItem.Serials, ct, UserId);
                    }
                }
            }

            // A modification with no item changes returns an empty list, so no part requests are
            // touched.
            return RequestsToUpdate;

        }//ENDOF BACKEND OPERATIONS

        /// <summary>
        /// Loads each part request as a tracked row, sets its PO item and received quantity, and
        /// saves after each one; ids with no row are skipped. It runs after the order save, so
        /// POItemId holds the stored item id.
        /// </summary>
        private async Task UpdateWorkOrderItemPartRequestsAsync(List<RequestUpdate> requestsToUpdate)
        {
            foreach (var r in requestsToUpdate)
            {
                var upreq = await ct.WorkOrderItemPartRequest.FirstOrDefaultAsync(x => x.Id == r.PartRequestId);
                if (upreq != null)
                {
                    upreq.PurchaseOrderItemId = r.POItemId;
                    upreq.Received = r.ReceivedQuantity;
                    await ct.SaveChangesAsync();
                }
            }
        }


        /// <summary>
        /// Fills item defaults from its part. A blank vendor part number is taken from whichever of
        /// the manufacturer, wholesaler or alternative wholesaler ids equals the vendor, checked in
        /// that order; no match leaves it blank. The cost is replaced by the part's cost on every
        /// call for an existing record, and for a new record only when the cost is zero.
        /// </summary>
        private void SetPoItemDefaultPartValues(PurchaseOrderItem poItem, List<Part> poParts, long vendorId, bool isNewRecord)
        {
            // Single throws if the item's part is not in poParts.
            var part = poParts.Single(x => x.Id == poItem.PartId);
            //FILL PART NUMBER IF BLANK
            if (string.IsNullOrWhiteSpace(poItem.VendorPartNumber))
            {
                if (part.ManufacturerId == vendorId)
                {
                    poItem.VendorPartNumber = part.ManufacturerNumber;
                }
                else
                if (part.WholeSalerId == vendorId)
                {
                    poItem.VendorPartNumber = part.WholeSalerNumber;
                }
                else
                if (part.AlternativeWholeSalerId == vendorId)
                {
                    poItem.VendorPartNumber = part.AlternativeWholeSalerNumber;
                }
            }
            //FILL COST IF OLD RECORD OR NEW RECORD WITHOUT A SPECIAL COST SET
            if (!isNewRecord || (isNewRecord && poItem.PurchaseOrderCost == decimal.Zero))
            {
                poItem.PurchaseOrderCost = part.Cost;
            }
        }

        /// <summary>
        /// Return data for report
        /// </summary>
        /// <param name="dataListSelectedRequest"></param>
        /// <returns>JArray or null if job cancelled or error occured</returns>
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, System.Guid jobId)
        {

            long[] idList = dataListSelectedRequest.SelectedRowIds;
            JArray ReportData = new JArray();

            while (idList.Any())
            {
                // Ids are loaded 100 at a time; 250 selected ids give batches of 100, 100 and 50.
                var batch = idList.Take(100);  //batch size is 100
                idList = idList.Skip(100).ToArray();
                var poArr = await ct.PurchaseOrder.AsNoTracking().Where(z => batch.Contains(z.Id)).Include(x => x.Items).ToArrayAsync();
                // The join walks the batch ids, so orders come out in the order the rows were
                // selected, and ids with no matching order are dropped.
                var query = batch.Join(poArr, id => id, z => z.Id, (id, z) => z);
                poArr = null;
                foreach (PurchaseOrder obj in query)
                {
                    // Cancellation is checked before each order; a cancelled job returns null
                    // rather than partial data.
                    if (!ReportRenderManager.KeepGoing(jobId))
                        return null;

                    //Populate viz fields
                    await PopulateVizFields(obj, true);

                    var jObj = JObject.FromObject(obj);
                    // CustomFields is stored as a JSON string; parsing it here nests it as an
                    // object in the report data.
                    if (!AyaNova.Util.JsonUtil.JTokenIsNullOrEmpty(jObj["CustomFields"]))
                    {
                        jObj["CustomFields"] = JObject.Parse(jObj["CustomFields"].ToString());
                    }
                    ReportData.Add(jObj);
                }
            }
            // The caches are emptied after a completed run, so later calls on this instance query
            // fresh values.
            vc.Clear();
            oc.Clear();
            return ReportData;
        }
        /// <summary>
        /// Returns structured data for export
        /// Note that tables are denormalized
        /// Organized by object not by table
        /// </summary>
        /// <param name="dataListSelectedRequest"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, System.Guid jobId)
        {
            // Export returns the same per-order JSON, with display fields filled, that reports
            // use.
            return await GetReportData(dataListSelectedRequest, jobId);
        }


        //--------------------------------------------------------------
        //JOBS
        // Handle a job
        // deal with each known type
        // Throw for any unknown job type
        //
        public async Task HandleJobAsync(OpsJob job)
        {
            // Only batch core object operations are handled; any other job type throws.
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("PurchaseOrderBiz.HandleJob-> Invalid job type" + job.JobType.ToString());
            }
        }


        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            // Marks the job running, then reads the target ids from the job's JSON: the "idList"
            // array if present, otherwise every purchase order id.
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");

            //DESERIALIZE BATCH JOB INFO
            var idList = new List<long>();
            long FailedObjectCount = 0;
            JObject jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            //OR CONSTRUCT A BATCH BY QUERY
            else
                idList = await ct.PurchaseOrder.AsNoTracking().Select(z => z.Id).ToListAsync();

            //iterate and update
            bool SaveIt = false;

            //Check for cancellation every n seconds
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // Starting the last check more than a day in the past makes the first iteration report
            // progress and check for cancellation at once.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1)); //initial, force an update at the start

            long TotalRecords = idList.LongCount();
            // Starts at -1 so the first record increments it to 0. With 3 ids, progress first
            // shows 0/3, and the line after the loop shows 3/3.
            long CurrentRecord = -1;

            foreach (long id in idList)
            {
                try
                {
                    CurrentRecord++;
                    // Progress is written and cancellation checked at most every 5 seconds. A
                    // CancelRequested status breaks out of the loop, and the job is still marked
                    // Completed below.
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        if (await JobsBiz.GetJobStatusAsync(job.GId) == JobStatus.CancelRequested)
                            break;  //EXIT LOOP TO CANCEL
                        LastProgressCheck = DateTime.UtcNow;
                    }

                    SaveIt = false;
                    // Errors accumulate on this instance, so they are cleared for each record to
                    // keep one failure from being reported against the next id.
                    ClearErrors();//new loop need this here so validation errors don't follow through on iterations

                    // Delete reads its own copy in DeleteAsync, so the order is loaded here only
                    // for the tag operations.
                    PurchaseOrder obj = null;

                    //NOT ALL TASKS NEED THE OBJECT
                    if (job.SubType != JobSubType.Delete)
                        obj = await GetAsync(id, false, false);


                    // Perform task
                    switch (job.SubType)
                    {
                        case JobSubType.TagAdd:
                        case JobSubType.TagAddAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagReplace:
                        case JobSubType.TagReplaceAny:
                            // The tag subtypes edit obj.Tags in place, and the returned flag
                            // decides whether the order is saved below.
                            SaveIt = TagBiz.ProcessBatchTagOperation(obj.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            // A failed delete is logged with its errors and counted, and the loop
                            // goes on to the next id.
                            var ok = await DeleteAsync(id);
                            if (!ok)
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} " + $" id {id}");
                                ++FailedObjectCount;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");

                    }//eoc

                    //SAVE IF INSTRUCTED TO DO SO
                    if (SaveIt)
                    {
                        // Saving through PutAsync sends tag changes through validation, the
                        // Concurrency check and the inventory logic; obj carries the Concurrency
                        // value it was just read with.
                        obj = await PutAsync(obj);
                        if (obj == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} " + $" id {id}");
                            ++FailedObjectCount;
                        }
                    }

                    //Delay so we don't hog the whole machine
                    //CPU/Disk/memory on lower powered boxes
                    //The UI can also update in real time to this way
                    await Task.Delay(200);

                    obj = null;
                }
                catch (Exception ex)
                {
                    // An exception for one id is logged with its messages and the loop moves on;
                    // such records are not added to FailedObjectCount.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }

            }//for each id


            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            // The summary gives the number of ids and, when any failed, the failure count.
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}" + (FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : ""));
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);
        }


        /// <summary>
        /// One pending update for a work order part request: the request id, the PO item that
        /// covers it, and the quantity received on that item.
        /// </summary>
        private class RequestUpdate
        {
            public long PartRequestId { get; set; }
            public long? POItemId { get; set; }
            public decimal ReceivedQuantity { get; set; }
        }

        //######################################################################################################
        //NOTIFICATION HANDLERS
        //Note that instead of the NotifiableObject handling subscriptions for other
        // objects, notify subscriptions are added directly to this one
        public async Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            // Raises the standard object events and, for created or modified orders,
            // PartRequestReceived events for requesters whose linked items gained receipts.
            // Nothing runs while the server is seeding or migrating.
            var log = AyaNova.Util.ApplicationLogging.CreateLogger<PurchaseOrderBiz>();
            //IN SOME INSTANCES THIS MIGHT BE CALLED DURING SEED OR MIGRATE OPERATION AND NO NEED TO DO THIS THEN
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;

            //DEBUG LOGGING
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{BizType}, AyaEvent:{ayaEvent}]");

            bool isNew = currentObj == null;

            // The cast assumes a PurchaseOrder; the serial is written into Name before the
            // standard events are processed, so those events carry the serial as the order's name.
            var proposedPo = (PurchaseOrder)proposedObj;
            proposedObj.Name = proposedPo.Serial.ToString();
            //LOOk for $user subscriptions matching the owner and add these for created and modified events
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
            //------------------------------

            //HANDLE PART REQUEST EVENTS
            //specifically part request recieved events
            if (ayaEvent == AyaEvent.Created || ayaEvent == AyaEvent.Modified)
            {
                // currentObj is null on create, so every linked item with a receipt is treated as
                // newly received.
                var currentPo = (PurchaseOrder)currentObj;
                //For each PO Item that has linked part requests, check if the quantity is larger than the previous item to validate that something was actually received
                //and if it's bigger and there is a subscription send off notification event
                var itemsWithReceipts = proposedPo.Items.Where(z => z.WorkOrderItemPartRequestId != null && z.QuantityReceived != decimal.Zero);
                if (itemsWithReceipts.Count() > 0)
                {
                    foreach (var proposedRequestItem in itemsWithReceipts)
                    {
                        // An item qualifies when it is new or its received quantity grew: going
                        // from 2 to 3 qualifies, while 3 to 3 or 3 to 2 does not.
                        var currentRequestItem = currentPo == null ? null : currentPo.Items.FirstOrDefault(z => z.Id == proposedRequestItem.Id);
                        if (currentRequestItem == null || currentRequestItem.QuantityReceived < proposedRequestItem.QuantityReceived)
                        {
                            //add if a subscription
                            var sub = await ct.NotifySubscription.FirstOrDefaultAsync(z => z.EventType == NotifyEventType.PartRequestReceived && z.UserId == proposedRequestItem.PartRequestedById);
                            // Only the first PartRequestReceived subscription found for the
                            // requester is used, and the event is added only if that user is
                            // active.
                            if (sub != null)
                            {
                                if (await UserBiz.UserIsActive(sub.UserId))
                                {
                                    var ev = new NotifyEvent()
                                    {
                                        EventType = NotifyEventType.PartRequestReceived,
                                        UserId = sub.UserId,
                                        AyaType = AyaType.WorkOrderItemPartRequest,
                                        ObjectId = (long)proposedRequestItem.WorkOrderItemPartRequestId,
                                        NotifySubscriptionId = sub.Id,
                                        Name = BizObjectNameFetcherDirect.Name(AyaType.WorkOrderItemPartRequest, (long)proposedRequestItem.WorkOrderItemPartRequestId, UserTranslationId, ct)
                                    };
                                    // Each event is saved as soon as it is added, so events
                                    // already added stay stored if a later item fails.
                                    await ct.NotifyEvent.AddAsync(ev);
                                    //DEBUG LOGGING
                                    log.LogDebug("Adding NotifyEvent:  [" + ev.ToString() + "]");

                                    await ct.SaveChangesAsync();
                                }
                            }
                        }

                    }
                }
            }
        }
    }
}
