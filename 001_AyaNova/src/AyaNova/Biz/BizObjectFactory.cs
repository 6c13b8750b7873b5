/*
 * Builds the business object for a type when the caller has only the type value and no request.
 * The identity passed in, or the defaults, goes into each new object, which starts with an empty
 * error list and uses the given database context. Standalone types get their own Biz class, while
 * every child type of a work order, quote or PM gets the Biz of its root, opened as a Service
 * user. A type without a case throws NotSupportedException.
 */
using System;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    /// <summary>
    /// Makes the business object that handles a type, for callers that only know the type: the job
    /// runner, search summaries and import. Child types go to the Biz of their graph's root.
    /// </summary>
    internal static class BizObjectFactory
    {
        /// <summary>
        /// With only the type and context given, for example GetBizObject(AyaType.Report, ct), the
        /// result is a ReportBiz acting as user id 1 with every role bit set (All); the translation
        /// is resolved next.
        /// </summary>
        internal static BizObject GetBizObject(AyaType aType, AyContext ct, long userId = 1, AuthorizationRoles roles = AuthorizationRoles.All, long translationId = 0)
        {
            // Zero is treated as not given and replaced with the server's default translation id
            // before any constructor receives it.
            if (translationId == 0)
                translationId = ServerBootConfig.AYANOVA_DEFAULT_TRANSLATION_ID;

            // Dispatch is by exact enum value, so a newly added AyaType is unsupported here until
            // it gets its own case.
            switch (aType)
            {
                // JobOperationsBiz takes no translation id, so the value resolved above is not
                // passed on for this type.
                case AyaType.ServerJob:
                    return new JobOperationsBiz(ct, userId, roles);
                case AyaType.TrialSeeder:
                    return new TrialBiz(ct, userId, translationId, roles);
                // AttachmentBiz also implements the job and search interfaces. A caller that runs
                // a job through it must send AttachmentMaintenance, since any other job type
                // throws ArgumentOutOfRangeException.
                case AyaType.FileAttachment:
                    return new AttachmentBiz(ct, userId, translationId, roles);
                case AyaType.Report:
                    return new ReportBiz(ct, userId, translationId, roles);
                case AyaType.User:
                    return new UserBiz(ct, userId, translationId, roles);
                case AyaType.Customer:
                    return new CustomerBiz(ct, userId, translationId, roles);
                case AyaType.CustomerNote:
                    return new CustomerNoteBiz(ct, userId, translationId, roles);
                case AyaType.CustomerNotifySubscription:
                    return new CustomerNotifySubscriptionBiz(ct, userId, translationId, roles);
                case AyaType.HeadOffice:
                    return new HeadOfficeBiz(ct, userId, translationId, roles);
                case AyaType.Contract:
                    return new ContractBiz(ct, userId, translationId, roles);
                case AyaType.Project:
                    return new ProjectBiz(ct, userId, translationId, roles);
                case AyaType.Vendor:
                    return new VendorBiz(ct, userId, translationId, roles);
                case AyaType.ServiceRate:
                    return new ServiceRateBiz(ct, userId, translationId, roles);
                case AyaType.TravelRate:
                    return new TravelRateBiz(ct, userId, translationId, roles);
                case AyaType.TaxCode:
                    return new TaxCodeBiz(ct, userId, translationId, roles);
                case AyaType.TaskGroup:
                    return new TaskGroupBiz(ct, userId, translationId, roles);
                case AyaType.Unit:
                    return new UnitBiz(ct, userId, translationId, roles);
                case AyaType.UnitModel:
                    return new UnitModelBiz(ct, userId, translationId, roles);
                case AyaType.UnitMeterReading:
                    return new UnitMeterReadingBiz(ct, userId, translationId, roles);
                case AyaType.LoanUnit:
                    return new LoanUnitBiz(ct, userId, translationId, roles);
                case AyaType.Part:
                    return new PartBiz(ct, userId, translationId, roles);
                case AyaType.PartAssembly:
                    return new PartAssemblyBiz(ct, userId, translationId, roles);
                case AyaType.PartWarehouse:
                    return new PartWarehouseBiz(ct, userId, translationId, roles);
                // Inventory and its two data list types each get a separate Biz class rather than
                // sharing PartInventoryBiz.
                case AyaType.PartInventory:
                    return new PartInventoryBiz(ct, userId, translationId, roles);
                case AyaType.PartInventoryDataList:
                    return new PartInventoryDataListBiz(ct, userId, translationId, roles);
                case AyaType.PartInventoryRequestDataList:
                    return new PartInventoryRequestDataListBiz(ct, userId, translationId, roles);
                case AyaType.PurchaseOrder:
                    return new PurchaseOrderBiz(ct, userId, translationId, roles);
                case AyaType.CustomerServiceRequest:
                    return new CustomerServiceRequestBiz(ct, userId, translationId, roles);
                case AyaType.NotifySubscription:
                    return new NotifySubscriptionBiz(ct, userId, translationId, roles);
                case AyaType.Integration:
                    return new IntegrationBiz(ct, userId, translationId, roles);
                case AyaType.Memo:
                    return new MemoBiz(ct, userId, translationId, roles);
                case AyaType.Reminder:
                    return new ReminderBiz(ct, userId, translationId, roles);
                case AyaType.Review:
                    return new ReviewBiz(ct, userId, translationId, roles);
                // The status controller builds this same class through WorkOrderStatusBiz.GetBiz
                // from the request; here the user, roles and translation come only from the
                // arguments.
                case AyaType.WorkOrderStatus:
                    return new WorkOrderStatusBiz(ct, userId, translationId, roles);
                case AyaType.WorkOrderItemStatus:
                    return new WorkOrderItemStatusBiz(ct, userId, translationId, roles);
                case AyaType.WorkOrderItemPriority:
                    return new WorkOrderItemPriorityBiz(ct, userId, translationId, roles);
                case AyaType.QuoteStatus:
                    return new QuoteStatusBiz(ct, userId, translationId, roles);
                case AyaType.DataListSavedFilter:
                    return new DataListSavedFilterBiz(ct, userId, translationId, roles);
                case AyaType.DataListColumnView:
                    return new DataListColumnViewBiz(ct, userId, translationId, roles);
                case AyaType.DashboardView:
                    return new DashboardViewBiz(ct, userId, translationId, roles);
                case AyaType.FormCustom:
                    return new FormCustomBiz(ct, userId, translationId, roles);
                case AyaType.PickListTemplate:
                    return new PickListBiz(ct, userId, translationId, roles);
                case AyaType.Translation:
                    return new TranslationBiz(ct, userId, translationId, roles);
                // These three settings types map to Biz classes whose names differ from the type
                // names.
                case AyaType.Global:
                    return new GlobalBizSettingsBiz(ct, userId, translationId, roles);
                case AyaType.Backup:
                    return new GlobalOpsBackupSettingsBiz(ct, userId, translationId, roles);
                case AyaType.OpsNotificationSettings:
                    return new GlobalOpsNotificationSettingsBiz(ct, userId, translationId, roles);

                // All twelve work order types, root and children, return one WorkOrderBiz, so the
                // object itself does not record which child was asked for. The caller must pass
                // the specific type on to the method it calls next, as GetSearchResultSummary
                // allows through its specificType argument.
                case AyaType.WorkOrder:
                case AyaType.WorkOrderItem:
                case AyaType.WorkOrderItemExpense:
                case AyaType.WorkOrderItemLabor:
                case AyaType.WorkOrderItemLoan:
                case AyaType.WorkOrderItemPart:
                case AyaType.WorkOrderItemPartRequest:
                case AyaType.WorkOrderItemScheduledUser:
                case AyaType.WorkOrderItemTask:
                case AyaType.WorkOrderItemTravel:
                case AyaType.WorkOrderItemUnit:
                case AyaType.WorkOrderItemOutsideService:
                    // UserType.Service is fixed here whatever roles were passed in.
                    return new WorkOrderBiz(ct, userId, translationId, roles, UserType.Service);

                // The quote root and its ten child types follow the same rule and all get a
                // QuoteBiz.
                case AyaType.Quote:
                case AyaType.QuoteItem:
                case AyaType.QuoteItemExpense:
                case AyaType.QuoteItemLabor:
                case AyaType.QuoteItemLoan:
                case AyaType.QuoteItemPart:
                case AyaType.QuoteItemScheduledUser:
                case AyaType.QuoteItemTask:
                case AyaType.QuoteItemTravel:
                case AyaType.QuoteItemUnit:
                case AyaType.QuoteItemOutsideService:
                    return new QuoteBiz(ct, userId, translationId, roles, UserType.Service);

                // The PM root and its ten child types all get a PMBiz, again opened as a Service
                // user.
                case AyaType.PM:
                case AyaType.PMItem:
                case AyaType.PMItemExpense:
                case AyaType.PMItemLabor:
                case AyaType.PMItemLoan:
                case AyaType.PMItemPart:
                case AyaType.PMItemScheduledUser:
                case AyaType.PMItemTask:
                case AyaType.PMItemTravel:
                case AyaType.PMItemUnit:
                case AyaType.PMItemOutsideService:
                    return new PMBiz(ct, userId, translationId, roles, UserType.Service);

                // Any type without a case, NoType included, throws. The covered set differs from
                // BizObjectExistsInDatabase.ExistsAsync: TaskGroup and WorkOrderStatus have a Biz
                // here but no existence check there, and NoType returns true there but throws
                // here.
                default:
                    throw new NotSupportedException($"BizObjectFactory::GetBizObject type {aType} is not supported");
            }
        }
    }
}
