/*
 * Builds a fixed table that maps each AyaType to a BizRoleSet holding three role masks, Change,
 * ReadFullRecord and Select, each formed by OR-ing AuthorizationRoles flags together. The static
 * constructor fills the table once, before the class is first used, and GetRoleSet is the lookup
 * that reads it, returning null for any type that was never added. The Quote family and the PM
 * family each store one shared set under eleven keys, while every other key gets its own set
 * written out in place. Nothing here checks a user against a mask; the table only supplies the
 * masks, and callers decide what a null result means.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace AyaNova.Biz
{
    //THIS is the BIG role setting -- anything not listed here only allows the three base roles BizAdmin, OpsAdmin, Global.
    //Also the BizAuthorizationHandler defaults to NoRole anything not passed to it
    internal static class BizRoles
    {

        /// <summary>
        /// Keyed by AyaType, each key holds exactly one BizRoleSet, because Dictionary.Add rejects
        /// a second entry for the same key. The field is static and neither readonly nor private,
        /// so it is shared by every caller in the process, and code in the assembly can index it
        /// directly. Indexing a missing key that way throws KeyNotFoundException, while GetRoleSet
        /// returns null for the same key. The contents are whatever the static constructor adds;
        /// nothing in this class adds or removes entries after that.
        /// </summary>
        internal static Dictionary<AyaType, BizRoleSet> roles;


        /// <summary>
        /// The runtime runs this static constructor exactly once, before the first access to roles
        /// or GetRoleSet, so every lookup sees the complete table. Each entry goes in through
        /// Dictionary.Add, which throws on a duplicate key. An exception here surfaces as
        /// TypeInitializationException, and the class then stays unusable for the life of the
        /// process, so each new AyaType entry must appear only once. Some entries, such as Global,
        /// GlobalOps, UserOptions and License, set no Select. Their Select keeps whatever value
        /// BizRoleSet starts with. LogFile sets its Change mask to AuthorizationRoles.NoRole.
        /// </summary>
        static BizRoles()
        {

            //key is type, value is a class showing allowed roles to Change or Read in the row.
            roles = new Dictionary<AyaType, BizRoleSet>();


            #region Biz Data
            //Customer
            roles.Add(AyaType.Customer, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Sales,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //CustomerNote
            roles.Add(AyaType.CustomerNote, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Sales,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //CustomerNotifySubscription
            roles.Add(AyaType.CustomerNotifySubscription, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //Contract
            roles.Add(AyaType.Contract, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //HeadOffice
            roles.Add(AyaType.HeadOffice, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Sales,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //Loan Units
            roles.Add(AyaType.LoanUnit, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            #region Part


            //Notice: Tech user and WO related data is significantly more limited,
            // Inventory user and related data is not.

            //Part CHANGE and READ DATA (invetory levels)
            roles.Add(AyaType.Part, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //Part Inventory
            roles.Add(AyaType.PartInventory, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //Part Warehouse
            roles.Add(AyaType.PartWarehouse, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //Part Assembly
            roles.Add(AyaType.PartAssembly, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //PurchaseOrder
            roles.Add(AyaType.PurchaseOrder, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //PartInventoryRequest
            roles.Add(AyaType.PartInventoryRequest, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //PartInventoryRestock request
            roles.Add(AyaType.PartInventoryRestock, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //PartInventoryDataList
            roles.Add(AyaType.PartInventoryDataList, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            //PartInventoryRequestDataList
            roles.Add(AyaType.PartInventoryRequestDataList, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.InventoryRestricted,
                Select = AuthorizationRoles.All
            });

            #endregion Parts

            //Project
            roles.Add(AyaType.Project, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });


            //ServiceRate
            roles.Add(AyaType.ServiceRate, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.Tech | AuthorizationRoles.Sales,
                Select = AuthorizationRoles.All
            });

            //TravelRate
            roles.Add(AyaType.TravelRate, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.Tech | AuthorizationRoles.Sales,
                Select = AuthorizationRoles.All
            });

            //TaxCode
            roles.Add(AyaType.TaxCode, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Service | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });


            #region Unit

            //NOTICE: Tech only can use CRUD units in a WO

            //Unit
            roles.Add(AyaType.Unit, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //UnitModel
            roles.Add(AyaType.UnitModel, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //UnitMeterReading
            roles.Add(AyaType.UnitMeterReading, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });


            #endregion Unit

            //Vendor
            roles.Add(AyaType.Vendor, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Inventory | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            #region Service base components

            //TaskGroup
            roles.Add(AyaType.TaskGroup, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service,
                ReadFullRecord = AuthorizationRoles.All,
                Select = AuthorizationRoles.All
            });

            //WorkOrderStatus
            roles.Add(AyaType.WorkOrderStatus, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemStatus
            roles.Add(AyaType.WorkOrderItemStatus, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemPriority
            roles.Add(AyaType.WorkOrderItemPriority, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });


            //WorkOrder
            //NOTE: Tech methods for WO are forcably row level restricted to those assigned to, even if ALL was passed
            roles.Add(AyaType.WorkOrder, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItem
            roles.Add(AyaType.WorkOrderItem, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemExpense
            //NOTE: subcontractor user forcably limited to row level
            roles.Add(AyaType.WorkOrderItemExpense, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemLabor
            //NOTE: Tech and subcontractor users forcably limited
            roles.Add(AyaType.WorkOrderItemLabor, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemLoan
            roles.Add(AyaType.WorkOrderItemLoan, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemPart
            roles.Add(AyaType.WorkOrderItemPart, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemPartRequest
            roles.Add(AyaType.WorkOrderItemPartRequest, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemScheduledUser
            //NOTE: Tech and subcontractor users forcably limited, Other service user form WO works
            roles.Add(AyaType.WorkOrderItemScheduledUser, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemTask
            //NOTE: Tech and subcontractor users forcably limited
            roles.Add(AyaType.WorkOrderItemTask, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemTravel
            //NOTE: Tech and subcontractor users forcably limited, but no "restricted" version for subcontractors
            //forcibly CRUD as restricted user for computation of how long they were out
            //otherwise another service user would need to be assigned to the wor to enter trave, pain.
            roles.Add(AyaType.WorkOrderItemTravel, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemUnit
            roles.Add(AyaType.WorkOrderItemUnit, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });

            //WorkOrderItemOutsideService
            //NOTE: no subcontractor option, not part of UI
            roles.Add(AyaType.WorkOrderItemOutsideService, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            });
            #endregion Service base components

            #region Quote

            // One set is built here and stored under eleven keys, from Quote through
            // QuoteItemOutsideService. Editing this initializer therefore changes the masks for
            // all eleven at once. To give one of them different roles, add it with its own new
            // BizRoleSet in place of this shared one. Sales can change these types, but the read
            // mask lists only the three restricted roles shown. Tech appears in neither mask,
            // unlike most work order types above. QuoteStatus is kept out of this shared set and
            // gets its own entry below, whose ReadFullRecord is AuthorizationRoles.All.
            var quoteRoleInfo = new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Sales,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            };

            //Quote
            roles.Add(AyaType.Quote, quoteRoleInfo);

            //QuoteItem
            roles.Add(AyaType.QuoteItem, quoteRoleInfo);

            //QuoteItemExpense
            roles.Add(AyaType.QuoteItemExpense, quoteRoleInfo);

            //QuoteItemLabor
            roles.Add(AyaType.QuoteItemLabor, quoteRoleInfo);

            //QuoteItemLoan
            roles.Add(AyaType.QuoteItemLoan, quoteRoleInfo);

            //QuoteItemPart
            roles.Add(AyaType.QuoteItemPart, quoteRoleInfo);

            //QuoteItemScheduledUser
            roles.Add(AyaType.QuoteItemScheduledUser, quoteRoleInfo);

            //QuoteItemTask
            roles.Add(AyaType.QuoteItemTask, quoteRoleInfo);

            //QuoteItemTravel
            roles.Add(AyaType.QuoteItemTravel, quoteRoleInfo);

            //QuoteItemUnit
            roles.Add(AyaType.QuoteItemUnit, quoteRoleInfo);

            //QuoteItemOutsideService
            roles.Add(AyaType.QuoteItemOutsideService, quoteRoleInfo);

            //QuoteStatus
            roles.Add(AyaType.QuoteStatus, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Accounting | AuthorizationRoles.Sales,
                ReadFullRecord = AuthorizationRoles.All,
                Select = AuthorizationRoles.All
            });


            #endregion Quote

            #region PM

            // The same sharing applies here: this single set is stored under the eleven keys from
            // PM through PMItemOutsideService, so any edit to these masks reaches all of them.
            // Change is limited to BizAdmin and Service, narrower than the quote set, which also
            // lets Accounting and Sales change records. The read mask adds Sales and
            // SalesRestricted to the restricted admin and service roles. Neither Tech nor any
            // subcontractor role appears in either mask for these types.
            var pmRoleInfo = new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.All
            };

            //PM (Preventative Maintenance)
            roles.Add(AyaType.PM, pmRoleInfo);

            //PMItem
            roles.Add(AyaType.PMItem, pmRoleInfo);

            //PMItemExpense
            roles.Add(AyaType.PMItemExpense, pmRoleInfo);

            //PMItemLabor
            roles.Add(AyaType.PMItemLabor, pmRoleInfo);

            //PMItemLoan
            roles.Add(AyaType.PMItemLoan, pmRoleInfo);

            //PMItemPart
            roles.Add(AyaType.PMItemPart, pmRoleInfo);

            //PMItemScheduledUser
            roles.Add(AyaType.PMItemScheduledUser, pmRoleInfo);

            //PMItemTask
            roles.Add(AyaType.PMItemTask, pmRoleInfo);

            //PMItemTravel
            roles.Add(AyaType.PMItemTravel, pmRoleInfo);

            //PMItemUnit
            roles.Add(AyaType.PMItemUnit, pmRoleInfo);

            //PMItemOutsideService
            roles.Add(AyaType.PMItemOutsideService, pmRoleInfo);
            #endregion PM

            #endregion Biz Data
            #region Global
            //Global - server
            roles.Add(AyaType.Global, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted
            });


            //server ops
            roles.Add(AyaType.GlobalOps, new BizRoleSet
            {
                Change = AuthorizationRoles.OpsAdmin,
                ReadFullRecord = AuthorizationRoles.OpsAdminRestricted
            });

            //User
            roles.Add(AyaType.User, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted,
                Select = AuthorizationRoles.All
            });


            //UserOptions
            roles.Add(AyaType.UserOptions, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted
            });

            //ServerState
            roles.Add(AyaType.ServerState, new BizRoleSet
            {
                Change = AuthorizationRoles.OpsAdmin,
                ReadFullRecord = AuthorizationRoles.All
            });

            //License
            roles.Add(AyaType.License, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales
            });
            //TrialSeeder
            roles.Add(AyaType.TrialSeeder, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.OpsAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.OpsAdminRestricted
            });

            //LogFile
            roles.Add(AyaType.LogFile, new BizRoleSet
            {
                Change = AuthorizationRoles.NoRole,
                ReadFullRecord = AuthorizationRoles.OpsAdminRestricted | AuthorizationRoles.OpsAdmin
            });

            //Backup
            roles.Add(AyaType.Backup, new BizRoleSet
            {
                Change = AuthorizationRoles.OpsAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin | AuthorizationRoles.OpsAdminRestricted
            });

            //FileAttachment
            roles.Add(AyaType.FileAttachment, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin
            });

            //ServerJob
            roles.Add(AyaType.ServerJob, new BizRoleSet
            {
                Change = AuthorizationRoles.OpsAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin | AuthorizationRoles.OpsAdminRestricted
            });

            //OpsNotificationSettings
            roles.Add(AyaType.OpsNotificationSettings, new BizRoleSet
            {
                Change = AuthorizationRoles.OpsAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin | AuthorizationRoles.OpsAdminRestricted
            });

            //ServerMetrics
            roles.Add(AyaType.ServerMetrics, new BizRoleSet
            {
                Change = AuthorizationRoles.OpsAdmin,
                ReadFullRecord = AuthorizationRoles.OpsAdminRestricted | AuthorizationRoles.OpsAdmin
            });

            //Translation
            roles.Add(AyaType.Translation, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted,
                Select = AuthorizationRoles.All
            });

            //DataListSavedFilter
            roles.Add(AyaType.DataListSavedFilter, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.All
            });

            //FormUserOptions
            roles.Add(AyaType.FormUserOptions, new BizRoleSet
            {
                Change = AuthorizationRoles.All,
                ReadFullRecord = AuthorizationRoles.All
            });
            //FormCustom
            roles.Add(AyaType.FormCustom, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.All
            });

            //PickListTemplate
            roles.Add(AyaType.PickListTemplate, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.All
            });



            //BizMetrics
            roles.Add(AyaType.BizMetrics, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.Accounting | AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted
            });

            //Notification
            roles.Add(AyaType.Notification, new BizRoleSet
            {
                Change = AuthorizationRoles.All,
                ReadFullRecord = AuthorizationRoles.All
            });

            //NotifySubscription
            roles.Add(AyaType.NotifySubscription, new BizRoleSet
            {
                Change = AuthorizationRoles.All,
                ReadFullRecord = AuthorizationRoles.All
            });

            //Report
            //NOTE: normal idea is that Change is for Admin, service tech users
            //But reports can be designated "available to all biz users" which overrides this in the report controller
            roles.Add(AyaType.Report, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.BizAdmin,
                ReadFullRecord = AuthorizationRoles.All,
                Select = AuthorizationRoles.All
            });

            #endregion Global
            #region Misc biz objects
            //CustomerServiceRequest
            roles.Add(AyaType.CustomerServiceRequest, new BizRoleSet
            {
                Change = AuthorizationRoles.BizAdmin | AuthorizationRoles.Service | AuthorizationRoles.Customer,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted | AuthorizationRoles.ServiceRestricted | AuthorizationRoles.Tech | AuthorizationRoles.CustomerRestricted,
                Select = AuthorizationRoles.All
            });


            // All three masks for Memo list the same fifteen flags, from BizAdminRestricted
            // through SalesRestricted, so any role that may select a memo may also read and change
            // it. Select is written out as a list here rather than set to AuthorizationRoles.All.
            // The Customer and CustomerRestricted flags, which the CustomerServiceRequest entry
            // above does use, are not in this list. Each mask is its own expression, so adding a
            // role to one leaves the other two unchanged.
            roles.Add(AyaType.Memo, new BizRoleSet
            {
                Change =
                AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted

            });

            // Reminder repeats the fifteen-flag list used by Memo above and by Review below, in
            // all three masks. These entries are separate literals and share no object, unlike the
            // quote and PM sets. Changing the roles for Reminder therefore affects only Reminder,
            // and keeping the three types aligned takes an edit in each one.
            roles.Add(AyaType.Reminder, new BizRoleSet
            {
                Change =
               AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted
            });
            #endregion Misc biz objects

            #region Review
            //Review
            roles.Add(AyaType.Review, new BizRoleSet
            {
                Change =
               AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                ReadFullRecord = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted,
                Select = AuthorizationRoles.BizAdminRestricted |
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.ServiceRestricted |
                AuthorizationRoles.Service |
                AuthorizationRoles.InventoryRestricted |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.TechRestricted |
                AuthorizationRoles.Tech |
                AuthorizationRoles.SubContractorRestricted |
                AuthorizationRoles.SubContractor |
                AuthorizationRoles.OpsAdminRestricted |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales | AuthorizationRoles.SalesRestricted
            });
            #endregion Review

            #region Integration
            // Integration lists only the seven unrestricted flags: BizAdmin, Service, Inventory,
            // Accounting, Tech, OpsAdmin and Sales. The same seven appear in all three masks.
            // Unlike most entries, the read mask here names no Restricted role, so a role such as
            // BizAdminRestricted is absent from Change, ReadFullRecord and Select alike. To grant
            // a restricted role access to this type, it has to be added here.
            roles.Add(AyaType.Integration, new BizRoleSet
            {
                Change =
                AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales,
                ReadFullRecord = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales,
                Select = AuthorizationRoles.BizAdmin |
                AuthorizationRoles.Service |
                AuthorizationRoles.Inventory |
                AuthorizationRoles.Accounting |
                AuthorizationRoles.Tech |
                AuthorizationRoles.OpsAdmin |
                AuthorizationRoles.Sales
            });
            #endregion Integration
        }


        //required because role role set for a type is defaulted to BizAdmin if none specified
        //that way only the explicit roles are returned because view server config uses it to traverse all
        //possible types and requires it to return bizadmin or empty collection to signify "not set"
        //if not found, returns null
        internal static BizRoleSet GetRoleSet(AyaType forType)
        {
            // The lookup runs the key test first and the indexer second, so a missing type never
            // reaches the indexer and never throws KeyNotFoundException. The dictionary is filled
            // only in the static constructor and not changed afterwards in this class, so the
            // entry found by this test is still there when the next step reads it.
            if (roles.ContainsKey(forType))
            {
                // This returns the stored set itself, so for Quote and QuoteItem a caller gets the
                // same quoteRoleInfo set. For example, GetRoleSet(AyaType.Customer) yields a set
                // whose Change mask is BizAdmin | Service | Accounting | Sales.
                return roles[forType];
            }
            else
            {
                // A type that was never added, such as any AyaType value missing from the
                // constructor, gives null rather than a default set. Callers must check for null
                // before reading Change, ReadFullRecord or Select, or they will hit a
                // NullReferenceException.
                return null;
            }
        }




    }//eoc
}//eons
