/*
 * Generates fake quotes and preventive-maintenance (PM) records in bulk with the Bogus faker, and
 * saves each one through its business object. SeedQuoteAsync and SeedPMAsync run the same
 * per-record path: pick a random customer, copy that customer's street and postal address, and
 * build one or two items. Each item gets units, scheduled users, parts, labor, travel and a fixed
 * list of five tasks. The record is then created in its own database context, and the first
 * failure is logged and thrown. Both methods read and update Seeder state held on other parts of
 * the class, such as Fake, CustomerUnits and the TotalSeeded counters. The TotalSeeded counters
 * set the upper bounds for the random project, part, rate and customer ids, so those records
 * should already be seeded. GetNextUnitForCustomer keeps a cursor in lastCustomer and
 * lastUnitIndex across calls, so that consecutive requests for the same customer walk through that
 * customer's units in turn.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Data;
using System.Threading.Tasks;
using Bogus;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.DataList;
using System.Net.Http;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AyaNova.Util
{
    public partial class Seeder
    {
        /// <summary>
        /// Holds the seed size enum together with the parser that turns request text into it.
        /// </summary>
        public static class Level
        {
            /// <summary>
            /// Invalid is the first member, so it is also the enum's default (zero) value, and it
            /// is what the parser returns for any text it does not recognise.
            /// </summary>
            public enum SeedLevel
            {
                Invalid,
                Small,
                Medium,
                Large,
                Huge,
                Mega
            };

            /// <summary>
            /// Matching ignores case. Any unrecognised text maps to Invalid, and a null size
            /// throws a NullReferenceException.
            /// </summary>
            public static SeedLevel StringToSeedLevel(string size)
            {
                // The text is lower-cased with the invariant culture before matching, so "Large",
                // "LARGE" and "large" all give SeedLevel.Large.
                switch (size.ToLowerInvariant())
                {
                    case "small":
                        return SeedLevel.Small;
                    case "medium":
                        return SeedLevel.Medium;
                    case "large":
                        return SeedLevel.Large;
                    case "huge":
                        return SeedLevel.Huge;
                    case "mega":
                        return SeedLevel.Mega;
                    // Anything outside the five names, including an empty string, falls through to
                    // Invalid rather than throwing.
                    default:
                        return SeedLevel.Invalid;
                }
            }
        }

        //Workorder status IDS - could come from DB but these should be static
        public enum SeedWOStatus : long
        {
        	/// <summary>
        	/// These numbers are fixed database ids for work order statuses; the enum is backed by
        	/// long so a value can be cast straight into a long status id, as the quote state below
        	/// does.
        	/// </summary>
        	ManagerApprovalRequired = 1,
        	NeedsToBeAssigned = 2,
        	Scheduled = 3,
        	ServiceCompleted = 4,
        	WaitingOnCustomerApproval = 5,
        	WaitingOnParts = 6,
        	WaitingOnWarrantyReturn = 7,
        	WaitingToBeInvoiced = 8,
        	Closed = 9

        }

        /// <summary>
        /// Creates count quotes one after another, and a count of zero or less creates none. Each
        /// quote is saved in its own context before the next is built, so if one create fails, the
        /// exception stops the loop and the quotes already saved stay in the database.
        /// </summary>
        public async Task SeedQuoteAsync(ILogger log, int count)
        {
        	// Quote dates are drawn from a window running from nine months ago to three months
        	// ahead, so the data holds both past and future quotes.
        	DateTime seedStartWindow = DateTime.UtcNow.AddMonths(-9);
        	DateTime seedEndWindow = DateTime.UtcNow.AddMonths(3);
            int x = 0;
            while (x < count)
            {
                Quote workorder = new Quote();
            	workorder.Notes = Fake.Lorem.Sentence(null, 6);
            	workorder.Tags = RandomTags();
            	if(Fake.Random.Bool())
            	{
            		workorder.ProjectId = Fake.Random.Long(1, TotalSeededProjects);
            	}

            	// Only the calendar day of the random date is kept. The time is then set to a
            	// whole hour between 9 and 17, and the result passes through DesiredTimeInUtc
            	// before use.
            	var woDateOnly = Fake.Date.Between(seedStartWindow, seedEndWindow);
            	var hour = Fake.Random.Int(9, 17);
            	var woDate = DesiredTimeInUtc(new DateTime(woDateOnly.Year, woDateOnly.Month, woDateOnly.Day, hour, 0, 0, DateTimeKind.Utc));
                // The creation date is never allowed to be later than now. For example, a woDate
                // two months ahead gives CreatedDate = now, while the item, schedule, labor and
                // travel times below still use the future woDate.
                workorder.CreatedDate = woDate > DateTime.UtcNow ? DateTime.UtcNow : woDate;
            	// The requested date is set to two days before the (possibly clamped) creation
            	// date.
            	workorder.Requested = workorder.CreatedDate.AddDays(-2);
            	workorder.PreparedById = KnownUserSalesId;
            	// GetRandomCustomerId never returns the customer reserved for shadow units. The
            	// chosen id drives both the address lookup and the unit rotation below.
            	workorder.CustomerId = GetRandomCustomerId();
            	//CUSTOMER STUFF
            	using (var ct = ServiceProviderProvider.DBContext)
            	{
            		// A no-tracking read is enough because the customer is only copied from.
            		// FirstAsync throws if no customer has this id.
            		var cust = await ct.Customer.AsNoTracking().FirstAsync(z => z.Id == workorder.CustomerId);
            		workorder.Latitude = cust.Latitude;
            		workorder.Longitude = cust.Longitude;
            		workorder.Address = cust.Address;
            		workorder.City = cust.City;
            		workorder.Region = cust.Region;
            		workorder.Country = cust.Country;
            		workorder.AddressPostal = cust.AddressPostal;
            		// When the customer bills its head office, the postal fields come from that
            		// head office. If HeadOfficeId is null, the postal fields are left unset;
            		// otherwise the customer's own postal address is used.
            		if (cust.BillHeadOffice)
            		{
            			if (cust.HeadOfficeId!=null)
            			{
            				var ho = await ct.HeadOffice.AsNoTracking().FirstAsync(z => z.Id == cust.HeadOfficeId);
            				workorder.PostAddress = ho.PostAddress;
            				workorder.PostCity = ho.PostCity;
            				workorder.PostRegion = ho.PostRegion;
            				workorder.PostCountry = ho.PostCountry;
            				workorder.PostCode = ho.PostCode;
            			}
            		}
            		else
            		{
            			workorder.PostAddress = cust.PostAddress;
            			workorder.PostCity = cust.PostCity;
            			workorder.PostRegion = cust.PostRegion;
            			workorder.PostCountry = cust.PostCountry;
            			workorder.PostCode = cust.PostCode;
            		}
            	}
            	workorder.CustomerReferenceNumber = "crf-" + Fake.Finance.Account(4);
            	workorder.InternalReferenceNumber = "irf-" + Fake.Finance.Account(4);
                // Bogus includes both bounds here, so each quote gets one or two items.
                var woItemCount = Fake.Random.Int(1, 2);
                for (int xi = 0; xi < woItemCount; xi++)
                {
                    QuoteItem item = new QuoteItem();
                    // Item sequence is 1-based, while xi is 0-based.
                    item.Sequence = xi+1;
            		item.Notes = $"itemnotes - {xi} ";
            		item.TechNotes = $"technotes - {xi}";
            		// Each item's request time is offset by its index in minutes: item 0 at
            		// woDate, item 1 one minute later.
            		item.RequestDate = woDate.AddMinutes(xi);
            		// Priority ids are drawn between 1 and 5 and item status ids between 1 and 3,
            		// so those rows must already exist.
            		item.WorkOrderItemPriorityId = Fake.Random.Long(1,5);
            		item.WorkOrderItemStatusId = Fake.Random.Long(1,3);

            		//Seed two units per svc call
            		var unit = new QuoteItemUnit();
            		// The two back-to-back calls for the same customer return the next two units
            		// in that customer's rotation. For a customer with one unit, both calls return
            		// the same unit.
            		unit.UnitId = GetNextUnitForCustomer(workorder.CustomerId);
            		unit.Notes = Fake.Lorem.Sentence(null, 3);
                    item.Units.Add(unit);
            		unit = new QuoteItemUnit();
            		unit.UnitId = GetNextUnitForCustomer(workorder.CustomerId);
            		unit.Notes = Fake.Lorem.Sentence(null, 3);
                    item.Units.Add(unit);
            		
            		// Two scheduled users are random service techs, with estimated quantities 1
            		// and 2, each booked for one hour from woDate.
            		var user = new QuoteItemScheduledUser();
            		user.UserId = RandomServiceTechUserId();
            		user.EstimatedQuantity = 1;
            		user.StartDate = woDate;
            		user.StopDate = woDate.AddHours(1);
            		item.ScheduledUsers.Add(user);

            		user = new QuoteItemScheduledUser();
            		user.UserId = RandomServiceTechUserId();
            		user.EstimatedQuantity = 2;
            		user.StartDate = woDate;
            		user.StopDate = woDate.AddHours(1);
            		item.ScheduledUsers.Add(user);

            		//One item gets to have known users with roles
            		if(xi==1)
            		{//Tech user
	            		// Since xi is at most 1, only the second item of a two-item quote gets the
	            		// known tech and subcontractor users, each booked for two hours rather
	            		// than one.
	            		user = new QuoteItemScheduledUser();
	            		user.UserId = KnownUserTechId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
	            		//Subcontractor user
	            		user = new QuoteItemScheduledUser();
	            		user.UserId = KnownUserSubContractorId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
            		}
            		//One item gets to have known users with roles
            		if(xi==3)
            		{//Tech user
	            		user = new QuoteItemScheduledUser();
	            		user.UserId = KnownUserTechRestrictedId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
	            		//Subcontractor user
	            		user = new QuoteItemScheduledUser();
	            		user.UserId = KnownUserSubContractorRestrictedId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
            		}


                    // Every item gets two parts, each with quantity 1. The part ids are drawn from
                    // 1 to TotalSeededParts, and both parts use warehouse 1.
                    var part = new QuoteItemPart();//this is a line item
                    part.Quantity = 1;
					part.PartId = Fake.Random.Long(1, TotalSeededParts);
                    part.PartWarehouseId = 1;//WarehouseId = 1 is always the "Common" default warehouse
                    item.Parts.Add(part);
                    part = new QuoteItemPart();
                    part.Quantity = 1;
					part.PartId = Fake.Random.Long(1, TotalSeededParts);
                    part.PartWarehouseId = 1;
                    item.Parts.Add(part);

                    // This tech is reused for the first labor, the first travel and all five
                    // tasks, so those records share one person. The second labor and the second
                    // travel each draw their own tech.
                    var techUserIdService = RandomServiceTechUserId();
                    var labor = new QuoteItemLabor();
                    labor.UserId = techUserIdService;
                    labor.ServiceDetails = Fake.Lorem.Sentence(null, 3);
                    labor.ServiceRateQuantity = 1;
                    labor.ServiceStartDate = woDate;
                    labor.ServiceStopDate = woDate.AddHours(1);
                    // Service rate ids are drawn between 1 and TotalSeededServiceRates, so the
                    // rates must already be seeded.
                    labor.ServiceRateId = Fake.Random.Long(1, TotalSeededServiceRates);
                    item.Labors.Add(labor);

                    labor = new QuoteItemLabor();
                    labor.UserId = RandomServiceTechUserId();
                    labor.ServiceDetails = Fake.Lorem.Sentence(null, 3);
                    labor.ServiceRateQuantity = 2;
                    labor.ServiceStartDate = woDate;
                    labor.ServiceStopDate = woDate.AddHours(1);
                    labor.ServiceRateId = Fake.Random.Long(1, TotalSeededServiceRates);
                    item.Labors.Add(labor);

                    var travel = new QuoteItemTravel();
                    travel.UserId = techUserIdService;
                    // Travel distance is a whole number from 1 to 20, and travel rate ids come
                    // from 1 to TotalSeededTravelRates.
                    travel.Distance = Fake.Random.Int(1, 20);
                    travel.TravelDetails = Fake.Lorem.Sentence(null, 3);
                    travel.TravelRateQuantity = 1;
                    travel.TravelStartDate = woDate;
                    travel.TravelStopDate = woDate.AddHours(1);
                    travel.TravelRateId = Fake.Random.Long(1, TotalSeededTravelRates);
                    item.Travels.Add(travel);

                    travel = new QuoteItemTravel();
                    travel.UserId = RandomServiceTechUserId();
                    travel.Distance = Fake.Random.Int(1, 20);
                    travel.TravelDetails = Fake.Lorem.Sentence(null, 3);
                    travel.TravelRateQuantity = 2;
                    travel.TravelStartDate = woDate;
                    travel.TravelStopDate = woDate.AddHours(1);
                    travel.TravelRateId = Fake.Random.Long(1, TotalSeededTravelRates);
                    item.Travels.Add(travel);

                    // Five tasks with sequences 1 through 5 are added in order, and all start as
                    // Incomplete.
                    var cmd = new QuoteItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Dis-assemble";
                    cmd.Sequence = 1;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new QuoteItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Lubricate";
                    cmd.Sequence = 2;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new QuoteItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Repair";
                    cmd.Sequence = 3;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new QuoteItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Re-assemble";
                    cmd.Sequence = 4;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new QuoteItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Test and confirm repair";
                    cmd.Sequence = 5;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    workorder.Items.Add(item);
                }//end for each item

            	// The quote gets exactly one state, Scheduled, stamped five minutes after woDate.
            	var state = new QuoteState();
            	state.QuoteStatusId = (long)SeedWOStatus.Scheduled;
            	state.UserId = RandomServiceTechUserId();
            	var ts = TimeSpan.FromMinutes(5);
            	state.Created = woDate.Add(ts);
            	workorder.States.Add(state);
            	// LastStatusId mirrors the only state added, so the two stay in agreement when the
            	// quote is created.
            	workorder.LastStatusId = state.QuoteStatusId;

                // A fresh context is opened for the save, separate from the one used for the
                // customer lookup.
                using (var ct = ServiceProviderProvider.DBContext)
                {
					var biz = Biz.QuoteBiz.GetBiz(ct);
					var created = await biz.QuoteCreateAsync(workorder,false);
					// The counter goes up before the result is checked, so a failed create is
					// counted too before the exception is thrown.
					TotalSeededQuotes++;
                    if (created == null)
                    {
                        // The error message combines the quote's Serial with the business object's
                        // collected errors, and the same text is logged and then thrown.
                        var msg = $"Seeder::SeedQuote error creating {workorder.Serial}\r\n{biz.GetErrorsAsString()}";
                        log.LogError(msg);
                        throw new Exception(msg);
                    }
                }
                x++;
            }//end while needed
        }//end of seed quote

        /// <summary>
        /// Builds PMs the same way as quotes, with three differences. The date window is now to
        /// three days ahead, CreatedDate is always the current time, and recurrence settings are
        /// filled in. No state record is added.
        /// </summary>
        public async Task SeedPMAsync(ILogger log, int count)
        {
        	DateTime seedStartWindow = DateTime.UtcNow;
        	DateTime seedEndWindow = DateTime.UtcNow.AddDays(3) ;
            int x = 0;
            while (x < count)
            {
                PM PM = new PM();
            	PM.Notes = Fake.Lorem.Sentence(null, 3);
            	PM.Tags = RandomTags();
            	if(Fake.Random.Bool())
            	{
            		PM.ProjectId = Fake.Random.Long(1, TotalSeededProjects);
            	}

            	var woDateOnly = Fake.Date.Between(seedStartWindow, seedEndWindow);
            	var hour = Fake.Random.Int(9, 17);
            	var woDate = DesiredTimeInUtc(new DateTime(woDateOnly.Year, woDateOnly.Month, woDateOnly.Day, hour, 0, 0, DateTimeKind.Utc));
                // Unlike quotes, the creation date is simply now and is not derived from woDate.
                PM.CreatedDate = DateTime.UtcNow;
            	//CUSTOMER STUFF
            	PM.CustomerId = GetRandomCustomerId();
            	PM.CopyAttachments = true;
            	PM.CopyWiki = true;
            	// The PM stops generating one year after woDate.
            	PM.StopGeneratingDate = woDate.AddYears(1);
            	// The two flags are combined with bitwise OR, so both weekend days are excluded.
            	PM.ExcludeDaysOfWeek = AyaDaysOfWeek.Saturday | AyaDaysOfWeek.Sunday;
            	PM.Active = true;
            	// The first service is one day after woDate and then repeats every month. Work is
            	// generated three days ahead of each service. For example, a woDate of Tuesday
            	// 10:00 gives a first service date of Wednesday 10:00.
            	PM.NextServiceDate = woDate.AddDays(1);
            	PM.RepeatInterval = 1;
            	PM.RepeatUnit = PMTimeUnit.Months;
            	PM.GenerateBeforeInterval = 3;
            	PM.GenerateBeforeUnit = PMTimeUnit.Days;

            	// The customer and head-office address copy follows the same rules as for quotes.
            	using (var ct = ServiceProviderProvider.DBContext)
            	{
            		var cust = await ct.Customer.AsNoTracking().FirstAsync(z => z.Id == PM.CustomerId);
            		PM.Latitude = cust.Latitude;
            		PM.Longitude = cust.Longitude;
            		PM.Address = cust.Address;
            		PM.City = cust.City;
            		PM.Region = cust.Region;
            		PM.Country = cust.Country;
            		PM.AddressPostal = cust.AddressPostal;
            		if (cust.BillHeadOffice)
            		{
            			if (cust.HeadOfficeId!=null)
            			{
            				var ho = await ct.HeadOffice.AsNoTracking().FirstAsync(z => z.Id == cust.HeadOfficeId);
            				PM.PostAddress = ho.PostAddress;
            				PM.PostCity = ho.PostCity;
            				PM.PostRegion = ho.PostRegion;
            				PM.PostCountry = ho.PostCountry;
            				PM.PostCode = ho.PostCode;
            			}
            		}
            		else
            		{
            			PM.PostAddress = cust.PostAddress;
            			PM.PostCity = cust.PostCity;
            			PM.PostRegion = cust.PostRegion;
            			PM.PostCountry = cust.PostCountry;
            			PM.PostCode = cust.PostCode;
            		}
            	}
            	PM.CustomerReferenceNumber = "crf-" + Fake.Finance.Account(4);
            	PM.InternalReferenceNumber = "irf-" + Fake.Finance.Account(4);
                // Item, unit, user, part, labor, travel and task construction below matches the
                // quote path, using the PM item types instead.
                var woItemCount = Fake.Random.Int(1, 2);
                for (int xi = 0; xi < woItemCount; xi++)
                {
                    PMItem item = new PMItem();
                    item.Sequence = xi+1;
            		item.Notes = $"itemnotes - {xi} ";
            		item.TechNotes = $"technotes - {xi}";
            		item.RequestDate = woDate.AddMinutes(xi);
            		item.WorkOrderItemPriorityId = Fake.Random.Long(1,5);
            		item.WorkOrderItemStatusId = Fake.Random.Long(1,3);

            		//Seed two units per svc call
            		var unit = new PMItemUnit();
            		unit.UnitId = GetNextUnitForCustomer(PM.CustomerId);
            		unit.Notes = Fake.Lorem.Sentence(null, 3);
                    item.Units.Add(unit);
            		unit = new PMItemUnit();
            		unit.UnitId = GetNextUnitForCustomer(PM.CustomerId);
            		unit.Notes = Fake.Lorem.Sentence(null, 3);
                    item.Units.Add(unit);
            		
            		var user = new PMItemScheduledUser();
            		user.UserId = RandomServiceTechUserId();
            		user.EstimatedQuantity = 1;
            		user.StartDate = woDate;
            		user.StopDate = woDate.AddHours(1);
            		item.ScheduledUsers.Add(user);

            		user = new PMItemScheduledUser();
            		user.UserId = RandomServiceTechUserId();
            		user.EstimatedQuantity = 2;
            		user.StartDate = woDate;
            		user.StopDate = woDate.AddHours(1);
            		item.ScheduledUsers.Add(user);

            		//One item gets to have known users with roles
            		if(xi==1)
            		{//Tech user
	            		user = new PMItemScheduledUser();
	            		user.UserId = KnownUserTechId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
	            		//Subcontractor user
	            		user = new PMItemScheduledUser();
	            		user.UserId = KnownUserSubContractorId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
            		}
            		//One item gets to have known users with roles
            		if(xi==3)
            		{//Tech user
	            		user = new PMItemScheduledUser();
	            		user.UserId = KnownUserTechRestrictedId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
	            		//Subcontractor user
	            		user = new PMItemScheduledUser();
	            		user.UserId = KnownUserSubContractorRestrictedId;
	            		user.EstimatedQuantity = 2;
	            		user.StartDate = woDate;
	            		user.StopDate = woDate.AddHours(2);
	            		item.ScheduledUsers.Add(user);
            		}


                    var part = new PMItemPart();//this is a line item
                    part.Quantity = 1;
					part.PartId = Fake.Random.Long(1, TotalSeededParts);
                    part.PartWarehouseId = 1;//WarehouseId = 1 is always the "Common" default warehouse
                    item.Parts.Add(part);
                    part = new PMItemPart();
                    part.Quantity = 1;
					part.PartId = Fake.Random.Long(1, TotalSeededParts);
                    part.PartWarehouseId = 1;
                    item.Parts.Add(part);

                    var techUserIdService = RandomServiceTechUserId();
                    var labor = new PMItemLabor();
                    labor.UserId = techUserIdService;
                    labor.ServiceDetails = Fake.Lorem.Sentence(null, 3);
                    labor.ServiceRateQuantity = 1;
                    labor.ServiceStartDate = woDate;
                    labor.ServiceStopDate = woDate.AddHours(1);
                    labor.ServiceRateId = Fake.Random.Long(1, TotalSeededServiceRates);
                    item.Labors.Add(labor);

                    labor = new PMItemLabor();
                    labor.UserId = RandomServiceTechUserId();
                    labor.ServiceDetails = Fake.Lorem.Sentence(null, 3);
                    labor.ServiceRateQuantity = 2;
                    labor.ServiceStartDate = woDate;
                    labor.ServiceStopDate = woDate.AddHours(1);
                    labor.ServiceRateId = Fake.Random.Long(1, TotalSeededServiceRates);
                    item.Labors.Add(labor);

                    var travel = new PMItemTravel();
                    travel.UserId = techUserIdService;
                    travel.Distance = Fake.Random.Int(1, 20);
                    travel.TravelDetails = Fake.Lorem.Sentence(null, 3);
                    travel.TravelRateQuantity = 1;
                    travel.TravelStartDate = woDate;
                    travel.TravelStopDate = woDate.AddHours(1);
                    travel.TravelRateId = Fake.Random.Long(1, TotalSeededTravelRates);
                    item.Travels.Add(travel);

                    travel = new PMItemTravel();
                    travel.UserId = RandomServiceTechUserId();
                    travel.Distance = Fake.Random.Int(1, 20);
                    travel.TravelDetails = Fake.Lorem.Sentence(null, 3);
                    travel.TravelRateQuantity = 2;
                    travel.TravelStartDate = woDate;
                    travel.TravelStopDate = woDate.AddHours(1);
                    travel.TravelRateId = Fake.Random.Long(1, TotalSeededTravelRates);
                    item.Travels.Add(travel);

                    var cmd = new PMItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Dis-assemble";
                    cmd.Sequence = 1;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new PMItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Lubricate";
                    cmd.Sequence = 2;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new PMItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Repair";
                    cmd.Sequence = 3;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new PMItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Re-assemble";
                    cmd.Sequence = 4;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    cmd = new PMItemTask();
                    cmd.CompletedByUserId = techUserIdService;
                    cmd.Task = "Test and confirm repair";
                    cmd.Sequence = 5;
                    cmd.Status = WorkOrderItemTaskCompletionType.Incomplete;
                    item.Tasks.Add(cmd);

                    PM.Items.Add(item);
                }//end for each item

                // Each PM is created in its own context. A null result is logged and thrown, which
                // stops the loop.
                using (var ct = ServiceProviderProvider.DBContext)
                {
					var biz = Biz.PMBiz.GetBiz(ct);
					var created = await biz.PMCreateAsync(PM,false);
					// As with quotes, the counter is incremented before the null check.
					TotalSeededPMs++;
                    if (created == null)
                    {
                        var msg = $"Seeder::SeedPM error creating {PM.Serial}\r\n{biz.GetErrorsAsString()}";
                        log.LogError(msg);
                        throw new Exception(msg);
                    }
                }
                x++;
            }//end while needed
        }//end of seed pm

        //For getting a customer with satisfactory number of units
        private long GetNextUnitForCustomer(long customerId)
        {
            // The cursor is shared across calls. Switching to a different customer resets it to
            // -1, so the increment below starts that customer at index 0.
            if (lastCustomer != customerId)
            {
                lastCustomer = customerId;
                lastUnitIndex = -1;
            }
            // For a customer with three units, repeated calls return indexes 0, 1, 2, 0, 1, and so
            // on. Calls for another customer in between restart the sequence at 0.
            lastUnitIndex++;
            // First() throws if CustomerUnits holds no entry for this customer.
            var customerUnitList = CustomerUnits.Where(z => z.Key == customerId).First();
            // When the index passes the last unit, it wraps back to the start of the list.
            if (lastUnitIndex > customerUnitList.Value.Count() - 1)
            {
                lastUnitIndex = 0;
            }
            return customerUnitList.Value[lastUnitIndex];
        }

        private long GetRandomCustomerId()
        {
            // Starting from the excluded id forces at least one draw. The loop repeats until the
            // draw differs from the customer reserved for shadow units.
            long customerId = KnownCustomerForShadownUnitsId;
            while (customerId == KnownCustomerForShadownUnitsId)
            {
                // Customer ids are drawn between 1 and TotalSeededCustomers.
                customerId = Fake.Random.Long(1, TotalSeededCustomers);
            }
            return customerId;
        }
	}//end of class
}//eons
