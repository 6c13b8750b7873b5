using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Data;
using System.Windows.Forms;

using System.Drawing;
using System.Diagnostics;

using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    partial class V8 : IAyaNovaPlugin
    {

        #region Properties

        const long AYANOVA_SERVER_MAX_ATTACH_SIZE_LIMIT = 10737418241;  //AyaNova server is set for 10gb max file attachment limit, this if for client side export, exporting dumps to file and then attaches in chunks so could be larger
        System.Resources.ResourceManager resman;
        static List<RootObjectTypes> ObjectsWeCanDealWith;
        public string PluginName { get { return "V8 Migrate"; } }
        public string PluginVersion { get { return "8.0.5"; } }
        public string About { get { return "AyaNova V8 migrate plugin"; } }
        long EventLogSubstituteUserId;
        bool ExportAssignedDocs;
        long ClosedWorkOrderStatus;
        long ServiceCompletedWorkOrderStatus;
        bool V7UseInventory;
        public Guid PluginID { get { return new Guid("{BD608E8A-820C-46D1-9D81-4CCB6E71B213}"); } }
        public System.Drawing.Image PluginSmallIcon { get { return Resource1.Dump16; } }
        public System.Drawing.Image PluginLargeIcon { get { return Resource1.Dump32; } }
        public System.Resources.ResourceManager AyaNovaResourceManager { get { return resman; } set { resman = value; } }

        private long mSubstitutePartId = 0;
        #endregion
        #region Init Shutdown
        public bool Initialize(Version AyaNovaVersion, LocalizedTextTable localizedText)
        {
            if (AyaNovaVersion.Major < 7)
            {
                MessageBox.Show("The V8 migrate plugin requires AyaNova version 7.6 or newer");

                return false;
            }
            if (AyaNovaVersion.Minor < 6)
            {
                MessageBox.Show("The V8 migrate plugin requires AyaNova version 7.6 or newer");

                return false;
            }
            util.LocaleText = localizedText;
            // The menu is offered only for the Nothing object type, so the command shows up where
            // no business object is selected and never on a record.
            ObjectsWeCanDealWith = new List<RootObjectTypes>();
            ObjectsWeCanDealWith.Add(RootObjectTypes.Nothing);
            //SUCCESS
            return true;
        }
        //--------------------------------------------
        public void Close() { }
        #endregion
        #region Menus
        public bool SingleObjectMenuShow(RootObjectTypes objectType)
        {
            return ObjectsWeCanDealWith.Contains(objectType);
        }
        //---------------------------------------------
        public bool MultipleObjectsMenuShow(RootObjectTypes objectType)
        {
            return false;
        }
        //---------------------------------------------
        public List<AyaNovaPluginMenuItem> SingleObjectMenuOptions(RootObjectTypes objectType, object ayaNovaObject)
        {
            // For any other type, null means no menu items.
            if (!ObjectsWeCanDealWith.Contains(objectType))
                return null;
            return new List<AyaNovaPluginMenuItem>(new AyaNovaPluginMenuItem[]
			{
				new AyaNovaPluginMenuItem("V8 Migrate", "Migrate to AyaNova 8 server", null, null)
			});
        }
        //---------------------------------------------
        public List<AyaNovaPluginMenuItem> MultipleObjectsMenuOptions(RootObjectTypes objectType)
        {
            return null;
        }
        //---------------------------------------------
        public bool CommandSelectedForList(string commandKey, RootObjectTypes objectType, List<Guid> objectIDList, object listObject)
        {
            return false;
        }
        #endregion
        #region MainCode
        //---------------------------------------------
        public void CommandSelectedForSingleObject(string commandKey, RootObjectTypes objectType, object ayaNovaObject)
        {

            //Set static string for version so I can reference above 
            util.RELEASE_VERSION_STRING = this.PluginVersion;

            // Only the administrator may run the migration, and this check comes before any dialog
            // or network setup.
            if (!User.CurrentUserIsAnAdministrator)
            {
                MessageBox.Show("This action can only be done by the AyaNova Administrator account");
                return;
            }
            // In a multi-user connection, the user is warned to log out other users and stop the
            // generator service, because changes made during the export would leave the copied
            // data inconsistent. The warning does not stop the migration.
            if (!AyaBizUtils.AyaNovaConnectionSetting.SingleUserConnection)
            {
                MessageBox.Show("** WARNING: before proceeding ensure no other users are logged into AyaNova to ensure the integrity of your exported data.  Failing to do so *will* result in damaged data. ***");
                MessageBox.Show("** WARNING: before proceeding make sure your AyaNova Generator service is STOPPED to ensure the integrity of your exported data.  Failing to do so *will* result in damaged data. ***");
            }

            var AuthForm = new Auth();
            var AuthResult = AuthForm.ShowDialog();
            // Cancelling either the login form or the options form ends the command before any
            // option is read or the HTTP client is built.
            if (AuthResult == DialogResult.Cancel)
                return;

            var OptionsForm = new Opt();
            var OptionsResult = OptionsForm.ShowDialog();
            if (OptionsResult == DialogResult.Cancel)
                return;

            //Gather up options from client
            ExportAssignedDocs = OptionsForm.ExportAssignedDocs;
            PartNumberNameCombined = OptionsForm.PartNumberNameCombined;
            // The tag entered by the user is normalized once here and then reused for every record
            // it is added to.
            ImportTag = util.NormalizeTag(OptionsForm.Tags);
            // The timeout has to be set before InitClient, which creates the client that uses it.
            util.HTTPCLIENT_TIMEOUT_SECONDS = OptionsForm.HTTPTimeOut;

            //Any other hardcoded startup stuff here
            util.InitClient();

            MessageBox.Show("- Migration will stop and fail immediately if you login to the AyaNova 8 server before migration has completed.\r\n\r\n- Older data may contain unexpected values requiring a work-around to migrate.\r\nIf this happens contact Support with the migration log for assistance.", "Note");

            // Two separate Yes answers are required, because the destination database is erased
            // when the migration starts.
            if (MessageBox.Show("Warning: if you continue the AyaNova 8 destination server's database will be erased.\r\nAre you sure you want to continue?", "Erase data warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            if (MessageBox.Show("Last chance: the next step will start migration and the AyaNova 8 target server's data will be erased.\r\nAre you sure you want to proceed?", "Continue migration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            Execute();

        }

        //ID Maps
        private void Addv7v8IdMap(Guid v7id, long v8id)
        {
            if (V7ToV8IdMap.ContainsKey(v7id))
                throw new Exception("Error: AddMap - v7id already mapped previously, id is " + v7id.ToString());
            V7ToV8IdMap.Add(v7id, v8id);
        }
        //---------------------------------------------
        private void Addv7v8WorkOrderItemStatusIdMap(Guid v7id, long v8id)
        {
            if (V7ToV8WorkOrderItemStatusIdMap.ContainsKey(v7id))
                throw new Exception("Error: V7ToV8WorkOrderItemStatusIdMap - v7id already mapped previously, id is " + v7id.ToString());
            V7ToV8WorkOrderItemStatusIdMap.Add(v7id, v8id);
        }
        //---------------------------------------------
        private long? Getv7v8WorkOrderItemStatusIdNullOk(Guid id)
        {
            // An empty id, or one that is not one of the two mapped statuses, gives null, which
            // means "no status".
            if (id == Guid.Empty)
                return null;
            if (!V7ToV8WorkOrderItemStatusIdMap.ContainsKey(id))
            {
                //Missing status ID not checked here because we don't export it since we don't track this here - it's in the server settings record
                return null;
            }

            return V7ToV8WorkOrderItemStatusIdMap[id];
        }
        //---------------------------------------------
        private bool IsDuplicatev7v8IdMapItem(Guid v7id, string name, ProgressForm progress)
        {
            if (V7ToV8IdMap.ContainsKey(v7id))
            {
                progress.Append("DUPLICATE: " + name + " - has duplicate ID, not exported");
                return true;
            }
            return false;
        }
        //---------------------------------------------
#if V7_CONVERTER_DESIGN // repeats of V8.IdMap's id-map helpers and the second design's CreateSubstitute: kept out of the build (V8.IdMap, V8.Substitutes build)
        private async Task<long> Getv7v8IdMap(Guid id, RootObjectTypes desiredType, bool allowPatch = true, bool doNotFail = true, long? extraV8Id = null)
        {
            // An empty V7 id returns 0 when doNotFail is true and throws otherwise. With doNotFail
            // true, which is the default, an id that is not mapped also returns 0 and never
            // creates a substitute. Callers must therefore treat 0 as "no reference".
            if (id == Guid.Empty)
            {
                if (doNotFail)
                    return 0;
                throw new Exception("Error: MissingLookup (Value is 0) - AddMap - id is empty for type " + desiredType.ToString());
            }

            // A substitute record is only created when doNotFail is false. CreateSubstitute posts
            // a placeholder to V8 and adds it to the map, so the lookup on the next line succeeds.
            if (!V7ToV8IdMap.ContainsKey(id))
            {
                if (doNotFail)
                    return 0;
                await CreateSubstitute(id, desiredType, extraV8Id);
            }

            return V7ToV8IdMap[id];
        }

        /// <summary>
        /// This is the nullable form of Getv7v8IdMap. It returns null where the other returns 0,
        /// and its doNotFail defaults to false, so by default a missing id throws or creates a
        /// substitute instead of returning null.
        /// </summary>
        private async Task<long?> Getv7v8IdMapNullOk(Guid id, RootObjectTypes desiredType, bool allowPatch = true, bool doNotFail = false, long? extraV8Id = null)
        {
            if (id == Guid.Empty)
            {
                if (doNotFail)
                    return null;
                throw new Exception("Error: MissingLookup (Value is Null) - AddMap - id is empty for type " + desiredType.ToString());
            }

            if (!V7ToV8IdMap.ContainsKey(id))
            {
                if (doNotFail)
                    return null;
                await CreateSubstitute(id, desiredType, extraV8Id);
            }

            return V7ToV8IdMap[id];
        }

        //UserId is a special case because some fields in the database, notably LockOwnerUserId can never be 0 and we need to 
        //mark them as the event log substitute user instead if it was deleted since the export can result
        //in non nullabe columns having zero in them
        async Task<long> Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(Guid id)
        {
            if (id == Guid.Empty)
                return EventLogSubstituteUserId;

            if (!V7ToV8IdMap.ContainsKey(id))
                return EventLogSubstituteUserId;
            else
                return V7ToV8IdMap[id];
        }
        //---------------------------------------------
        async Task CreateSubstitute(Guid id, RootObjectTypes desiredType, long? extraV8Id = null)
        {
            switch (desiredType)
            {
                case RootObjectTypes.PartWarehouse:
                    {
                        //Need to create a new Warehouse and add to map
                        V7Warehouse new_warehouse = new V7Warehouse();
                        new_warehouse.Name = "MISSING V7 PARTWAREHOUSE DATA";
                        // The placeholder warehouse is created inactive, so users cannot pick it
                        // for new stock.
                        new_warehouse.Active = false;
                        // A new GUID is used as the V8 source id so that the placeholder does not
                        // collide with a real V7 id. The missing V7 id is still the key in the
                        // map.
                        Guid substitute_assigned_id = Guid.NewGuid();
                        var new_V8_warehouse = new Warehouse(new_warehouse, substitute_assigned_id);
                        await util.POSTAsync(RootObjectTypes.Warehouse, new_V8_warehouse);
                        Addv7v8IdMap(id, new_V8_warehouse.WarehouseID);
                    }
                    break;
                case RootObjectTypes.Part:
                    {
                        //Need to create a new part and add to map
                        //AyaNova 7
                        V7Part new_part = new V7Part();
                        new_part.Name = "MISSING V7 PART DATA";
                        Guid substitute_assigned_id = Guid.NewGuid();
                        var new_V8_part = new Part(new_part, substitute_assigned_id);
                        await util.POSTAsync(RootObjectTypes.Part, new_V8_part);
                        Addv7v8IdMap(id, new_V8_part.PartID);
                    }
                    break;
                case RootObjectTypes.PartCategory:
                    {
                        //Need to create a new part category and add to map
                        V7PartsCategory new_cat = new V7PartsCategory();
                        new_cat.Name = "MISSING V7 PART CATEGORY DATA";
                        Guid substitute_assigned_id = Guid.NewGuid();
                        var new_V8_partcat = new PartCategory(new_cat, substitute_assigned_id);
                        await util.POSTAsync(RootObjectTypes.PartCategory, new_V8_partcat);
                        Addv7v8IdMap(id, new_V8_partcat.PartCategoryID);
                    }
                    break;
                case RootObjectTypes.PartAssembly:
                    {
                        //Need to create a new part and add to map
                        //AyaNova 7
                        V7Part new_part = new V7Part();
                        new_part.Name = "MISSING V7 PART (ASSEMBLY) DATA";
                        Guid substitute_assigned_id = Guid.NewGuid();
                        var new_V8_part = new Part(new_part, substitute_assigned_id);
                        new_V8_part.PartType = PartTypeEnum.Assembly;
                        await util.POSTAsync(RootObjectTypes.Part, new_V8_part);
                        Addv7v8IdMap(id, new_V8_part.PartID);
                    }
                    break;
                case RootObjectTypes.Vendor:
                    {
                        //Need to create a new vendor and add to map
                        V7Vendor v = new V7Vendor();
                        v.Name = "MISSING V7 VENDOR DATA";
                        Guid substitute_assigned_id = Guid.NewGuid();
                        var n = new Vendor(v, substitute_assigned_id);
                        await util.POSTAsync(RootObjectTypes.Vendor, n);
                        Addv7v8IdMap(id, n.VendorID);
                    }
                    break;
                case RootObjectTypes.ContractPricing:
                    {
                        //Need to create a new contract pricing and add to map
                        //Not sure what this condition could be but is best to handle it here gracefully
                        var v7ContractPricing = new V7ContractPricing();
                        v7ContractPricing.Name = "MISSING V7 CONTRACT PRICING DATA";
                        v7ContractPricing.DateCreated = DateTime.Now;
                        v7ContractPricing.DateModified = DateTime.Now;
                        // Contract pricing, region, unit and unit model placeholders reuse the
                        // missing V7 id as their UniqueID instead of a fresh GUID.
                        v7ContractPricing.UniqueID = id;

                        var V8Pricing = new ContractPricing(v7ContractPricing);
                        await util.POSTAsync(RootObjectTypes.ContractPricing, V8Pricing);
                        Addv7v8IdMap(id, V8Pricing.ContractPricingID);
                    }
                    break;
                case RootObjectTypes.Region:
                    {
                        //Need to create a new region and add to map
                        //Not sure what this condition could be but is best to handle it here gracefully
                        var v7Region = new V7Regions();
                        v7Region.Name = "MISSING V7 REGION DATA";
                        v7Region.DateCreated = DateTime.Now;
                        v7Region.DateModified = DateTime.Now;
                        v7Region.UniqueID = id;

                        var V8Region = new Region(v7Region);
                        await util.POSTAsync(RootObjectTypes.Region, V8Region);
                        Addv7v8IdMap(id, V8Region.RegionID);
                    }
                    break;
                case RootObjectTypes.Unit:
                    {
                        //Need to create a new unit and add to map
                        //Not sure what this condition could be but is best to handle it here gracefully
                        var V7Unit = new V7Unit();
                        V7Unit.Name = "MISSING V7 UNIT DATA";
                        V7Unit.DateCreated = DateTime.Now;
                        V7Unit.DateModified = DateTime.Now;
                        V7Unit.UniqueID = id;

                        var V8Unit = await ConvertV7Unit(V7Unit, "MISSING V7 UNIT DATA");
                        await util.POSTAsync(RootObjectTypes.Unit, V8Unit);
                        Addv7v8IdMap(id, V8Unit.UnitID);
                    }
                    break;
                case RootObjectTypes.UnitModel:
                    {
                        //Need to create a new unit model and add to map
                        //Not sure what this condition could be but is best to handle it here gracefully
                        var V7Model = new V7UnitModel();
                        V7Model.Name = "MISSING V7 UNIT MODEL DATA";
                        V7Model.DateCreated = DateTime.Now;
                        V7Model.DateModified = DateTime.Now;
                        V7Model.UniqueID = id;
                        var V8Model = await ConvertV7UnitModel(V7Model, "MISSING V7 UNIT MODEL DATA");
                        await util.POSTAsync(RootObjectTypes.UnitModel, V8Model);
                        Addv7v8IdMap(id, V8Model.UnitModelID);
                    }
                    break;
                case RootObjectTypes.PM:
                    {
                        //Need to create a new PM and add to map
                        //Probably not possible 
                        var v7w = new V7PM();
                        v7w.Name = "MISSING V7 WORKORDER DATA";
                        v7w.UniqueID = id;
                        // PM placeholders need extraV8Id. extraV8Id.Value throws if a caller
                        // passes no value, and the placeholder is created inactive.
                        var n = await ConvertV7PM(v7w, extraV8Id.Value, setActiveFalse: true);
                        await util.POSTAsync(RootObjectTypes.PM, n);
                        Addv7v8IdMap(id, n.PMID);
                    }
                    break;
                case RootObjectTypes.WorkOrderItem:
                    {
                        //Need to create a new workorder and add to map

                        //AyaNova 7
                        var v7w = new V7WorkOrder();
                        v7w.UniqueID = id;

                        // Work order item placeholders also need extraV8Id. The schedule item
                        // supplies the labels and status that are copied onto the placeholder work
                        // order.
                        AyaNova.Schedule.Schedule sched = await ConvertV7Scheduleitem(id, extraV8Id.Value, forceActivitySeed: true);

                        var n = await ConvertV7WorkOrder(v7w, fromSubObjectV8ID: extraV8Id.Value, missingObjectMode: true);
                        //This is from contract or scheduled PM
                        foreach (var i in sched.Labels)
                            n.Labels.Add(i.Clone());
                        n.WorkOrderItemFixedBy = WorkOrderItemFixedByEnum.Service;
                        n.WorkOrderStatusID = sched.StatusId;
                        await util.POSTAsync(RootObjectTypes.WorkOrderItem, n);
                        // The map entry points at WorkOrderID, so the missing item id resolves to
                        // the whole placeholder work order.
                        Addv7v8IdMap(id, n.WorkOrderID);
                    }
                    break;
                case RootObjectTypes.TaxCode:
                    {
                        //Need to create a new tax code and add to map
                        //Probably never possible 
                        var v7w = new V7TaxCode();
                        v7w.Name = "MISSING V7 TAXCODE DATA";
                        Guid substitute_assigned_id = Guid.NewGuid();
                        var n = new TaxCode(v7w, substitute_assigned_id);
                        await util.POSTAsync(RootObjectTypes.TaxCode, n);
                        Addv7v8IdMap(id, n.TaxCodeID);
                    }
                    break;
                // Rates have no placeholder. A missing rate always ends the migration with an
                // exception.
                case RootObjectTypes.Rate: //shared by both workorder rates and travel rates
                    {
                        //Probably never possible 
                        throw new Exception("No code to handle missing rate record substitution");
                    }
                default:
                    {
                        // The failure is logged before throwing, so the log names the unsupported
                        // type.
                        await Log(string.Format("CreateSubstitute -In valid object type: {0} ", desiredType.ToString()));
                        throw new Exception("No code to handle missing v7 data lookup");
                    }
            }
        }
#endif
        //---------------------------------------------
        private void AddImportTag(List<string> tags)
        {
            if (!string.IsNullOrWhiteSpace(ImportTag))
                tags.Add(ImportTag);
        }
        private string MaxFileSizeInfo(long lSize)
        {
            // The text depends on whether a file is over the size limit. Files over it get the
            // server's own limit; smaller files that still fail point to proxy or front-end
            // settings instead.
            if (lSize > AYANOVA_SERVER_MAX_ATTACH_SIZE_LIMIT)
                return "AyaNova 8 allows 10GiB Maximum attachment size";

            return "Adjust destination proxy / front end server settings to allow files of this size (AyaNova 8 limit is 10GiB)";
        }
        //---------------------------------------------

        //////////////////////////////////////////
        ///   BEGIN EXPORT
        ////////////////////////////////////////

#if V7_CONVERTER_DESIGN // second design of this class (V7* converter types that exist nowhere): kept out of the build
        private async void DoExport()
        {
            //V8 plugin can communicate directly with the web server via http to migrate the data to a remote v8 server
            //using a temp database       
            ProgressForm progress = new ProgressForm();
            // The progress window is kept on top so it stays visible above the message boxes shown
            // during the export.
            progress.TopMost = true;
            progress.SetStatus("Initialize V7 export");
            progress.Show();

            //if hosted service we need to verify it has this set up correctly we can't do this in the plugin for version 7
            //because it will be probably assigned to a different machine name and/or IP and a host header mismatch will occur during http communication
            //attempts

            if (AyaBizUtils.AyaNovaConnectionSetting.CloudServer)
            {
                //only do this check for hosted cloud servers
                progress.Append("Checking if the in-cloud AyaNova 8 server can be contacted");

                //first be sure it's ready at all
                var se = Task.Run(async () => await util.GETAsync<ServerError>("server/error"));
                // The cloud readiness check blocks on purpose, so the migration does not start
                // until the server answers. Any reply other than "OK" closes the progress form and
                // stops.
                se.Wait();
                ServerError serverError = se.Result;

                if (serverError.ErrorMessage != "OK")
                {
                    MessageBox.Show(string.Format("The AyaNova 8 server reported the server is not currently ready to accept communications:\r\n{0}", serverError.ErrorMessage));
                    progress.Close();
                    return;
                }

                progress.Append("- Contact with AyaNova 8 server OK");

            }

            progress.Append("V7 Export not configured");
            MessageBox.Show("V7 export not yet configured");
            return;

        }

#endif
        ////////////////////////////////////////////////
        //Get next unique name according to object type
        ///////////////////////////////////////////////
        int _highestPurchaseOrderNumberExported = 0;
        int _highestWorkOrderNumberExported = 0;
        int _highestQuoteNumberExported = 0;
        int _highestPMNumberExported = 0;

        //These bits control creation of unique names for fields that must be unique but where the V7 product user didn't
        //Particular fields of interest: Part.Name, User.Name
        private string GetUniqueName(string tryName)
        {
            string checkName = tryName;
            while (true)
            {
                if (!UsedNames.Contains(checkName))
                {
                    UsedNames.Add(checkName);
                    return checkName;

                }
                checkName = util.UniqueNameBuilder(tryName, LUniqueName++, 255);
            }
        }
        //---------------------------------------------
        private void ResetUniqueNames()
        {
            LUniqueName = 1;
            UsedNames.Clear();
        }

        ////////////////////////////////////////////////
        //Get next unique name according to object type
        ///////////////////////////////////////////////
        private string GetUniqueUserName(string tryName)
        {
            string checkName = tryName;
            while (true)
            {
                if (!UsedUserNames.Contains(checkName))
                {
                    UsedUserNames.Add(checkName);
                    return checkName;

                }
                checkName = util.UniqueNameBuilder(tryName, LUniqueUserName++, 255);
            }
        }
        //---------------------------------------------
        private void ResetUniqueUserNames()
        {
            LUniqueUserName = 1;
            UsedUserNames.Clear();
        }

        //---------------------------------------------
#if V7_CONVERTER_DESIGN // second design of this class (V7* converter types that exist nowhere): kept out of the build
        private async Task PostExportLogToV8(ProgressForm progress)
        {
            var logItem = new EventLog();
            logItem.EventText = progress.LogMemo;
            // The whole progress log is sent to the V8 server as one event, with a completion
            // marker at the end, so the server keeps a record of the run.
            logItem.EventText += "\r\nMIGRATION COMPLETE";

            progress.Append(logItem.EventText);

            HTTPJsonDynamicReader result = await util.POSTV7Log(logItem);
            progress.Append(string.Format("ExportLog:POST 8 OK: {0}", result["id"]));
        }//----------------------------------------------
        private async Task ExportStaffUsers(ProgressForm progress)
        {
            progress.SetStatus("Exporting Staff users");
            progress.Append("Exporting Staff users");
            var finalItems = new List<User>();

            var v7AllUsers = new List<V7UserId>();
            await util.GetAllAsync(RootObjectTypes.UserId, v7AllUsers);
            int count = 0;
            foreach (var user in v7AllUsers)
            {
                var v7User = await util.GetSingleObjectAsync<V7User>(RootObjectTypes.User, user.ID);
                var n = new User(v7User, user.ID);

                //Since V8 requires unique user names and V7 didn't, check for it and make it so if it's not already
                n.Name = GetUniqueUserName(n.Name);
                finalItems.Add(n);
                Addv7v8IdMap(user.ID, n.UserID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} staff users", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.User, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} staff users", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.User, finalItems, migration: true);
            }

            // The total is the number of V7 ids read, not the number the server confirmed.
            progress.Append(string.Format("Exported {0} total staff users", v7AllUsers.Count));

        }

        //---------------------------------------------
        private async Task ExportExternalUsers(ProgressForm progress)
        {
            progress.SetStatus("Exporting External users");
            progress.Append("Exporting External users");
            var finalItems = new List<ExternalUser>();

            var v7All = new List<V7UserId>();
            await util.GetAllAsync(RootObjectTypes.ExternalUserId, v7All);
            int count = 0;
            foreach (var user in v7All)
            {
                var v7User = await util.GetSingleObjectAsync<V7ExternalUser>(RootObjectTypes.ExternalUser, user.ID);
                var n = new ExternalUser(v7User, user.ID);

                //Since V8 requires unique user names and V7 didn't, check for it and make it so if it's not already
                n.Name = GetUniqueUserName(n.Name);
                finalItems.Add(n);
                Addv7v8IdMap(user.ID, n.ExternalUserID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} external users", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.ExternalUser, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} external users", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.ExternalUser, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total external users", v7All.Count));

        }

        //---------------------------------------------
        private async Task ExportClients(ProgressForm progress)
        {
            progress.SetStatus("Exporting Clients");
            progress.Append("Exporting Clients");
            var finalItems = new List<Client>();

            var v7AllIDs = new List<V7ClientId>();
            await util.GetAllAsync(RootObjectTypes.ClientId, v7AllIDs);

            int count = 0;
            foreach (var client in v7AllIDs)
            {
                var wClient = await util.GetSingleObjectAsync<V7Owner>(RootObjectTypes.Owner, client.ID);
                var n = await ConvertV7Owner(wClient);
                finalItems.Add(n);
                Addv7v8IdMap(client.ID, n.ClientID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Clients", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Client, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Clients", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Client, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total Clients", v7AllIDs.Count));
        }
        //---------------------------------------------
        private async Task ExportHeadOffices(ProgressForm progress)
        {
            progress.SetStatus("Exporting Headoffices");
            progress.Append("Exporting Headoffices");
            var finalItems = new List<HeadOffice>();

            var v7All = new List<V7HQId>();
            await util.GetAllAsync(RootObjectTypes.HQId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7HQ>(RootObjectTypes.HQ, item.ID);
                var n = await ConvertV7HQ(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.HeadOfficeID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} head offices", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.HeadOffice, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} head offices", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.HeadOffice, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total head offices", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportContracts(ProgressForm progress)
        {
            progress.SetStatus("Exporting Contracts");
            progress.Append("Exporting Contracts");
            var finalItems = new List<Contract>();

            var v7All = new List<V7ContractId>();
            await util.GetAllAsync(RootObjectTypes.ContractId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7Contract>(RootObjectTypes.Contract, item.ID);
                var n = await ConvertV7Contract(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.ContractID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} contracts", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Contract, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} contracts", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Contract, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total contracts", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportLoanItems(ProgressForm progress)
        {
            progress.SetStatus("Exporting Loan Items");
            progress.Append("Exporting Loan Items");
            var finalItems = new List<LoanItem>();

            var v7All = new List<V7LoanerId>();
            await util.GetAllAsync(RootObjectTypes.LoanerId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7Loaner>(RootObjectTypes.Loaner, item.ID);
                var n = await ConvertV7Loaner(wItem);
                finalItems.Add(n);

                Addv7v8IdMap(item.ID, n.LoanItemID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Loan Items", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.LoanItem, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Loan Items", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.LoanItem, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total Loan Items", v7All.Count));
        }
        //---------------------------------------------
        private async Task InitInventory(ProgressForm progress)
        {
            //This sets up bits to worry about serials and like
            if (V7UseInventory)
                await SynchronizeSerials(progress);
        }
        //---------------------------------------------
        private async Task ExportGlobalSettings(ProgressForm progress)
        {
            progress.SetStatus("Exporting V7 Global Settings");
            progress.Append("Exporting V7 Global Settings");

            var v7ApplicationSettings = new V7Global();
            var results = await util.GetAllAsync(RootObjectTypes.Global, new List<V7Global>());
            // Only the first global settings record is used. The code assumes the list is never
            // empty; an empty result throws here.
            v7ApplicationSettings = results[0];
            // The substitute user is resolved here, through the same map, before any object that
            // references a user. Staff users must already be mapped when this runs, or the
            // substitute falls back to the field's current value.
            EventLogSubstituteUserId = await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(v7ApplicationSettings.EventLogSubstituteUserId);
            // Only the first server settings id and the first client settings id are used, in the
            // same way.
            var v7ServerSettings = await util.GetSingleObjectAsync<V7ServerSettings>(RootObjectTypes.ServerSettings, v7ApplicationSettings.ServerSettingsIds[0]);
            var v7ServerGlobalOptions = await util.GetSingleObjectAsync<V7ServerGlobalOptions>(RootObjectTypes.ServerGlobalOptions, v7ApplicationSettings.ServerGlobalOptions);
            var v7ClientSettings = await util.GetSingleObjectAsync<V7ClientSettings>(RootObjectTypes.ClientSettings, v7ApplicationSettings.ClientSettingsIds[0]);
            var v7MapSettings = await util.GetSingleObjectAsync<V7MapSettings>(RootObjectTypes.MapSettings, v7ApplicationSettings.MapSettings);

            //Export the global settings
            var n = await ConvertV7Global(
                v7ApplicationSettings,
                v7ServerSettings,
                v7ServerGlobalOptions,
                v7ClientSettings,
                v7MapSettings
                );
            HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.ApplicationSettings, new List<ApplicationSettings>() { n }, migration: true);
        }
        //---------------------------------------------
        private async Task ExportParts(ProgressForm progress)
        {
            progress.SetStatus("Exporting Parts");
            progress.Append("Exporting Parts");

            //Get substitute part id so we can use it to negate deleted references to a missing part that seem to crop up in certain circumstances on the v7 server
            await GetSubstitutePartId();

            var finalItems = new List<Part>();

            var v7AllIDs = new List<V7PartId>();
            await util.GetAllAsync(RootObjectTypes.PartId, v7AllIDs);

            int count = 0;
            foreach (var item in v7AllIDs)
            {
                var wItem = await util.GetSingleObjectAsync<V7Part>(RootObjectTypes.Part, item.ID);
                var n = await ConvertV7Part(wItem, PartNumberNameCombined);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.PartID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Parts", count));
                    count = 0;

                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Part, finalItems, migration: true);

                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Parts", count));

                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Part, finalItems, migration: true);

            }

            progress.Append(string.Format("Exported {0} total Parts", v7AllIDs.Count));
        }
        //---------------------------------------------
        private async Task<long> GetSubstitutePartId()
        {
            // A value above 0 means the substitute part has already been resolved, so the V7 part
            // list is not read again.
            if (mSubstitutePartId > 0)
                return mSubstitutePartId;

            //Trap it here there is none
            if (GZTW.AyaNova.AyaOptionsData.SubstitutePartId == Guid.Empty)
            {
                throw new Exception("Missing Substitute Part Id, must stop migration here");
            }

            var v7AllIDs = new List<V7PartId>();
            await util.GetAllAsync(RootObjectTypes.PartId, v7AllIDs);
            foreach (var item in v7AllIDs)
            {
                // The configured substitute must be a real V7 part. If it is not in the part list,
                // the migration stops.
                if (item.ID == GZTW.AyaNova.AyaOptionsData.SubstitutePartId)
                {
                    // If the substitute part has not been exported yet, this returns 0, since
                    // doNotFail is true by default. A 0 is never cached, so a later call looks it
                    // up again.
                    mSubstitutePartId = await Getv7v8IdMap(item.ID, RootObjectTypes.Part);
                    return mSubstitutePartId;
                }
            }
            throw new Exception("Missing Substitute Part Id, must stop migration here");
        }

        //---------------------------------------------
        private async Task ExportPartAssemblies(ProgressForm progress)
        {
            //Partially exported with Part Export above, this exports the remaining assemblies that are valid
            progress.SetStatus("Exporting Part Assemblies");
            progress.Append("Exporting Part Assemblies");

            var finalItems = new List<Part>();

            var v7AllIDs = new List<V7PartId>();
            await util.GetAllAsync(RootObjectTypes.PartId, v7AllIDs);

            int count = 0;
            foreach (var item in v7AllIDs)
            {
                var wItem = await util.GetSingleObjectAsync<V7Part>(RootObjectTypes.Part, item.ID);
                // Only parts whose V7 type is assembly are converted again here. An id that the
                // part export already mapped keeps its existing mapping.
                if ((PartType)wItem.PartType == PartType.Assembly)
                {
                    var n = await ConvertV7PartAssy(wItem); //convert this as assembly type
                    finalItems.Add(n);
                    if (!V7ToV8IdMap.ContainsKey(item.ID))
                        Addv7v8IdMap(item.ID, n.PartID);
                    count++;

                    //save to server in pages of 100 
                    if (count == 100)
                    {
                        progress.Append(string.Format("Exporting batch of {0} Part Assemblies", count));
                        count = 0;
                        HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.PartAssembly, finalItems, migration: true);
                        finalItems.Clear();
                    }
                }

            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Assemblies", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.PartAssembly, finalItems, migration: true);
            }

            // This total counts every V7 part read, including those that are not assemblies.
            progress.Append(string.Format("Exported {0} total Assemblies", v7AllIDs.Count));
        }
        //---------------------------------------------
        private async Task ExportWarehouses(ProgressForm progress)
        {
            progress.SetStatus("Exporting Warehouses");
            progress.Append("Exporting Warehouses");
            var finalItems = new List<Warehouse>();

            var v7AllIDs = new List<V7PartWarehouseId>();
            await util.GetAllAsync(RootObjectTypes.PartWarehouseId, v7AllIDs);
            int count = 0;
            foreach (var item in v7AllIDs)
            {
                var wItem = await util.GetSingleObjectAsync<V7PartWarehouse>(RootObjectTypes.PartWarehouse, item.ID);
                var n = await ConvertV7PartWarehouse(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.WarehouseID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Warehouses", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Warehouse, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Warehouses", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Warehouse, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total Warehouses", v7AllIDs.Count));
        }
        //---------------------------------------------
        private async Task ExportProjects(ProgressForm progress)
        {
            progress.SetStatus("Exporting Projects");
            progress.Append("Exporting Projects");
            var finalItems = new List<Project>();



            var v7AllIDs = new List<V7ProjectId>();

            await util.GetAllAsync(RootObjectTypes.ProjectId, v7AllIDs);
            int count = 0;
            foreach (var item in v7AllIDs)
            {
                var wItem = await util.GetSingleObjectAsync<V7Project>(RootObjectTypes.Project, item.ID);
                var n = await ConvertV7Project(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.ProjectID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Projects", count));
                    count = 0;

                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Project, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Projects", count));

                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Project, finalItems, migration: true);

            }

            progress.Append(string.Format("Exported {0} total Projects", v7AllIDs.Count));
        }
        //---------------------------------------------
        private async Task ExportPurchaseOrders(ProgressForm progress)
        {
            progress.SetStatus("Exporting Purchase Orders");
            progress.Append("Exporting Purchase Orders");
            var finalItems = new List<PurchaseOrder>();

            var v7All = new List<V7PurchaseOrderId>();
            await util.GetAllAsync(RootObjectTypes.PurchaseOrderId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7PurchaseOrder>(RootObjectTypes.PurchaseOrder, item.ID);
                var n = await ConvertV7PurchaseOrder(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.PurchaseOrderID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} purchase orders", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.PurchaseOrder, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} purchase orders", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.PurchaseOrder, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total purchase orders", v7All.Count));

        }

        //---------------------------------------------
        private async Task ExportInventoryAdjustments(ProgressForm progress)
        {
            progress.SetStatus("Exporting Inventory Adjustments");
            progress.Append("Exporting Inventory Adjustments");
            var finalItems = new List<InventoryAdjustment>();

            var v7All = new List<V7InvAdjId>();
            await util.GetAllAsync(RootObjectTypes.InvAdjId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7InvAdj>(RootObjectTypes.InvAdj, item.ID);
                var n = await ConvertV7InvAdj(wItem);
                finalItems.Add(n);
                // Inventory adjustments are not added to the id map, because nothing looks them up
                // by V7 id later.
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Inventory Adjustments", count));
                    count = 0;

                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.InventoryAdjustment, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Inventory Adjustments", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.InventoryAdjustment, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total Inventory Adjustments", v7All.Count));

        }

        //---------------------------------------------
        private async Task SynchronizeSerials(ProgressForm progress)
        {
            progress.SetStatus("Synchronizing available serials");
            progress.Append("Synchronizing available serials");

            var V8Parts = new List<Part>();
            // The V8 parts and warehouses are read back from the server rather than from the local
            // maps, so this step has to run after parts and warehouses have been posted.
            V8Parts = await util.GetAllAsync(RootObjectTypes.Part, V8Parts);
            var V8Wh = await util.GetAllAsync(RootObjectTypes.Warehouse, new List<AyaNova.DataList.PartWarehouseItem>());
            var v7PartIds = new List<V7PartId>();
            await util.GetAllAsync(RootObjectTypes.PartId, v7PartIds);

            for (int i = 0; i < V8Parts.Count; i++)
            {
                // Only parts that V8 tracks by serial number get warehouse serials. All other
                // parts are skipped without any call to V7.
                if (V8Parts[i].TrackType == PartTrackTypeEnum.SerialNumber)
                {
                    //it's a serialized part in v8
                    //now get all the accountings for that part in the v7 database where there are serial numbers

                    var V7Serials = new List<V7AccountingSync>();
                    //set a filter to pull only those for that part id in the serials
                    //Can't use a non-deleted filter it returns no hits
                    Guid v7PartGuid = v7PartIds.Where(p => V7ToV8IdMap.ContainsKey(p.ID) && V7ToV8IdMap[p.ID] == V8Parts[i].PartID).Select(p => p.ID).FirstOrDefault();
                    V7Serials = await util.GetFilteredAsync2(RootObjectTypes.AccountingSync, V7Serials, "PartInventory.Part.UniqueID=guid\"" + v7PartGuid.ToString() + "\"");
                    // This holds the serials still on hand for this one part. It is rebuilt for
                    // each serialized part, so serials never carry across parts.
                    var finalSerials = new List<WarehouseSerial>();

                    //a new objects list that will contain ordered, joined serials from v7 i.e.: the available qty (v7 knew nothing of available qty), owner warehouse and datemodified of the serial
                    var v7allserials = new List<V7serial>();

                    //now item is the v7 accounting item associated with a particular part in the serials
                    foreach (V7AccountingSync item in V7Serials)
                        foreach (V7SerialSync serial in item.Serials)
                            v7allserials.Add(new V7serial(serial.Serial, item.WarehouseDest, Convert(item.DateModified), Convert(serial.WarrantyEnds)));

                    //Next determine what serials are still available
                    //some of these have been deleted other's moved and each changes the dest & date modified
                    //merge in the v8 structure again sorted by date:

                    //Create a merged and sorted block from all of the v7 serials for this part
                    var v7sortedSerials = from c in v7allserials
                                          orderby c.DateModified
                                          select c;
                    // The serials are replayed oldest first, so a later record for the same serial
                    // overrides an earlier one. An empty destination warehouse removes the serial
                    // from the running list; any other destination adds it, or updates it through
                    // ContainsSerial. Whatever is left after the replay is the set still on hand.
                    foreach (var v7serial in v7sortedSerials)
                    {
                        //Check if on hand serial has arrived, if not then remove it, if so update that it has arrived
                        if (v7serial.DestinationWarehouseId == Guid.Empty)
                        {
                            //It could be shipping or deleted so remove from list
                            for (int f = 0; f < finalSerials.Count; f++)
                            {
                                //if has this serial then remove it
                                if (finalSerials[f].Serial == v7serial.Serial)
                                {
                                    finalSerials.RemoveAt(f);
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            //Does not have this serial so add it otherwise update it             
                            if (!await ContainsSerial(finalSerials, v7serial.Serial, v7serial.AssociatedValue, v7serial.DateModified))
                            {
                                //Add it
                                var v8s = new WarehouseSerial();
                                v8s.Serial = v7serial.Serial;
                                v8s.PartID = V8Parts[i].PartID;
                                // A destination warehouse with no mapped id gets 0 here, because
                                // doNotFail is true by default. A serial placed in warehouse 0
                                // matches no V8 warehouse in the loop below, so it is never
                                // posted.
                                v8s.WarehouseID = Getv7v8IdMap(v7serial.DestinationWarehouseId, RootObjectTypes.PartWarehouse).Result;
                                v8s.WarrantyEnds = v7serial.AssociatedValue;
                                finalSerials.Add(v8s);
                            }
                        }
                    }

                    //Send over whatever is there
                    if (finalSerials.Count > 0)
                    {
                        // Serials are posted one request per warehouse, because the add endpoint
                        // takes a single WarehouseID with its list of serials. A warehouse with no
                        // serials for this part is skipped, so no empty request is sent.
                        foreach (var wh in V8Wh)
                        {
                            var serialsforV8WarehouseId = finalSerials.Where(s => s.WarehouseID == wh.WarehouseID);
                            if (serialsforV8WarehouseId.Count() > 0)
                            {
                                AddSerialsItemList r = new AddSerialsItemList();
                                r.WarehouseID = wh.WarehouseID;
                                r.Serials = serialsforV8WarehouseId.ToArray();
                                HTTPJsonDynamicReader result = await util.POSTJObject("warehouse/serial/add", r);
                                // The server reports how many serials it accepted. Any shortfall
                                // is logged against the part, and the migration carries on.
                                if (result["added"] != serialsforV8WarehouseId.Count())
                                {
                                    progress.Append(string.Format("- Serial add failed for part {0} - destination data is bad in AyaNova 7 - tag included so you can edit and add it manually", V8Parts[i].Tag, V8Parts[i].Name));
                                }
                            }
                        }
                    }
                }
            }
        }

        //---------------------------------------------
        private async Task ExportTaskGroups(ProgressForm progress)
        {
            progress.SetStatus("Exporting Labor Group Codes");
            progress.Append("Exporting Labor Group Codes");
            var finalItems = new List<LaborGroup>();

            var v7All = new List<V7TaskGroupId>();
            await util.GetAllAsync(RootObjectTypes.TaskGroupId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7TaskGroup>(RootObjectTypes.TaskGroup, item.ID);
                var n = await ConvertV7TaskGroup(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.LaborGroupID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Labor group codes", count));
                    count = 0;

                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.LaborGroup, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Labor group codes", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.LaborGroup, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total Labor group codes", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportUnits(ProgressForm progress)
        {
            progress.SetStatus("Exporting Units");
            progress.Append("Exporting Units");
            var finalItems = new List<Unit>();

            var v7All = new List<V7UnitId>();
            await util.GetAllAsync(RootObjectTypes.UnitId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7Unit>(RootObjectTypes.Unit, item.ID);
                var n = await ConvertV7Unit(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.UnitID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} units", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Unit, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} units", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Unit, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total units", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportUnitMeterReadings(ProgressForm progress)
        {
            progress.SetStatus("Exporting unit meter readings");
            progress.Append("Exporting unit meter readings");

            var V7ReadingIds = new List<V7UnitMeterReadingId>();
            V7ReadingIds = await util.GetAllAsync(RootObjectTypes.UnitMeterReadingId, V7ReadingIds);
            int count = 0;

            //Handle readings
            var finalItems = new List<UnitMeterReading>();
            foreach (V7UnitMeterReadingId r in V7ReadingIds)
            {
                var V7Reading = await util.GetSingleObjectAsync<V7UnitMeterReading>(RootObjectTypes.UnitMeterReading, r.ID);
                var n = await ConvertV7UnitMeterReading(V7Reading);
                finalItems.Add(n);
                // Meter readings and memos are not mapped either. Units must be exported first so
                // that the conversion can resolve each reading's unit.
                count++;
                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} unit meter readings", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.UnitMeterReading, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} unit meter readings", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.UnitMeterReading, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total unit meter readings", V7ReadingIds.Count));
        }

        //---------------------------------------------
        private async Task ExportUnitModels(ProgressForm progress)
        {
            progress.SetStatus("Exporting Unit models");
            progress.Append("Exporting Unit models");
            var finalItems = new List<UnitModel>();

            var v7All = new List<V7UnitModelId>();
            await util.GetAllAsync(RootObjectTypes.UnitModelId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7UnitModel>(RootObjectTypes.UnitModel, item.ID);
                var n = await ConvertV7UnitModel(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.UnitModelID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} unit models", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.UnitModel, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} unit models", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.UnitModel, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total unit models", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportVendors(ProgressForm progress)
        {
            progress.SetStatus("Exporting Vendors");
            progress.Append("Exporting Vendors");
            var finalItems = new List<Vendor>();

            var v7All = new List<V7VendorId>();
            await util.GetAllAsync(RootObjectTypes.VendorId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7Vendor>(RootObjectTypes.Vendor, item.ID);
                var n = await ConvertV7Vendor(wItem);
                // Only vendors get the import tag at this point. AddImportTag adds nothing when
                // the tag is empty or whitespace.
                AddImportTag(n.Tags);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.VendorID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Vendors", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Vendor, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Vendors", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Vendor, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total Vendors", v7All.Count));
        }


        //---------------------------------------------
        private async Task ExportRates(ProgressForm progress)
        {
            progress.SetStatus("Exporting Service Rates");
            progress.Append("Exporting Service Rates");
            // Rates are read from the V7Rates and V7TravelRates lists already in memory, not
            // fetched by id from V7.
            foreach (var rate in V7Rates)
            {
                DoOne2(RootObjectTypes.Rate, rate);
                progress.Append(string.Format("Exported service rate ({0}:{1}) '{2}'", rate.Index, rate.ShortName, rate.Name));
            }
            progress.Append(string.Format("Exported {0} total service rates", V7Rates.Count));

            progress.SetStatus("Exporting Travel Rates");
            progress.Append("Exporting Travel Rates");
            foreach (var rate in V7TravelRates)
            {
                DoOne2(RootObjectTypes.TravelRate, rate);
                progress.Append(string.Format("Exported travel rate {0}:{1}", rate.Index, rate.Name));
            }

            progress.Append(string.Format("Exported {0} total travel rates", V7TravelRates.Count));

        }
        //---------------------------------------------
        private async Task<long?> GetRate(bool wantTravel, Guid rateId, bool mustExist = false)
        {
            long? returnValue = null;
            if (rateId != Guid.Empty)
            {
                V7Rate theRate;
                if (wantTravel)
                    theRate = V7TravelRates.Find(r => r.UniqueID == rateId);
                else
                    theRate = V7Rates.Find(r => r.UniqueID == rateId);
                if (theRate != null)
                {
                    if (wantTravel)
                    {
                        // This lookup uses the default doNotFail, so a rate that was found in the
                        // list but never mapped gives 0, not null.
                        returnValue = await Getv7v8IdMap(rateId, RootObjectTypes.TravelRate);
                    }
                    else
                    {
                        returnValue = await Getv7v8IdMap(rateId, RootObjectTypes.ServiceRate);
                    }

                }
                else
                {
                    if (mustExist)
                        throw new Exception(string.Format("Rate lookup failed: ID:{0} (doesn't exist, we have substitutes for everything else but not this one.. " +
                            "probably invalid data reference in AyaNova 7 and not something the user can address)",
                            rateId
                            ));
                }
            }
            else
            {
                //there are just some things that don't have a rate, pass them on through
                returnValue = null;
            }
            return returnValue;
        }

        //---------------------------------------------
        private async Task ExportTaxCodes(ProgressForm progress)
        {
            progress.SetStatus("Exporting Tax codes");
            progress.Append("Exporting Tax codes");
            var finalItems = new List<TaxCode>();

            var v7All = new List<V7TaxCodeId>();
            await util.GetAllAsync(RootObjectTypes.TaxCodeId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7TaxCode>(RootObjectTypes.TaxCode, item.ID);
                var n = await ConvertV7TaxCode(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.TaxCodeID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} tax codes", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.TaxCode, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} tax codes", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.TaxCode, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total tax codes", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportMemos(ProgressForm progress)
        {
            progress.SetStatus("Exporting memos");
            progress.Append("Exporting memos");
            var finalItems = new List<AyaNova.Biz.AttachmentMemo>();

            var v7All = new List<V7MemoId>();
            await util.GetAllAsync(RootObjectTypes.MemoId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7Memo>(RootObjectTypes.Memo, item.ID);
                var n = await ConvertV7Memo(wItem);
                finalItems.Add(n);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} memos", count));
                    count = 0;

                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Memo, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} memos", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Memo, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total memos", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportWorkOrderItemPriorities(ProgressForm progress)
        {
            progress.SetStatus("Exporting Service work priorities");
            progress.Append("Exporting Service work priorities");
            var finalItems = new List<WorkOrderItemPriority>();

            var v7All = new List<V7WorkOrderItemPriorityId>();
            await util.GetAllAsync(RootObjectTypes.WorkOrderItemPriorityId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7WorkOrderItemPriority>(RootObjectTypes.WorkOrderItemPriority, item.ID);
                var n = await ConvertV7WorkOrderItemPriority(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.WorkOrderItemPriorityID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} priorities", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.WorkOrderItemPriority, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} priorities", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.WorkOrderItemPriority, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total priorities", v7All.Count));
        }


        //---------------------------------------------
        private async Task ExportWorkorderStatus(ProgressForm progress)
        {
            progress.SetStatus("Exporting Workorder status");
            progress.Append("Exporting Workorder status");
            var finalItems = new List<WorkOrderStatus>();


            var v7All = new List<V7WorkOrderItemStatusId>();
            await util.GetAllAsync(RootObjectTypes.WorkOrderItemStatusId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7WorkOrderItemStatus>(RootObjectTypes.WorkOrderItemStatus, item.ID);
                // The conversion runs for every status, including those filtered out below, so
                // each one still has a WorkOrderStatusID for the map.
                var n = await ConvertV7WorkOrderItemStatus(wItem);

                //SPECIAL this ensures there is always both an open and closed state
                var V7ServerSettings = await util.GetSingleObjectAsync<V7ServerSettings>(RootObjectTypes.ServerSettings, GZTW.AyaNova.AyaOptionsData.ServerSettingsID);

                // A V7 status whose name matches a required status is not posted. The required
                // Open and Closed statuses seeded below stand in for it, which keeps the server
                // from getting a duplicate name.
                if (!HasRequiredWorkorderStatus(wItem.Name))
                    finalItems.Add(n);
                // Only the two statuses named in the V7 server settings, closed and service
                // complete, go into the work order status map. Getv7v8WorkOrderItemStatusIdNullOk
                // returns null for every other V7 status.
                if (item.ID == V7ServerSettings.WorkOrderStatusWhenClosed)
                    Addv7v8WorkOrderItemStatusIdMap(item.ID, n.WorkOrderStatusID);
                if (item.ID == V7ServerSettings.WorkOrderStatusWhenServiceComplete)
                    Addv7v8WorkOrderItemStatusIdMap(item.ID, n.WorkOrderStatusID);

                // The counter goes up even for statuses that were filtered out above. A batch can
                // therefore hold fewer than 100 items, and the final count still reports every V7
                // status read.
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} statuses", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.WorkOrderStatus, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //SPECIAL - since the server TRAPS this and won't allow you to create work orders without the 
            // statuses present we have the required open and closed states like classic specifies we create them here
            // if they don't exist yet:
            //         Published   InternalUse SystemLabelKey SystemOpen Closed
            //Open     true       false        ---            true        false
            //Closed   true       false        ---            false       true
            var required = new List<WorkOrderStatus>();
            var state = new WorkOrderStatus();
            state.Name = await util.LT("SEED_STATUS10");
            state.IsPublished = true;
            state.IsInternalUse = false;
            state.SystemState = WorkOrderSystemStateEnum.Open;
            state.SystemLabelKey = "";
            required.Add(state);
            state = new WorkOrderStatus();
            state.Name = await util.LT("SEED_STATUS12");
            state.IsPublished = true;
            state.IsInternalUse = false;
            state.SystemState = WorkOrderSystemStateEnum.Closed;
            state.SystemLabelKey = "";
            required.Add(state);

            // The required states are posted before the remaining batch of V7 statuses. The order
            // of statuses on the server therefore depends on whether the V7 list had more than 100
            // entries.
            HTTPJsonDynamicReader result2 = await util.POSTJArray(RootObjectTypes.WorkOrderStatus, required, migration: true);


            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} statuses", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.WorkOrderStatus, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total statuses", v7All.Count));
        }

        //---------------------------------------------
        private async Task ExportServiceWorkorders(ProgressForm progress)
        {
            progress.SetStatus("Exporting Service work");
            progress.Append("Exporting Service work");
            var finalItems = new List<WorkOrder>();

            var v7All = new List<V7WorkOrderId>();
            await util.GetAllAsync(RootObjectTypes.WorkOrderId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7WorkOrder>(RootObjectTypes.WorkOrder, item.ID);
                var n = await ConvertV7WorkOrder(wItem);
                finalItems.Add(n);
                // Work orders are mapped by the V7 work order id. Work order item placeholders map
                // their item id to a work order id as well, so the two share one map and one
                // duplicate check.
                Addv7v8IdMap(item.ID, n.WorkOrderID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} Service work orders", count));
                    count = 0;

                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.WorkOrder, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} Service work orders", count));

                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.WorkOrder, finalItems, migration: true);

            }

            progress.Append(string.Format("Exported {0} total Service work orders", v7All.Count));

        }

        //---------------------------------------------
        private async Task ExportQuotes(ProgressForm progress)
        {
            progress.SetStatus("Exporting Quotes");
            progress.Append("Exporting Quotes");
            var finalItems = new List<Quote>();


            var v7All = new List<V7QuoteId>();
            await util.GetAllAsync(RootObjectTypes.QuoteId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7Quote>(RootObjectTypes.Quote, item.ID);
                var n = await ConvertV7Quote(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.QuoteID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} quotes", count));
                    count = 0;

                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Quote, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} quotes", count));

                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.Quote, finalItems, migration: true);

            }

            progress.Append(string.Format("Exported {0} total quotes", v7All.Count));

        }
        //---------------------------------------------
        private async Task ExportPMs(ProgressForm progress)
        {
            progress.SetStatus("Exporting PMs");
            progress.Append("Exporting PMs");
            var finalItems = new List<PM>();


            var v7All = new List<V7PMId>();
            await util.GetAllAsync(RootObjectTypes.PMId, v7All);
            int count = 0;
            foreach (var item in v7All)
            {
                var wItem = await util.GetSingleObjectAsync<V7PM>(RootObjectTypes.PM, item.ID);
                var n = await ConvertV7PM(wItem);
                finalItems.Add(n);
                Addv7v8IdMap(item.ID, n.PMID);
                count++;

                //save to server in pages of 100 
                if (count == 100)
                {
                    progress.Append(string.Format("Exporting batch of {0} PMs", count));
                    count = 0;
                    HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.PM, finalItems, migration: true);
                    finalItems.Clear();
                }
            }

            //Account for any leftovers
            if (count > 0)
            {
                progress.Append(string.Format("Exporting batch of {0} PMs", count));
                HTTPJsonDynamicReader result = await util.POSTJArray(RootObjectTypes.PM, finalItems, migration: true);
            }

            progress.Append(string.Format("Exported {0} total PMs", v7All.Count));

        }
#endif
        #endregion
    }
#if V7_CONVERTER_DESIGN // second design of this class (V7* converter types that exist nowhere): kept out of the build
    #region V7ExportClasses
    //Classes used to support export so we don't need huge lists to hold stuff in memory at the same time
    class V7serial
    {
        public string Serial { get; set; }
        public Guid DestinationWarehouseId { get; set; }
        public DateTime DateModified { get; set; }
        //used for warranty date when it's valid otherwise null
        public DateTime? AssociatedValue { get; set; }
        /// <summary>
        /// One serial entry holds the serial number, its destination warehouse and its modified
        /// date. The destination is empty when the serial left stock. The modified date is what the
        /// replay is sorted by.
        /// </summary>
        public V7serial(string s, Guid ann, DateTime dm, DateTime? av)
        {
            Serial = s;
            DestinationWarehouseId = ann;
            DateModified = dm;
            AssociatedValue = av;
        }
    }
    #endregion
#endif
}
