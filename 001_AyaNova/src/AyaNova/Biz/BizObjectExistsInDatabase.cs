/*
 * Answers whether a row with a given numeric id exists for a given AyaType by mapping the type to
 * its table on the EF Core context and running an AnyAsync query on it. ExistsAsync is the single
 * entry point: the caller passes the type, the id and an open AyContext, and gets back true or
 * false without any entity being loaded. NoType returns true without touching the database. Any
 * type without a case raises NotSupportedException, so supporting a new type means adding a case
 * here. Each call issues at most one query on the given context.
 */
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.IO.Compression;
using CompressionLevel = System.IO.Compression.CompressionLevel;
using Microsoft.EntityFrameworkCore;
using System.Net.Mail;
using System.Diagnostics.Metrics;
using System.Reflection.Metadata.Ecma335;

namespace AyaNova.Biz
{
    /// <summary>
    /// For checking if a given object exists in the database
    /// Used for example when validating input in controllers
    /// </summary>
    internal static class BizObjectExistsInDatabase
    {
        #region DATABASE OBJECT EXISTS

        /// <summary>
        /// Test if an object exists in the database
        /// </summary>
        /// <param name="aType"></param>
        /// <param name="id"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        internal async static Task<bool> ExistsAsync(AyaType aType, long id, AyContext ct)
        {

            // The lambda compares only Id, so an id of zero or a negative id matches no row and
            // yields false rather than an error. The query runs on the caller's context, so
            // callers must not start another operation on the same AyContext concurrently, because
            // EF Core contexts do not support parallel queries.
            switch (aType)
            {
                //No object / noop
                case AyaType.NoType: return true;

                // Because NoType returns true above, validating any id against NoType always
                // passes, whatever the id.
                case AyaType.FileAttachment:
                    // AnyAsync is translated into an existence query on the server, so no
                    // attachment row is materialized or tracked. The result is true as soon as one
                    // matching row exists.
                    return await ct.FileAttachment.AnyAsync(z => z.Id == id);


                case AyaType.DataListSavedFilter:
                    // Every case follows the same pattern: the enum value selects the identically
                    // named DbSet. For example, ExistsAsync(AyaType.DataListSavedFilter, 5, ct)
                    // reaches this case and returns true only if that table has a row with Id 5.
                    return await ct.DataListSavedFilter.AnyAsync(z => z.Id == id);

                case AyaType.FormCustom:
                    return await ct.FormCustom.AnyAsync(z => z.Id == id);

                // User ids are checked against the User table alone. Nothing here looks at whether
                // the user is active or otherwise usable; only the presence of the row counts.
                case AyaType.User:
                    return await ct.User.AnyAsync(z => z.Id == id);

                case AyaType.Customer:
                    return await ct.Customer.AnyAsync(z => z.Id == id);

                case AyaType.CustomerNote:
                    return await ct.CustomerNote.AnyAsync(z => z.Id == id);

                case AyaType.Contract:
                    return await ct.Contract.AnyAsync(z => z.Id == id);

                case AyaType.HeadOffice:
                    return await ct.HeadOffice.AnyAsync(z => z.Id == id);


                case AyaType.LoanUnit:
                    return await ct.LoanUnit.AnyAsync(z => z.Id == id);

                case AyaType.Memo:
                    return await ct.Memo.AnyAsync(z => z.Id == id);

                case AyaType.Part:
                    return await ct.Part.AnyAsync(z => z.Id == id);

                case AyaType.PartWarehouse:
                    return await ct.PartWarehouse.AnyAsync(z => z.Id == id);

                case AyaType.PartAssembly:
                    return await ct.PartAssembly.AnyAsync(z => z.Id == id);

                // PM and each of its child item tables get separate cases, so an id is checked
                // only against the table for the type passed in. A PMItem with Id 7 existing says
                // nothing about a PM with Id 7.
                case AyaType.PM:
                    return await ct.PM.AnyAsync(z => z.Id == id);

                case AyaType.PMItem:
                    return await ct.PMItem.AnyAsync(z => z.Id == id);

                case AyaType.PMItemExpense:
                    return await ct.PMItemExpense.AnyAsync(z => z.Id == id);

                case AyaType.PMItemLabor:
                    return await ct.PMItemLabor.AnyAsync(z => z.Id == id);


                case AyaType.PMItemLoan:
                    return await ct.PMItemLoan.AnyAsync(z => z.Id == id);

                case AyaType.PMItemPart:
                    return await ct.PMItemPart.AnyAsync(z => z.Id == id);


                case AyaType.PMItemScheduledUser:
                    return await ct.PMItemScheduledUser.AnyAsync(z => z.Id == id);

                case AyaType.PMItemTask:
                    return await ct.PMItemTask.AnyAsync(z => z.Id == id);

                case AyaType.PMItemTravel:
                    return await ct.PMItemTravel.AnyAsync(z => z.Id == id);

                case AyaType.PMItemUnit:
                    return await ct.PMItemUnit.AnyAsync(z => z.Id == id);

                case AyaType.PMItemOutsideService:
                    return await ct.PMItemOutsideService.AnyAsync(z => z.Id == id);


                // Project and PurchaseOrder are standalone lookups with no parent or child
                // relationship checked here.
                case AyaType.Project:
                    return await ct.Project.AnyAsync(z => z.Id == id);

                case AyaType.PurchaseOrder:
                    return await ct.PurchaseOrder.AnyAsync(z => z.Id == id);


                // The Quote cases mirror the PM cases one to one, from the header down to the
                // outside service rows.
                case AyaType.Quote:
                    return await ct.Quote.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItem:
                    return await ct.QuoteItem.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemExpense:
                    return await ct.QuoteItemExpense.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemLabor:
                    return await ct.QuoteItemLabor.AnyAsync(z => z.Id == id);


                case AyaType.QuoteItemLoan:
                    return await ct.QuoteItemLoan.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemPart:
                    return await ct.QuoteItemPart.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemScheduledUser:
                    return await ct.QuoteItemScheduledUser.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemTask:
                    return await ct.QuoteItemTask.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemTravel:
                    return await ct.QuoteItemTravel.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemUnit:
                    return await ct.QuoteItemUnit.AnyAsync(z => z.Id == id);

                case AyaType.QuoteItemOutsideService:
                    return await ct.QuoteItemOutsideService.AnyAsync(z => z.Id == id);


                case AyaType.Unit:
                    return await ct.Unit.AnyAsync(z => z.Id == id);

                case AyaType.UnitModel:
                    return await ct.UnitModel.AnyAsync(z => z.Id == id);

                case AyaType.Vendor:
                    return await ct.Vendor.AnyAsync(z => z.Id == id);


                // The work order cases match the quote and PM pattern.
                case AyaType.WorkOrder:
                    return await ct.WorkOrder.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItem:
                    return await ct.WorkOrderItem.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemExpense:
                    return await ct.WorkOrderItemExpense.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemLabor:
                    return await ct.WorkOrderItemLabor.AnyAsync(z => z.Id == id);


                case AyaType.WorkOrderItemLoan:
                    return await ct.WorkOrderItemLoan.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemPart:
                    return await ct.WorkOrderItemPart.AnyAsync(z => z.Id == id);

                // Part requests have a case only under work orders. A PM or quote part request
                // type has no case in this switch and would fall through to the default.
                case AyaType.WorkOrderItemPartRequest:
                    return await ct.WorkOrderItemPartRequest.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemScheduledUser:
                    return await ct.WorkOrderItemScheduledUser.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemTask:
                    return await ct.WorkOrderItemTask.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemTravel:
                    return await ct.WorkOrderItemTravel.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemUnit:
                    return await ct.WorkOrderItemUnit.AnyAsync(z => z.Id == id);

                case AyaType.WorkOrderItemOutsideService:
                    return await ct.WorkOrderItemOutsideService.AnyAsync(z => z.Id == id);


                // The remaining cases are single standalone tables, each checked by Id in one
                // query.
                case AyaType.Report:
                    return await ct.Report.AnyAsync(z => z.Id == id);

                case AyaType.Reminder:
                    return await ct.Reminder.AnyAsync(z => z.Id == id);

                case AyaType.Review:
                    return await ct.Review.AnyAsync(z => z.Id == id);

                case AyaType.ServiceRate:
                    return await ct.ServiceRate.AnyAsync(z => z.Id == id);

                case AyaType.TravelRate:
                    return await ct.TravelRate.AnyAsync(z => z.Id == id);

                case AyaType.TaxCode:
                    return await ct.TaxCode.AnyAsync(z => z.Id == id);

                case AyaType.CustomerServiceRequest:
                    return await ct.CustomerServiceRequest.AnyAsync(z => z.Id == id);

                case AyaType.CustomerNotifySubscription:
                    return await ct.CustomerNotifySubscription.AnyAsync(z => z.Id == id);

                // Integration is the last explicitly handled type. Any type added below it needs
                // its own case and a matching DbSet on AyContext.
                case AyaType.Integration:
                    return await ct.Integration.AnyAsync(z => z.Id == id);


                // Any value not matched above reaches here, including one that exists in AyaType
                // but has no table mapped in this switch.
                default:
                    // The enum value is concatenated into the message, so the log names the type
                    // that lacked a case. Callers passing arbitrary types must expect this
                    // exception rather than a false result.
                    throw new NotSupportedException("AyaNova.Biz.BizObjectExistsInDatabase::ExistsAsync type " + aType + " is not supported");

            }//switch
        }//eoexists async

        #endregion




    }//eoc
}//eons
