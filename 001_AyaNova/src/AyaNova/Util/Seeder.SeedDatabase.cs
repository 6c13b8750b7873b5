/*
 * Fills an empty database that runs on a trial license with generated sample data, at one of five
 * sizes. The method first checks the license, that the database is empty and that the time-zone
 * offset is in range. It then switches the API server to ops-only, raises the global SEEDING flag,
 * logs a start event and seeds the standard objects. Next it runs the chosen level's fixed
 * sequence of seed calls and copies logo images from disk when their folder exists. Errors go to
 * the application log and, when a job id was given, to the job log before being rethrown. In every
 * case the finally block puts the server state back to what it was on entry.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.Util
{
    public partial class Seeder
    {

        //seed the database, call with level
        /// <summary>
        /// Seeds database
        /// </summary>
        /// <param name="slevel">Level to seed</param>
        /// <param name="JobId">Job id or empty guid for none</param>
        /// <param name="forceEmail">empty or email of account to force the password reset email to for testing</param>
        /// <param name="appendPassword">empty or password to append to end of generated passwords</param>
        /// <param name="e2e">True if an e2e automated test run - these always use the trial key
        /// the reason for this is that the bulk seeding to the test database eats up ALL the credit
        /// in a trial key and causes failures, so it's much easier to just permit it for any e2e test run.
        /// </param>
        public async Task SeedDatabaseAsync(Seeder.Level.SeedLevel slevel, System.Guid JobId, decimal timeZoneOffset, string forceEmail, string appendPassword, bool e2e = false)
        {
            // Job logging is on only when the caller passed a real job id. Guid.Empty means no
            // job, so LogStatusAsync and the catch block get this flag and skip writing to the job
            // log.
            bool LogJob = JobId != System.Guid.Empty;
            // Stored in an instance field before any check runs, so it is already set for every
            // seeding helper called later in this run.
            _e2e = e2e;
            var log = ApplicationLogging.CreateLogger("Seeder");
            //Get server management object
            var apiServerState = (ApiServerState)ServiceProviderProvider.Provider.GetService(typeof(ApiServerState));
            // The server state and its reason are captured before the try block. This lets the
            // finally block restore them even when a validation check throws before the state has
            // been changed.
            var wasServerState = apiServerState.GetState();
            // The reason text is kept along with the state because SetState at the end takes both
            // values back together.
            string wasReason = apiServerState.Reason;

            // Every path from here on, including the validation throws, runs through the catch and
            // finally blocks below.
            try
            {
                // The status text is built once and used twice: for the first progress message and
                // as the text of the start event logged later. For example, level Small with
                // offset -8 gives "Seeding data, level Small, time zone offset -8".
                string StatusMsg = (@"Seeding data, level " + slevel.ToString() + @", time zone offset " + timeZoneOffset.ToString());
                // This first progress message is written before any check, so a failed run still
                // shows which level and offset were requested.
                await LogStatusAsync(JobId, LogJob, log, StatusMsg);

                //must be demo or trial license
                if (!AyaNova.Core.License.ActiveKey.TrialLicense)
                {
                    // The message includes the license details so the log shows why seeding was
                    // refused. It is recorded through LogStatusAsync here, and the catch block
                    // logs the exception again before rethrowing it.
                    string msg = "This database has a registered license key so it can't be seeded: " + AyaNova.Core.License.LicenseInfoLogFormat;
                    await LogStatusAsync(JobId, LogJob, log, msg);
                    // Nothing has been changed yet at this point, so the finally block only writes
                    // back the original state and clears a flag that was never set.
                    throw new System.NotSupportedException(msg);
                }

                //must be empty database
                bool e;
                // This short-lived context is used only for the emptiness check and is disposed
                // before seeding starts. Every later step opens its own context.
                using (var ct = ServiceProviderProvider.DBContext)
                {
                    //Must be an empty database
                    e = await AyaNova.Util.DbUtil.DBIsEmptyAsync(ct, log);
                    // Seeding goes ahead only when DBIsEmptyAsync reports true. Any other result
                    // is logged and stops the run before the server state changes.
                    if (!e)
                    {
                        string msg = "Current database is not empty.  Only an empty database can be seeded.";
                        await LogStatusAsync(JobId, LogJob, log, msg);
                        // The same exception type is used for all three precondition failures, so
                        // a caller cannot tell them apart by type, only by message.
                        throw new System.NotSupportedException(msg);
                    }
                }
                //Must be valid timezone
                if (timeZoneOffset > 14 || timeZoneOffset < -12)
                {
                    string msg = "Time zone offset \"" + timeZoneOffset.ToString() + "\" is not valid";
                    await LogStatusAsync(JobId, LogJob, log, msg);
                    throw new System.NotSupportedException(msg);
                }

                // The offset is stored in the field only after it has passed the range check, so
                // seeding helpers never see an out-of-range value.
                TimeZoneOffset = timeZoneOffset;

                //Set server to ops only, important that seeding is the only thing operating during this time
                apiServerState.SetOpsOnly("Seeding database");
                //stop the job scheduler from doing anything (done after state to make sure current jobs are done)
                ServerBootConfig.SEEDING = true;

                //LOG START TIME
                using (var ct = ServiceProviderProvider.DBContext)
                {
                    // The start event records StatusMsg as a SeedDatabase event under the Global
                    // type. It is written in its own context after the server is set to ops-only
                    // and before any sample objects exist.
                    await AyaNova.Biz.EventLogProcessor.LogEventToDatabaseAsync(new AyaNova.Models.Event(1, 0, AyaNova.Biz.AyaType.Global, AyaNova.Biz.AyaEvent.SeedDatabase, StatusMsg), ct);
                }

                //Set server state
                apiServerState.SetOpsOnly("Seeding database with sample data");
                //Create the standard objects that are always in a database (such as event log/priority levels/UnitOfMeasure etc)
                await SeedKnownObjectsAsync(log, forceEmail, appendPassword);
                // The switch has no default case. A level not listed here seeds only the standard
                // objects above and the logo below, and still reports success.
                switch (slevel)
                {
                    // Each case follows the same order: users first, then vendors, unit models,
                    // customers and head offices, then the other object types, and work orders
                    // last. Only the counts change between levels.
                    case Level.SeedLevel.Small:
                        // Progress messages go through LogStatusAsync with the same LogJob flag,
                        // so they reach the job log only when a job id was supplied.
                        await LogStatusAsync(JobId, LogJob, log, "Seeding SMALL sample data....");
                        // The stopwatch measures only this level's seed calls. It does not include
                        // the standard objects seeded before the switch or the logo step after it.
                        var watchSmall = new System.Diagnostics.Stopwatch();
                        watchSmall.Start();
                        // In each SeedUserAsync call the first number is how many users get that
                        // role mix. Roles are flag values combined with bitwise OR, and every call
                        // in every case passes forceDisableAccount true. The Small level creates 4
                        // users in total (1 + 1 + 2).
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.BizAdmin | Biz.AuthorizationRoles.Service | Biz.AuthorizationRoles.Inventory | Biz.AuthorizationRoles.OpsAdmin, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.Service | Biz.AuthorizationRoles.Inventory | Biz.AuthorizationRoles.Accounting, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Tech, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedVendorAsync(log, 10, forceEmail);
                        await SeedUnitModelAsync(log, 10);
                        // Customer and head-office seeding also receive the level, not just a
                        // count, along with the email and password options used for any accounts
                        // they create.
                        await SeedCustomerAsync(log, 25, slevel, forceEmail, appendPassword);
                        await SeedHeadOfficeAsync(log, 10, slevel, forceEmail, appendPassword);
                        await SeedVendorAsync(log, 10, forceEmail);
                        await SeedProjectAsync(log, 3);
                        await SeedServiceRateAsync(log, 5);
                        await SeedTravelRateAsync(log, 3);
                        await SeedLoanLoanUnitAsync(log, 5);
                        await SeedCustomerServiceRequestAsync(log, 5, forceEmail, appendPassword);
                        await SeedPartWarehouseAsync(log, 5);
                        // Only the first number changes between levels (20 here, up to 10000 for
                        // Huge and Mega). The second argument is 1000 at every level.
                        await SeedPartAsync(log, 20, 1000);
                        await SeedPartAssemblyAsync(log, 5);
                        await SeedPurchaseOrderAsync(log, 10);
                        await SeedQuoteAsync(log, 5);
                        await SeedPMAsync(log, 3);
                        // Work orders are the only seed call driven by the level alone, with no
                        // count argument.
                        await SeedWorkOrderAsync(log, slevel);
                        watchSmall.Stop();
                        // The elapsed time is formatted by DateUtil.FormatTimeSpan and reported
                        // through the same job-aware logging as the other messages.
                        await LogStatusAsync(JobId, LogJob, log, "Small level sample data seeded in " + AyaNova.Util.DateUtil.FormatTimeSpan(watchSmall.Elapsed));
                        break;
                    // The Medium level creates 17 users in total (1+1+1+5+1+3+2+1+1+1), 500
                    // customers and 20 head offices.
                    case Level.SeedLevel.Medium:
                        await LogStatusAsync(JobId, LogJob, log, "Seeding MEDIUM sample data....");
                        var watchMedium = new System.Diagnostics.Stopwatch();
                        watchMedium.Start();
                        // From Medium up, each level adds single-role accounts such as OpsAdmin
                        // alone, along with subcontractor and sales users that Small does not
                        // create.
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.OpsAdmin, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.BizAdmin | Biz.AuthorizationRoles.OpsAdminRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted | Biz.AuthorizationRoles.OpsAdminRestricted | Biz.AuthorizationRoles.SalesRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 5, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Tech, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.SubContractor, Biz.UserType.ServiceContractor, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 3, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.Sales, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.Service | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Inventory, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.Accounting, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedVendorAsync(log, 50, forceEmail);
                        await SeedUnitModelAsync(log, 20);
                        await SeedCustomerAsync(log, 500, slevel, forceEmail, appendPassword);
                        await SeedHeadOfficeAsync(log, 20, slevel, forceEmail, appendPassword);
                        await SeedProjectAsync(log, 5);
                        await SeedServiceRateAsync(log, 10);
                        await SeedTravelRateAsync(log, 5);
                        await SeedLoanLoanUnitAsync(log, 10);
                        await SeedCustomerServiceRequestAsync(log, 10, forceEmail, appendPassword);
                        await SeedPartWarehouseAsync(log, 10);
                        await SeedPartAsync(log, 100, 1000);
                        await SeedPartAssemblyAsync(log, 5);
                        await SeedPurchaseOrderAsync(log, 30);
                        await SeedQuoteAsync(log, 5);
                        await SeedPMAsync(log, 3);
                        await SeedWorkOrderAsync(log, slevel);
                        watchMedium.Stop();
                        await LogStatusAsync(JobId, LogJob, log, "MEDIUM level sample data seeded in " + AyaNova.Util.DateUtil.FormatTimeSpan(watchMedium.Elapsed));
                        break;
                    // The Large level creates 85 users across 14 role groups, 1000 customers and
                    // 40 head offices. It also adds TechRestricted and SubContractorRestricted
                    // users.
                    case Level.SeedLevel.Large:
                        await LogStatusAsync(JobId, LogJob, log, "Seeding LARGE sample data....");
                        var watchLarge = new System.Diagnostics.Stopwatch();
                        watchLarge.Start();
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.OpsAdmin, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.BizAdmin | Biz.AuthorizationRoles.OpsAdminRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 5, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted | Biz.AuthorizationRoles.OpsAdminRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 8, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Tech, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.TechRestricted, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.SubContractor, Biz.UserType.ServiceContractor, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.SubContractorRestricted, Biz.UserType.ServiceContractor, forceEmail, appendPassword, forceDisableAccount: true);
                        // This is the largest user group at this level: 30 of the 85 users have
                        // the restricted service and inventory roles.
                        await SeedUserAsync(log, 30, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 10, Biz.AuthorizationRoles.Sales, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 5, Biz.AuthorizationRoles.SalesRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 5, Biz.AuthorizationRoles.Service | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 5, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Inventory, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 5, Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 5, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.Accounting, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedVendorAsync(log, 100, forceEmail);
                        await SeedUnitModelAsync(log, 40);
                        await SeedCustomerAsync(log, 1000, slevel, forceEmail, appendPassword);
                        await SeedHeadOfficeAsync(log, 40, slevel, forceEmail, appendPassword);
                        await SeedProjectAsync(log, 10);
                        await SeedServiceRateAsync(log, 20);
                        await SeedTravelRateAsync(log, 10);
                        await SeedLoanLoanUnitAsync(log, 20);
                        await SeedCustomerServiceRequestAsync(log, 20, forceEmail, appendPassword);
                        await SeedPartWarehouseAsync(log, 20);
                        await SeedPartAsync(log, 200, 1000);
                        await SeedPartAssemblyAsync(log, 5);
                        await SeedPurchaseOrderAsync(log, 50);
                        await SeedQuoteAsync(log, 5);
                        await SeedPMAsync(log, 3);
                        await SeedWorkOrderAsync(log, slevel);
                        watchLarge.Stop();
                        await LogStatusAsync(JobId, LogJob, log, "LARGE level sample data seeded in " + AyaNova.Util.DateUtil.FormatTimeSpan(watchLarge.Elapsed));
                        break;
                    // The Huge level creates 730 users in total. 500 of them come from the
                    // restricted service and inventory group on the line marked below.
                    case Level.SeedLevel.Huge:
                        await LogStatusAsync(JobId, LogJob, log, "Seeding HUGE sample data....");
                        var watchHuge = new System.Diagnostics.Stopwatch();
                        watchHuge.Start();
                        await SeedUserAsync(log, 10, Biz.AuthorizationRoles.OpsAdmin, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 10, Biz.AuthorizationRoles.BizAdmin | Biz.AuthorizationRoles.OpsAdminRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted | Biz.AuthorizationRoles.OpsAdminRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 15, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Tech, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.TechRestricted, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.SubContractor, Biz.UserType.ServiceContractor, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.SubContractorRestricted, Biz.UserType.ServiceContractor, forceEmail, appendPassword, forceDisableAccount: true);
                        // This single call adds 500 users, far more than any other group, so it
                        // dominates user seeding time at this level.
                        await SeedUserAsync(log, 500, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 60, Biz.AuthorizationRoles.Sales, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 10, Biz.AuthorizationRoles.SalesRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.Service | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 40, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Inventory, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.Accounting, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        // Counts jump sharply at this level: 5000 vendors, 10000 customers, 10000
                        // parts and 1000 purchase orders, compared with 100, 1000, 200 and 50 at
                        // Large.
                        await SeedVendorAsync(log, 5000, forceEmail);
                        await SeedUnitModelAsync(log, 400);
                        await SeedCustomerAsync(log, 10000, slevel, forceEmail, appendPassword);
                        await SeedHeadOfficeAsync(log, 500, slevel, forceEmail, appendPassword);
                        await SeedProjectAsync(log, 1000);
                        await SeedServiceRateAsync(log, 200);
                        await SeedTravelRateAsync(log, 100);
                        await SeedLoanLoanUnitAsync(log, 200);
                        await SeedCustomerServiceRequestAsync(log, 200, forceEmail, appendPassword);
                        await SeedPartWarehouseAsync(log, 200);
                        await SeedPartAsync(log, 10000, 1000);
                        await SeedPartAssemblyAsync(log, 500);
                        await SeedPurchaseOrderAsync(log, 1000);
                        await SeedQuoteAsync(log, 10);
                        await SeedPMAsync(log, 3);
                        await SeedWorkOrderAsync(log, slevel);
                        watchHuge.Stop();
                        await LogStatusAsync(JobId, LogJob, log, "HUGE level sample data seeded in " + AyaNova.Util.DateUtil.FormatTimeSpan(watchHuge.Elapsed));
                        break;
                    // Mega makes the same calls with the same counts as Huge, line for line. Only
                    // the progress messages and the stopwatch name differ.
                    case Level.SeedLevel.Mega:
                        await LogStatusAsync(JobId, LogJob, log, "Seeding MEGA sample data....");
                        var watchMega = new System.Diagnostics.Stopwatch();
                        watchMega.Start();
                        await SeedUserAsync(log, 10, Biz.AuthorizationRoles.OpsAdmin, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 10, Biz.AuthorizationRoles.BizAdmin | Biz.AuthorizationRoles.OpsAdminRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted | Biz.AuthorizationRoles.OpsAdminRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 15, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Tech, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.TechRestricted, Biz.UserType.Service, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 2, Biz.AuthorizationRoles.SubContractor, Biz.UserType.ServiceContractor, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 1, Biz.AuthorizationRoles.SubContractorRestricted, Biz.UserType.ServiceContractor, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 500, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 60, Biz.AuthorizationRoles.Sales, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 10, Biz.AuthorizationRoles.SalesRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.Service | Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 40, Biz.AuthorizationRoles.ServiceRestricted | Biz.AuthorizationRoles.Inventory, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.InventoryRestricted, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedUserAsync(log, 20, Biz.AuthorizationRoles.BizAdminRestricted | Biz.AuthorizationRoles.Accounting, Biz.UserType.NotService, forceEmail, appendPassword, forceDisableAccount: true);
                        await SeedVendorAsync(log, 5000, forceEmail);
                        await SeedUnitModelAsync(log, 400);
                        await SeedCustomerAsync(log, 10000, slevel, forceEmail, appendPassword);
                        await SeedHeadOfficeAsync(log, 500, slevel, forceEmail, appendPassword);
                        await SeedProjectAsync(log, 1000);
                        await SeedServiceRateAsync(log, 200);
                        await SeedTravelRateAsync(log, 100);
                        await SeedLoanLoanUnitAsync(log, 200);
                        await SeedCustomerServiceRequestAsync(log, 200, forceEmail, appendPassword);
                        await SeedPartWarehouseAsync(log, 200);
                        await SeedPartAsync(log, 10000, 1000);
                        await SeedPartAssemblyAsync(log, 500);
                        await SeedPurchaseOrderAsync(log, 1000);
                        await SeedQuoteAsync(log, 10);
                        await SeedPMAsync(log, 3);
                        await SeedWorkOrderAsync(log, slevel);
                        watchMega.Stop();
                        await LogStatusAsync(JobId, LogJob, log, "MEGA level sample data seeded in " + AyaNova.Util.DateUtil.FormatTimeSpan(watchMega.Elapsed));
                        break;
                }



                //Seed logo if exists on disk already
                string LogoFilesPath = System.IO.Path.Combine(ServerBootConfig.AYANOVA_CONTENT_ROOT_PATH, "resource", "rpt", "stock-report-templates");
                // Only the folder's existence is checked. If any of the three image files is
                // missing, File.ReadAllBytes throws, and the catch block logs the error and fails
                // the whole run.
                if (System.IO.Directory.Exists(LogoFilesPath))
                {
                    using (var ct = ServiceProviderProvider.DBContext)
                    {
                        // The first Logo row is reused if one exists, so this step updates at most
                        // that one row.
                        var logo = await ct.Logo.FirstOrDefaultAsync();
                        if (logo == null)
                        {
                            // A new logo row is added and saved before its image fields are filled
                            // in. The image bytes are then written by a second save further down.
                            logo = new Logo();
                            ct.Logo.Add(logo);
                            await ct.SaveChangesAsync();
                        }
                        // Each size slot is filled from a file with matching pixel dimensions:
                        // Small from 150x50, Medium from 300x100 and Large from 600x200. Each
                        // slot's type is set to image/png.
                        logo.Small = System.IO.File.ReadAllBytes(System.IO.Path.Combine(LogoFilesPath, "150x50.png"));
                        logo.SmallType = "image/png";
                        logo.Medium = System.IO.File.ReadAllBytes(System.IO.Path.Combine(LogoFilesPath, "300x100.png"));
                        logo.MediumType = "image/png";
                        logo.Large = System.IO.File.ReadAllBytes(System.IO.Path.Combine(LogoFilesPath, "600x200.png"));
                        logo.LargeType = "image/png";
                        // This save stores all three images and their types on the row that was
                        // found or created above.
                        await ct.SaveChangesAsync();
                    }
                }







                // The success message is reached only when no step above threw.
                await LogStatusAsync(JobId, LogJob, log, "Seeding completed successfully");

            }
            catch (Exception ex)
            {
                // Every failure is logged here with the full exception, including the precondition
                // refusals that were already reported through LogStatusAsync.
                log.LogError(ex, "Seeder:SeedDatabase error during ops");
                if (LogJob)
                {
                    // The job log gets only the exception message, after a CRLF line break, and
                    // only when a job id was supplied.
                    await Biz.JobsBiz.LogJobAsync(JobId, "Seeder:SeedDatabase error during ops\r\n" + ex.Message);
                }
                // A bare throw rethrows the same exception with its original stack trace, so the
                // caller sees the real point of failure.
                throw;
            }
            finally
            {
                //Set server state back to what it was
                ServerBootConfig.SEEDING = false;
                // The finally block runs on success, on failure and on validation refusals alike.
                // The SEEDING flag is cleared before the server state is restored.
                log.LogInformation("Seeder: setting server state back to " + wasServerState.ToString());
                // The state and reason captured on entry are restored together, which undoes both
                // ops-only changes made during the run.
                apiServerState.SetState(wasServerState, wasReason);
            }
        }

    }
}
