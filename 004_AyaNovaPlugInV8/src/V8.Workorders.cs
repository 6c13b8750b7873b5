/*
 * Migrates v7 quotes, preventive maintenance orders and service work orders to the v8 server
 * through one shared routine that is told the kind, route, JSON id field name and type codes. Each
 * order header is posted first and its v7-to-v8 id pair recorded, then each item is posted with
 * the header id, and the item's units, scheduled users, labor, travel, parts and part requests are
 * posted with the item id, so that order of posts has to hold. Part requests reuse purchase orders
 * already in the id map and rewrite their items. After the loop, the highest order number seen
 * becomes the server's next-number seed for that kind.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {
        private async Task ExportQuotes(ProgressForm progress)
        {
            // Only the returned number is kept here; the seed itself has already been set inside
            // ExportWorkorders.
            _highestQuoteNumberExported = await ExportWorkorders(progress, WorkorderTypes.Quote, "quote", "quote", util.AyaType.Quote, RootObjectTypes.WorkorderQuote);
        }

        private async Task ExportPMs(ProgressForm progress)
        {
            // PMs reuse the same routine, so their items are posted under the "pm" route and keyed
            // as "pmId" and "pmItemId".
            _highestPMNumberExported = await ExportWorkorders(progress, WorkorderTypes.PreventiveMaintenance, "pm", "pm", util.AyaType.PM, RootObjectTypes.WorkorderPreventiveMaintenance);
        }

        private async Task ExportServiceWorkorders(ProgressForm progress)
        {
            // The route is "work-order" but idName is "workOrder", because idName builds the JSON
            // keys such as "workOrderId" and "workOrderItemId", not the URL.
            _highestWorkOrderNumberExported = await ExportWorkorders(progress, WorkorderTypes.Service, "work-order", "workOrder", util.AyaType.WorkOrder, RootObjectTypes.Workorder);
        }

        /// <summary>
        /// One kind of work order: the header (with its v7 number kept), then per item the item, its unit, scheduled
        /// users, labor, travel and parts, each posted to the route's item routes; a service order's closed / completed state
        /// or status last. Afterwards the kind's number seed is set past the highest number migrated. Answers that number.
        /// </summary>
        private async Task<int> ExportWorkorders(ProgressForm progress, WorkorderTypes kind, string route, string idName, util.AyaType ayaType, RootObjectTypes rootType)
        {
            // Returning 0 on an early cancel also skips the seed update at the end.
            if (!progress.KeepGoing) return 0;
            progress.Op("Start " + kind + " work order export");
            progress.SubOp("");
            var customFields = ObjectHasCustomFieldDataToExport("Workorder");
            // The same v7 "Workorder" custom field data is exported under a per-kind v8 name; the
            // id list it returns is handed to CustomFieldData for every header.
            List<int> dateFields = await ExportCustomFieldSchema(customFields, "Workorder", kind == WorkorderTypes.Service ? "WorkOrder" : kind == WorkorderTypes.Quote ? "Quote" : "PM");
            int highest = 0;
            List<Workorder> list = Workorder.GetItems(kind);
            progress.Append("Exporting " + list.Count + " " + kind + " work orders");
            foreach (Workorder w in list)
            {
                // A cancel inside the loop returns the highest number so far, but the seed PUT
                // after the loop is then never sent.
                if (!progress.KeepGoing) return highest;
                // Orders already mapped are skipped before their number is counted, so they never
                // raise the seed.
                if (IsDuplicatev7v8IdMapItem(w.ID, w.Summary, progress)) continue;
                // The number comes from the kind's own sub-object, for example QuoteNumber for a
                // quote.
                int number = kind == WorkorderTypes.Service ? w.WorkorderService.ServiceNumber
                    : kind == WorkorderTypes.Quote ? w.WorkorderQuote.QuoteNumber : w.WorkorderPreventiveMaintenance.PreventiveMaintenanceNumber;
                // Numbers 5, 12 and 9 leave highest at 12, and the seed is later set to 13.
                highest = Math.Max(highest, number);
                progress.Op(kind + " work order " + number);
                var ti = new TypeAndID(rootType, w.ID);

                dynamic o = new JObject();
                // The v7 number is sent as serial so migrated orders keep their numbering.
                o.serial = number;
                o.notes = w.Summary;
                // Kept in a local because the unit lookup for each item passes it along.
                long customerId = await Getv7v8IdMap(w.ClientID, RootObjectTypes.Client, true);
                o.customerId = customerId;
                o.projectId = await Getv7v8IdMapNullOk(w.ProjectID, RootObjectTypes.Project, true);
                o.internalReferenceNumber = w.InternalReferenceNumber;
                o.customerReferenceNumber = w.CustomerReferenceNumber;
                o.customerContactName = w.CustomerContactName;
                o.onsite = w.Onsite;
                o.createdDate = util.DateToV8(w.Created);
                if (kind == WorkorderTypes.Service)
                {
                    o.serviceDate = util.DateToV8(w.WorkorderService.ServiceDate);
                    o.completeByDate = util.DateToV8(w.WorkorderService.CloseByDate);
                    o.invoiceNumber = w.WorkorderService.InvoiceNumber;
                }
                else if (kind == WorkorderTypes.Quote)
                {
                    var q = w.WorkorderQuote;
                    o.preparedById = await Getv7v8IdMapNullOk(q.PreparedByID, RootObjectTypes.User, true);
                    o.introduction = q.Introduction;
                    o.requested = util.DateToV8(q.QuoteRequestDate);
                    o.validUntil = util.DateToV8(q.ValidUntilDate);
                    o.submitted = util.DateToV8(q.DateSubmitted);
                    o.approved = util.DateToV8(q.DateApproved);
                }
                else
                {
                    var p = w.WorkorderPreventiveMaintenance;
                    DateTime next = DateTime.Parse(p.NextServiceDate);
                    o.active = p.Active;
                    o.nextServiceDate = util.DateToV8(p.NextServiceDate);
                    o.stopGeneratingDate = util.DateToV8(p.StopGeneratingDate);
                    o.repeatInterval = p.GenerateSpan;
                    o.repeatUnit = p.GenerateSpanUnit;
                    o.generateBeforeInterval = p.ThresholdSpan;
                    o.generateBeforeUnit = p.ThresholdSpanUnit;
                    // NextServiceDate is parsed and the threshold subtracted; a threshold of 3
                    // with unit 2 gives a generate date three hours before the next service,
                    // formatted as a sortable "s" string before conversion.
                    o.generateDate = util.DateToV8(PMBefore(next, p.ThresholdSpan, p.ThresholdSpanUnit).ToString("s"));
                    o.excludeDaysOfWeek = 0;
                }
                var tags = new List<string>();
                AddImportTag(tags);
                // Category and region become tags next to the import tag; items get their own list
                // with only the type tag.
                TagFromv7Guid(w.WorkorderCategoryID, tags);
                TagFromv7Guid(w.RegionID, tags);
                SetTags(o, tags);
                if (customFields != null)
                    o.customFields = CustomFieldData(w, dateFields);

                // The header must exist first because every item and child below carries its new
                // id.
                var r = await util.PostAsync(route, o);
                long id = util.IdFromResponse(r);
                Addv7v8IdMap(w.ID, id);

                // Sequence restarts at 1 for each order and follows the v7 item order.
                int sequence = 0;
                foreach (WorkorderItem wi in w.WorkorderItems)
                {
                    if (!progress.KeepGoing) return highest;
                    dynamic i = new JObject();
                    // An indexer is used because the key name depends on the kind, for example
                    // "quoteId".
                    i[idName + "Id"] = id;
                    i.sequence = ++sequence;
                    i.notes = wi.Summary;
                    i.techNotes = wi.TechNotes;
                    i.requestDate = util.DateToV8(wi.RequestDate);
                    i.warrantyService = wi.WarrantyService;
                    // Item statuses come from their own map, filled by the item status export, and
                    // this lookup is not awaited.
                    i.workOrderItemStatusId = Getv7v8WorkOrderItemStatusIdNullOk(wi.WorkorderStatusID);
                    i.workOrderItemPriorityId = await Getv7v8IdMapNullOk(wi.PriorityID, RootObjectTypes.Nothing, false, true);
                    var itags = new List<string>();
                    TagFromv7Guid(wi.TypeID, itags);
                    SetTags(i, itags);
                    long itemId = util.IdFromResponse(await util.PostAsync(route + "/items", i));
                    // The item's pair is recorded so later lookups of the v7 item resolve to the
                    // new id.
                    Addv7v8IdMap(wi.ID, itemId);
                    string itemIdName = idName + "ItemId";

                    // A unit is posted only when the item has one; the order's customer id is
                    // passed to the lookup as well.
                    if (wi.UnitID != Guid.Empty)
                        await util.PostAsync(route + "/items/units", new JObject { [itemIdName] = itemId, ["unitId"] = await Getv7v8IdMap(wi.UnitID, RootObjectTypes.Unit, true, false, customerId) });

                    // Each scheduled user, labor and travel row is its own POST; GetRate is called
                    // with true for travel rates and false for service rates.
                    foreach (WorkorderItemScheduledUser s in wi.ScheduledUsers)
                    {
                        await util.PostAsync(route + "/items/scheduled-users", new JObject
                        {
                            [itemIdName] = itemId,
                            ["userId"] = await Getv7v8IdMapNullOk(s.UserID, RootObjectTypes.User, true),
                            ["estimatedQuantity"] = s.EstimatedQuantity,
                            ["startDate"] = WoDate(s.StartDate),
                            ["stopDate"] = WoDate(s.StopDate),
                            ["serviceRateId"] = await GetRate(false, s.ServiceRateID)
                        });
                    }
                    foreach (WorkorderItemLabor l in wi.Labors)
                    {
                        await util.PostAsync(route + "/items/labors", new JObject
                        {
                            [itemIdName] = itemId,
                            ["userId"] = await Getv7v8IdMapNullOk(l.UserID, RootObjectTypes.User, true),
                            ["serviceStartDate"] = WoDate(l.ServiceStartDate),
                            ["serviceStopDate"] = WoDate(l.ServiceStopDate),
                            ["serviceRateId"] = await GetRate(false, l.ServiceRateID),
                            ["serviceDetails"] = l.ServiceDetails,
                            ["serviceRateQuantity"] = l.ServiceRateQuantity,
                            ["noChargeQuantity"] = l.NoChargeQuantity,
                            ["taxCodeSaleId"] = await Getv7v8IdMapNullOk(l.TaxRateSaleID, RootObjectTypes.TaxCode, true)
                        });
                    }
                    foreach (WorkorderItemTravel t in wi.Travels)
                    {
                        await util.PostAsync(route + "/items/travels", new JObject
                        {
                            [itemIdName] = itemId,
                            ["userId"] = await Getv7v8IdMapNullOk(t.UserID, RootObjectTypes.User, true),
                            ["travelStartDate"] = WoDate(t.TravelStartDate),
                            ["travelStopDate"] = WoDate(t.TravelStopDate),
                            ["travelRateId"] = await GetRate(true, t.TravelRateID),
                            ["travelDetails"] = t.TravelDetails,
                            ["travelRateQuantity"] = t.TravelRateQuantity,
                            ["noChargeQuantity"] = t.NoChargeQuantity,
                            ["distance"] = t.Distance,
                            ["taxCodeSaleId"] = await Getv7v8IdMapNullOk(t.TaxRateSaleID, RootObjectTypes.TaxCode, true)
                        });
                    }
                    foreach (WorkorderItemPart part in wi.Parts)
                    {
                        // A part with no mapped id is replaced by the id migrateMissingDataPart
                        // returns, so the row is still posted.
                        long partId = V7ToV8IdMap.ContainsKey(part.PartID) ? V7ToV8IdMap[part.PartID] : await migrateMissingDataPart();
                        // An empty warehouse id falls back to the default warehouse before the id
                        // map lookup.
                        Guid warehouse = part.PartWarehouseID == Guid.Empty ? PartWarehouse.DefaultWarehouseID : part.PartWarehouseID;
                        await util.PostAsync(route + "/items/parts", new JObject
                        {
                            [itemIdName] = itemId,
                            ["partId"] = partId,
                            ["partWarehouseId"] = await Getv7v8IdMap(warehouse, RootObjectTypes.PartWarehouse, true),
                            ["quantity"] = part.Quantity,
                            ["cost"] = part.Cost,
                            ["listPrice"] = part.Price,
                            ["description"] = part.Description,
                            ["taxPartSaleId"] = await Getv7v8IdMapNullOk(part.TaxPartSaleID, RootObjectTypes.TaxCode, true)
                        });
                    }
                    foreach (WorkorderItemPartRequest pr in wi.PartRequests)
                        await ExportPartRequest(pr, itemId);
                }

                // Only service orders get a state; quotes and PMs skip this block.
                if (kind == WorkorderTypes.Service)
                {
                    // Closed wins over ServiceCompleted, which wins over the mapped v7 status, so
                    // an order that is both closed and completed gets the Closed (v7) status.
                    long? status = w.Closed ? ClosedWorkOrderStatus : w.ServiceCompleted ? ServiceCompletedWorkOrderStatus
                        : await Getv7v8IdMapNullOk(w.WorkorderStatusID, RootObjectTypes.WorkOrderStatus, true);
                    // A null or zero status posts no state at all.
                    if (status != null && status != 0)
                        await util.PostAsync("work-order/states", new JObject { ["workOrderId"] = id, ["workOrderStatusId"] = status, ["userId"] = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(w.Modifier) });
                }

                await ExportAttachments(ti, progress, ayaType);
                // The header response r is passed on so the wiki and document step can work from
                // the record the server returned.
                await WikiAndDocs(route, r, ti, w.ID, w.Docs, progress, ayaType);
                // The event log is written after all children, with creator and modifier mapped to
                // v8 users or a substitute.
                await util.EventLog(ayaType, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(w.Creator), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(w.Modifier), w.Created, w.Modified);
            }
            if (highest > 0)
                await util.PutAsync("global-biz-setting/seeds/" + (int)ayaType + "/" + (highest + 1));
            return highest;
        }

        /// <summary>
        /// A part request of a service order item, posted with the purchase order item that was ordered for it
        /// (PoItemPartRequestMap, its request id held in vendorPartNumber meanwhile); that item is then pointed at the new request.
        /// </summary>
        private async Task ExportPartRequest(WorkorderItemPartRequest pr, long itemId)
        {
            // Fetched purchase orders and their matching items are collected first, because the
            // matching items can only be linked once the request id exists.
            var pos = new List<dynamic>();
            var poItems = new List<dynamic>();
            foreach (poitemtowoitempartrequest link in PoItemPartRequestMap)
            {
                // A link is used only if it names this request and its purchase order is already
                // in the id map.
                if (link.v7woitempartrequestid != pr.ID || !V7ToV8IdMap.ContainsKey(link.v7poid)) continue;
                dynamic po = (await util.GetAsync("purchase-order/" + V7ToV8IdMap[link.v7poid])).ObjectResponse["data"];
                pos.Add(po);
                // Matching items are found by vendorPartNumber, which holds this request's v7 id
                // as text until it is cleared below.
                foreach (dynamic item in po.items)
                    if ((string)item.vendorPartNumber == pr.ID.ToString())
                        poItems.Add(item);
            }
            Guid warehouse = pr.PartWarehouseID == Guid.Empty ? PartWarehouse.DefaultWarehouseID : pr.PartWarehouseID;
            long id = util.IdFromResponse(await util.PostAsync("work-order/items/part-requests", new JObject
            {
                ["workOrderItemId"] = itemId,
                ["partId"] = V7ToV8IdMap.ContainsKey(pr.PartID) ? V7ToV8IdMap[pr.PartID] : await migrateMissingDataPart(),
                ["partWarehouseId"] = await Getv7v8IdMap(warehouse, RootObjectTypes.PartWarehouse, true),
                ["quantity"] = pr.Quantity,
                ["received"] = pr.Received,
                ["purchaseOrderItemId"] = poItems.Count == 0 ? null : (long?)poItems[poItems.Count - 1].id,
                ["requestDate"] = util.DateToV8(pr.Created),
                ["requestedByUserId"] = await Getv7v8IdMapNullOk(pr.Creator, RootObjectTypes.User, true)
            }));
            // Each matched item gets the new request id and its vendorPartNumber cleared, then
            // every fetched purchase order is PUT back whole.
            foreach (dynamic item in poItems)
            {
                item.workOrderItemPartRequestId = id;
                item.vendorPartNumber = null;
            }
            foreach (dynamic po in pos)
                await util.PutAsync("purchase-order", po);
        }

        static string WoDate(DateTime d)
        {
            // DateTime.MinValue stands for an unset date and becomes null; other dates are
            // formatted as sortable "s" text first.
            return d == DateTime.MinValue ? null : util.DateToV8(d.ToString("s"));
        }

        /// <summary>The date a PM generates its order: the given span (server PMTimeUnit 1-5) before the service date.</summary>
        static DateTime PMBefore(DateTime d, int span, int unit)
        {
            // Unit 1 is minutes, 2 hours, 4 months and 5 years; 3 and any other value fall to
            // days, so span 2 with unit 4 gives two months earlier.
            switch (unit)
            {
                case 1: return d.AddMinutes(-span);
                case 2: return d.AddHours(-span);
                case 4: return d.AddMonths(-span);
                case 5: return d.AddYears(-span);
                default: return d.AddDays(-span);
            }
        }
    }
}
