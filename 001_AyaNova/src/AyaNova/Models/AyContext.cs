/*
 * Entity Framework Core context for a PostgreSQL database, with one DbSet for each stored entity
 * or reporting view. OnModelCreating rewrites every generated name to lowercase. It prefixes table
 * names with "a" unless they start with "view". Any property named Concurrency is mapped onto the
 * PostgreSQL xmin system column as an optimistic concurrency token. Replace marks a loaded graph
 * for deletion and a new graph for insert or update in the same change tracker, so nothing reaches
 * the database until SaveChanges runs on this context.
 */
using System;
using System.Data;
using Microsoft.EntityFrameworkCore;
using AyaNova.Biz;
namespace AyaNova.Models
{
    /// <summary>
    /// Database context
    /// </summary>
    public class AyContext : DbContext
    {

        //first install uses EnsureCreated() to build the database


        public virtual DbSet<SchemaVersion> SchemaVersion { get; set; }


        #region METRICS
        /// <summary>
        /// Table names come from these DbSet property names and are then renamed in
        /// OnModelCreating, so MetricMM is stored as "ametricmm" and MetricDD as "ametricdd".
        /// </summary>
        public virtual DbSet<MetricMM> MetricMM { get; set; }
        public virtual DbSet<MetricDD> MetricDD { get; set; }
        #endregion//end metrics


        #region Admin

        public virtual DbSet<User> User { get; set; }
        public virtual DbSet<UserOptions> UserOptions { get; set; }
        public virtual DbSet<GlobalBizSettings> GlobalBizSettings { get; set; }

        public virtual DbSet<GlobalOpsBackupSettings> GlobalOpsBackupSettings { get; set; }
        /// <summary>
        /// The AyaNovaServerURL column of this entity is renamed explicitly after the naming loop
        /// in OnModelCreating, so the lowercased default name is replaced.
        /// </summary>
        public virtual DbSet<GlobalOpsNotificationSettings> GlobalOpsNotificationSettings { get; set; }

        public virtual DbSet<Event> Event { get; set; }
        public virtual DbSet<SearchDictionary> SearchDictionary { get; set; }
        public virtual DbSet<SearchKey> SearchKey { get; set; }
        public virtual DbSet<FileAttachment> FileAttachment { get; set; }
        public virtual DbSet<OpsJob> OpsJob { get; set; }

        public virtual DbSet<OpsJobLog> OpsJobLog { get; set; }
        public virtual DbSet<Translation> Translation { get; set; }
        public virtual DbSet<TranslationItem> TranslationItem { get; set; }
        public virtual DbSet<DataListSavedFilter> DataListSavedFilter { get; set; }
        public virtual DbSet<DataListColumnView> DataListColumnView { get; set; }
        public virtual DbSet<Tag> Tag { get; set; }
        public virtual DbSet<FormCustom> FormCustom { get; set; }
        public virtual DbSet<FormUserOptions> FormUserOptions { get; set; }
        public virtual DbSet<PickListTemplate> PickListTemplate { get; set; }

        public virtual DbSet<License> License { get; set; }


        #endregion



        #region CUSTOMERS

        /// <summary>
        /// The PascalCase names here become lowercase with an "a" prefix, for example CustomerNote
        /// becomes the table "acustomernote".
        /// </summary>
        public virtual DbSet<Memo> Memo { get; set; }
        public virtual DbSet<Reminder> Reminder { get; set; }
        public virtual DbSet<Review> Review { get; set; }
        public virtual DbSet<Customer> Customer { get; set; }
        public virtual DbSet<CustomerNote> CustomerNote { get; set; }
        public virtual DbSet<Contract> Contract { get; set; }
        public virtual DbSet<ContractPartOverride> ContractPartOverride { get; set; }
        public virtual DbSet<ContractServiceRate> ContractServiceRate { get; set; }
        public virtual DbSet<ContractServiceRateOverride> ContractServiceRateOverride { get; set; }
        public virtual DbSet<ContractTravelRate> ContractTravelRate { get; set; }
        public virtual DbSet<ContractTravelRateOverride> ContractTravelRateOverride { get; set; }
        public virtual DbSet<HeadOffice> HeadOffice { get; set; }
        public virtual DbSet<LoanUnit> LoanUnit { get; set; }

        //NOTIFICATIONS
        public virtual DbSet<NotifySubscription> NotifySubscription { get; set; }
        public virtual DbSet<NotifyEvent> NotifyEvent { get; set; }
        public virtual DbSet<InAppNotification> InAppNotification { get; set; }
        public virtual DbSet<NotifyDeliveryLog> NotifyDeliveryLog { get; set; }

        #endregion



        #region INVENTORY
        /// <summary>
        /// Part, PartInventory and the related sets follow the same naming rule, so Part maps to
        /// "apart".
        /// </summary>
        public virtual DbSet<Part> Part { get; set; }


        public virtual DbSet<PartInventory> PartInventory { get; set; }
        public virtual DbSet<PartWarehouse> PartWarehouse { get; set; }
        public virtual DbSet<PartStockLevel> PartStockLevel { get; set; }

        public virtual DbSet<PartSerial> PartSerial { get; set; }
        public virtual DbSet<PartAssembly> PartAssembly { get; set; }
        public virtual DbSet<PartAssemblyItem> PartAssemblyItem { get; set; }
        public virtual DbSet<Project> Project { get; set; }
        public virtual DbSet<PurchaseOrder> PurchaseOrder { get; set; }
        public virtual DbSet<PurchaseOrderItem> PurchaseOrderItem { get; set; }
        #endregion


        #region UNITS HIERARHY CUSTOM
        /// <summary>
        /// Unit maps to "aunit", and UnitMeterReading maps to "aunitmeterreading".
        /// </summary>
        public virtual DbSet<Unit> Unit { get; set; }
        public virtual DbSet<UnitModel> UnitModel { get; set; }
        public virtual DbSet<UnitMeterReading> UnitMeterReading { get; set; }
        #endregion


        #region Vendors misc services
        public virtual DbSet<Vendor> Vendor { get; set; }


        public virtual DbSet<TaxCode> TaxCode { get; set; }

        public virtual DbSet<ServiceRate> ServiceRate { get; set; }
        public virtual DbSet<TravelRate> TravelRate { get; set; }

        public virtual DbSet<CustomerServiceRequest> CustomerServiceRequest { get; set; }


        //SERVICE TASK GROUPS
        public virtual DbSet<TaskGroup> TaskGroup { get; set; }
        public virtual DbSet<TaskGroupItem> TaskGroupItem { get; set; }

        #endregion

        #region WORKORDER
        /// <summary>
        /// WorkOrder, Quote, PM and PurchaseOrder each get an identity-by-default Serial column at
        /// the end of OnModelCreating.
        /// </summary>
        public virtual DbSet<WorkOrder> WorkOrder { get; set; }
        public virtual DbSet<WorkOrderItem> WorkOrderItem { get; set; }
        public virtual DbSet<WorkOrderState> WorkOrderState { get; set; }
        public virtual DbSet<WorkOrderItemExpense> WorkOrderItemExpense { get; set; }
        public virtual DbSet<WorkOrderItemLabor> WorkOrderItemLabor { get; set; }
        public virtual DbSet<WorkOrderItemLoan> WorkOrderItemLoan { get; set; }
        public virtual DbSet<WorkOrderItemPart> WorkOrderItemPart { get; set; }
        public virtual DbSet<WorkOrderItemPartRequest> WorkOrderItemPartRequest { get; set; }
        public virtual DbSet<WorkOrderItemScheduledUser> WorkOrderItemScheduledUser { get; set; }
        public virtual DbSet<WorkOrderItemTask> WorkOrderItemTask { get; set; }
        public virtual DbSet<WorkOrderItemTravel> WorkOrderItemTravel { get; set; }
        public virtual DbSet<WorkOrderItemUnit> WorkOrderItemUnit { get; set; }
        public virtual DbSet<WorkOrderItemOutsideService> WorkOrderItemOutsideService { get; set; }

        public virtual DbSet<WorkOrderStatus> WorkOrderStatus { get; set; }
        public virtual DbSet<WorkOrderItemPriority> WorkOrderItemPriority { get; set; }
        public virtual DbSet<WorkOrderItemStatus> WorkOrderItemStatus { get; set; }
        #endregion


        #region QUOTE
        /// <summary>
        /// The Quote sets mirror the WorkOrder item sets except for part requests, and each maps to
        /// its own "aquote..." table.
        /// </summary>
        public virtual DbSet<Quote> Quote { get; set; }
        public virtual DbSet<QuoteItem> QuoteItem { get; set; }
        public virtual DbSet<QuoteState> QuoteState { get; set; }
        public virtual DbSet<QuoteItemExpense> QuoteItemExpense { get; set; }
        public virtual DbSet<QuoteItemLabor> QuoteItemLabor { get; set; }
        public virtual DbSet<QuoteItemLoan> QuoteItemLoan { get; set; }
        public virtual DbSet<QuoteItemPart> QuoteItemPart { get; set; }
        public virtual DbSet<QuoteItemScheduledUser> QuoteItemScheduledUser { get; set; }
        public virtual DbSet<QuoteItemTask> QuoteItemTask { get; set; }
        public virtual DbSet<QuoteItemTravel> QuoteItemTravel { get; set; }
        public virtual DbSet<QuoteItemUnit> QuoteItemUnit { get; set; }
        public virtual DbSet<QuoteItemOutsideService> QuoteItemOutsideService { get; set; }


        public virtual DbSet<QuoteStatus> QuoteStatus { get; set; }
        #endregion

        #region PM
        /// <summary>
        /// This set is named PM, so its table becomes "apm".
        /// </summary>
        public virtual DbSet<PM> PM { get; set; }
        public virtual DbSet<PMItem> PMItem { get; set; }
        public virtual DbSet<PMItemExpense> PMItemExpense { get; set; }
        public virtual DbSet<PMItemLabor> PMItemLabor { get; set; }
        public virtual DbSet<PMItemLoan> PMItemLoan { get; set; }
        public virtual DbSet<PMItemPart> PMItemPart { get; set; }
        public virtual DbSet<PMItemScheduledUser> PMItemScheduledUser { get; set; }
        public virtual DbSet<PMItemTask> PMItemTask { get; set; }
        public virtual DbSet<PMItemTravel> PMItemTravel { get; set; }
        public virtual DbSet<PMItemUnit> PMItemUnit { get; set; }
        public virtual DbSet<PMItemOutsideService> PMItemOutsideService { get; set; }
        #endregion
        #region Reporting

        public virtual DbSet<Logo> Logo { get; set; }
        public virtual DbSet<Report> Report { get; set; }
        public virtual DbSet<DashboardView> DashboardView { get; set; }
        /// <summary>
        /// The names of these sets start with "View", so after lowercasing they keep their plain
        /// names, for example "viewrestockrequired", and get no "a" prefix.
        /// </summary>
        public virtual DbSet<ViewRestockRequired> ViewRestockRequired { get; set; }
        public virtual DbSet<ViewPartInventoryList> ViewPartInventoryList { get; set; }
        public virtual DbSet<ViewUnfulfilledPartRequestList> ViewUnfulfilledPartRequestList { get; set; }
        public virtual DbSet<ViewPartInventoryRequestList> ViewPartInventoryRequestList { get; set; }
        public virtual DbSet<ViewScheduleWorkOrder> ViewScheduleWorkOrder { get; set; }
        #endregion


        #region CUSTOMER NOTIFICATIONS
        /// <summary>
        /// These sets have their own "acustomernotify..." tables, separate from the
        /// NotifySubscription and NotifyEvent tables above.
        /// </summary>
        public virtual DbSet<CustomerNotifySubscription> CustomerNotifySubscription { get; set; }
        public virtual DbSet<CustomerNotifyEvent> CustomerNotifyEvent { get; set; }
        public virtual DbSet<CustomerNotifyDeliveryLog> CustomerNotifyDeliveryLog { get; set; }

        #endregion



        #region Integrations

        /// <summary>
        /// Integration, IntegrationItem and IntegrationLog map to "aintegration",
        /// "aintegrationitem" and "aintegrationlog".
        /// </summary>
        public virtual DbSet<Integration> Integration { get; set; }
        public virtual DbSet<IntegrationItem> IntegrationItem { get; set; }
        public virtual DbSet<IntegrationLog> IntegrationLog { get; set; }

        #endregion


        /// <summary>
        /// The provider and connection come entirely from the supplied options, because this
        /// context does not override OnConfiguring.
        /// </summary>
        public AyContext(DbContextOptions<AyContext> options) : base(options) { }


        /// <summary>
        /// Replace swaps one object graph for another without saving. Entities reached from
        /// oldEntity are marked Deleted. Entities reached from newEntity are marked Modified when
        /// their key is set and Added when it is not. For example, a new child whose generated Id
        /// is still 0 is inserted, while one carrying Id 7 is updated. TrackGraph only invokes the
        /// callback for entities this tracker is not already tracking, and it does not traverse
        /// past tracked ones.
        /// </summary>
        public void Replace<TEntity>(TEntity oldEntity, TEntity newEntity) where TEntity : class
        {
            // The old graph is handled first, so its rows are queued for DELETE before the new
            // graph's rows are classified.
            ChangeTracker.TrackGraph(oldEntity, e => e.Entry.State = EntityState.Deleted);
            ChangeTracker.TrackGraph(newEntity, e => e.Entry.State = e.Entry.IsKeySet ? EntityState.Modified : EntityState.Added);
        }



        /// <summary>
        /// Every entity type is renamed first, and then the Serial identity and explicit column
        /// overrides are applied. Any explicit name set in the later block wins over the loop.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            //NOTE:
            //xmin is a postgres system column holding the last transaction id
            //any property named Concurrency is mapped to xmin and used as the concurrency token

            //NOTE:
            //All tables prefixed with "a" to avoid interference with other database objects or such as postgres/postgis don't like their own stuff modified
            //Enforcing all lower case as well because postgres is case sensitive
            foreach (var entity in modelBuilder.Model.GetEntityTypes())
            {
                // The name is lowercased before the "view" test, so a set named
                // ViewScheduleWorkOrder matches and stays "viewscheduleworkorder", while
                // WorkOrderItem becomes "aworkorderitem".
                string tableName = entity.GetTableName().ToLowerInvariant();
                //special exception for all "view" database objects
                if (!tableName.StartsWith("view"))
                    entity.SetTableName("a" + tableName);
                else
                    entity.SetTableName(tableName);//lower invariant

                // Each mapped property gets one of two treatments: Concurrency goes to xmin, and
                // every other column is lowercased.
                foreach (var property in entity.GetProperties())
                {
                    // The match is exact and case-sensitive, so a property named "concurrency"
                    // would be treated as an ordinary lowercased column.
                    if (property.Name == "Concurrency")
                    {
                        // xmin is a column PostgreSQL already keeps on every row, so no real
                        // column is created for it.
                        property.SetColumnName("xmin");
                        // xid is the PostgreSQL transaction-id type, which matches what xmin
                        // holds.
                        property.SetColumnType("xid");
                        // OnAddOrUpdate stops EF from writing this value and makes it read the new
                        // xmin back after each insert or update.
                        property.ValueGenerated = Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.OnAddOrUpdate;
                        // As a concurrency token, the last-read xmin is added to the WHERE clause
                        // of UPDATE and DELETE. If another transaction changed the row, zero rows
                        // match and EF raises DbUpdateConcurrencyException.
                        property.IsConcurrencyToken = true;
                    }
                    else
                    {
                        // Lowercase column names such as "customerid" instead of "CustomerId" let
                        // plain unquoted SQL, such as the SQLFrom strings used by pick lists,
                        // reach them. PostgreSQL folds unquoted identifiers to lowercase.
                        property.SetColumnName(property.Name.ToLowerInvariant());
                    }
                }

                // Primary key names are lowercased as well, so every constraint identifier follows
                // the same all-lowercase rule.
                foreach (var key in entity.GetKeys())
                    key.SetName(key.GetName().ToLowerInvariant());
                // Foreign key constraint names get the same lowercasing.
                foreach (var foreignKey in entity.GetForeignKeys())
                    foreignKey.SetConstraintName(foreignKey.GetConstraintName().ToLowerInvariant());

                // Index names are lowercased last, completing the rename for this entity type.
                foreach (var index in entity.GetIndexes())
                    index.SetDatabaseName(index.GetDatabaseName().ToLowerInvariant());
            }



            // Identity by default makes PostgreSQL number Serial when an insert omits it, but
            // still accepts an explicitly supplied value.
            modelBuilder.Entity<PurchaseOrder>().Property(z => z.Serial).UseIdentityByDefaultColumn();
            modelBuilder.Entity<WorkOrder>().Property(z => z.Serial).UseIdentityByDefaultColumn();
            modelBuilder.Entity<Quote>().Property(z => z.Serial).UseIdentityByDefaultColumn();
            modelBuilder.Entity<PM>().Property(z => z.Serial).UseIdentityByDefaultColumn();
            // the schema names this column garronexserverurl
            modelBuilder.Entity<GlobalOpsNotificationSettings>().Property(z => z.AyaNovaServerURL).HasColumnName("garronexserverurl");

        }
    }
}
