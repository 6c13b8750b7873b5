/*
 * Runs a periodic job that sends customer email notifications: DoWorkAsync loads every queued
 * CustomerNotifyEvent, drops events whose customer is inactive or has no email address, and hands
 * each event that is due to DeliverCustomerNotificationSMTP. Delivery fills subject and body
 * tokens from the related quote, work order or service request. For status-change and completion
 * events it can also render a linked report and attach the PDF. Every delivered or failed event is
 * removed from the queue and recorded in CustomerNotifyDeliveryLog. Static fields hold the running
 * flag and last-run time between calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using AyaNova.Util;
using AyaNova.Models;

using AyaNova.Api.Controllers;
namespace AyaNova.Biz
{
    /// <summary>
    /// Stateless apart from its static scheduling fields, so each call to DoWorkAsync relies on
    /// those fields to decide whether to run.
    /// </summary>
    internal static class CoreJobCustomerNotify
    {
        /// <summary>
        /// Set at the start of a run and cleared in the finally block, so a call that arrives while
        /// a run is in progress returns at once instead of processing the queue twice.
        /// </summary>
        private static bool NotifyIsRunning = false;
        private static ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger("CoreJobCustomerNotify");

        //last time ran, used to fire off immediately if sufficient time has elapsed
        private static DateTime lastRun = DateTime.MinValue;
        /// <summary>
        /// Hours, minutes, seconds: a run is skipped until 61 seconds have passed since lastRun.
        /// </summary>
        private static TimeSpan RUN_EVERY_INTERVAL = new TimeSpan(0, 1, 1);

        /// <summary>
        /// Called repeatedly by its caller; most calls return early, and a real run happens at most
        /// about once per RUN_EVERY_INTERVAL.
        /// </summary>
        public async static Task DoWorkAsync()
        {
            log.LogTrace("Checking if CustomerNotify should run");

            if (NotifyIsRunning)
            {
                log.LogTrace("CustomerNotify is running already exiting this cycle");
                return;
            }

            // With lastRun at 10:00:00 and now 10:00:45, the difference is 45 s, below 61 s, so
            // the call returns; at 10:01:02 it would run. DateTime.MinValue on first use makes the
            // first call always pass.
            if (DateTime.UtcNow - lastRun < RUN_EVERY_INTERVAL)
            {
                log.LogTrace($"CustomerNotify ran less than {RUN_EVERY_INTERVAL} ago, exiting this cycle");
                return;
            }


            try
            {
                // Set inside the try so the finally block always clears it, even if loading or
                // delivery throws.
                NotifyIsRunning = true;

                log.LogDebug($"CustomerNotify set to RUNNING state and starting now");

                using (AyContext ct = ServiceProviderProvider.DBContext)
                {
                    // Every queued event is read with no date filter; whether each one is due is
                    // decided in memory below, and events not yet due stay in the table for a
                    // later run.
                    var eents = await ct.CustomerNotifyEvent.AsNoTracking().ToListAsync();
                    log.LogDebug($"Found {eents.Count} CustomerNotifyEvents to examine for potential delivery");
                    foreach (var customernotifyevent in eents)
                    {
                        // Projects only the fields needed for the checks and delivery rather than
                        // loading the whole customer row.
                        var customer = await ct.Customer.AsNoTracking().Where(x => x.Id == customernotifyevent.CustomerId).Select(x => new { x.Name, x.Active, x.Tags, x.EmailAddress }).FirstOrDefaultAsync();
                        //Inactive customer recipient, remove from queue
                        if (!customer.Active)
                        {
                            log.LogDebug($"Inactive Customer {customer.Name}, removing notify rather than delivering it: {customernotifyevent}");
                            // Saving right away removes this event even if a later event in the
                            // loop throws and ends the run.
                            ct.CustomerNotifyEvent.Remove(customernotifyevent);
                            await ct.SaveChangesAsync();
                            continue;
                        }
                        //no email address on customer for some reason or empty or only spaces

                        if (String.IsNullOrWhiteSpace(customer.EmailAddress))
                        {
                            log.LogDebug($"Customer {customer.Name} has no email address, removing notify rather than delivering it: {customernotifyevent}");
                            ct.CustomerNotifyEvent.Remove(customernotifyevent);
                            await ct.SaveChangesAsync();
                            continue;
                        }


                        // The subscription supplies the timing offsets plus the subject, template,
                        // report and locale settings used during delivery.
                        var subscription = await ct.CustomerNotifySubscription.AsNoTracking().Where(x => x.Id == customernotifyevent.CustomerNotifySubscriptionId).FirstOrDefaultAsync();

                        //subscription time = notify creation date + age - advanceage in seconds
                        DateTime subscriptionDateToSend = customernotifyevent.EventDate + subscription.AgeValue - subscription.AdvanceNotice;
                        // Example: EventDate 1 June 10:00, AgeValue 2 days, AdvanceNotice 1 hour
                        // gives 3 June 09:00; the strict comparison means the event is sent on the
                        // first run after that moment, otherwise it waits in the queue.
                        if (subscriptionDateToSend < DateTime.UtcNow)
                            await DeliverCustomerNotificationSMTP(customernotifyevent, subscription, customer.EmailAddress, ct);
                    }
                }
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Error processing customer notification event");
                // An exception here ends the whole loop, so events after the failing one are left
                // queued and picked up on a later run.
                DbUtil.HandleIfDatabaseUnavailableTypeException(ex);
            }
            finally
            {
                log.LogDebug($"CustomerNotify is done setting to not running state and tagging lastRun timestamp");
                // Stamped in finally, so even a failed run makes the next attempt wait the full
                // interval.
                lastRun = DateTime.UtcNow;
                NotifyIsRunning = false;
            }


        }//End of DoWork()

        /// <summary>
        /// Builds a delivery log entry, tries to send, and in all cases removes the event and saves
        /// the log entry, so an event reaching this method is never retried.
        /// </summary>
        private async static Task DeliverCustomerNotificationSMTP(CustomerNotifyEvent ne, CustomerNotifySubscription subscription, string deliveryAddress, AyContext ct)
        {
            log.LogDebug($"DeliverCustomerNotificationSMTP delivering notify event: {ne}");

            // Starts as a success record; each failure path below sets Fail and Error on it before
            // it is saved in finally.
            CustomerNotifyDeliveryLog item = new CustomerNotifyDeliveryLog()
            {
                Processed = DateTime.UtcNow,
                ObjectId = ne.ObjectId,
                CustomerNotifySubscriptionId = ne.CustomerNotifySubscriptionId,
                Fail = false
            };
            try
            {
                // Callers already filter out blank addresses, so this branch only matters for
                // other callers.
                if (String.IsNullOrWhiteSpace(deliveryAddress))
                {
                    item.Fail = true;
                    item.Error = $"No email address provided for smtp delivery; event: {ne}";
                }
                else if (!ServerGlobalOpsSettingsCache.Notify.SmtpDeliveryActive)
                {
                    // With server-wide email delivery switched off, the event is still consumed
                    // and logged as failed rather than kept for later.
                    await NotifyEventHelper.AddOpsProblemEvent($"Email notifications are set to OFF at server, unable to send Customer email notification for this event:{ne}");
                    log.LogInformation($"** WARNING: SMTP notification is currently set to Active=False; unable to deliver Customer email notification, [CustomerId={ne.CustomerId}, Customer Notify subscription={ne.CustomerNotifySubscriptionId}].  Change this setting or remove all Customer notifications if this is permanent **");
                    //dump the notifications
                    item.Fail = true;
                    item.Error = $"Email notifications are set to OFF at server, unable to send Customer email notification for this event: {ne}";
                }
                else
                {
                    var subject = subscription.Subject;

                    var template = subscription.Template;
                    //get the token replacements and swap out in subject and body text
                    if (subject.Contains("{{") || template.Contains("{{"))
                    {
                        // Replacement runs only when the subject or template contains "{{"; event
                        // types other than these three skip it and send the text unchanged.
                        switch (ne.AyaType)
                        {
                            case AyaType.Quote:
                                var qt = await ct.Quote.AsNoTracking().Where(z => z.Id == ne.ObjectId).FirstOrDefaultAsync();
                                if (qt == null)
                                    throw new ApplicationException($"Unable to make delivery for customer notify event as Quote {ne.Name} was not found during delivery, deleted?");

                                // The customer name comes from the quote's own CustomerId, which
                                // is then passed to the token helper.
                                var CustomerName = await ct.Customer.AsNoTracking().Where(x => x.Id == qt.CustomerId).Select(x => x.Name).FirstOrDefaultAsync();

                                subject = SetQuoteTokens(subject, qt, CustomerName);
                                template = SetQuoteTokens(template, qt, CustomerName);


                                break;
                            case AyaType.WorkOrder:
                                var wo = await ct.WorkOrder.AsNoTracking().Where(z => z.Id == ne.ObjectId).FirstOrDefaultAsync();
                                if (wo == null)
                                { 
                                    throw new ApplicationException($"Unable to make delivery for customer notify event as WorkOrder {ne.Name} was not found during delivery, deleted?");
                                }

                                var CustomerName2 = await ct.Customer.AsNoTracking().Where(x => x.Id == wo.CustomerId).Select(x => x.Name).FirstOrDefaultAsync();
                                // The status name is looked up from the work order's LastStatusId
                                // so {{WorkOrderStatus}} shows a readable name.
                                var statusName = await ct.WorkOrderStatus.AsNoTracking().Where(x => x.Id == wo.LastStatusId).Select(x => x.Name).FirstOrDefaultAsync();

                                subject = SetWorkOrderTokens(subject, wo, CustomerName2, statusName);
                                template = SetWorkOrderTokens(template, wo, CustomerName2, statusName);
                                break;
                            case AyaType.CustomerServiceRequest:
                                var csr = await ct.CustomerServiceRequest.AsNoTracking().Where(z => z.Id == ne.ObjectId).FirstOrDefaultAsync();
                                if (csr == null)
                                {
                                    throw new ApplicationException($"Unable to make delivery for customer notify event as CustomerServiceRequest {ne.Name} was not found during delivery, deleted?");
                                }

                                var CustomerName3 = await ct.Customer.AsNoTracking().Where(x => x.Id == csr.CustomerId).Select(x => x.Name).FirstOrDefaultAsync();
                                // The requesting user's name fills
                                // {{CustomerServiceRequestRequestedBy}}.
                                var requestedBy = await ct.User.AsNoTracking().Where(x => x.Id == csr.RequestedByUserId).Select(x => x.Name).FirstOrDefaultAsync();

                                subject = SetCSRTokens(subject, csr, CustomerName3, requestedBy);
                                template = SetCSRTokens(template, csr, CustomerName3, requestedBy);
                                break;
                        }
                    }

                    var mailer = ServiceProviderProvider.Mailer;
                    //Additional report?
                    bool workorderquoteortimereceipt = false;
                    // Only these three event types can carry a report attachment; any other type
                    // is always sent as plain email.
                    switch (ne.EventType)
                    {
                        case NotifyEventType.WorkorderStatusChange:
                        case NotifyEventType.QuoteStatusChange:
                        case NotifyEventType.WorkorderCompleted:
                            workorderquoteortimereceipt = true;
                            break;
                    }
                    //item is workorder or event and there is an object report selected, deliver with link time entry as an additional attachment
                    if (workorderquoteortimereceipt && subscription.LinkReportId != null && subscription.LinkReportId != 0)
                    {
                        //get the translation id from subscription if there is one
                        var translationSubscriptionId = subscription.TranslationId;

                        //Get the report for the object changed                 
                        ReportBiz reportBiz = new ReportBiz(ct, 1, translationSubscriptionId, AuthorizationRoles.BizAdmin);
                        // The report request targets a single row, the event's object, so the
                        // rendered PDF covers just that record.
                        var rptreq = new DataListReportRequest();
                        rptreq.AType = ne.AyaType;
                        rptreq.ReportId = (long)subscription.LinkReportId;
                        //pass in the ObjectId from the customer notify as there will be only one of them for this event as this is a per event delivery
                        rptreq.SelectedRowIds = new long[] { ne.ObjectId };

                        //Generate anon token
                        string anontoken = AuthController.GenRpt(translationSubscriptionId);

                        // Uses the server's local clock for the print date and time shown on the
                        // report.
                        string printTimeFormat = "'PDFDate':'{0}','PDFTime':'{1}'".FormatWith(DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());
                        var h12 = subscription.Hour12 ? "true" : "false";

                        // The JSON uses single-quoted strings, which Newtonsoft's parser accepts;
                        // the bearer token lets the renderer call back into the API without a
                        // signed-in user.
                        rptreq.ClientMeta = JToken.Parse($"{{'UserName':'-','Authorization':'Bearer {anontoken}','TimeZoneName':'{subscription.TimeZoneOverride}','LanguageName':'{subscription.LanguageOverride}','Hour12':{h12},'CurrencyName':'{subscription.CurrencyName}','DefaultLocale':'en',{printTimeFormat}}}");

                        //need address for callback
                        Match m = Regex.Match(ServerBootConfig.AYANOVA_USE_URLS, "[0-9]+");
                        var webserverPort = m.Value;
                        string callbackAddress = $"http://127.0.0.1:{webserverPort}/api/v8/";

                        // The render runs as a background job, so only a job id comes back here
                        // and the file must be waited for below.
                        Guid? reportJobId = await reportBiz.RequestRenderReport(rptreq, DateTime.UtcNow.AddMinutes(ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT), callbackAddress, "CUSTOMER NOTIFICATION - NO USER");
                        if (!reportJobId.HasValue)
                            throw new System.ApplicationException("Report render job id is null failed to start");

                        //check requestreport job completion to see if it's done, done means job 
                        //is completed or failed, if it failed throw
                        //once the file is ready proceed
                        bool isDone = false;
                        // The wait limit uses the same timeout setting that is passed to the
                        // render request.
                        DateTime allowedEndtime = DateTime.Now.AddMinutes(ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT);

                        // Polls the job status with no pause between checks, until it completes,
                        // fails, or the time limit passes.
                        while (!isDone && DateTime.Now < allowedEndtime)
                        {
                            var s = await JobsBiz.GetJobStatusAsync((Guid)reportJobId);
                            switch (s)
                            {
                                case JobStatus.Completed:
                                    isDone = true;
                                    break;
                                case JobStatus.Absent:
                                case JobStatus.Failed:
                                    throw new System.ApplicationException($"REPORT RENDER JOB {reportJobId} started but failed");
                                default:
                                    break;
                            }
                        }
                        if (!isDone)
                            throw new TimeoutException("JOB FAILED DUE TO REPORT RENDER TIMEOUT");

                        JobOperationsBiz opbiz = new JobOperationsBiz(ct, 1, AuthorizationRoles.BizAdmin);
                        // This local holds the job's log entries and, inside this block, hides the
                        // class's logger field of the same name.
                        var log = await opbiz.GetJobLogListAsync((Guid)reportJobId);
                        // The final job log entry holds a JSON status whose "outputFileName" names
                        // the rendered file in the temporary folder.
                        var lastLog = log[log.Count - 1];
                        // The final job log entry holds a JSON status whose outputFileName names
                        // the rendered file in the temporary folder.
                        var jsonResult = JObject.Parse(lastLog.StatusText);
                        string reportfilename = (string)jsonResult["outputFileName"];
                        string path = FileUtil.GetFullPathForTemporaryFile(reportfilename);

                        //Successful result, send file to customer!

                        string subscriptionName = await TranslationBiz.GetTranslationStaticAsync(ne.AyaType.ToString(), translationSubscriptionId, ct);
                        // The attachment name joins the translated object type name and the event
                        // name, made filename-safe and lower-cased, e.g. a quote named Q100
                        // becomes a name like "quote-q100.pdf".
                        string reportdeliveryName = (FileUtil.StringToSafeFileName($"{subscriptionName}-{ne.Name}.pdf")).ToLowerInvariant();
                        await mailer.SendEmailAsync(deliveryAddress, subject, template, ServerGlobalOpsSettingsCache.Notify, path, reportdeliveryName);


                    }
                    else
                    {
                        // Plain email with the token-filled subject and body and no attachment.
                        await mailer.SendEmailAsync(deliveryAddress, subject, template, ServerGlobalOpsSettingsCache.Notify);
                    }

                }
            }
            catch (Exception ex)
            {
                //this refers to the actual delivery Failing, so create an ops problem,
                //the loop will still eat the notification and record notification with failed delivery as this is not transient error as BizException, something else unable to fix this
                await NotifyEventHelper.AddOpsProblemEvent("SMTP Customer Notification failed", ex);
                // Catches any failure from the steps above, including a missing object, a failed
                // or timed-out render, or a mail error, and records it on the log entry instead of
                // rethrowing.
                item.Fail = true;
                item.Error = $"SMTP Notification failed to deliver for this Customer notify event: {ne}, message: {ex.Message}";
                log.LogDebug(ex, $"DeliverSMTP Failure delivering Customer notify event: {ne}");
            }
            finally
            {
                //remove from queue
                ct.CustomerNotifyEvent.Remove(ne);

                //Log the event as delivered
                await ct.CustomerNotifyDeliveryLog.AddAsync(item);
                // Removing the event and adding the log entry are saved together, on success and
                // on failure alike.
                await ct.SaveChangesAsync();
            }
        }//eof deliver notify 

        /// <summary>
        /// Scans the text for {{...}} tokens and replaces the known quote tokens; unknown tokens
        /// are left in place.
        /// </summary>
        private static string SetQuoteTokens(string TheField, Quote qt, string CustomerName)
        {
            // The lazy pattern matches the shortest {{...}} span, so "{{A}} and {{B}}" yields two
            // matches, and tokens may span newlines.
            MatchCollection matchList = Regex.Matches(TheField, @"{{(.|\n)*?}}", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            foreach (Match m in matchList)
            {
                switch (m.Value)
                {

                    case "{{Customer}}":
                        // String.Replace swaps every occurrence, so a token repeated in the text
                        // is fully replaced on its first match and later matches change nothing.
                        TheField = TheField.Replace(m.Value, CustomerName);
                        break;
                    case "{{QuoteIntroduction}}":
                        TheField = TheField.Replace(m.Value, qt.Introduction);
                        break;
                    case "{{WorkOrderCustomerContactName}}":
                        TheField = TheField.Replace(m.Value, qt.CustomerContactName);
                        break;
                    case "{{WorkOrderCustomerReferenceNumber}}":
                        TheField = TheField.Replace(m.Value, qt.CustomerReferenceNumber);
                        break;
                    case "{{WorkOrderSummary}}":
                        // The work order style token names here are filled from the quote's own
                        // fields, for example the summary token takes the quote's Notes.
                        TheField = TheField.Replace(m.Value, qt.Notes);
                        break;
                    case "{{QuoteSerialNumber}}":
                        TheField = TheField.Replace(m.Value, qt.Serial.ToString());
                        break;
                }
            }
            return TheField;
        }

        private static string SetWorkOrderTokens(string TheField, WorkOrder wo, string CustomerName, string statusName)
        {
            // Same scan as SetQuoteTokens, with the token set for work orders.
            MatchCollection matchList = Regex.Matches(TheField, @"{{(.|\n)*?}}", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            foreach (Match m in matchList)
            {
                switch (m.Value)
                {

                    case "{{Customer}}":
                        TheField = TheField.Replace(m.Value, CustomerName);
                        break;
                    case "{{WorkOrderStatus}}":
                        // A null status name passed to String.Replace removes the token rather
                        // than throwing.
                        TheField = TheField.Replace(m.Value, statusName);
                        break;
                    case "{{WorkOrderCustomerContactName}}":
                        TheField = TheField.Replace(m.Value, wo.CustomerContactName);
                        break;
                    case "{{WorkOrderCustomerReferenceNumber}}":
                        TheField = TheField.Replace(m.Value, wo.CustomerReferenceNumber);
                        break;
                    case "{{WorkOrderSummary}}":
                        TheField = TheField.Replace(m.Value, wo.Notes);
                        break;
                    case "{{WorkOrderSerialNumber}}":
                        TheField = TheField.Replace(m.Value, wo.Serial.ToString());
                        break;
                }
            }
            return TheField;
        }

        private static string SetCSRTokens(string TheField, Models.CustomerServiceRequest csr, string CustomerName, string requestedBy)
        {
            // Same scan, with the token set for customer service requests.
            MatchCollection matchList = Regex.Matches(TheField, @"{{(.|\n)*?}}", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            foreach (Match m in matchList)
            {
                switch (m.Value)
                {

                    case "{{Customer}}":
                        TheField = TheField.Replace(m.Value, CustomerName);
                        break;


                    case "{{CustomerServiceRequestRequestedBy}}":
                        // Each case replaces only an exact token match; "{{customer}}" with
                        // different case is not recognised.
                        TheField = TheField.Replace(m.Value, requestedBy);
                        break;
                    case "{{CustomerServiceRequestCustomerReferenceNumber}}":
                        TheField = TheField.Replace(m.Value, csr.CustomerReferenceNumber);
                        break;
                    case "{{CustomerServiceRequestTitle}}":
                        // The request's Name supplies the title token.
                        TheField = TheField.Replace(m.Value, csr.Name);
                        break;
                }
            }
            return TheField;
        }




    }//eof class
}//eof namespace
