/*
 * Migrates data from the local v7 database to a v8 server and reports progress and errors in a
 * progress form. Execute switches the server into migrate mode, clears shared id and name maps,
 * erases the destination data, then exports tag sources before the business objects in a fixed
 * sequence. Exceptions from the main sequence are held rather than rethrown, so the log is still
 * saved to a v8 memo and the server is still reopened after a failure. The form's KeepGoing flag
 * lets the user stop the tag steps early.
 */
using System;
using System.Windows.Forms;
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;
using System.Threading.Tasks;
namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {

        #region Data Migration - Step 1
        /// <summary>
        /// Because the method is async void, the caller regains control at the first await and
        /// cannot observe completion or exceptions. Progress and outcome are visible only through
        /// the form. On a WinForms UI thread, each continuation resumes on that thread, so form
        /// calls after an await stay on it.
        /// </summary>
        public async void Execute()
        {


            // The form is created and shown outside the try so the catch block and the later
            // cleanup steps can always write to it.
            ProgressForm o_WorkForm = null;
            o_WorkForm = new ProgressForm();
            o_WorkForm.Show();
            o_WorkForm.StartedImport();
            // These first lines record the target URL, plugin version and chosen options at the
            // top of the log, which is later saved to the server.
            o_WorkForm.Append("Exporting data to AyaNova server @ " + util.ApiBaseUrl);
            o_WorkForm.Append("V8-Migrate plugin version: " + util.RELEASE_VERSION_STRING);
            o_WorkForm.Append("Option HTTP Timeout: " + util.HTTPCLIENT_TIMEOUT_SECONDS);

            o_WorkForm.Append("Option Migrate assigned docs: " + ExportAssignedDocs);
            o_WorkForm.Append("Option Migrate tag: \"" + ImportTag + "\"");
            o_WorkForm.Append("Option PartNumber format: " + (PartNumberNameCombined ? "COMBINED" : "SEPARATE"));

            // The failure is held here instead of being handled inside the try, so that error
            // reporting, log saving and reopening the server run in one sequence whether or not
            // the export failed.
            Exception lastException = null;
            try
            {
                //Enter migrate mode
                o_WorkForm.Op("Preparing to export....");
                o_WorkForm.Append("Setting v8 Server State to 'Migrate Mode'");
                // Migrate mode is requested before anything is erased or written. A failure here
                // skips every later export step.
                await util.PostAsync("server-state", "{\"serverState\":\"MigrateMode\"}");
                o_WorkForm.SubOp("Pausing 7 seconds to give server time to complete current jobs and settle into migrate mode");
                // This is a fixed wait, not a confirmation, so nothing checks that the server has
                // actually settled before the erase.
                await Task.Delay(7 * 1000);//Wait for server to notice and complete current jobs

                //Reset some static vars
                mSubstitutePartId = 0;
                // These maps and name sets accumulate during a run, so they are cleared before
                // each run. Otherwise a second export in the same session would map v7 ids to v8
                // records that were just erased.
                ResetUniqueUserNames();
                ResetUniqueNames();
                Allv8WarehouseIds.Clear();
                V7ToV8IdMap.Clear();
                V7ToV8WorkOrderItemStatusIdMap.Clear();
                TagMap.Clear();
                LocaleMap.Clear();

                //Used to determine if server rejects upload because file size is too large for destination server spec
                //Initialized to max long value and if smaller
                SmallestFileUploadRejectedAsTooBig = long.MaxValue;

                //Locales -> StandardLocale.cs ->"Add standard set of locales that come out of the box with v8" 
                LocaleMap.Add("English", 1);
                // These fixed ids 1 to 4 are assumed to match the locales that v8 creates by
                // default, so ExportLocales can resolve the standard locales without posting them.
                LocaleMap.Add("Español", 2);
                LocaleMap.Add("Français", 3);
                LocaleMap.Add("Deutsch", 4);

                //Map v7 administrator id to v8 administrator
                V7ToV8IdMap.Add(GZTW.AyaNova.BLL.User.AdministratorID, 1);

                //*** DESTINATION ERASE FIRST
                o_WorkForm.Append("Erasing AyaNova 8 data");
                o_WorkForm.SubOp("Erasing destination server database...");
                await util.PostAsync("license/permanently-erase-all-data", "\"I understand\"");


                //*** TAGS FIRST - needed by other objects
                o_WorkForm.Op("Compiling tags");
                //construct those that belong to a 1:1 type relationship
                if (o_WorkForm.KeepGoing) ExportUnitModelCategories(o_WorkForm);
                // Each tag step checks KeepGoing first, so a cancel in the form skips the
                // remaining tag compilation. The awaited exports below are called without that
                // check in this method.
                if (o_WorkForm.KeepGoing) ExportUnitServiceTypes(o_WorkForm);
                if (o_WorkForm.KeepGoing) ExportWorkorderItemTypes(o_WorkForm);

                //Client region and groups
                if (o_WorkForm.KeepGoing) ExportRegions(o_WorkForm);
                if (o_WorkForm.KeepGoing) ExportClientGroups(o_WorkForm);

                //Construct those that belong to a many:many type relationship
                if (o_WorkForm.KeepGoing) ExportWorkorderCategories(o_WorkForm);

                if (o_WorkForm.KeepGoing) ExportPartCategories(o_WorkForm);

                if (o_WorkForm.KeepGoing) ExportScheduleableUserGroups(o_WorkForm);

                if (o_WorkForm.KeepGoing) ExportDispatchZones(o_WorkForm);

                if (o_WorkForm.KeepGoing) ExportUserSkills(o_WorkForm);

                if (o_WorkForm.KeepGoing) ExportUserCertifications(o_WorkForm);

                //ClientNoteType
                if (o_WorkForm.KeepGoing) ExportClientNoteTypes(o_WorkForm);

                //*** next the business objects
                o_WorkForm.Op("Exporting Business objects");

                //Setting destination server inventory use to match source or things won't import
                V7UseInventory = AyaBizUtils.GlobalSettings.UseInventory;

                //locales
                await ExportLocales(o_WorkForm);

                //Staff users
                await ExportStaffUsers(o_WorkForm);

                //rate table
                await ExportRates(o_WorkForm);

                //tax codes
                await ExportTaxCodes(o_WorkForm);

                //contracts
                await ExportContracts(o_WorkForm);



                //client objects
                await ExportHeadOffices(o_WorkForm);
                await ExportClients(o_WorkForm);

                //vendors
                await ExportVendors(o_WorkForm);

                //loan units
                await ExportLoanItems(o_WorkForm);

                //inventory
                await InitInventory(o_WorkForm);

                //warehouses
                await ExportWarehouses(o_WorkForm);

                //parts
                await ExportParts(o_WorkForm);

                //part assemblies
                await ExportPartAssemblies(o_WorkForm);

                //projects
                await ExportProjects(o_WorkForm);

                //purchase orders
                await ExportPurchaseOrders(o_WorkForm);

                //inventory adjustments
                await ExportInventoryAdjustments(o_WorkForm);

                //units and related objects
                await ExportUnitModels(o_WorkForm);
                // Unit models are exported immediately before units, following the same order the
                // sequence uses elsewhere.
                await ExportUnits(o_WorkForm);

                //users external
                await ExportExternalUsers(o_WorkForm);


                //memos
                await ExportMemos(o_WorkForm);

                //TaskGroups
                await ExportTaskGroups(o_WorkForm);

                //WorkorderStatus
                await ExportWorkorderStatus(o_WorkForm);

                //WorkorderItemPriority
                await ExportWorkOrderItemPriorities(o_WorkForm);

                //Quotes
                await ExportQuotes(o_WorkForm);

                //PMs
                await ExportPMs(o_WorkForm);

                //Work Orders
                await ExportServiceWorkorders(o_WorkForm);

                //Meter readings
                await ExportUnitMeterReadings(o_WorkForm);

                //Schedule markers
                await ExportScheduleMarkers(o_WorkForm);

                //Client service requests
                await ExportClientServiceRequests(o_WorkForm);

                //Inventory syncronization
                await SynchronizeInventory(o_WorkForm);

                //Global settings
                await ExportGlobalSettings(o_WorkForm);

                //Regional wiki
                //Must be after export global settings to do this
                await ExportGlobalRegionalWiki(o_WorkForm);




                // A cancel sets no exception, so a cancelled run logs this line and then still
                // ends with "Export completed" further down.
                if (!o_WorkForm.KeepGoing)
                {
                    o_WorkForm.Append("Export cancelled before completing");
                    o_WorkForm.Op("");
                }


            }
            catch (Exception e)
            {
                // Any exception ends the main sequence at the failing step, and no later export
                // runs.
                lastException = e;
            }
            if (lastException != null)
            {
                o_WorkForm.Append("ERROR, During operation:");
                // LastOp and LastSubOp hold the most recent Op and SubOp text, which pins the
                // failure to a step, for example "Exporting Business objects" plus the
                // sub-operation in progress.
                o_WorkForm.Append(o_WorkForm.LastOp + ", " + o_WorkForm.LastSubOp);
                o_WorkForm.Append("Export failed with error:");
                o_WorkForm.Append(lastException.Message);
                o_WorkForm.Append("StackTrace:");
                o_WorkForm.Append(lastException.StackTrace);

                // Only one level of inner exception is written out. Deeper nested causes do not
                // appear in the log.
                if (lastException.InnerException != null)
                {
                    o_WorkForm.Append("Inner error:");
                    o_WorkForm.Append(lastException.InnerException.Message);
                    o_WorkForm.Append("Inner StackTrace:");
                    o_WorkForm.Append(lastException.InnerException.StackTrace);
                }
            }

            // FinishedImport runs on both the success and failure paths, before the log is saved.
            o_WorkForm.FinishedImport();

            //Save the running log
            try
            {
                o_WorkForm.Op("Saving export log to v8 memo for SuperUser...");
                // The log is posted after the error details have been appended, so the memo
                // contains the failure report.
                await PostExportLogToV8(o_WorkForm);
                o_WorkForm.Append("Log and help links saved in v8 Memo to SuperUser account (Home->Memos)");

            }
            catch (Exception e)
            {
                // A failure to save the log is reported but does not change lastException, so the
                // final verdict reflects only the export itself.
                o_WorkForm.Append("ERROR creating export log Memo for SuperUser:");
                o_WorkForm.Append(e.Message);
                if (e.InnerException != null)
                {
                    o_WorkForm.Append("Inner error:");
                    o_WorkForm.Append(e.InnerException.Message);
                    o_WorkForm.Append("Inner StackTrace:");
                    o_WorkForm.Append(e.InnerException.StackTrace);
                }
            }




            //Re-open ayanova 8
            try {
                o_WorkForm.Append("Setting v8 Server State to 'Open'");
                // Open is requested even when the export failed or was cancelled, so the run does
                // not leave the server in the migrate mode set at the start. An error here is only
                // logged.
                await util.PostAsync("server-state", "{\"serverState\":\"Open\"}");
            }
            catch (Exception e)
            {
                o_WorkForm.Append("ERROR setting v8 server state to 'Open':");
                o_WorkForm.Append(e.Message);
                if (e.InnerException != null)
                {
                    o_WorkForm.Append("Inner error:");
                    o_WorkForm.Append(e.InnerException.Message);
                    o_WorkForm.Append("Inner StackTrace:");
                    o_WorkForm.Append(e.InnerException.StackTrace);
                }
            }


            o_WorkForm.Append("###################################");
            o_WorkForm.Append("###################################");
            // The verdict depends only on lastException. Failures in the memo or server-state
            // steps do not turn it into FAILED.
            if (lastException == null)
                o_WorkForm.Append("Export completed");
            else
                o_WorkForm.Append("Export ** FAILED **");
            // Both labels are cleared at the end, so the form no longer shows a step as in
            // progress.
            o_WorkForm.Op("");
            o_WorkForm.SubOp("");
        }



        #endregion step 1
    }
}
