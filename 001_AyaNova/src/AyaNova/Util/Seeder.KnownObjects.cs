/*
 * Populates a new database with a fixed set of named records that other code can look up: role
 * users, translated and inactive users, rates, contracts, a head office with its customer and
 * units, a vendor with subcontractor users, memos, work order and quote statuses, priorities, task
 * groups, tax codes and finally the global business settings. The order matters, because later
 * steps read Ids saved by earlier ones: the head office before the customer, the customer before
 * its users and units, the vendor before the subcontractor users, and the tax codes before the
 * global settings. Each record is created through its own biz class on a freshly opened database
 * context. A null result from CreateAsync is logged and rethrown as an exception, which stops the
 * rest of the seeding. Selected Ids are kept in instance fields of the partial Seeder class so
 * they outlive this method.
 */
using Bogus;
using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using Microsoft.Extensions.Logging;

namespace AyaNova.Util
{

    ///<summary>
    ///Seed a new database
    ///perform any default seeding operations of data to a new AyaNova database
    ///for 8.x focus is on operating in a short timeframe to serve web site user needs (little background processes)
    ///</summary>
    public partial class Seeder
    {

///Insert various objects into the database for testing, demo, initializing etc. - specific instances referred to in testing based on IDs
public async System.Threading.Tasks.Task SeedKnownObjectsAsync(ILogger log, string forceEmail, string appendPassword)
    {
        // One list instance is built here and the same instance is passed to every SeedUserAsync
        // call in this method, so every known user seeded below receives both the known-user tag
        // and the test-role-user tag.
        List<string> KnownUserTags = new List<string>();
        KnownUserTags.Add("known-user");
KnownUserTags.Add("test-role-user");

        // Thirteen role users are seeded one after another, each with matching login and name
        // strings. All of them use UserType.NotService except TechRestricted and Tech, which use
        // UserType.Service. forceEmail and appendPassword are passed through unchanged, so the
        // caller picks one email and one password suffix for the whole run.
        await SeedUserAsync(log, 1, AuthorizationRoles.BizAdminRestricted, UserType.NotService, forceEmail, appendPassword, "BizAdminRestricted", "BizAdminRestricted", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.BizAdmin, UserType.NotService, forceEmail, appendPassword, "BizAdmin", "BizAdmin", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.ServiceRestricted, UserType.NotService, forceEmail, appendPassword, "ServiceRestricted", "ServiceRestricted", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.Service, UserType.NotService, forceEmail, appendPassword, "Service", "Service", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.InventoryRestricted, UserType.NotService, forceEmail, appendPassword, "InventoryRestricted", "InventoryRestricted", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.Inventory, UserType.NotService, forceEmail, appendPassword, "Inventory", "Inventory", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.Accounting, UserType.NotService, forceEmail, appendPassword, "Accounting", "Accounting", KnownUserTags);
        // Only the Ids returned for TechRestricted, Tech and Sales are stored, in instance fields,
        // so they stay available after this method returns; the Ids of the other role users are
        // thrown away.
        KnownUserTechRestrictedId = await SeedUserAsync(log, 1, AuthorizationRoles.TechRestricted, UserType.Service, forceEmail, appendPassword, "TechRestricted", "TechRestricted", KnownUserTags);
        KnownUserTechId = await SeedUserAsync(log, 1, AuthorizationRoles.Tech, UserType.Service, forceEmail, appendPassword, "Tech", "Tech", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.SalesRestricted, UserType.NotService, forceEmail, appendPassword, "SalesRestricted", "SalesRestricted", KnownUserTags);
        KnownUserSalesId = await SeedUserAsync(log, 1, AuthorizationRoles.Sales, UserType.NotService, forceEmail, appendPassword, "Sales", "Sales", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.OpsAdminRestricted, UserType.NotService, forceEmail, appendPassword, "OpsAdminRestricted", "OpsAdminRestricted", KnownUserTags);
        await SeedUserAsync(log, 1, AuthorizationRoles.OpsAdmin, UserType.NotService, forceEmail, appendPassword, "OpsAdmin", "OpsAdmin", KnownUserTags);

                //Seed BizAdmin with other language users
        long DELanguageId = await TranslationBiz.TranslationNameToIdStaticAsync("de");
        // The roles are combined with bitwise OR, so this user holds BizAdmin and OpsAdmin
        // together. This overload takes an extra bool and a translation Id, and the Id comes from
        // the lookup on the line above, so the de lookup must finish before this user is created.
        await SeedUserAsync(log, 1, AuthorizationRoles.BizAdmin | AuthorizationRoles.OpsAdmin, UserType.NotService, forceEmail, appendPassword, true, "de", "de", DELanguageId, KnownUserTags);

        // The same lookup-then-create pair is used for the es translation.
        long ESLanguageId = await TranslationBiz.TranslationNameToIdStaticAsync("es");
        await SeedUserAsync(log, 1, AuthorizationRoles.BizAdmin | AuthorizationRoles.OpsAdmin, UserType.NotService, forceEmail, appendPassword, true, "es", "es", ESLanguageId, KnownUserTags);

        // The same lookup-then-create pair is used for the fr translation.
        long FRLanguageId = await TranslationBiz.TranslationNameToIdStaticAsync("fr");
        await SeedUserAsync(log, 1, AuthorizationRoles.BizAdmin | AuthorizationRoles.OpsAdmin, UserType.NotService, forceEmail, appendPassword, true, "fr", "fr", FRLanguageId, KnownUserTags);

        //seed an inactive user
        await SeedUserAsync(log, 1, AuthorizationRoles.OpsAdminRestricted, UserType.NotService, forceEmail, appendPassword, false, "TEST_INACTIVE", "TEST_INACTIVE", 0, KnownUserTags);

        // Three travel rates are seeded, then three service rates, with no Id kept from either.
        // The contracts below link to rates through the literal Ids 1, 2 and 3, so each contract
        // points at one of these rates only if the database numbers them from 1 in creation order.
        await SeedTravelRateAsync(log, 1, "Bronze travel rate");
        await SeedTravelRateAsync(log, 1, "Silver travel rate");
        await SeedTravelRateAsync(log, 1, "Gold travel rate");

        // The service rates follow the same Bronze, Silver, Gold order as the travel rates, which
        // keeps the literal rate Id given to each contract at the same tier for both kinds.
        await SeedServiceRateAsync(log, 1, "Bronze service rate");
        await SeedServiceRateAsync(log, 1, "Silver service rate");
        await SeedServiceRateAsync(log, 1, "Gold service rate");

        //Seed the contracts
        {
            // Each contract is built inside its own brace block. This lets newObject, ct, biz and
            // NewObject be declared again for every contract, and it makes the using var context
            // close when the block ends, before the next contract starts.
            AyaNova.Models.Contract newObject = new AyaNova.Models.Contract();
            newObject.Name = "Bronze";
            newObject.Active = true;
            newObject.Notes = "These are notes providing additional information when users view the contract";
            newObject.AlertNotes = "These are alert notes displayed on workorders about this BRONZE contract";
            // At the top level, Bronze takes a 5 percent PriceDiscount on parts, service rates and
            // travel rates alike. Silver uses 10 and Gold uses 15 for all three.
            newObject.PartsOverridePct = 5;
            newObject.PartsOverrideType = ContractOverrideType.PriceDiscount;
            newObject.ServiceRatesOverridePct = 5;
            newObject.ServiceRatesOverrideType = ContractOverrideType.PriceDiscount;
            newObject.TravelRatesOverridePct = 5;
            newObject.TravelRatesOverrideType = ContractOverrideType.PriceDiscount;
            // Response time steps down by tier: zero here, 48 hours for Silver and 24 hours for
            // Gold.
            newObject.ResponseTime = TimeSpan.Zero;
            // Bronze and Silver set both only-flags to true and each list one service rate and one
            // travel rate. Gold sets both flags to false while still listing rate 3.
            newObject.ContractServiceRatesOnly = true;
            // The rate is linked by the literal Id 1 rather than by an Id returned from
            // SeedServiceRateAsync.
            newObject.ServiceRateItems.Add(new AyaNova.Models.ContractServiceRate() { ServiceRateId = 1 });
            newObject.ContractTravelRatesOnly = true;
            newObject.TravelRateItems.Add(new AyaNova.Models.ContractTravelRate() { TravelRateId = 1 });
            // Each contract gets one tag-matched override of each kind: service rate, travel rate
            // and part. The tags come from RandomTags. For Bronze, the service and travel
            // overrides are 5 percent and the part override is 10 percent.
            newObject.ContractServiceRateOverrideItems.Add(new AyaNova.Models.ContractServiceRateOverride()
            {
                Tags = RandomTags(),
                OverridePct = 5,
                OverrideType = ContractOverrideType.PriceDiscount
            });
            newObject.ContractTravelRateOverrideItems.Add(new AyaNova.Models.ContractTravelRateOverride()
            {
                Tags = RandomTags(),
                OverridePct = 5,
                OverrideType = ContractOverrideType.PriceDiscount
            });
            newObject.ContractPartOverrideItems.Add(new AyaNova.Models.ContractPartOverride()
            {
                Tags = RandomTags(),
                OverridePct = 10,
                OverrideType = ContractOverrideType.PriceDiscount
            });

            // The context is opened only after the contract is fully built, and it is disposed
            // when this block closes. ContractBiz does the create through this context.
            using var ct = ServiceProviderProvider.DBContext;
            ContractBiz biz = ContractBiz.GetBiz(ct);
            // CreateAsync returns null when the create fails. The biz object then holds the
            // reasons, and GetErrorsAsString joins them into the message text.
            AyaNova.Models.Contract NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                // The same text goes to the log and into the exception, so the failure shows up in
                // the log even if a caller catches the exception. Records seeded before this point
                // are not undone here.
                var msg = "Seeder::SeedKnownObjects error creating Bronze contract\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            // The Silver contract uses the same layout as Bronze, with only the values changed.
            AyaNova.Models.Contract newObject = new AyaNova.Models.Contract();
            newObject.Name = "Silver";
            newObject.Active = true;
            newObject.Notes = "These are notes providing additional information when users view the contract";
            newObject.AlertNotes = "These are alert notes displayed on workorders about this SILVER contract";
            // Silver doubles Bronze's top-level percentages to 10. Its rate overrides are also 10,
            // but its part override drops to 5, which is the reverse of Bronze's 5 and 10.
            newObject.PartsOverridePct = 10;
            newObject.PartsOverrideType = ContractOverrideType.PriceDiscount;
            newObject.ServiceRatesOverridePct = 10;
            newObject.ServiceRatesOverrideType = ContractOverrideType.PriceDiscount;
            newObject.TravelRatesOverridePct = 10;
            newObject.TravelRatesOverrideType = ContractOverrideType.PriceDiscount;
            // The TimeSpan arguments are hours, minutes and seconds, so this is 48 hours, or two
            // days.
            newObject.ResponseTime = new TimeSpan(48, 0, 0);
            newObject.ContractServiceRatesOnly = true;
            // Silver links service rate Id 2 and travel rate Id 2.
            newObject.ServiceRateItems.Add(new AyaNova.Models.ContractServiceRate() { ServiceRateId = 2 });
            newObject.ContractTravelRatesOnly = true;
            newObject.TravelRateItems.Add(new AyaNova.Models.ContractTravelRate() { TravelRateId = 2 });
            newObject.ContractServiceRateOverrideItems.Add(new AyaNova.Models.ContractServiceRateOverride()
            {
                Tags = RandomTags(),
                OverridePct = 10,
                OverrideType = ContractOverrideType.PriceDiscount
            });
            newObject.ContractTravelRateOverrideItems.Add(new AyaNova.Models.ContractTravelRateOverride()
            {
                Tags = RandomTags(),
                OverridePct = 10,
                OverrideType = ContractOverrideType.PriceDiscount
            });
            newObject.ContractPartOverrideItems.Add(new AyaNova.Models.ContractPartOverride()
            {
                Tags = RandomTags(),
                OverridePct = 5,
                OverrideType = ContractOverrideType.PriceDiscount
            });

            // This is a fresh context for the Silver contract; the Bronze context was disposed
            // when its block closed.
            using var ct = ServiceProviderProvider.DBContext;
            ContractBiz biz = ContractBiz.GetBiz(ct);
            AyaNova.Models.Contract NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating Silver contract\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            // Gold is the last of the three contracts. The head office below links to contract Id
            // 3 by literal.
            AyaNova.Models.Contract newObject = new AyaNova.Models.Contract();
            newObject.Name = "Gold";
            newObject.Active = true;
            newObject.Notes = "These are notes providing additional information when users view the contract";
            newObject.AlertNotes = "These are alert notes displayed on workorders about this GOLD contract";
            // Gold's top-level percentages are 15, while all three of its tag overrides are 20
            // percent.
            newObject.PartsOverridePct = 15;
            newObject.PartsOverrideType = ContractOverrideType.PriceDiscount;
            newObject.ServiceRatesOverridePct = 15;
            newObject.ServiceRatesOverrideType = ContractOverrideType.PriceDiscount;
            newObject.TravelRatesOverridePct = 15;
            newObject.TravelRatesOverrideType = ContractOverrideType.PriceDiscount;
            // At 24 hours, this is the shortest non-zero response time among the three contracts.
            newObject.ResponseTime = new TimeSpan(24, 0, 0);
            // Gold is the only contract with both only-flags set to false.
            newObject.ContractServiceRatesOnly = false;
            newObject.ServiceRateItems.Add(new AyaNova.Models.ContractServiceRate() { ServiceRateId = 3 });
            newObject.ContractTravelRatesOnly = false;
            newObject.TravelRateItems.Add(new AyaNova.Models.ContractTravelRate() { TravelRateId = 3 });
            newObject.ContractServiceRateOverrideItems.Add(new AyaNova.Models.ContractServiceRateOverride()
            {
                Tags = RandomTags(),
                OverridePct = 20,
                OverrideType = ContractOverrideType.PriceDiscount
            });
            newObject.ContractTravelRateOverrideItems.Add(new AyaNova.Models.ContractTravelRateOverride()
            {
                Tags = RandomTags(),
                OverridePct = 20,
                OverrideType = ContractOverrideType.PriceDiscount
            });
            // The part override of 20 matches Gold's two rate overrides, unlike Bronze and Silver,
            // where the part value differs from the rate values.
            newObject.ContractPartOverrideItems.Add(new AyaNova.Models.ContractPartOverride()
            {
                Tags = RandomTags(),
                OverridePct = 20,
                OverrideType = ContractOverrideType.PriceDiscount
            });

            // This is a fresh context for the Gold contract.
            using var ct = ServiceProviderProvider.DBContext;
            ContractBiz biz = ContractBiz.GetBiz(ct);
            AyaNova.Models.Contract NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating Gold contract\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        //Seed the head office
        long KnownHeadOfficeId = 0;
        {
            // KnownHeadOfficeId starts at 0 and is only set after this head office saves. The
            // customer block reads it, so this block must run before the customer block.
            AyaNova.Models.HeadOffice newObject = new AyaNova.Models.HeadOffice();
            newObject.Name = "XYZ Head Office";
            newObject.Active = true;
            // The notes, account number, coordinates, address and phone numbers all come from the
            // Bogus faker held in Fake.
            newObject.Notes = Fake.Company.CatchPhrase();
            newObject.Tags = RandomTags();
            // Finance.Account(8) asks Bogus for an account number eight digits long.
            newObject.AccountNumber = Fake.Finance.Account(8);
            // Bogus returns latitude and longitude as doubles, and the casts store them as
            // decimals.
            newObject.Latitude = (decimal)Fake.Address.Latitude();
            newObject.Longitude = (decimal)Fake.Address.Longitude();

            newObject.Address = Fake.Address.StreetAddress();
            newObject.City = Fake.Address.City();
            newObject.Region = Fake.Address.State();
            newObject.Country = Fake.Address.Country();

            newObject.PostAddress = Fake.Address.StreetAddress();
            // The postal city, region and country copy the street values, while PostAddress is
            // generated on its own. Only the street line can therefore differ between the two
            // addresses.
            newObject.PostCity = newObject.City;
            newObject.PostRegion = newObject.Region;
            newObject.PostCountry = newObject.Country;

            // This is a chained assignment: one generated zip code is written to both PostCode and
            // AddressPostal.
            newObject.AddressPostal = newObject.PostCode = Fake.Address.ZipCode();

            newObject.Phone1 = Fake.Phone.PhoneNumber();
            newObject.Phone2 = Fake.Phone.PhoneNumber();
            newObject.Phone3 = Fake.Phone.PhoneNumber();

            newObject.WebAddress = Fake.Internet.Protocol() + "://example." + Fake.Internet.DomainSuffix();
            // forceEmail is used whenever it has at least one non-whitespace character. Null,
            // empty or all-space values, for example "   ", fall back to a generated example
            // address.
            newObject.EmailAddress = String.IsNullOrWhiteSpace(forceEmail) ? Fake.Internet.ExampleEmail() : forceEmail;

            // The contract Id is the literal 3, set without reading an Id from the contract blocks
            // above.
            newObject.ContractId = 3;
            // The expiry is one year after the moment of seeding, in UTC. A run on 29 February
            // gets 28 February of the next year, because AddYears clamps to the last valid day.
            newObject.ContractExpires = DateTime.UtcNow.AddYears(1);

            using var ct = ServiceProviderProvider.DBContext;
            HeadOfficeBiz biz = HeadOfficeBiz.GetBiz(ct);
            // The head office is created through HeadOfficeBiz on this block's own context.
            AyaNova.Models.HeadOffice NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownHeadOffice error creating " + newObject.Name + "\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
            //Store the known ID
            KnownHeadOfficeId = NewObject.Id;
            // The head office login is created right after the head office exists, because it
            // needs NewObject.Id. The two nulls fill the optional arguments before it, so the head
            // office Id lands third.
            await SeedUserAsync(log, 1, AuthorizationRoles.Customer, UserType.HeadOffice, forceEmail, appendPassword, true, "HeadOffice", "HeadOffice", 0, KnownUserTags, null, null, NewObject.Id);
        }

        //Seed the customer
        {
            // The customer block runs after the head office block because it links to the head
            // office by Id.
            AyaNova.Models.Customer newObject = new AyaNova.Models.Customer();
            newObject.Name = "XYZ Accounting";
            // This links the customer to the head office saved above. Had that block not set the
            // Id, the value here would still be the initial 0.
            newObject.HeadOfficeId = KnownHeadOfficeId;
            // The customer is flagged to bill its head office.
            newObject.BillHeadOffice = true;
            newObject.Active = true;
            newObject.Notes = Fake.Company.CatchPhrase();
            newObject.Tags = RandomTags();
            newObject.AccountNumber = Fake.Finance.Account(8);
            newObject.Latitude = (decimal)Fake.Address.Latitude();
            newObject.Longitude = (decimal)Fake.Address.Longitude();

            newObject.Address = Fake.Address.StreetAddress();
            newObject.City = Fake.Address.City();
            newObject.Region = Fake.Address.State();
            newObject.Country = Fake.Address.Country();

            newObject.PostAddress = Fake.Address.StreetAddress();
            newObject.PostCity = newObject.City;
            newObject.PostRegion = newObject.Region;
            newObject.PostCountry = newObject.Country;

            newObject.AddressPostal = newObject.PostCode = Fake.Address.ZipCode();

            newObject.Phone1 = Fake.Phone.PhoneNumber();
            newObject.Phone2 = Fake.Phone.PhoneNumber();
            newObject.Phone3 = Fake.Phone.PhoneNumber();

            newObject.WebAddress = Fake.Internet.Protocol() + "://example." + Fake.Internet.DomainSuffix();
            // The same email rule applies here: a non-blank forceEmail replaces the generated
            // address.
            newObject.EmailAddress = String.IsNullOrWhiteSpace(forceEmail) ? Fake.Internet.ExampleEmail() : forceEmail;

            using var ct = ServiceProviderProvider.DBContext;
            CustomerBiz biz = CustomerBiz.GetBiz(ct);
            // If this create fails, the method throws, so neither the customer users, the units
            // nor the shadow customer below are seeded.
            AyaNova.Models.Customer NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownCustomer error creating " + newObject.Name + "\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
            //Seed a customer user
            this.KnownUserCustomerId = await SeedUserAsync(log, 1, AuthorizationRoles.Customer, UserType.Customer, forceEmail, appendPassword, true, "Customer", "Customer", 0, KnownUserTags, null, NewObject.Id);
            //Seed a customer user which is restricted customer
            this.KnownUserCustomerRestrictedId = await SeedUserAsync(log, 1, AuthorizationRoles.Customer, UserType.Customer, forceEmail, appendPassword, true, "CustomerRestricted", "CustomerRestricted", 0, KnownUserTags, customerId: NewObject.Id);

            // SeedUnitAsync is called with 20 and the new customer's Id, so it has to follow the
            // customer create.
            await this.SeedUnitAsync(log, 20, NewObject.Id);

            //SEED THE SHADOW CUSTOMER
            //Customer for the LOAN UNITS run by org
            newObject = new AyaNova.Models.Customer();
            // The variable newObject is reused for a brand-new Customer instance. The shadow
            // customer gets only a name, an active flag and notes, with no head office link, tags
            // or address fields.
            newObject.Name = "SHADOW_UNITS_CUSTOMER";
            newObject.Active = true;
            newObject.Notes = "Customer to group our own Loan unit 'Shadow Units' under for tracking any required internal service to Loan Units";
            // A second context is opened here while this block's ct is still open. The names ctx
            // and biz2 are needed because ct and biz are already declared in this scope.
            using (var ctx = ServiceProviderProvider.DBContext)
            {
                // biz2 is bound to the second context, so the shadow customer is saved through ctx
                // rather than ct.
                var biz2 = CustomerBiz.GetBiz(ctx);
                var NewObjectCustomer = await biz2.CreateAsync(newObject);
                if (NewObjectCustomer == null)
                {
                    var msg = "Seeder::SeedKnownCustomer error creating " + newObject.Name + "\r\n" + biz2.GetErrorsAsString();
                    log.LogError(msg);
                    throw new System.Exception(msg);
                }
                else
                {
                    // The shadow customer's Id goes into an instance field, so it stays available
                    // after this method returns.
                    KnownCustomerForShadownUnitsId = NewObjectCustomer.Id;
                }

            }


        } //Customer



        //Vendor
        long VendorIdForSubContractorUser = 0;//used in global system settings below too
        {
            // The vendor is seeded before the subcontractor users because they need its Id.
            AyaNova.Models.Vendor newObject = new AyaNova.Models.Vendor();
            newObject.Name = "Yellow Cedar Consulting";
            newObject.Active = true;
            newObject.Notes = Fake.Company.CatchPhrase();
            newObject.Tags = RandomTags();
            //Make this vendor a known contractor already
            newObject.Tags.Add("contractor");
            // Contact and ContactNotes each receive a generated full name.
            newObject.Contact = Fake.Name.FullName();
            newObject.ContactNotes = Fake.Name.FullName();
            newObject.AccountNumber = Fake.Finance.Account(8);
            newObject.Latitude = (decimal)Fake.Address.Latitude();
            newObject.Longitude = (decimal)Fake.Address.Longitude();

            newObject.Address = Fake.Address.StreetAddress();
            newObject.City = Fake.Address.City();
            newObject.Region = Fake.Address.State();
            newObject.Country = Fake.Address.Country();

            newObject.PostAddress = Fake.Address.StreetAddress();
            newObject.PostCity = newObject.City;
            newObject.PostRegion = newObject.Region;
            newObject.PostCountry = newObject.Country;

            newObject.AddressPostal = newObject.PostCode = Fake.Address.ZipCode();

            newObject.Phone1 = Fake.Phone.PhoneNumber();
            newObject.Phone2 = Fake.Phone.PhoneNumber();
            newObject.Phone3 = Fake.Phone.PhoneNumber();

            newObject.WebAddress = Fake.Internet.Protocol() + "://example." + Fake.Internet.DomainSuffix();
            newObject.EmailAddress = String.IsNullOrWhiteSpace(forceEmail) ? Fake.Internet.ExampleEmail() : forceEmail;

            // The context is declared first and used for the vendor create a few lines below.
            using var ct = ServiceProviderProvider.DBContext;
            AyaNova.Models.Vendor NewObject;
            VendorBiz biz;
            biz = VendorBiz.GetBiz(ct);
            NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownVendor error creating " + newObject.Name + "\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
            // The vendor Id is saved in the outer variable so the two subcontractor users seeded
            // after this block can link to the vendor.
            VendorIdForSubContractorUser = NewObject.Id;
        }





        // Both subcontractor users pass the vendor Id in the first optional argument after the tag
        // list, and both get UserType.ServiceContractor. The restricted user is created first,
        // then the unrestricted one.
        this.KnownUserSubContractorRestrictedId = await SeedUserAsync(log, 1, AuthorizationRoles.SubContractorRestricted, UserType.ServiceContractor, forceEmail, appendPassword, true, "SubContractorRestricted", "SubContractorRestricted", 0, KnownUserTags, VendorIdForSubContractorUser);
        this.KnownUserSubContractorId = await SeedUserAsync(log, 1, AuthorizationRoles.SubContractor, UserType.ServiceContractor, forceEmail, appendPassword, true, "SubContractor", "SubContractor", 0, KnownUserTags, VendorIdForSubContractorUser);



        //after users created..
        //seed some memos
        //including "from" which is implicit in 8.0 now-anyone can message anyone

        var cnt = 0;
        // This loop seeds fifty memos: cnt runs from 0 to 49. The inner brace block makes each
        // iteration build, save and dispose its own context before cnt is incremented.
        while (cnt < 50)
        {
            {
                AyaNova.Models.Memo newObject = new AyaNova.Models.Memo();
                // The memo's name is a generated Lorem sentence, and its notes are three generated
                // paragraphs.
                newObject.Name = Fake.Lorem.Sentence(null, 0);
                newObject.Notes = Fake.Lorem.Paragraphs(3);

                //get a random known user ID from the account
                newObject.ToId = Fake.Random.Long(1, 17);
                // FromId is drawn separately from ToId, so a memo can have the same sender and
                // recipient.
                newObject.FromId = Fake.Random.Long(1, 17);
                // Each memo also receives its own set of tags from RandomTags.
                newObject.Tags = RandomTags();
                using var ct = ServiceProviderProvider.DBContext;
                MemoBiz biz = MemoBiz.GetBiz(ct);
                AyaNova.Models.Memo NewObject = await biz.CreateAsync(newObject);
                // A single failed memo stops the loop and the whole method, leaving earlier memos
                // in place.
                if (NewObject == null)
                {
                    var msg = "Seeder::SeedKnownObjects error creating memo\r\n" + biz.GetErrorsAsString();
                    log.LogError(msg);
                    throw new System.Exception(msg);
                }
            }
            cnt++;
        }

        //=================================== WORKORDER STATUS ==================================

        {
            // Nine work order statuses follow, each in its own block with its own context.
            // SelectRoles and RemoveRoles are role flags joined with bitwise OR. Only Service
            // completed and Closed set Completed to true.
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Manager approval required";
            newObject.Active = true;
            newObject.Color = "#FFDFDFFF";
            newObject.Completed = false;
            newObject.Locked = true;
            // SelectRoles and RemoveRoles can be entirely different sets: here SelectRoles holds
            // only TechRestricted and Tech, while RemoveRoles holds BizAdmin and Service.
            newObject.SelectRoles = AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service;
            newObject.Notes = "Use to lock workorder and wait for approval from manager";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }
        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Needs to be assigned";
            newObject.Active = true;
            newObject.Color = "#DFFCFCFF";
            newObject.Completed = false;
            newObject.Locked = false;
            // For this status, SelectRoles and RemoveRoles are the same set: BizAdmin, Service and
            // Tech.
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Tech;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Tech;
            newObject.Notes = "Waiting for technicians to be assigned to this work";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Scheduled";
            newObject.Active = true;
            newObject.Color = "#DFFFDFFF";
            newObject.Completed = false;
            newObject.Locked = false;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Tech;
            // RemoveRoles includes TechRestricted, which SelectRoles does not.
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
            newObject.Notes = "Scheduled / ready for service";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Service completed";
            newObject.Active = true;
            newObject.Color = "#DFDFDFFF";
            // This is the first status with both Completed and Locked set to true. It has no
            // notes.
            newObject.Completed = true;
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service;

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }


        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Waiting on customer approval";
            newObject.Active = true;
            newObject.Color = "#DFDFFFFF";
            newObject.Completed = false;
            // This status is locked but not completed, the same combination used by Manager
            // approval required and Waiting to be invoiced.
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Tech;

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }
        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Waiting on parts";
            newObject.Active = true;
            newObject.Color = "#DFDF9FFF";
            newObject.Completed = false;
            newObject.Locked = false;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
            // RemoveRoles adds Inventory to the usual BizAdmin, Service and Tech.
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Inventory | AuthorizationRoles.Tech;

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }
        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Waiting on warranty return";
            newObject.Active = true;
            newObject.Color = "#FFDFFFFF";
            newObject.Completed = false;
            newObject.Locked = false;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
            // The role sets are the same as for Waiting on parts, including Inventory in
            // RemoveRoles.
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Inventory | AuthorizationRoles.Tech;

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }
        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Waiting to be invoiced";
            newObject.Active = true;
            newObject.Color = "#FFDFDFFF";
            newObject.Completed = false;
            // RemoveRoles adds Accounting, and the status is locked without being completed.
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.TechRestricted | AuthorizationRoles.Tech;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Tech;

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.WorkOrderStatus newObject = new AyaNova.Models.WorkOrderStatus();
            newObject.Name = "Closed";
            newObject.Active = true;
            newObject.Color = "#CDC4AAFF";
            // Closed is completed and locked, and only BizAdmin and Service appear in both role
            // sets.
            newObject.Completed = true;
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service;

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderStatusBiz biz = WorkOrderStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        //=================================== WORKORDER ITEM STATUS ==================================

        {
            // Three work order item statuses follow. They carry only a name, an active flag, a
            // color and notes, with no role, locked or completed settings.
            AyaNova.Models.WorkOrderItemStatus newObject = new AyaNova.Models.WorkOrderItemStatus();
            newObject.Name = "Item is completed";
            newObject.Active = true;
            newObject.Color = "#C00000FF";
            newObject.Notes = "Indicates this item has been completed";
            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemStatusBiz biz = WorkOrderItemStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }
        {
            // Each item status is saved through WorkOrderItemStatusBiz on its own context.
            AyaNova.Models.WorkOrderItemStatus newObject = new AyaNova.Models.WorkOrderItemStatus();
            newObject.Name = "Item scheduled";
            newObject.Active = true;
            newObject.Color = "#00FF00FF";
            newObject.Notes = "Indicates this item has been scheduled";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemStatusBiz biz = WorkOrderItemStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            // This is the last of the three item statuses.
            AyaNova.Models.WorkOrderItemStatus newObject = new AyaNova.Models.WorkOrderItemStatus();
            newObject.Name = "Item on hold";
            newObject.Active = true;
            newObject.Color = "#0000FFFF";
            newObject.Notes = "Indicates this item is on hold";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemStatusBiz biz = WorkOrderItemStatusBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        //=================================== WORKORDER PRIORITY ==================================

        {
            // Five priorities follow, each with only a name, an active flag and a color. Nothing
            // in this code ties the time-like names to an actual duration.
            AyaNova.Models.WorkOrderItemPriority newObject = new AyaNova.Models.WorkOrderItemPriority();
            newObject.Name = "Immediately";
            newObject.Active = true;
            newObject.Color = "#C00000FF";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemPriorityBiz biz = WorkOrderItemPriorityBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemPriority NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }
        {
            // Each priority is created through WorkOrderItemPriorityBiz in its own block and
            // context.
            AyaNova.Models.WorkOrderItemPriority newObject = new AyaNova.Models.WorkOrderItemPriority();
            newObject.Name = "24 hours";
            newObject.Active = true;
            newObject.Color = "#FF9900FF";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemPriorityBiz biz = WorkOrderItemPriorityBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemPriority NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.WorkOrderItemPriority newObject = new AyaNova.Models.WorkOrderItemPriority();
            newObject.Name = "6 hours";
            newObject.Active = true;
            newObject.Color = "#FFFF00FF";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemPriorityBiz biz = WorkOrderItemPriorityBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemPriority NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            // The remaining two priorities use the same build, create and throw-on-null steps.
            AyaNova.Models.WorkOrderItemPriority newObject = new AyaNova.Models.WorkOrderItemPriority();
            newObject.Name = "One week";
            newObject.Active = true;
            newObject.Color = "#00CCFFFF";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemPriorityBiz biz = WorkOrderItemPriorityBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemPriority NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.WorkOrderItemPriority newObject = new AyaNova.Models.WorkOrderItemPriority();
            newObject.Name = "30 days";
            newObject.Active = true;
            newObject.Color = "#00FF00FF";

            using var ct = ServiceProviderProvider.DBContext;
            WorkOrderItemPriorityBiz biz = WorkOrderItemPriorityBiz.GetBiz(ct);
            AyaNova.Models.WorkOrderItemPriority NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating workorder item status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        //=================================== QUOTE STATUS ==================================

        {
            // Six quote statuses follow. Submitted, Awarded, Not repairable and Not awarded are
            // completed and locked; In progress and New are neither.
            AyaNova.Models.QuoteStatus newObject = new AyaNova.Models.QuoteStatus();
            newObject.Name = "Submitted";
            newObject.Active = true;
            newObject.Color = "#C00000FF";
            newObject.Completed = true;
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.Notes = "Use to lock quote after given to customer and wait for approval";

            using var ct = ServiceProviderProvider.DBContext;
            QuoteStatusBiz biz = QuoteStatusBiz.GetBiz(ct);
            AyaNova.Models.QuoteStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating quote status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.QuoteStatus newObject = new AyaNova.Models.QuoteStatus();
            newObject.Name = "Awarded";
            newObject.Active = true;
            newObject.Color = "#80FFFFFF";
            newObject.Completed = true;
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            // Awarded is the only quote status that includes Service in RemoveRoles; all six use
            // the same SelectRoles.
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.Notes = "Waiting for work order to be generated";

            using var ct = ServiceProviderProvider.DBContext;
            QuoteStatusBiz biz = QuoteStatusBiz.GetBiz(ct);
            AyaNova.Models.QuoteStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating quote status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.QuoteStatus newObject = new AyaNova.Models.QuoteStatus();
            newObject.Name = "In progress";
            newObject.Active = true;
            newObject.Color = "#00FF00FF";
            // In progress is left unlocked and not completed.
            newObject.Completed = false;
            newObject.Locked = false;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.Notes = "In process of completing this quote";

            using var ct = ServiceProviderProvider.DBContext;
            QuoteStatusBiz biz = QuoteStatusBiz.GetBiz(ct);
            AyaNova.Models.QuoteStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating quote status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.QuoteStatus newObject = new AyaNova.Models.QuoteStatus();
            newObject.Name = "Not repairable";
            newObject.Active = true;
            newObject.Color = "#FF0000FF";
            newObject.Completed = true;
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.Notes = "Beyond economical repair";

            using var ct = ServiceProviderProvider.DBContext;
            QuoteStatusBiz biz = QuoteStatusBiz.GetBiz(ct);
            AyaNova.Models.QuoteStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating quote status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            AyaNova.Models.QuoteStatus newObject = new AyaNova.Models.QuoteStatus();
            // New is the other quote status that is neither completed nor locked.
            newObject.Name = "New";
            newObject.Active = true;
            newObject.Color = "#8080FFFF";
            newObject.Completed = false;
            newObject.Locked = false;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.Notes = "New quote required; Sales to complete this Quote for submission";

            using var ct = ServiceProviderProvider.DBContext;
            QuoteStatusBiz biz = QuoteStatusBiz.GetBiz(ct);
            AyaNova.Models.QuoteStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating quote status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }
        {
            AyaNova.Models.QuoteStatus newObject = new AyaNova.Models.QuoteStatus();
            newObject.Name = "Not awarded";
            newObject.Active = true;
            newObject.Color = "#F2F2F2FF";
            // Not awarded is completed and locked and has no notes.
            newObject.Completed = true;
            newObject.Locked = true;
            newObject.SelectRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;
            newObject.RemoveRoles = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting | AuthorizationRoles.Sales;

            using var ct = ServiceProviderProvider.DBContext;
            QuoteStatusBiz biz = QuoteStatusBiz.GetBiz(ct);
            AyaNova.Models.QuoteStatus NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating quote status\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        //=================================== TASK GROUP ==================================

        {
            // Each task group item gets an explicit Sequence, from 1 to 6 in the order the items
            // are added, rather than relying on list position.
            AyaNova.Models.TaskGroup newObject = new AyaNova.Models.TaskGroup();
            newObject.Name = "Clean and inspect Class 7C";
            newObject.Active = true;
            // The notes come from a generated Lorem sentence.
            newObject.Notes = Fake.Lorem.Sentence(null, 3);
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 1, Task = "Open unit" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 2, Task = "Test tinclavic seals" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 3, Task = "Inspect triple-bonded polysium for cracks" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 4, Task = "Verify thickness of zybanium shield" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 5, Task = "Close unit" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 6, Task = "Clean unit and confirm power up" });

            using var ct = ServiceProviderProvider.DBContext;
            TaskGroupBiz biz = TaskGroupBiz.GetBiz(ct);
            AyaNova.Models.TaskGroup NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating TaskGroup\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        {
            // The second task group follows the same pattern, with six items in sequence.
            AyaNova.Models.TaskGroup newObject = new AyaNova.Models.TaskGroup();
            newObject.Name = "Aerostat monitor standard refurb";
            newObject.Active = true;
            newObject.Notes = Fake.Lorem.Sentence(null, 3);
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 1, Task = "Power down unit" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 2, Task = "Open seals" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 3, Task = "Replace central core" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 4, Task = "Test point B, verify +.25" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 5, Task = "Replace seals" });
            newObject.Items.Add(new AyaNova.Models.TaskGroupItem() { Sequence = 6, Task = "Confirm power up" });

            using var ct = ServiceProviderProvider.DBContext;
            TaskGroupBiz biz = TaskGroupBiz.GetBiz(ct);
            AyaNova.Models.TaskGroup NewObject = await biz.CreateAsync(newObject);
            if (NewObject == null)
            {
                var msg = "Seeder::SeedKnownObjects error creating TaskGroup\r\n" + biz.GetErrorsAsString();
                log.LogError(msg);
                throw new System.Exception(msg);
            }
        }

        //=================================== TAX CODE ==================================

        {
            // Three tax codes are created inside one block. Each is saved in its own using
            // context, and its Id is kept in an instance field. The global settings section below
            // reads TCGoods and TCServices.
            AyaNova.Models.TaxCode newObject = new AyaNova.Models.TaxCode();
            newObject.Name = "Services only";
            newObject.Notes = "Example service only tax";
            newObject.Active = true;
            newObject.Tags = RandomTags();

            // The services-only code uses TaxAPct 5 and TaxBPct 0. The goods-only code uses 7 and
            // 0, and the combined code uses 5 and 7. TaxOnTax is false for all three.
            newObject.TaxAPct = 5;
            newObject.TaxBPct = 0;
            newObject.TaxOnTax = false;
            using (var ct = ServiceProviderProvider.DBContext)
            {

                TaxCodeBiz biz = TaxCodeBiz.GetBiz(ct);
                AyaNova.Models.TaxCode NewObject = await biz.CreateAsync(newObject);
                if (NewObject == null)
                {
                    var msg = "Seeder::SeedKnownObjects error creating TaxCode\r\n" + biz.GetErrorsAsString();
                    log.LogError(msg);
                    throw new System.Exception(msg);
                }
                // TCServices is set only after a successful create, because a failed create throws
                // before reaching this line.
                this.TCServices = NewObject.Id;
            }
            // A fresh TaxCode instance is assigned to newObject, so the saved services code is not
            // changed.
            newObject = new AyaNova.Models.TaxCode();
            newObject.Name = "Goods only";
            newObject.Active = true;
            newObject.Notes = "Example goods only tax";
            newObject.Tags = RandomTags();

            newObject.TaxAPct = 7;
            newObject.TaxBPct = 0;
            newObject.TaxOnTax = false;

            using (var ct = ServiceProviderProvider.DBContext)
            {
                TaxCodeBiz biz = TaxCodeBiz.GetBiz(ct);
                AyaNova.Models.TaxCode NewObject = await biz.CreateAsync(newObject);
                if (NewObject == null)
                {
                    var msg = "Seeder::SeedKnownObjects error creating TaxCode\r\n" + biz.GetErrorsAsString();
                    log.LogError(msg);
                    throw new System.Exception(msg);
                }
                // TCGoods later supplies both part tax settings in the global settings.
                this.TCGoods = NewObject.Id;
            }

            newObject = new AyaNova.Models.TaxCode();
            newObject.Name = "Services & Goods";
            newObject.Active = true;
            newObject.Notes = "Example services and goods tax";
            newObject.Tags = RandomTags();

            // The combined code is the only one with a non-zero TaxBPct.
            newObject.TaxAPct = 5;
            newObject.TaxBPct = 7;
            newObject.TaxOnTax = false;

            using (var ct = ServiceProviderProvider.DBContext)
            {
                TaxCodeBiz biz = TaxCodeBiz.GetBiz(ct);
                AyaNova.Models.TaxCode NewObject = await biz.CreateAsync(newObject);
                if (NewObject == null)
                {
                    var msg = "Seeder::SeedKnownObjects error creating TaxCode\r\n" + biz.GetErrorsAsString();
                    log.LogError(msg);
                    throw new System.Exception(msg);
                }
                // TCBoth is stored in an instance field like the other two tax code Ids.
                this.TCBoth = NewObject.Id;
            }
        }

        //=================================== GLOBAL SETTINGS ==========================
        using (var ct = ServiceProviderProvider.DBContext)
        {
            // The global settings are loaded, overwritten field by field, saved and then handed
            // on, all through one context. This section must run after the tax code and vendor
            // blocks, because it reads TCGoods and TCServices and reuses the vendor variable.
            ReportBiz reportBiz = ReportBiz.GetBiz(ct);
            // This fetches the report templates listed for AyaType.WorkOrder.
            var templateList = await reportBiz.GetReportListAsync(AyaType.WorkOrder);
            // VendorIdForSubContractorUser is reassigned to the Id of the first WorkOrder report
            // whose name is exactly Customer Invoice, so from here on it holds a report Id. First
            // throws InvalidOperationException when no report matches, which ends the seeding.
            VendorIdForSubContractorUser = templateList.Where(z => z.Name == "Customer Invoice").Select(z => z.Id).First();

            var biz = GlobalBizSettingsBiz.GetBiz(ct);
            // GetAsync returns the existing settings object. Only the fields assigned below are
            // changed; every other field keeps its loaded value.
            var gbiz = await biz.GetAsync();
            gbiz.Latitude = (decimal)Fake.Address.Latitude();
            gbiz.Longitude = (decimal)Fake.Address.Longitude();
            gbiz.Address = Fake.Address.StreetAddress();
            gbiz.City = Fake.Address.City();
            gbiz.Region = Fake.Address.State();
            gbiz.Country = Fake.Address.Country();

            gbiz.PostAddress = Fake.Address.StreetAddress();
            // As with the seeded head office, the postal city, region and country copy the street
            // values.
            gbiz.PostCity = gbiz.City;
            gbiz.PostRegion = gbiz.Region;
            gbiz.PostCountry = gbiz.Country;

            // One generated zip code fills both PostCode and AddressPostal.
            gbiz.AddressPostal = gbiz.PostCode = Fake.Address.ZipCode();
            gbiz.Phone1 = Fake.Phone.PhoneNumber();
            // Only two phone numbers are set on the settings.
            gbiz.Phone2 = Fake.Phone.PhoneNumber();

            gbiz.WebAddress = Fake.Internet.Protocol() + "://example." + Fake.Internet.DomainSuffix();
            // The same forceEmail rule used for the head office, customer and vendor applies here.
            gbiz.EmailAddress = String.IsNullOrWhiteSpace(forceEmail) ? Fake.Internet.ExampleEmail() : forceEmail;
            // Part purchases and part sales both use the goods-only tax code, while TaxRateSaleId
            // uses the services-only code.
            gbiz.TaxPartPurchaseId = this.TCGoods;
            gbiz.TaxPartSaleId = this.TCGoods;
            gbiz.TaxRateSaleId = this.TCServices;

            // The customer-facing options set below are all switched on.
            gbiz.CustomerAllowCSR = true;

            //Allow CSR to create a new unit
            gbiz.CustomerAllowCreateUnit = true;

            // Every customer notification option set in this group is turned on.
            gbiz.CustomerAllowNotifyCSRAccepted = true;
            gbiz.CustomerAllowNotifyCSRRejected = true;
            gbiz.CustomerAllowNotifyServiceImminent = true;
            gbiz.CustomerAllowNotifyWOCompleted = true;
            gbiz.CustomerAllowNotifyWOCreated = true;
            gbiz.CustomerAllowUserSettings = true;

            //WO viewing
            gbiz.CustomerAllowViewWO = true;
            // The customers' default work order report is the Customer Invoice report Id found
            // above, carried in the reassigned vendor variable.
            gbiz.CustomerDefaultWorkOrderReportId = VendorIdForSubContractorUser;
            gbiz.CustomerAllowWOWiki = true;
            gbiz.CustomerAllowWOAttachments = true;

            // The settings are saved first, and then ServerGlobalBizSettings.Initialize receives
            // the same object, so the stored record and the object passed on hold the same values.
            await biz.PutAsync(gbiz);
            //Initialize the global settings
            ServerGlobalBizSettings.Initialize(gbiz);
        }

    }//SeedKnownObjects

    }//Seeder
}//ns
