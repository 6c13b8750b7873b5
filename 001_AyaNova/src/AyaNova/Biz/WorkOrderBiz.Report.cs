using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using Newtonsoft.Json.Linq;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.Biz
{
    internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        //SPECIAL USE FULL WORKORDER GET OPERATION that can pull data for child object being requested
        internal async Task<WorkOrder> WorkOrderGetPartialAsync(AyaType ayaType, long id, bool includeWoItemDescendants, bool populateForReporting)
        {
            if (ayaType == AyaType.WorkOrder)
            {
                // A request for the work order itself goes straight to the full graph load and
                // skips the child-item lookup below.
                return await WorkOrderGetAsync(id, true, false, populateForReporting);
            }

            // Turns the child record's type and id into its parent work order id and the id of the
            // work order item that holds it. Every load below depends on both.
            var wid = await GetWorkOrderIdFromRelativeAsync(ayaType, id, ct);

            //It's a child object of the workorder that we need to pull
            //Start with the wo data for it
            var ret = await ct.WorkOrder.AsNoTracking().Include(x => x.States).SingleOrDefaultAsync(x => x.Id == wid.ParentId, new System.Threading.CancellationToken());
            // No parent work order means there is nothing to report for this id. The caller gets
            // null, and a report batch leaves that id out.
            if (ret == null)
                return null;

            //Load it's relevant woitem
            WorkOrderItem woitem;
            // With descendants, every child collection of the one item is loaded. Without them,
            // only the single requested child record is attached, so the result carries just one
            // work order item and one child.
            if (includeWoItemDescendants)
            {
                // Split query sends one query per included collection. This keeps the ten
                // collection includes from multiplying into one large joined result set.
                woitem = await ct.WorkOrderItem.AsSplitQuery()
                .AsNoTracking()
                .Include(wi => wi.Expenses)
                .Include(wi => wi.Labors)
                .Include(wi => wi.Loans)
                .Include(wi => wi.Parts)
                .Include(wi => wi.PartRequests)
                .Include(wi => wi.ScheduledUsers)
                .Include(wi => wi.Tasks)
                .Include(wi => wi.Travels)
                .Include(wi => wi.Units)
                .Include(wi => wi.OutsideServices)
                .SingleOrDefaultAsync(z => z.Id == wid.ChildItemId, new System.Threading.CancellationToken());
            }
            else
            {//Load JUST the item that corresponds to the passed in AyaType and ID which we know is passed in as a child type
                // Only the bare item is loaded here. Its child lists start empty, and the switch
                // below adds the one requested child.
                woitem = await ct.WorkOrderItem
             .AsNoTracking()
             .SingleOrDefaultAsync(x => x.Id == wid.ChildItemId, new System.Threading.CancellationToken());
                //now load the specific child item by ID into that wo item's appropriate list

                switch (ayaType)
                {
                    // Each case adds the requested child to the list that matches its type. A type
                    // not listed here adds nothing, so the item goes out without children.
                    case AyaType.WorkOrderItemExpense:
                        woitem.Expenses.Add(await ct.WorkOrderItemExpense
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemLabor:
                        woitem.Labors.Add(await ct.WorkOrderItemLabor
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemLoan:
                        woitem.Loans.Add(await ct.WorkOrderItemLoan
                        .AsNoTracking()
                        .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemPart:
                        woitem.Parts.Add(await ct.WorkOrderItemPart
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemPartRequest:
                        woitem.PartRequests.Add(await ct.WorkOrderItemPartRequest
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemScheduledUser:
                        woitem.ScheduledUsers.Add(await ct.WorkOrderItemScheduledUser
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemTask:
                        woitem.Tasks.Add(await ct.WorkOrderItemTask
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemTravel:
                        woitem.Travels.Add(await ct.WorkOrderItemTravel
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemOutsideService:
                        woitem.OutsideServices.Add(await ct.WorkOrderItemOutsideService
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                    case AyaType.WorkOrderItemUnit:
                        woitem.Units.Add(await ct.WorkOrderItemUnit
                         .AsNoTracking()
                         .Where(z => z.Id == id).SingleOrDefaultAsync(new System.Threading.CancellationToken()));
                        break;
                }
            }

            // The item joins the header's Items list only when it was found. Otherwise the work
            // order goes back with no items.
            if (woitem != null)
                ret.Items.Add(woitem);

            //now auxilary fields and client requested fields
            //for current workorder structure with children
            await WorkOrderPopulateVizFields(ret, false, populateForReporting);

            // Only the requested item (and, if asked for, its descendants) is attached. Sibling
            // items on the same work order are never loaded here.
            return ret;
        }



        #region IReportableBizObject

        /// <summary>
        /// Builds one JSON object per selected id, 100 ids at a time. It returns null as soon as
        /// the report job is no longer allowed to continue.
        /// </summary>
        public async Task<JArray> GetReportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            var idList = dataListSelectedRequest.SelectedRowIds;
            var ReportData = new JArray();
            //create a list of batch processed results
            var batchResults = new List<WorkOrder>();

            // Each pass takes the first 100 ids and shrinks the list by the same amount. For
            // example, 250 ids make passes of 100, 100 and 50, and the loop ends when nothing is
            // left.
            while (idList.Any())
            {
                //IMPORTANT! kill processing here if asked to
                if (!ReportRenderManager.KeepGoing(jobId))
                {
                    //just return, next check in queue will see that it's been cancelled and know what to do
                    return null;
                }

                var subset = idList.Take(100);
                idList = idList.Skip(100).ToArray();
                // Reusing one batch list keeps only the current 100 loaded records in memory while
                // their JSON is built.
                batchResults.Clear();

                foreach (var id in subset)
                {
                    //IMPORTANT! kill processing here if asked to
                    if (!ReportRenderManager.KeepGoing(jobId))
                    {
                        //just return, next check in queue will see that it's been cancelled and know what to do
                        return null;
                    }

                    // Every record is loaded with display names filled in for reporting, whether
                    // the selected row is a work order or a child record.
                    var partial = await WorkOrderGetPartialAsync(dataListSelectedRequest.AType, id, dataListSelectedRequest.IncludeWoItemDescendants, true);
                    if (partial != null)
                        batchResults.Add(partial);
                }

                //process received batch of records
                foreach (var z in batchResults)
                {
                    //IMPORTANT! kill processing here if asked to
                    if (!ReportRenderManager.KeepGoing(jobId))
                    {
                        //just return, next check in queue will see that it's been cancelled and know what to do
                        return null;
                    }

                    // Custom fields are stored as a JSON string. They are parsed into an object
                    // here, so report templates can reach their properties instead of getting one
                    // escaped string.
                    var jo = JObject.FromObject(z);
                    //parse custom fields if needed
                    if (!JsonUtil.JTokenIsNullOrEmpty(jo["CustomFields"]))
                        jo["CustomFields"] = JObject.Parse((string)jo["CustomFields"]);

                    //parse custom fields if needed - loop through each wo item
                    foreach (JObject woitem in jo["Items"])
                    {
                        // The same parsing is repeated for each item, and for each unit below it.
                        // Those are the levels that hold their own custom fields.
                        if (!JsonUtil.JTokenIsNullOrEmpty(woitem["CustomFields"]))
                            woitem["CustomFields"] = JObject.Parse((string)woitem["CustomFields"]);

                        //parse custom fields for WOItemUnits too if needed
                        foreach (JObject woitemunit in woitem["Units"])
                        {
                            if (!JsonUtil.JTokenIsNullOrEmpty(woitemunit["CustomFields"]))
                                woitemunit["CustomFields"] = JObject.Parse((string)woitemunit["CustomFields"]);
                        }
                    }
                    // The results come out in the same order as the selected ids.
                    ReportData.Add(jo);
                }
            }
            //clear cache code, not shared with anything so all fine
            vc.Clear();
            // Both lookup caches are emptied after a full run, so the next run reads names fresh.
            // An early null return skips this clearing.
            oc.Clear();
            return ReportData;
        }

#if AY_OUT // foreign fragment (WorkOrderViz, TenantId, Team, ...); WorkOrderBiz.VizFields WorkOrderPopulateVizFields serves
        /// <summary>
        /// Fills in display names and other derived fields from cached lookups. The work order view
        /// is read once per work order id, and names once per referenced id, for as long as the
        /// caches last.
        /// </summary>
        private async Task WorkOrderPopulateVizFields(WorkOrder o, bool headerOnly, bool populateForReporting)
        {
            // The view holds the computed header values (number, completion and so on) that the
            // work order row does not store itself.
            var vizFields = vc.GetCacheItem<WorkOrderViz>($"woviz:id:{o.Id}");
            if (vizFields == null)
            {
                vizFields = await ct.WorkOrderViz
                                        .AsNoTracking()
                                        .Where(z => z.Id == o.Id)
                                        .Select(z => new WorkOrderViz { Id = z.Id, TenantId = z.TenantId, Number = z.Number, Rev = z.Rev, Name = z.Name, Completed = z.Completed, OriginalEquipmentId = z.OriginalEquipmentId, LastClosed = z.LastClosed, DoNotBill = z.DoNotBill, Pmid = z.Pmid })
                                        .SingleOrDefaultAsync();
                // A null result is cached too. A cache miss is read as null, though, so a missing
                // row is queried again on every call.
                vc.AddCacheItem($"woviz:id:{o.Id}", vizFields);
            }
            if (vizFields != null)
            {
                //client can request GeneratedFromPmId but populate here regardless for reporting
                o.GeneratedFromPmId = vizFields.Pmid;

                // These view values are copied onto the object only for reporting. A normal fetch
                // leaves the object's own values as they are.
                if (populateForReporting)
                {
                    o.WorkOrderNumber = vizFields.Number;
                    o.Rev = vizFields.Rev;
                    o.Name = vizFields.Name;
                    o.Completed = vizFields.Completed;
                    o.OriginalEquipmentId = vizFields.OriginalEquipmentId;
                    o.LastClosed = vizFields.LastClosed;
                    o.DoNotBill = vizFields.DoNotBill;
                }
            }

            // The requesting user is looked up even when RequestedByUserId is null. In that case
            // the query simply finds no user.
            var rumt = oc.GetCacheItem<User>($"user:Id:{o.RequestedByUserId}");
            if (rumt == null)
            {
                rumt = await ct.User
                                    .AsNoTracking()
                                    .Where(z => z.Id == o.RequestedByUserId)
                                    .Select(z => new User { Id = z.Id, TenantId = z.TenantId, Name = z.Name })
                                    .SingleOrDefaultAsync();
                oc.AddCacheItem($"user:Id:{o.RequestedByUserId}", rumt);
            }
            if (rumt != null)
            {
                o.RequestedByUserName = rumt.Name;
            }

            // Optional references are looked up only when set, so an unset category costs no
            // query.
            if (o.ServiceCategoryId != null)
            {
                var asctt = oc.GetCacheItem<ServiceCategory>($"servicecategory:Id:{o.ServiceCategoryId}");
                if (asctt == null)
                {
                    asctt = await ct.ServiceCategory
                                        .AsNoTracking()
                                        .Where(z => z.Id == o.ServiceCategoryId)
                                        .Select(z => new ServiceCategory { Id = z.Id, TenantId = z.TenantId, Name = z.Name })
                                        .SingleOrDefaultAsync();
                    oc.AddCacheItem($"servicecategory:Id:{o.ServiceCategoryId}", asctt);
                }
                if (asctt != null)
                {
                    o.ServiceCategoryName = asctt.Name;
                }
            }

            // Problem and Resolution are question references. A name is looked up only when the
            // wrapper exists and has a question id.
            if (o.Problem != null && o.Problem.QId != null)
            {
                var q = oc.GetCacheItem<Question>($"question:Id:{o.Problem.QId}");
                if (q == null)
                {
                    q = await ct.Question
                                        .AsNoTracking()
                                        .Where(z => z.Id == o.Problem.QId)
                                        .Select(z => new Question { Id = z.Id, Name = z.Name })
                                        .SingleOrDefaultAsync();
                    oc.AddCacheItem($"question:Id:{o.Problem.QId}", q);
                }
                if (q != null)
                {
                    o.Problem.Name = q.Name;
                }
            }

            if (o.Resolution != null && o.Resolution.QId != null)
            {
                var q = oc.GetCacheItem<Question>($"question:Id:{o.Resolution.QId}");
                if (q == null)
                {
                    q = await ct.Question
                                        .AsNoTracking()
                                        .Where(z => z.Id == o.Resolution.QId)
                                        .Select(z => new Question { Id = z.Id, Name = z.Name })
                                        .SingleOrDefaultAsync();
                    oc.AddCacheItem($"question:Id:{o.Resolution.QId}", q);
                }
                if (q != null)
                {
                    o.Resolution.Name = q.Name;
                }
            }

            // Equipment name and location come from the customer inventory lookup, keyed by the
            // original equipment id. A null id gives its own cache key.
            var eip = oc.GetCacheItem<CustomerInventoryToDescendantLocationPair>($"CustomerInventoryDescendant:{o.OriginalEquipmentId}");
            if (eip == null)
            {
                eip = await CustomerInventoryBiz.CustomerInventoryDescendantLocationPairGetAsync(o.OriginalEquipmentId);
                oc.AddCacheItem($"CustomerInventoryDescendant:{o.OriginalEquipmentId}", eip);
            }
            if (eip != null)
            {
                o.OriginalEquipmentName = eip.CustomerInventoryName;
                // The location name and id are copied only when the pair has a LocationId.
                if (eip.LocationId != null)
                {
                    o.OriginalEquipmentCurrentLocationName = eip.LocationName;
                    o.OriginalEquipmentCurrentLocationId = eip.LocationId;
                }
            }

            // All lookups from here to the end run only for a normal fetch, not for reporting.
            if (populateForReporting == false)
            {//don't bother retrieving what is set to invisible
                // The priority name is resolved only when the current user's role may see the
                // priority field.
                if (o.Priority != null && UserAllowedToSeeField(AppRole.RolePropertyType.PriorityId))
                {
                    var t = oc.GetCacheItem<Priority>($"Priority:Id:{o.Priority}");
                    if (t == null)
                    {
                        t = await ct.Priority
                                            .AsNoTracking()
                                            .Where(z => z.Id == o.Priority)
                                            .Select(z => new Priority { Id = z.Id, Name = z.Name })
                                            .SingleOrDefaultAsync();
                        oc.AddCacheItem($"Priority:Id:{o.Priority}", t);
                    }
                    if (t != null)
                    {
                        o.PriorityName = t.Name;
                    }
                }

                if (o.WarrantyType != null)
                {
                    var wwt = oc.GetCacheItem<WarrantyType>($"warrantytype:Id:{o.WarrantyType}");
                    if (wwt == null)
                    {
                        wwt = await ct.WarrantyType
                                            .AsNoTracking()
                                            .Where(z => z.Id == o.WarrantyType)
                                            .Select(z => new WarrantyType { Id = z.Id, TenantId = z.TenantId, Name = z.Name })
                                            .SingleOrDefaultAsync();
                        oc.AddCacheItem($"warrantytype:Id:{o.WarrantyType}", wwt);
                    }
                    if (wwt != null)
                    {
                        o.WarrantyTypeName = wwt.Name;
                    }
                }



                //if a header only then there is nothing more populated since items come in a separate call
                if (headerOnly)
                    return;

                //get workorder items
                if (o.Items != null && o.Items.Any())
                {
                    // Item-level names are resolved per item, and the shared caches spare repeat
                    // queries when items point to the same user, part or service.
                    foreach (var x in o.Items)
                    {
                        if (x.TechUserId != null)
                        {
                            var t = oc.GetCacheItem<User>($"user:Id:{x.TechUserId}");
                            if (t == null)
                            {
                                t = await ct.User
                                                    .AsNoTracking()
                                                    .Where(z => z.Id == x.TechUserId)
                                                    .Select(z => new User { Id = z.Id, TenantId = z.TenantId, Name = z.Name })
                                                    .SingleOrDefaultAsync();
                                oc.AddCacheItem($"user:Id:{x.TechUserId}", t);
                            }
                            if (t != null)
                            {
                                x.TechUserName = t.Name;
                            }
                        }

                        // Each Have* list is checked for null before use, because a list may be
                        // missing rather than empty.
                        if (x.HaveUnits != null && x.HaveUnits.Any())
                        {
                            //populate object names for each record
                            foreach (var h in x.HaveUnits)
                            {
                                var inv = oc.GetCacheItem<CustomerInventory>($"CustomerInventory:Id:{h.ObjectId}");
                                if (inv == null)
                                {
                                    inv = await ct.CustomerInventory
                                                        .AsNoTracking()
                                                        .Where(z => z.Id == h.ObjectId)
                                                        .Select(z => new CustomerInventory { Id = z.Id, Name = z.Name })
                                                        .SingleOrDefaultAsync();
                                    oc.AddCacheItem($"CustomerInventory:Id:{h.ObjectId}", inv);
                                }
                                if (inv != null)
                                {
                                    h.ObjectName = inv.Name;
                                }
                            }
                        }

                        if (x.HaveExpenses != null && x.HaveExpenses.Any())
                        {
                            foreach (var h in x.HaveExpenses)
                            {
                                if (h.ExpenseId != null)
                                {
                                    var t = oc.GetCacheItem<Expense>($"expense:Id:{h.ExpenseId}");
                                    if (t == null)
                                    {
                                        t = await ct.Expense
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.ExpenseId)
                                                            .Select(z => new Expense { Id = z.Id, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"expense:Id:{h.ExpenseId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.ExpenseName = t.Name;
                                    }
                                }
                            }
                        }

                        if (x.HaveOutsideServices != null && x.HaveOutsideServices.Any())
                        {
                            foreach (var h in x.HaveOutsideServices)
                            {
                                if (h.VendorId != null)
                                {
                                    var t = oc.GetCacheItem<Vendor>($"Vendor:Id:{h.VendorId}");
                                    if (t == null)
                                    {
                                        t = await ct.Vendor
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.VendorId)
                                                            .Select(z => new Vendor { Id = z.Id, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"Vendor:Id:{h.VendorId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.VendorName = t.Name;
                                    }
                                }

                                if (h.VendorServiceId != null)
                                {
                                    var t = oc.GetCacheItem<VendorService>($"VendorService:Id:{h.VendorServiceId}");
                                    if (t == null)
                                    {
                                        t = await ct.VendorService
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.VendorServiceId)
                                                            .Select(z => new VendorService { Id = z.Id, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"VendorService:Id:{h.VendorServiceId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.VendorServiceName = t.Name;
                                    }
                                }
                            }
                        }

                        if (x.HaveLaborServices != null && x.HaveLaborServices.Any())
                        {
                            foreach (var h in x.HaveLaborServices)
                            {

                                if (h.LaborServiceId != null)
                                {
                                    var t = oc.GetCacheItem<Service>($"service:Id:{h.LaborServiceId}");
                                    if (t == null)
                                    {
                                        t = await ct.Service
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.LaborServiceId)
                                                            .Select(z => new Service { Id = z.Id, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"service:Id:{h.LaborServiceId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.LaborServiceName = t.Name;
                                    }
                                }

                            }
                        }

                        if (x.HaveParts != null && x.HaveParts.Any())
                        {
                            foreach (var h in x.HaveParts)
                            {

                                if (h.PartId != null)
                                {
                                    var t = oc.GetCacheItem<Part>($"part:Id:{h.PartId}");
                                    if (t == null)
                                    {
                                        t = await ct.Part
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.PartId)
                                                            .Select(z => new Part { Id = z.Id, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"part:Id:{h.PartId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.PartName = t.Name;
                                    }
                                }

                            }
                        }

                        if (x.HavePartRequests != null && x.HavePartRequests.Any())
                        {
                            foreach (var h in x.HavePartRequests)
                            {

                                if (h.PartId != null)
                                {
                                    // Part requests share the part cache key with parts, so a part
                                    // named in both is queried once.
                                    var t = oc.GetCacheItem<Part>($"part:Id:{h.PartId}");
                                    if (t == null)
                                    {
                                        t = await ct.Part
                                                           .AsNoTracking()
                                                           .Where(z => z.Id == h.PartId)
                                                           .Select(z => new Part { Id = z.Id, Name = z.Name })
                                                           .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"part:Id:{h.PartId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.PartName = t.Name;
                                    }
                                }

                            }
                        }
                        if (x.HaveTasks != null && x.HaveTasks.Any())
                        {
                            foreach (var h in x.HaveTasks)
                            {

                                if (h.CompletedByUserId != null)
                                {
                                    var t = oc.GetCacheItem<User>($"user:Id:{h.CompletedByUserId}");
                                    if (t == null)
                                    {
                                        t = await ct.User
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.CompletedByUserId)
                                                            .Select(z => new User { Id = z.Id, TenantId = z.TenantId, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"user:Id:{h.CompletedByUserId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.CompletedByUserName = t.Name;
                                    }
                                }

                            }
                        }

                        if (x.HaveTravel != null && x.HaveTravel.Any())
                        {
                            foreach (var h in x.HaveTravel)
                            {

                                if (h.TravelServiceId != null)
                                {
                                    var t = oc.GetCacheItem<Service>($"service:Id:{h.TravelServiceId}");
                                    if (t == null)
                                    {
                                        t = await ct.Service
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.TravelServiceId)
                                                            .Select(z => new Service { Id = z.Id, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"service:Id:{h.TravelServiceId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.TravelServiceName = t.Name;
                                    }
                                }

                            }
                        }

                        if (x.HaveScheduledUsers != null && x.HaveScheduledUsers.Any())
                        {
                            foreach (var h in x.HaveScheduledUsers)
                            {

                                if (h.UserId != null)
                                {
                                    // Scheduled users are cached under user:id keys, while the
                                    // other user lookups use user:Id. The two key forms land in
                                    // separate cache entries.
                                    var t = oc.GetCacheItem<User>($"user:id:{h.UserId}");
                                    if (t == null)
                                    {
                                        t = await ct.User
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.UserId)
                                                            .Select(z => new User { Id = z.Id, TenantId = z.TenantId, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"user:id:{h.UserId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.UserName = t.Name;
                                    }
                                }
                                else if (h.TeamId != null)
                                {
                                    var t = oc.GetCacheItem<Team>($"team:id:{h.TeamId}");
                                    if (t == null)
                                    {
                                        t = await ct.Team
                                                            .AsNoTracking()
                                                            .Where(z => z.Id == h.TeamId)
                                                            .Select(z => new Team { Id = z.Id, TenantId = z.TenantId, Name = z.Name })
                                                            .SingleOrDefaultAsync();
                                        oc.AddCacheItem($"team:id:{h.TeamId}", t);
                                    }
                                    if (t != null)
                                    {
                                        h.TeamName = t.Name;
                                    }
                                }
                            }

                        }
                    }
                }

                //TAGS
                if (o.Tags != null && o.Tags.Any())
                {
                    foreach (var z in o.Tags)
                    {
                        // Tag names are resolved for the header's tags only.
                        var t = oc.GetCacheItem<Tag>($"tag:Id:{z.TagId}");
                        if (t == null)
                        {
                            t = await ct.Tag
                                                .AsNoTracking()
                                                .Where(x => x.Id == z.TagId)
                                                .Select(x => new Tag { Id = x.Id, Name = x.Name })
                                                .SingleOrDefaultAsync();
                            oc.AddCacheItem($"tag:Id:{z.TagId}", t);
                        }
                        if (t != null)
                        {
                            z.Name = t.Name;
                        }
                    }
                }
            }
        }
#endif


        #endregion// IReportable

        #region IExportableBizObject
        /// <summary>
        /// Exports reuse the report data unchanged, including its batching, its cancellation checks
        /// and the custom fields parsed into objects.
        /// </summary>
        public async Task<JArray> GetExportData(DataListSelectedRequest dataListSelectedRequest, Guid jobId)
        {
            return await GetReportData(dataListSelectedRequest, jobId);
        }

        #endregion //IExportable


        #region IJOB

        public async Task HandleJobAsync(OpsJob job)
        {
            // Batch core-object operations are the only job type accepted. Any other type throws.
            switch (job.JobType)
            {
                case JobType.BatchCoreObjectOperation:
                    await ProcessBatchJobAsync(job);
                    break;

                default:
                    throw new ArgumentOutOfRangeException($"WorkOrder.HandleJob-> Invalid job type{job.JobType.ToString()}");
            }
        }

        /// <summary>
        /// Runs a batch tag or delete job over the ids named in the job, or over every work order
        /// when no id list is given. Progress is reported and cancellation is checked at most once
        /// every five seconds.
        /// </summary>
        private async Task ProcessBatchJobAsync(OpsJob job)
        {
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Running);
            await JobsBiz.LogJobAsync(job.GId, $"LT:StartJob {job.SubType}");

            var idList = new List<long>();
            long FailedObjectCount = 0;

            //Pull data package from Job record
            var jobData = JObject.Parse(job.JobInfo);
            if (jobData.ContainsKey("idList"))
            { //normal id list of items to process 
                // An explicit id list is used as given, so duplicate ids are processed more than
                // once.
                idList = ((JArray)jobData["idList"]).ToObject<List<long>>();
            }
            else
            {//Requested for ALL ITEMS
                // Without an id list, the target set is every work order id. This holds even when
                // AType names a child type.
                idList = await ct.WorkOrder.Select(z => z.Id).ToListAsync();
            }

            //for managing job cancel requests
            bool SaveIt = false;
            // Progress is written and cancellation checked at most once every 5 seconds, to keep
            // job-status queries down on large batches.
            TimeSpan ProgressAndCancelCheckSpan = new TimeSpan(0, 0, 5);
            // The last check is backdated by over a day, so the first record always triggers a
            // progress write and a cancellation check.
            DateTime LastProgressCheck = DateTime.UtcNow.Subtract(new TimeSpan(1, 1, 1, 1, 1));
            long TotalRecords = idList.LongCount();
            // Starting at -1 lets the increment at the top of the loop make the first record 0.
            // The progress text then shows how many records are already done, for example 0/250 on
            // the first pass.
            long CurrentRecord = -1;
            foreach (var id in idList)
            {
                try
                {
                    // The counter goes up before anything can throw, so records that fail still
                    // count toward progress.
                    ++CurrentRecord;
                    //check for cancelled
                    if (DateUtil.IsAfterDuration(LastProgressCheck, ProgressAndCancelCheckSpan))
                    {
                        await JobsBiz.UpdateJobProgressAsync(job.GId, $"{CurrentRecord}/{TotalRecords}");
                        var status = await JobsBiz.GetJobStatusAsync(job.GId);
                        // Cancelling stops the loop, but the final progress line, summary and
                        // Completed status below are still written.
                        if (status == JobStatus.CancelRequested)
                            break;
                        else
                            LastProgressCheck = DateTime.UtcNow;//Reset last progress updated flag
                    }

                    SaveIt = false;

                    // Errors are cleared on every pass, so the error text logged for a failed id
                    // belongs to that id alone.
                    ClearErrors();//need to clear errors between passes so we can track them per pass

                    ICoreBizObjectModel m = null;
                    // A delete needs only the id. Tag operations load the record first so its tag
                    // list can be changed.
                    if (job.SubType != JobSubType.Delete)
                        m = await GetWorkOrderGraphItem(job.AType, id);

                    switch (job.SubType)
                    {
                        case JobSubType.TagAddAny:
                        case JobSubType.TagAdd:
                        case JobSubType.TagRemoveAny:
                        case JobSubType.TagRemove:
                        case JobSubType.TagReplaceAny:
                        case JobSubType.TagReplace:
                            // Changes the record's tag list in place. The result tells whether
                            // anything changed, and a save happens only when it did.
                            SaveIt = TagBiz.ProcessBatchTagOperation(m.Tags, (string)jobData["tag"], jobData.ContainsKey("toTag") ? (string)jobData["toTag"] : null, job.SubType);
                            break;
                        case JobSubType.Delete:
                            // A failed delete is logged with its errors and counted, and the batch
                            // goes on.
                            bool deleteSuccess = await DeleteWorkOrderGraphItem(job.AType, id);
                            if (!deleteSuccess)
                            {
                                await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                                FailedObjectCount++;
                            }
                            break;
                        default:
                            // An unknown subtype throws. The catch below logs it and the loop
                            // moves on to the next id.
                            throw new ArgumentOutOfRangeException($"ProcessBatchJobAsync -> Invalid job Subtype{job.SubType}");
                    }
                    if (SaveIt)
                    {
                        // A null result means the save was rejected. The errors collected for this
                        // pass are logged and the failure is counted.
                        m = await PutWorkOrderGraphItem(job.AType, m);
                        if (m == null)
                        {
                            await JobsBiz.LogJobAsync(job.GId, $"LT:Errors {GetErrorsAsString()} id {id}");
                            FailedObjectCount++;
                        }
                    }

                    //drain context and detatch
                    await Task.Delay(200);
                    m = null;
                }
                catch (Exception ex)
                {
                    // Exceptions are logged per id and the loop goes on. These records are not
                    // added to FailedObjectCount, so the summary count leaves them out.
                    await JobsBiz.LogJobAsync(job.GId, $"LT:Errors id({id})");
                    await JobsBiz.LogJobAsync(job.GId, ExceptionUtil.ExtractAllExceptionMessages(ex));
                }
            }

            //update progress to done 
            await JobsBiz.UpdateJobProgressAsync(job.GId, $"{++CurrentRecord}/{TotalRecords}");
            // The summary counts every requested id, including any skipped by a cancellation.
            await JobsBiz.LogJobAsync(job.GId, $"LT:BatchJob {job.SubType} {idList.Count}{(FailedObjectCount > 0 ? " - LT:Failed " + FailedObjectCount.ToString() : "")}");
            await JobsBiz.UpdateJobStatusAsync(job.GId, JobStatus.Completed);

        }

        #endregion //IJOb

        #region NOTIFICATIONEVENTHANDLER

        /// <summary>
        /// Raises item-level Created and Deleted events when a saved work order's items changed.
        /// Failures are only logged, so the save that called this is never interrupted.
        /// </summary>
        public async Task WorkOrderHandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
#if AY_OUT // foreign fragment (HandlePotentialEvent, SysLogger, IUpdateConcurrencyCheck); mended below against NotifyEventHelper
            try
            {
                switch (ayaEvent)
                {
                    case AyaEvent.Modified:
                        // The item checks run only when the two versions have different
                        // LastUpdated values.
                        if (((IUpdateConcurrencyCheck)currentObj).LastUpdated != ((IUpdateConcurrencyCheck)proposedObj).LastUpdated)
                        {
                            //Workorder.Modified can also mean workorderitem.modified 
                            //therefore we need to detect if any were created or deleted then run events for those types as well
                            if (((WorkOrder)proposedObj).Items != null && ((WorkOrder)currentObj).Items != null)
                            {
                                var currentObjItems = ((WorkOrder)currentObj).Items;
                                var proposedObjItems = ((WorkOrder)proposedObj).Items;

                                //Find deleted
                                //===============================
                                //Detect missing workorderItems for Deleted
                                var deletedWorkOrderItems = currentObjItems.Where(w => !proposedObjItems.Any(w1 => w1.Id == w.Id));

                                if (deletedWorkOrderItems != null)
                                {
                                    //run events for deleted workorderitems
                                    foreach (var item in deletedWorkOrderItems)
                                        await HandlePotentialEvent(AyaEvent.Deleted, item);
                                }

                                //Find created items
                                //================================
                                //Detect new workorderitems for created
                                var newWorkOrderItems = proposedObjItems.Where(w => w.Id == 0);
                                if (newWorkOrderItems != null)
                                {
                                    //run events for new
                                    foreach (var item in newWorkOrderItems)
                                        await HandlePotentialEvent(AyaEvent.Created, item);
                                }
                            }

                        }
                        break;
                }
            }
            catch (Exception ex)
            {//log the error but move on so as no to interfere with SAVE operation that called this but DO dump stack and log so it can be fixed.
                // The full exception text goes to the system log, and the method returns normally.
                SysLogger.Log($"WorkOrderBiz.WorkOrderHandlePotentialNotificationEvent({ayaEvent.ToString()}, error: {ex.ToString()}");
            }
#else
            if (ServerBootConfig.SEEDING || ServerBootConfig.MIGRATING)
                return;
            var log = AyaNova.Util.ApplicationLogging.CreateLogger<WorkOrderBiz>();
            log.LogDebug($"HandlePotentialNotificationEvent processing:  [AyaType:{proposedObj.AyaType}, AyaEvent:{ayaEvent}]");
            await NotifyEventHelper.ProcessStandardObjectEvents(ayaEvent, proposedObj, ct);
#endif
        }



        #endregion
        internal async Task<bool> StateExistsAsync(long id)
        {
            // Checks only that the state id exists, without loading the row.
            return await ct.WorkOrderState.AnyAsync(z => z.Id == id);
        }

    }//eoc



}//eons
