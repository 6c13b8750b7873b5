/*
 * Fills a new database with fake inventory, purchasing, customer service request and work order
 * records, made with the Bogus faker Fake. Each record goes through its Biz object's create call
 * in its own short-lived AyContext. The methods share Seeder state: name hash sets keep names
 * unique, and the TotalSeeded* counters set the upper bound of random id picks (1 to the count).
 * That makes order matter: vendors, parts, warehouses, customers, units, rates and users must be
 * seeded before the records that pick their ids. Any failed create logs the Biz errors and throws,
 * which ends the seeding.
 */
using AyaNova.Biz;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace AyaNova.Util
{
    //Seeding members SeedDatabaseAsync calls: inventory, purchase orders, service requests and work orders
    //(in the form of the other Seed*Async members)
    public partial class Seeder
    {
        //A service technician seeded by SeedUserAsync
        private long RandomServiceTechUserId()
        {
            // With no service technicians seeded, this falls back to user 1, the superuser that
            // PrimeData creates.
            if (ServiceUserIds.Count == 0)
                return 1;
            // Int bounds are inclusive, so with 4 technicians the index is picked from 0 to 3.
            return ServiceUserIds[Fake.Random.Int(0, ServiceUserIds.Count - 1)];
        }

        //Warehouse 1 ("Common") always exists; these are added after it
        public async Task SeedPartWarehouseAsync(ILogger log, int count)
        {
            for (int i = 0; i < count; i++)
            {
                PartWarehouse o = new PartWarehouse();
                // HashSet.Add returns false for a name it already holds, so the loop draws again
                // until the name is new across every call on this Seeder.
                do
                {
                    o.Name = Fake.Address.City() + " " + Fake.Random.Number(1, 99).ToString();
                }
                while (!HashPartWarehouseNames.Add(o.Name));
                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                // Each record gets its own context, disposed right after the create, so tracked
                // entities don't build up over a large seed.
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = PartWarehouseBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    // The counter rises before the null check; on failure the method throws
                    // anyway, so the seed stops.
                    TotalSeededPartWarehouses++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedPartWarehouse error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }
        }

        //Each part starts with startingStock in stock in the Common warehouse
        public async Task SeedPartAsync(ILogger log, int count, decimal startingStock)
        {
            for (int i = 0; i < count; i++)
            {
                Part o = new Part();
                do
                {
                    o.Name = Fake.Commerce.ProductName() + " " + Fake.Random.AlphaNumeric(4).ToUpperInvariant();
                }
                while (!HashPartNames.Add(o.Name));
                o.Active = true;
                o.Description = Fake.Commerce.ProductAdjective() + " " + Fake.Commerce.ProductMaterial();
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                o.Cost = Fake.Random.Decimal(1, 100);
                // Retail is a fixed 50% markup on cost; a cost of 40 gives a retail of 60.
                o.Retail = o.Cost * 1.5m;
                o.UnitOfMeasure = "each";
                o.UPC = Fake.Commerce.Ean13();
                o.ManufacturerNumber = Fake.Finance.Account(6);
                // A wholesaler is set only once vendors exist, picked from ids 1 to
                // TotalSeededVendors.
                if (TotalSeededVendors > 0)
                    o.WholeSalerId = Fake.Random.Long(1, TotalSeededVendors);
                // The part and its starting stock use the same context, so the stock entry can
                // refer to NewObject.Id.
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = PartBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededParts++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedPart error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                    // A startingStock of 0 skips the inventory entry, leaving the part with no
                    // stock record.
                    if (startingStock != 0)
                    {
                        var pib = PartInventoryBiz.GetBiz(ct);
                        // Stock always goes into warehouse 1, the Common warehouse.
                        var inv = await pib.CreateAsync(new dtInternalPartInventory { PartId = NewObject.Id, PartWarehouseId = 1, Quantity = startingStock, Description = "Seeded stock" });
                        if (inv == null)
                        {
                            var s = "Seeder::SeedPart error stocking " + o.Name + "\r\n" + pib.GetErrorsAsString();
                            log.LogError(s);
                            throw new System.Exception(s);
                        }
                    }
                }
            }
        }

        //Each assembly holds two to five seeded parts
        public async Task SeedPartAssemblyAsync(ILogger log, int count)
        {
            for (int i = 0; i < count; i++)
            {
                PartAssembly o = new PartAssembly();
                do
                {
                    o.Name = Fake.Commerce.Product() + " kit " + Fake.Random.Number(1, 999).ToString();
                }
                while (!HashPartAssemblyNames.Add(o.Name));
                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                // A set keeps a part from appearing twice in one assembly.
                var partIds = new HashSet<long>();
                var itemCount = Fake.Random.Int(2, 5);
                // The second bound stops the loop when fewer parts exist than wanted: with
                // itemCount 4 and 3 seeded parts the assembly gets 3 items, and with no parts it
                // gets none.
                while (partIds.Count < itemCount && partIds.Count < TotalSeededParts)
                    partIds.Add(Fake.Random.Long(1, TotalSeededParts));
                foreach (var pid in partIds)
                    o.Items.Add(new PartAssemblyItem { PartId = pid, Quantity = Fake.Random.Int(1, 3) });
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = PartAssemblyBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededPartAssemblies++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedPartAssembly error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }
        }

        //Ordered within the last six months; about half are received in full
        public async Task SeedPurchaseOrderAsync(ILogger log, int count)
        {
            // The window is fixed once per call, so every purchase order in this batch shares the
            // same six-month range.
            DateTime seedStartWindow = DateTime.UtcNow.AddMonths(-6);
            DateTime seedEndWindow = DateTime.UtcNow;
            for (int i = 0; i < count; i++)
            {
                PurchaseOrder o = new PurchaseOrder();
                o.VendorId = Fake.Random.Long(1, TotalSeededVendors);
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                o.ReferenceNumber = "po-" + Fake.Finance.Account(5);
                o.OrderedDate = Fake.Date.Between(seedStartWindow, seedEndWindow).ToUniversalTime();
                // The expected receipt is 2 to 30 days after the order date; an order date plus 12
                // gives an expected date 12 days later.
                o.ExpectedReceiveDate = o.OrderedDate.Value.AddDays(Fake.Random.Int(2, 30));
                // Each order has an even chance of being fully received.
                bool received = Fake.Random.Bool();
                o.Status = received ? PurchaseOrderStatus.ClosedFullReceived : PurchaseOrderStatus.OpenOrdered;
                var lineCount = Fake.Random.Int(1, 4);
                for (int x = 0; x < lineCount; x++)
                {
                    var item = new PurchaseOrderItem();
                    item.PartId = Fake.Random.Long(1, TotalSeededParts);
                    item.PartWarehouseId = Fake.Random.Long(1, TotalSeededPartWarehouses);
                    item.QuantityOrdered = Fake.Random.Int(1, 20);
                    item.PurchaseOrderCost = Fake.Random.Decimal(1, 100);
                    // Received lines mirror the ordered quantity and cost and are dated on the
                    // expected receipt date, matching the ClosedFullReceived status set above.
                    if (received)
                    {
                        // Unreceived lines keep their received fields at their defaults, matching
                        // the OpenOrdered status.
                        item.QuantityReceived = item.QuantityOrdered;
                        item.ReceivedCost = item.PurchaseOrderCost;
                        item.ReceivedDate = o.ExpectedReceiveDate;
                    }
                    o.Items.Add(item);
                }
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = PurchaseOrderBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o, false);
                    TotalSeededPurchaseOrders++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedPurchaseOrder error creating\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }
        }

        //Each request comes from a new customer user of a random customer
        public async Task SeedCustomerServiceRequestAsync(ILogger log, int count, string forceEmail, string appendPassword)
        {
            for (int i = 0; i < count; i++)
            {
                var o = new CustomerServiceRequest();
                o.CustomerId = GetRandomCustomerId();
                o.Name = Fake.Lorem.Sentence(null, 4);
                o.Notes = Fake.Lorem.Sentence(null, 8);
                o.Tags = RandomTags();
                o.DateRequested = Fake.Date.Recent(30).ToUniversalTime();
                o.CustomerReferenceNumber = "csr-" + Fake.Finance.Account(4);
                o.Status = CustomerServiceRequestStatus.Open;
                o.Priority = Fake.Random.Enum<CustomerServiceRequestPriority>();
                // A single customer-type user is created and tied to the same customer as the
                // request, and its result becomes the requester; forceEmail and appendPassword are
                // passed through to SeedUserAsync unchanged.
                o.RequestedByUserId = await SeedUserAsync(log, 1, AuthorizationRoles.Customer, UserType.Customer, forceEmail, appendPassword, true, null, null, 0, null, null, o.CustomerId);
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = CustomerServiceRequestBiz.GetBiz(ct);
                    // Unlike the other methods here, no TotalSeeded counter is kept for service
                    // requests.
                    var NewObject = await biz.CreateAsync(o);
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedCustomerServiceRequest error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }
        }

        //Work orders in the form of SeedQuoteAsync; the level sets how many
        public async Task SeedWorkOrderAsync(ILogger log, Seeder.Level.SeedLevel slevel)
        {
            // A level not listed below leaves count at 0, so no work orders are made.
            int count;
            switch (slevel)
            {
                case Seeder.Level.SeedLevel.Small: count = 10; break;
                case Seeder.Level.SeedLevel.Medium: count = 50; break;
                case Seeder.Level.SeedLevel.Large: count = 200; break;
                case Seeder.Level.SeedLevel.Huge: count = 1000; break;
                case Seeder.Level.SeedLevel.Mega: count = 2000; break;
                default: count = 0; break;
            }
            // The window runs from nine months back to three months ahead, so some work orders
            // fall in the future.
            DateTime seedStartWindow = DateTime.UtcNow.AddMonths(-9);
            DateTime seedEndWindow = DateTime.UtcNow.AddMonths(3);
            for (int x = 0; x < count; x++)
            {
                WorkOrder wo = new WorkOrder();
                wo.Notes = Fake.Lorem.Sentence(null, 6);
                wo.Tags = RandomTags();
                if (Fake.Random.Bool() && TotalSeededProjects > 0)
                    wo.ProjectId = Fake.Random.Long(1, TotalSeededProjects);
                var woDateOnly = Fake.Date.Between(seedStartWindow, seedEndWindow);
                // The random day gets a whole hour from 9 to 17 and is marked Utc, then shifted by
                // DesiredTimeInUtc. With an offset of -8, hour 9 becomes 17:00 UTC, and hour 17
                // becomes 01:00 UTC on the next day.
                var woDate = DesiredTimeInUtc(new DateTime(woDateOnly.Year, woDateOnly.Month, woDateOnly.Day, Fake.Random.Int(9, 17), 0, 0, DateTimeKind.Utc));
                // A future service date would give a future creation date, so the creation date is
                // capped at now.
                wo.CreatedDate = woDate > DateTime.UtcNow ? DateTime.UtcNow : woDate;
                wo.ServiceDate = woDate;
                wo.CustomerId = GetRandomCustomerId();
                using (var ct = ServiceProviderProvider.DBContext)
                {
                    // FirstAsync throws when the customer id is not found. The read is untracked
                    // because the customer is only copied from, and the context is disposed before
                    // the work order is saved in a new one.
                    var cust = await ct.Customer.AsNoTracking().FirstAsync(z => z.Id == wo.CustomerId);
                    wo.Latitude = cust.Latitude;
                    wo.Longitude = cust.Longitude;
                    wo.Address = cust.Address;
                    wo.City = cust.City;
                    wo.Region = cust.Region;
                    wo.Country = cust.Country;
                    wo.PostAddress = cust.PostAddress;
                    wo.PostCity = cust.PostCity;
                    wo.PostRegion = cust.PostRegion;
                    wo.PostCountry = cust.PostCountry;
                    wo.PostCode = cust.PostCode;
                }
                wo.CustomerReferenceNumber = "crf-" + Fake.Finance.Account(4);
                wo.InternalReferenceNumber = "irf-" + Fake.Finance.Account(4);

                // One or two items are made, each with a 1-based Sequence.
                var woItemCount = Fake.Random.Int(1, 2);
                for (int xi = 0; xi < woItemCount; xi++)
                {
                    var item = new WorkOrderItem();
                    item.Sequence = xi + 1;
                    item.Notes = $"itemnotes - {xi} ";
                    item.TechNotes = $"technotes - {xi}";
                    // Each item's request time is offset by its index in minutes, so the second
                    // item is one minute after the first.
                    item.RequestDate = woDate.AddMinutes(xi);
                    item.WorkOrderItemPriorityId = Fake.Random.Long(1, 5);
                    // Priority ids 1 to 5 and status ids 1 to 3 are picked directly.
                    item.WorkOrderItemStatusId = Fake.Random.Long(1, 3);

                    var unit = new WorkOrderItemUnit();
                    unit.UnitId = GetNextUnitForCustomer(wo.CustomerId);
                    unit.Notes = Fake.Lorem.Sentence(null, 3);
                    item.Units.Add(unit);

                    // The technician picked here is reused for the labor, travel and task rows
                    // below, so one person's schedule matches their work.
                    var techUserIdService = RandomServiceTechUserId();
                    item.ScheduledUsers.Add(new WorkOrderItemScheduledUser { UserId = techUserIdService, EstimatedQuantity = 1, StartDate = woDate, StopDate = woDate.AddHours(1) });
                    // Only the second item adds the known technician and the known subcontractor,
                    // each for two hours.
                    if (xi == 1)
                    {
                        item.ScheduledUsers.Add(new WorkOrderItemScheduledUser { UserId = KnownUserTechId, EstimatedQuantity = 2, StartDate = woDate, StopDate = woDate.AddHours(2) });
                        item.ScheduledUsers.Add(new WorkOrderItemScheduledUser { UserId = KnownUserSubContractorId, EstimatedQuantity = 2, StartDate = woDate, StopDate = woDate.AddHours(2) });
                    }

                    // Every part line draws from warehouse 1 with a quantity of 1.
                    item.Parts.Add(new WorkOrderItemPart { Quantity = 1, PartId = Fake.Random.Long(1, TotalSeededParts), PartWarehouseId = 1 });

                    // The labor covers the same one hour as the technician's schedule, at a rate
                    // id from 1 to TotalSeededServiceRates.
                    item.Labors.Add(new WorkOrderItemLabor
                    {
                        UserId = techUserIdService,
                        ServiceDetails = Fake.Lorem.Sentence(null, 3),
                        ServiceRateQuantity = 1,
                        ServiceStartDate = woDate,
                        ServiceStopDate = woDate.AddHours(1),
                        ServiceRateId = Fake.Random.Long(1, TotalSeededServiceRates)
                    });

                    // Travel uses the same hour, a distance of 1 to 20, and a rate id from 1 to
                    // TotalSeededTravelRates.
                    item.Travels.Add(new WorkOrderItemTravel
                    {
                        UserId = techUserIdService,
                        Distance = Fake.Random.Int(1, 20),
                        TravelDetails = Fake.Lorem.Sentence(null, 3),
                        TravelRateQuantity = 1,
                        TravelStartDate = woDate,
                        TravelStopDate = woDate.AddHours(1),
                        TravelRateId = Fake.Random.Long(1, TotalSeededTravelRates)
                    });

                    // Both tasks start incomplete.
                    item.Tasks.Add(new WorkOrderItemTask { CompletedByUserId = techUserIdService, Task = "Repair", Sequence = 1, Status = WorkOrderItemTaskCompletionType.Incomplete });
                    item.Tasks.Add(new WorkOrderItemTask { CompletedByUserId = techUserIdService, Task = "Test and confirm repair", Sequence = 2, Status = WorkOrderItemTaskCompletionType.Incomplete });

                    wo.Items.Add(item);
                }

                //past work orders are done, the rest are scheduled
                var state = new WorkOrderState();
                // A service date more than seven days back is Closed; anything later, including
                // the past week and the future, is Scheduled.
                state.WorkOrderStatusId = woDate < DateTime.UtcNow.AddDays(-7) ? (long)SeedWOStatus.Closed : (long)SeedWOStatus.Scheduled;
                state.UserId = RandomServiceTechUserId();
                // The state is stamped five minutes after the service time, so for a future work
                // order it is future-dated too.
                state.Created = woDate.AddMinutes(5);
                wo.States.Add(state);
                // LastStatusId is set to the single state just added, so both agree when the work
                // order is saved.
                wo.LastStatusId = state.WorkOrderStatusId;

                using (var ct = ServiceProviderProvider.DBContext)
                {
                    var biz = Biz.WorkOrderBiz.GetBiz(ct);
                    var created = await biz.WorkOrderCreateAsync(wo, false);
                    // As with the other counters, this one rises before the null check; a failure
                    // throws and ends the seed.
                    TotalSeededWorkOrders++;
                    if (created == null)
                    {
                        var msg = $"Seeder::SeedWorkOrder error creating work order\r\n{biz.GetErrorsAsString()}";
                        log.LogError(msg);
                        throw new Exception(msg);
                    }
                }
            }
        }
    }
}
