using AyaNova.Biz;
using AyaNova.Models;
using Bogus;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace AyaNova.Util
{
    //Class to seed fresh database - IOW a new API
    public partial class Seeder
    {

        //LOTS of hackery here above what is usual because seeding is different because validation code requires auth context

        public async Task<long> SeedUserAsync(ILogger log, int count, AuthorizationRoles roles, UserType userType, string forceEmail, string appendPassword, string login, string password, List<string> tags = null)
        {
            // Thin overload that forces active users and the default translation; the catch only
            // rethrows, so the exception and its stack trace reach the caller unchanged.
            try
            {
                // Passes 0 for translationId so the full overload substitutes
                // ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID, and no vendor, customer or head
                // office link is set.
                return await SeedUserAsync(log, count, roles, userType, forceEmail, appendPassword, true, login, password, 0, tags);
            }
            catch
            {
                throw;
            }
        }

        //Create User(s) and initial access client(s)
        //Note: since this uses the validation code it must inject the priv context
        public async Task<long> SeedUserAsync(ILogger log, int count, AuthorizationRoles roles, UserType userType, string forceEmail, string appendPassword, bool active = true, string login = null, string password = null, long translationId = 0, List<string> tags = null, long? vendorId = null, long? customerId = null, long? headofficeId = null, bool forceDisableAccount = false)
        {
            //if no translation id is given, set it to default english
            if (translationId == 0) translationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;

            // Only the id of the last user created is returned; with count 0 the loop never runs
            // and the caller gets 0.
            long NewUserId = 0;

            for (int i = 0; i < count; i++)
            {
                //generate random user(s)
                User u = new User();
                u.Active = active;
                u.AllowLogin = !forceDisableAccount;
                // HashUserNames is shared across every call on this Seeder, so a repeated fake
                // name is drawn again rather than stored twice. The loop has no attempt limit and
                // relies on the name generator producing enough distinct names for the requested
                // count.
                do
                {
                    u.Name = Fake.Name.FullName();
                }
                while (!HashUserNames.Add(u.Name));

                var NameWithoutSpaces = u.Name.ToLowerInvariant().Replace(" ", "_");

                var email = NameWithoutSpaces + "@example.net";
                if (login != null)
                {
                    // When a fixed login is given with count above 1, every user in the batch gets
                    // the same login; only the displayed name stays distinct because of the unique
                    // fake name in front.
                    u.Login = login;

                    //stick the login on the front end of the name just to make it easier to see a named user
                    //while using the DB
                    u.Name += " - " + login;
                }
                else u.Login = email;

                if (password != null)
                {
                    // appendPassword is always appended, so callers that need a known password
                    // pass an empty string. Without an explicit password the login itself plus
                    // appendPassword becomes the password.
                    u.Password = password + appendPassword;
                }
                else u.Password = u.Login + appendPassword;

                u.Roles = roles;
                u.UserType = userType;
                // TotalSeededUsers is incremented once per created user further down, so adding i
                // here does not give consecutive numbers. If 10 users already exist and i is 1,
                // the counter has already moved to 11, giving "A-466-Y" instead of "A-465-Y".
                u.EmployeeNumber = "A-" + (454 + TotalSeededUsers + i).ToString() + "-Y";
                u.Notes = Fake.Lorem.Sentence(null, 3);

                //tags
                if (tags == null)
                {
                    u.Tags = RandomTags();
                }
                else
                {
                    // The caller's list is assigned by reference, so the "e2e" tag added next is
                    // also appended to that same list. When the list is reused across iterations
                    // or calls, the tag accumulates more than once.
                    u.Tags = tags;
                    if (_e2e) u.Tags.Add("e2e");
                }
                u.VendorId = vendorId;
                u.CustomerId = customerId;
                u.HeadOfficeId = headofficeId;

                //specs
                u.UserOptions = new UserOptions();
                u.UserOptions.TranslationId = translationId;
                // forceEmail routes every seeded user's mail to one mailbox; when it is null or
                // whitespace the per-user example.net address derived above is used.
                u.UserOptions.EmailAddress = string.IsNullOrWhiteSpace(forceEmail) ? email : forceEmail;

                u.UserOptions.Hour12 = true;
                u.UserOptions.CurrencyName = "USD";
                // Appending "FF" adds a fully opaque alpha byte to the generated hex colour,
                // giving an RRGGBBAA value such as "#1A2B3CFF".
                u.UserOptions.UiColor = Fake.Internet.Color().ToUpperInvariant() + "FF";
                // A fresh context is taken for each record so every create runs through the normal
                // business validation and is saved on its own, as the class comment above
                // describes.
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = UserBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(u);
                    // u.Id is read before the null check. This only yields a real id if
                    // CreateAsync sets it on the passed object, and it is recorded in
                    // ServiceUserIds even if creation then fails.
                    if (u.UserType == UserType.Service)
                        ServiceUserIds.Add(u.Id);
                    // The counter is incremented before the failure check, so it also counts an
                    // attempt that throws.
                    TotalSeededUsers++;
                    if (NewObject == null)
                    {
                        log.LogError("Seeder::SeedUser error creating " + u.Name + "\r\n" + biz.GetErrorsAsString());
                        throw new System.Exception("Seeder::SeedUser error creating user\r\n" + biz.GetErrorsAsString());
                    }
                    NewUserId = NewObject.Id;
                }
            }

            return NewUserId;
        }//seed user

        /// <summary>
        /// Creates customers, sometimes a login user for one, and then a fixed batch of units per
        /// customer based on the seed level. Customer names share HashCompanyNames with head
        /// offices and vendors, so names stay unique across all three kinds.
        /// </summary>
        public async Task SeedCustomerAsync(ILogger log, int count, Seeder.Level.SeedLevel slevel, string forceEmail, string appendPassword, long? headOfficeId = null)
        {
            for (int i = 0; i < count; i++)
            {
                Customer o = new Customer();
                do
                {
                    o.Name = Fake.Company.CompanyName();
                }
                while (!HashCompanyNames.Add(o.Name));

                o.Active = true;
                o.Notes = Fake.Company.CatchPhrase();
                o.Tags = RandomTags();

                o.AccountNumber = Fake.Finance.Account();
                o.Latitude = (decimal)Fake.Address.Latitude();
                o.Longitude = (decimal)Fake.Address.Longitude();
                o.Address = Fake.Address.StreetAddress();
                o.City = Fake.Address.City();
                o.Region = Fake.Address.State();
                o.Country = Fake.Address.Country();
                o.PostAddress = Fake.Address.StreetAddress();
                o.PostCity = o.City;
                o.PostRegion = o.Region;
                o.PostCountry = o.Country;
                // The same zip is used for both street and postal address so the two addresses
                // agree, matching the copied city, region and country.
                o.AddressPostal = o.PostCode = Fake.Address.ZipCode();
                o.Phone1 = Fake.Phone.PhoneNumber();
                o.Phone2 = Fake.Phone.PhoneNumber();
                o.Phone3 = Fake.Phone.PhoneNumber();
                // The host is always under "example." so seeded web addresses never point at a
                // real domain.
                o.WebAddress = Fake.Internet.Protocol() + "://example." + Fake.Internet.DomainSuffix();
                o.EmailAddress = string.IsNullOrWhiteSpace(forceEmail) ? Fake.Internet.ExampleEmail() : forceEmail;

                // Customers created under a head office are billed to it; standalone customers
                // leave both fields at their defaults.
                if (headOfficeId != null)
                {
                    o.HeadOfficeId = headOfficeId;
                    o.BillHeadOffice = true;
                }


                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = CustomerBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededCustomers++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedCustomer error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }

                    //Create matching user and accompanying login data
                    if (Fake.Random.Number(9) == 4)
                    {
                        // The positional nulls are login, password, tags and vendorId, so the new
                        // customer's id lands in the customerId parameter.
                        _ = await SeedUserAsync(log, 1, AuthorizationRoles.Customer, UserType.Customer, forceEmail, appendPassword, true, null, null, 0, null, null, NewObject.Id);
                    }

                    // Seed levels not listed here create no units for the customer.
                    switch (slevel)
                    {
                        case Seeder.Level.SeedLevel.Small:
#if AY_OUT // no Standard level: the declared levels are Small..Mega (one spelling of the levels)
                        case Seeder.Level.SeedLevel.Standard:
#endif
                            await SeedUnitAsync(log, 5, NewObject.Id);
                            break;
                        case Seeder.Level.SeedLevel.Medium:
                        case Seeder.Level.SeedLevel.Large:
                        case Seeder.Level.SeedLevel.Huge:
                            await SeedUnitAsync(log, 10, NewObject.Id);
                            break;
                    }
                }
            }
        }//seed customer

        /// <summary>
        /// Each head office gets one head office user and two customers billed to it, and each of
        /// those customers gets its own units, so count 1 at Quick level creates 1 head office, 1
        /// user, 2 customers and 10 units, plus any random customer users.
        /// </summary>
        public async Task SeedHeadOfficeAsync(ILogger log, int count, Seeder.Level.SeedLevel slevel, string forceEmail, string appendPassword)
        {
            for (int i = 0; i < count; i++)
            {
                HeadOffice o = new HeadOffice();
                do
                {
                    o.Name = Fake.Company.CompanyName();
                }
                while (!HashCompanyNames.Add(o.Name));

                o.Active = true;
                o.Notes = Fake.Company.CatchPhrase();
                o.Tags = RandomTags();

                o.AccountNumber = Fake.Finance.Account();
                o.Latitude = (decimal)Fake.Address.Latitude();
                o.Longitude = (decimal)Fake.Address.Longitude();
                o.Address = Fake.Address.StreetAddress();
                o.City = Fake.Address.City();
                o.Region = Fake.Address.State();
                o.Country = Fake.Address.Country();
                o.PostAddress = Fake.Address.StreetAddress();
                o.PostCity = o.City;
                o.PostRegion = o.Region;
                o.PostCountry = o.Country;
                o.AddressPostal = o.PostCode = Fake.Address.ZipCode();
                o.Phone1 = Fake.Phone.PhoneNumber();
                o.Phone2 = Fake.Phone.PhoneNumber();
                o.Phone3 = Fake.Phone.PhoneNumber();
                o.WebAddress = Fake.Internet.Protocol() + "://example." + Fake.Internet.DomainSuffix();
                o.EmailAddress = string.IsNullOrWhiteSpace(forceEmail) ? Fake.Internet.ExampleEmail() : forceEmail;

                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = HeadOfficeBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededHeadOffices++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedHeadOffice error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }

                    //Create matching user and accompanying login data
                    _ = await SeedUserAsync(log, 1, AuthorizationRoles.Customer, UserType.HeadOffice, forceEmail, appendPassword, true, null, null, 0, null, null, null, NewObject.Id);

                    await SeedCustomerAsync(log, 2, slevel, forceEmail, appendPassword, NewObject.Id);

                }
            }
        }//seed head Office

        public async Task SeedVendorAsync(ILogger log, int count, string forceEmail)
        {
            for (int i = 0; i < count; i++)
            {
                Vendor o = new Vendor();
                do
                {
                    o.Name = Fake.Company.CompanyName();
                }
                while (!HashCompanyNames.Add(o.Name));
                o.Active = true;
                o.Notes = Fake.Company.CatchPhrase();
                o.Tags = RandomTags();
                var type = string.Empty;
                // Int(0, 4) is inclusive of both ends, so all five cases below are reachable and
                // type is never left empty.
                int t = Fake.Random.Int(0, 4);
                switch (t)
                {
                    case 0:
                        {
                            type = "supplier";
                            break;
                        }
                    case 1:
                        {
                            type = "factory";
                            break;
                        }
                    case 2:
                        {
                            type = "shipper";
                            break;
                        }
                    case 3:
                        {
                            type = "contractor";
                            break;
                        }
                    case 4:
                        {
                            type = "repair-outside";
                            break;
                        }
                }
                // This adds the type into the list returned by RandomTags, so that list must be a
                // fresh, mutable instance for each vendor.
                o.Tags.Add(type);
                o.Contact = Fake.Name.FullName();
                o.ContactNotes = Fake.Name.FullName();

                o.AccountNumber = Fake.Finance.Account();
                o.Latitude = (decimal)Fake.Address.Latitude();
                o.Longitude = (decimal)Fake.Address.Longitude();
                o.Address = Fake.Address.StreetAddress();
                o.City = Fake.Address.City();
                o.Region = Fake.Address.State();
                o.Country = Fake.Address.Country();
                o.PostAddress = Fake.Address.StreetAddress();
                o.PostCity = o.City;
                o.PostRegion = o.Region;
                o.PostCountry = o.Country;
                o.AddressPostal = o.PostCode = Fake.Address.ZipCode();
                o.Phone1 = Fake.Phone.PhoneNumber();
                o.Phone2 = Fake.Phone.PhoneNumber();
                o.Phone3 = Fake.Phone.PhoneNumber();
                o.WebAddress = Fake.Internet.Protocol() + "://example." + Fake.Internet.DomainSuffix();
                o.EmailAddress = string.IsNullOrWhiteSpace(forceEmail) ? Fake.Internet.ExampleEmail() : forceEmail;

                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = VendorBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededVendors++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedVendor error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }
        }//seed vendor

        public async Task SeedProjectAsync(ILogger log, int count)
        {
            //ensure any new data you add to these seeding methods works with the e2e pirate test!!!!

            //year back and forward for dates and overseeer id's
            DateTime seedStartWindow = DateTime.Now.AddYears(-1);
            // seedEndWindow extends one year ahead, so a project can start in the future, and its
            // completion date can fall later still.
            DateTime seedEndWindow = DateTime.Now.AddYears(1);

            for (int i = 0; i < count; i++)
            {
                Project o = new Project();
                do
                {
                    var c = Fake.Commerce.Color();
                    o.Name = char.ToUpper(c[0]) + c.Substring(1) + " " + Fake.Address.StreetSuffix();
                }
                while (!HashProjectNames.Add(o.Name));

                o.AccountNumber = Fake.Finance.Account();
                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                DateTime start = Fake.Date.Between(seedStartWindow, seedEndWindow).ToUniversalTime();
                o.DateStarted = start;
                //9 in 10 will be done
                if (Fake.Random.Number(9) != 5)
                {
                    o.DateCompleted = start.AddDays(Fake.Random.Long(2L, 100L));
                }
                // Overseer ids 2 through 13 inclusive are assumed to be existing users, so users
                // must be seeded before projects.
                o.ProjectOverseerId = Fake.Random.Long(2L, 13L);
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = ProjectBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededProjects++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedProject error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }

        }//seed Project


        /// <summary>
        /// A given presetName is reused on every pass of the do loop. If that name is already in
        /// HashRateNames, or count is above 1, the loop never ends. HashRateNames is shared with
        /// travel rates, so a preset must also differ from every travel rate name.
        /// </summary>
        public async Task SeedServiceRateAsync(ILogger log, int count, string presetName = null, bool contractOnly = false)
        {
            for (int i = 0; i < count; i++)
            {
                ServiceRate o = new ServiceRate();
                do
                {
                    if (!string.IsNullOrWhiteSpace(presetName))
                    {
                        o.Name = presetName;
                    }
                    else
                    {
                        var c = Fake.Commerce.Color();
                        o.Name = char.ToUpper(c[0]) + c.Substring(1) + " " + Fake.Address.CountryCode();
                    }
                }
                while (!HashRateNames.Add(o.Name));

                o.AccountNumber = Fake.Finance.Account();
                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                o.Cost = MoneyUtil.Round(Fake.Random.Decimal(0.25m, 50));
                // Charge is a 55% markup on cost. For example a cost of 10.00 gives a charge of
                // 15.50; rounding is applied after the multiply.
                o.Charge = MoneyUtil.Round(o.Cost * 1.55m);
                o.Unit = "hour";
                o.ContractOnly = contractOnly;
                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = ServiceRateBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededServiceRates++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedServiceRate error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }
        }//seed ServiceRate.

        public async Task SeedTravelRateAsync(ILogger log, int count, string presetName = null, bool contractOnly = false)
        {
            string[] Units = new string[] { "km", "miles", "hours" };
            for (int i = 0; i < count; i++)
            {
                TravelRate o = new TravelRate();
                do
                {
                    if (!string.IsNullOrWhiteSpace(presetName))
                    {
                        o.Name = presetName;
                    }
                    else
                    {
                        var c = Fake.Commerce.Color();
                        o.Name = char.ToUpper(c[0]) + c.Substring(1) + " " + Fake.Address.CountryCode();
                    }
                }
                while (!HashRateNames.Add(o.Name));

                o.AccountNumber = Fake.Finance.Account();
                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                o.Cost = MoneyUtil.Round(Fake.Random.Decimal(0.25m, 10));
                // Travel charge is always double the cost. For example a cost of 3.25 gives 6.50.
                o.Charge = MoneyUtil.Round(o.Cost * 2);
                o.Unit = Fake.PickRandom(Units);
                o.ContractOnly = contractOnly;

                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = TravelRateBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededTravelRates++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedTravelRate error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }
        }//seed TravelRate.

        /// <summary>
        /// Unit models must be seeded after vendors: VendorId is drawn from 1 through
        /// TotalSeededVendors, which assumes vendor ids run from 1 without gaps.
        /// </summary>
        public async Task SeedUnitModelAsync(ILogger log, int count)
        {
            //ensure any new data you add to these seeding methods works with the e2e pirate test!!!!

            //seed date range
            DateTime seedStartWindow = DateTime.Now.AddYears(-5);
            DateTime seedEndWindow = DateTime.Now.AddYears(1);

            int[] WarrantyMonths = new int[] { 1, 6, 12, 24, 36 };

            string[] WarrantyTerms = new string[]{
            "Parts only",
            "Parts and service",
            "Service only",
            "Shipping parts and service",
            "First month parts and service here; after is depot only"};

            for (int i = 0; i < count; i++)
            {
                UnitModel o = new UnitModel();
                do
                {
                    o.Name = Fake.Vehicle.Model() + " " + Fake.Commerce.Categories(1)[0] + " - " + Fake.Finance.Account(6);
                }
                while (!HashUnitModelNames.Add(o.Name));

                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                // If no vendors were seeded, TotalSeededVendors is 0 and the range 1 through 0 is
                // inverted.
                o.VendorId = Fake.Random.Long(1L, TotalSeededVendors);
                o.UPC = Fake.Commerce.Ean13();
                o.LifeTimeWarranty = false;
                o.IntroducedDate = Fake.Date.Between(seedStartWindow, DateTime.Now).ToUniversalTime();
                o.Discontinued = false;
                o.DiscontinuedDate = null;
                o.WarrantyLength = Fake.PickRandom(WarrantyMonths);
                o.WarrantyTerms = Fake.PickRandom(WarrantyTerms);

                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = UnitModelBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededUnitModels++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedUnitModel error creating " + o.Name + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                }
            }

        }//seed UnitModel

        /// <summary>
        /// CustomerUnits keeps every unit id created per customer across calls, and ids are only
        /// recorded after all creates in this call succeed.
        /// </summary>
        public async Task SeedUnitAsync(ILogger log, int count, long customerId)
        {
            //ensure any new data you add to these seeding methods works with the e2e pirate test!!!!

            //seed date range
            DateTime seedStartWindow = DateTime.Now.AddYears(-10);
            DateTime seedEndWindow = DateTime.Now.AddYears(1);

            var unitsAddedThisRun = new List<long>();
            for (int i = 0; i < count; i++)
            {
                Unit o = new Unit();
                do
                {
                    o.Serial = Fake.Finance.Account();
                }
                while (!HashUnitNames.Add(o.Serial));
                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                //1 in 20 will override warranty
                if (Fake.Random.Number(1, 20) == 5)
                {
                    o.OverrideModelWarranty = true;
                    o.LifeTimeWarranty = false;
                    // WarrantyMonths and WarrantyTerms here are members of the Seeder, not the
                    // locals of the same names in SeedUnitModelAsync.
                    o.WarrantyLength = Fake.PickRandom(WarrantyMonths);
                    o.WarrantyTerms = Fake.PickRandom(WarrantyTerms);
                }


                o.CustomerId = customerId;
                // Model and vendor links are only set when those were seeded first, and both
                // assume ids start at 1 without gaps.
                if (TotalSeededUnitModels > 0)
                    o.UnitModelId = Fake.Random.Long(1L, TotalSeededUnitModels);
                o.BoughtHere = true;
                // When vendors exist, 9 in 10 units are marked bought elsewhere and linked to a
                // vendor; the rest keep BoughtHere true.
                if (TotalSeededVendors > 0 && Fake.Random.Number(1, 10) != 5)
                {
                    o.BoughtHere = false;
                    o.PurchasedFromVendorId = Fake.Random.Long(1L, TotalSeededVendors);
                }
                o.Receipt = Fake.Finance.Account(6);

                o.PurchasedDate = Fake.Date.Between(seedStartWindow, DateTime.Now).ToUniversalTime();
                o.Description = Fake.Commerce.ProductName();
                o.ReplacedByUnitId = null;

                //1 in 20 will have a service contract
                if (Fake.Random.Number(1, 20) == 5)
                {
                    // Contract ids 1 through 3 are assumed to exist already when units are seeded.
                    o.ContractId = Fake.Random.Number(1, 3);
                    o.ContractExpires = DateTime.UtcNow.AddYears(1);
                }

                o.Metered = false;
                o.Text1 = null;
                o.Text2 = null;
                o.Text3 = null;
                o.Text4 = null;

                //1 in 20 will have own address
                if (Fake.Random.Number(1, 20) == 5)
                {
                    o.UnitHasOwnAddress = true;
                    o.Latitude = (decimal)Fake.Address.Latitude();
                    o.Longitude = (decimal)Fake.Address.Longitude();
                    o.Address = Fake.Address.StreetAddress();
                    o.City = Fake.Address.City();
                    o.Region = Fake.Address.State();
                    o.Country = Fake.Address.Country();
                }
                else
                {
                    o.UnitHasOwnAddress = false;
                }

                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = UnitBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedUnit error creating " + o.Serial + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }
                    else
                    {
                        //update customer units collection
                        unitsAddedThisRun.Add(NewObject.Id);
                    }
                }
            }

            //if I have a list update it otherwise create and save it
            if (CustomerUnits.ContainsKey(customerId))
                CustomerUnits[customerId].AddRange(unitsAddedThisRun);
            else
                CustomerUnits.Add(customerId, unitsAddedThisRun);
        }//seed unit



        /// <summary>
        /// Serial and Name share HashUnitNames with customer unit serials, so a product name can
        /// never equal any serial already used. Each loan unit is paired with a shadow Unit that
        /// carries the same serial and belongs to KnownCustomerForShadownUnitsId.
        /// </summary>
        public async Task SeedLoanLoanUnitAsync(ILogger log, int count)
        {
            //ensure any new data you add to these seeding methods works with the e2e pirate test!!!!

            for (int i = 0; i < count; i++)
            {
                LoanUnit o = new LoanUnit();
                do
                {
                    o.Serial = Fake.Finance.Account();
                }
                while (!HashUnitNames.Add(o.Serial));
                do
                {
                    o.Name = Fake.Commerce.ProductName();
                }
                while (!HashUnitNames.Add(o.Name));

                o.Active = true;
                o.Notes = Fake.Lorem.Sentence(null, 3);
                o.Tags = RandomTags();
                o.RateHour = MoneyUtil.Round(Fake.Random.Decimal(1, 25));
                // All cost rates are half the matching charge. Week uses 36.8 hours, so a RateHour
                // of 10.00 gives a half day of 40.00, a day of 80.00, a week of 368.00, a month of
                // 1680.00 and a year of 19136.00.
                o.RateHourCost = MoneyUtil.Round(o.RateHour / 2);
                o.RateHalfDay = MoneyUtil.Round(o.RateHour * 4);
                o.RateHalfDayCost = MoneyUtil.Round(o.RateHalfDay / 2);
                o.RateDay = MoneyUtil.Round(o.RateHour * 8);
                o.RateDayCost = MoneyUtil.Round(o.RateDay / 2);
                o.RateWeek = MoneyUtil.Round(o.RateHour * 36.8m);
                o.RateWeekCost = MoneyUtil.Round(o.RateWeek / 2);
                o.RateMonth = MoneyUtil.Round(o.RateHour * 21 * 8);//21 days in month
                o.RateMonthCost = MoneyUtil.Round(o.RateMonth / 2);
                o.RateYear = MoneyUtil.Round(o.RateHour * 36.8m * 52);//52 weeks in year
                o.RateYearCost = MoneyUtil.Round(o.RateYear / 2);

                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    var biz = LoanUnitBiz.GetBiz(ct);
                    var NewObject = await biz.CreateAsync(o);
                    TotalSeededLoanUnits++;
                    if (NewObject == null)
                    {
                        var s = "Seeder::SeedLoanUnit error creating " + o.Serial + "\r\n" + biz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }

                    //CREATE SHADOW UNIT FOR THIS LOAN

                    var unit = new Unit
                    {
                        Serial = NewObject.Serial,
                        Description = NewObject.Name + " - Loaner shadow unit",
                        Active = true,
                        Notes = "Shadow unit to track internal service for Loaner item",
                        CustomerId = KnownCustomerForShadownUnitsId,
                        BoughtHere = true
                    };

                    // The shadow unit uses the same context as the loan unit, so the
                    // SaveChangesAsync below can persist the UnitId change on NewObject. That only
                    // works if NewObject is still tracked by ct.
                    var unitBiz = UnitBiz.GetBiz(ct);
                    var unitNewObject = await unitBiz.CreateAsync(unit);

                    if (unitNewObject == null)
                    {
                        var s = "Seeder::SeedLoanUnit error creating " + o.Serial + " SHADOW UNIT\r\n" + unitBiz.GetErrorsAsString();
                        log.LogError(s);
                        throw new System.Exception(s);
                    }

                    // If the shadow unit create fails, the loan unit has already been saved
                    // without a UnitId.
                    ShadowUnitIds.Add(unitNewObject.Id);

                    NewObject.UnitId = unitNewObject.Id;
                    // Saving here writes the link back to the loan unit; without it the loan unit
                    // stays unlinked from its shadow.
                    await ct.SaveChangesAsync();

                }
            }


        }//SeedLoanLoanUnit

    }//eof seeder
}//eons
