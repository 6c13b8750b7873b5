using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.Models;

namespace AyaNova.Biz
{
    internal static class CoreJobNotify
    {
        //Notify (code name for "Notification" which in some languages annoyingly is a reserved word)
        //System logic automatically generates notification events which are then here picked up and handed off for delivery based on 
        //user's notify subscription settings

        private static bool NotifyIsRunning = false;
        private static ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger("CoreJobNotify");

        //This is more granular than once a day because it's the notifications job cycle time
        private static DateTime lastRun = DateTime.MinValue;
        private static DateTime lastNotifyHealthCheckSentLocal = DateTime.MinValue;

        private static readonly TimeSpan TS_24_HOURS = new(24, 0, 0);

        //NEVER RUN MORE OFTEN THAN ONCE EVERY 60 SECONDS (because the job fires off every 60 seconds) 
        private static readonly TimeSpan RUN_EVERY_INTERVAL = new(0, 1, 1);

        public static async Task DoWorkAsync()
        {
            log.LogTrace("Checking if Notify should run");
            //Only run one instance of this at a time to avoid conflicting with long running outstanding instances if server is really busy
            if (CoreJobNotify.NotifyIsRunning)
            {
                log.LogTrace($"Notify is running already exiting this cycle");
                return;
            }

            //Check last cycle timestamp
            if ((DateTime.UtcNow - lastRun) < RUN_EVERY_INTERVAL)
            {
                log.LogTrace($"Notify ran less than {RUN_EVERY_INTERVAL} ago, exiting this cycle");
                return;
            }

            try
            {
                CoreJobNotify.NotifyIsRunning = true;
                log.LogDebug($"Notify set to RUNNING state and starting now");

                //add a daily "health check" thing once a day which can be subscribed to if the user wishes otherwise they would never know the notification system was not functioning
                //this is under the assumption (which is correct) that any notification sent to users will at least trigger them generating an email subscription to AYSYSTEM items WHICH WILL cause daily deliveries
                //in lieu of user initiated deliveries from their own events of every shape and size
                //is a an even better reason to make sure that jobs run daily!! one way to ensure that anyway

                var localTimeNow = DateTime.Now;

                // The health check is sent at most once per 24 hours of local time and only when
                // the local hour is 7, 8 or 9. Example: sent at 07:30, the next one can go no
                // earlier than 07:30 the following day, and if the job is not running then it
                // waits until the next day's window.
                if ((localTimeNow - lastNotifyHealthCheckSentLocal) > TS_24_HOURS)
                {
                    //only do between 6am to noonish (clock running on UTC generally so supporting this in the job is preferable to scheduling appears
                    if (localTimeNow.Hour > 6 && localTimeNow.Hour < 10)
                    {
                        log.LogDebug($"Notify health check submitted to subscribers");
                        await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.NotifyHealthCheck,
                                                                         "OK",
                                                                         "",
                                                                         null,
                                                                         0);
                        // The timestamp is set only after the event is added, so if the add throws
                        // the next cycle inside the window tries again.
                        lastNotifyHealthCheckSentLocal = localTimeNow;
                    }
                }

                // This context is disposed in the finally below, so it must not be used after this
                // block or held past this cycle.
                var ct = AyaNova.Util.ServiceProviderProvider.DBContext;

                try
                {
                    //--------- NOTIFY EVENTS
                    var notifyEvents = await ct.NotifyEvent.AsNoTracking().ToListAsync();

                    log.LogDebug($"Found {notifyEvents.Count} NotifyEvents to examine for potential delivery");
                    //Iterate returned notifyEvents
                    foreach (var ne in notifyEvents)
                    {
                        //UserId being zero is an error condition that shouldn't occur and is checked in the event helper before it even gets added
                        //inactive user being 0 is another error condition not likely BUT WORTH CHECKING THAT!!

                        //Check if user is inactive
                        var user = await ct.User.AsNoTracking().Where(x => x.Id == ne.UserId).Select(x => new { x.Active, x.Name }).FirstOrDefaultAsync();
                        // FirstOrDefaultAsync yields null when no user row matches the event's
                        // UserId, so this dereference throws and the outer catch ends the whole
                        // cycle, leaving the remaining events for the next run.
                        if (!user.Active)
                        {
                            log.LogDebug($"Inactive user {user.Name}, removing notify rather than delivering it: {ne}");
                            ct.NotifyEvent.Remove(ne);
                            // Each removal is saved at once, so events already handled stay
                            // removed even if a later event throws and aborts the loop.
                            await ct.SaveChangesAsync();
                            continue;//bail out of this one and continue to next one in the list
                        }

                        //Notification subscription
                        var ns_item = await ct.NotifySubscription.AsNoTracking().Where(x => x.Id == ne.NotifySubscriptionId).FirstOrDefaultAsync();

                        //AGE: Check if event has subscription AGE timespan to honor
                        //   if ( User has set subscription AGE timespan to wait before sending and it is not yet past that point in time from the event's creation
                        //        leave it be and go on to next one
                        // else proceed with delivery operation

                        //Age is added to notification date (when it arrived in the Notify system) and compared to the present, 
                        //thus a notification that should wait 24 hours before sending is held back until that time has passed

                        //Subscription will always have an age value (default 0?) so calc the adjustment based on this
                        if (((ne.EventDate + ns_item.AgeValue) - ns_item.AdvanceNotice) < DateTime.UtcNow)                            //is older than the age delay (when present) and therefore ready to be sent to recipient
                        {
                            //server system events are not delivered again to the same subscriber within 12 hours
                            switch (ne.EventType)
                            {
                                case NotifyEventType.BackupStatus:
                                case NotifyEventType.ServerOperationsProblem:
                                case NotifyEventType.ServerJobQueueInterrupted:
                                case NotifyEventType.PMGenerationFailed:
                                    DateTime twelvehoursago = DateTime.UtcNow - new TimeSpan(12, 0, 0);
                                    // The repeat check matches on subscription and ObjectId only,
                                    // not on event type, so any delivery log row for that pair
                                    // within 12 hours suppresses the event. Failed SMTP attempts
                                    // also write log rows, so they count as deliveries here.
                                    var isRepetitiveSystemEventExists = await ct.NotifyDeliveryLog.AnyAsync(z => z.Processed > twelvehoursago && z.NotifySubscriptionId == ne.NotifySubscriptionId && z.ObjectId == ne.ObjectId);
                                    if (isRepetitiveSystemEventExists)
                                    {
                                        log.LogDebug($"Notification event will not be delivered: repetitive (server system event type and delivered at least once in the last 12 hours to this subscriber: {ne})");
                                        // Suppressed events are deleted rather than kept, so a
                                        // repeat system alert is dropped for good instead of
                                        // waiting out the 12 hour window.
                                        ct.NotifyEvent.Remove(ne);
                                        await ct.SaveChangesAsync();
                                        //Important to bail out to next cycle at this point:
                                        continue;
                                    }
                                    break;
                            }

                            //Deliver      
                            switch (ns_item.DeliveryMethod)
                            {
                                case NotifyDeliveryMethod.App:                             //Delivery method internal app delivery based on subscription
                                    await DeliverInApp(ne, ns_item.AgeValue, ct);
                                    break;
                                case NotifyDeliveryMethod.SMTP:
                                    await DeliverUserNotificationSMTP(ne, ns_item.AgeValue, ns_item.AdvanceNotice, ns_item.DeliveryAddress, ct);
                                    break;
                            }
                        }

                    }//end of foreach notification event to deliver
                }
                finally
                {
                    // The context is disposed before the outer catch runs, so the exception
                    // handler never touches it.
                    if (ct is not null) ct.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                log.LogError(ex, "Error processing notification event");
                // Exceptions are logged and handled here rather than rethrown, so the scheduler
                // keeps calling this job on later cycles.
                AyaNova.Util.DbUtil.HandleIfDatabaseUnavailableTypeException(ex);
            }
            finally
            {
                log.LogDebug($"Notify is done setting to not running state and tagging lastRun timestamp");
                // These are reset in finally so an exception can never leave the job stuck in the
                // running state.
                CoreJobNotify.lastRun = DateTime.UtcNow;
                CoreJobNotify.NotifyIsRunning = false;
            }
        }

        private static async Task DeliverInApp(NotifyEvent ne, TimeSpan ageValue, AyContext ct)
        {
            log.LogDebug($"DeliverInApp notify event: {ne}");
            // The in-app row, the event removal and the log entry all go out in one
            // SaveChangesAsync, so either all three are persisted or none.
            await ct.InAppNotification.AddAsync(new InAppNotification
            {
                UserId = ne.UserId,
                AyaType = ne.AyaType,
                ObjectId = ne.ObjectId,
                EventType = ne.EventType,
                NotifySubscriptionId = ne.NotifySubscriptionId,
                Message = ne.Message,
                Name = ne.Name,
                AgeValue = ageValue,
                DecValue = ne.DecValue,
            });
            //Remove the NotifyEvent (it's been delivered)
            ct.NotifyEvent.Remove(ne);
            //log it
            await ct.NotifyDeliveryLog.AddAsync(new NotifyDeliveryLog
            {
                Processed = DateTime.UtcNow,
                ObjectId = ne.ObjectId,
                NotifySubscriptionId = ne.NotifySubscriptionId,
                Fail = false
            });
            await ct.SaveChangesAsync();
        }


        //SMTP notification
        private static async Task DeliverUserNotificationSMTP(NotifyEvent ne, TimeSpan ageValue, TimeSpan advanceNotice, string deliveryAddress, AyContext ct)
        {
            // The log item starts as a success. Every failure path below sets Fail and Error
            // before the finally saves it.
            var DeliveryLogItem = new NotifyDeliveryLog
            {
                Processed = DateTime.UtcNow,
                ObjectId = ne.ObjectId,
                NotifySubscriptionId = ne.NotifySubscriptionId,
                Fail = false
            };

            try
            {
                log.LogDebug($"DeliverSMTP delivering notify event: {ne}");

                // A missing address is final: the finally still deletes the event, so it is never
                // retried. The user is told in-app instead.
                if (String.IsNullOrWhiteSpace(deliveryAddress))
                {
                    await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.GeneralNotification, $"No email address is set in subscription to deliver email notification.  This event will be removed from the delivery queue as undeliverable: {ne}", "Error", null, ne.UserId);
                    DeliveryLogItem.Fail = true;
                    DeliveryLogItem.Error = $"No email address provided for smtp delivery; event: {ne}";
                    // Returning here still runs the finally, which removes the event and writes
                    // the failed log row.
                    return;
                }

                //Build the email
                //
                //1) Get user's translations and
                //2) User (email address)
                //3) notify subscription
                //


                //Create a notification message
                //Subscription:  SUBJECT: AYANOVA :ImportantClient-XYZ :ClientWarningForWorkorderExists
                //               description of item: This notification alerts you that a client has a warning that has placed a warning on a workorder affecting your organization with this text: xyz message (if SYSTEM then when application starts up etc)
                //               link to notify delivery mechanism (url)
                //One of the proper names will have:
                //  AyaTypeName (if not a generic system one)
                //  OR
                //  AySystemMessage  if system message then the AyaTypeName   will  be "" (this is the identifer text passed in as NOTIFY EVENT parameter, you can translate it with typical mechanisms Common.aya.something.message)

                List<string> TranslationKeysToFetch = new();
                TranslationKeysToFetch.Add(ne.AyaType.ToString());                                           //The name of the event (in plain english)
                TranslationKeysToFetch.Add("NotifySubscription");                                            //translation for NotifySubscription in selected language
                TranslationKeysToFetch.Add("NotifySubscriptionLinkText");                                    //Translation for the link ending text
                // "~SERVER~" is a name marker. The Server translation is fetched only when needed,
                // and it must be present because the lookup below indexes it unconditionally.
                if (ne.Name == "~SERVER~") TranslationKeysToFetch.Add("Server");                             //user facing name for server
                string EventTypeTranslationKey = "NotifyEvent" + ne.EventType.ToString();
                TranslationKeysToFetch.Add(EventTypeTranslationKey);                                         //translation for notification event type, eg: created, deleted, warning

                //conditional ones
                if (ageValue != TimeSpan.Zero || ne.EventType == NotifyEventType.CustomerServiceImminent)
                {
                    //formatted age of the event (when ageValue or a CS ready)
                    TranslationKeysToFetch.Add("TimeSpanDays");
                    TranslationKeysToFetch.Add("TimeSpanHours");
                    TranslationKeysToFetch.Add("TimeSpanMinutes");
                    TranslationKeysToFetch.Add("TimeSpanSeconds");
                }

                //Notify CS imminent message when applicable
                if (ne.EventType == NotifyEventType.CustomerServiceImminent)
                {
                    //for CS imminent
                    TranslationKeysToFetch.Add("NotifyEventCustomerServiceImminentMessage");
                }

                //Threshold value:  OPTIONAL: Display the dollars value as an svg float pre-formatted to string in the message when it's a notify threshold breach event
                if (ne.DecValue != 0 && ne.EventType == NotifyEventType.WorkorderTotalExceedsThreshold)
                {
                    TranslationKeysToFetch.Add("Total");
                }

                //get userOptions languageId:
                var languageId = await ct.UserOptions.AsNoTracking()
                                            .Where(x => x.UserId == ne.UserId)
                                            .Select(x => x.TranslationId)
                                            .FirstOrDefaultAsync();

                var translations = await TranslationBiz.GetSubsetStaticAsync(TranslationKeysToFetch, languageId);

                //Handle these outside of Notification throughout
                string FIELD_NotifySubscriptionLinkText = translations["NotifySubscriptionLinkText"];

                string FIELD_Name = ne.Name;
                if (FIELD_Name == "~SERVER~") FIELD_Name = translations["Server"];//user facing server (sub)name

                string FIELD_AyaTypeName = "-";
                if (ne.AyaType != AyaType.NoType)
                {
                    FIELD_AyaTypeName = translations[ne.AyaType.ToString()] ?? "";
                }

                string FIELD_NotifyEvent = translations[EventTypeTranslationKey];

                string FIELD_FormattedAge = "";
                // The age prefix ends in a newline so the next body part starts on its own line.
                if (ageValue != TimeSpan.Zero) FIELD_FormattedAge = "(" + DateUtil.FormatTimeSpan(ageValue,
                                                                                                    translations["TimeSpanDays"],
                                                                                                    translations["TimeSpanHours"],
                                                                                                    translations["TimeSpanMinutes"],
                                                                                                    translations["TimeSpanSeconds"]
                                                                                                    ) + ")\n";

                //IF Threshold then put in that requested threshold dollar (or other) value as numerical string svg format
                //NOTE:  CFD is handled in Message
                string FIELD_UserThresholdValueString = "";
                // A zero DecValue is treated as meaning no value, so a threshold of exactly 0 is
                // never shown.
                if (ne.DecValue != 0)
                {
                    if (ne.EventType == NotifyEventType.WorkorderTotalExceedsThreshold)
                        FIELD_UserThresholdValueString = translations["Total"] + ": " + ne.DecValue.ToString("N2", System.Globalization.CultureInfo.InvariantCulture) + "\n";
                    else if (ne.EventType == NotifyEventType.UnitMeterReadingMultipleExceeded)
                        FIELD_UserThresholdValueString = Convert.ToInt64(ne.DecValue).ToString() + "\n";
                }

                //BUILD FINAL MESSAGE FROM components
                //  AYANOVA :ImportantClient-XYZ :ClientWarningForWorkorderExists
                string FIELD_Subject = "";

                //BUILD THE BODY
                //
                //indented formatted age if there
                //name of object
                //http link to object (hyperlink popup to open this object)
                //elipsis
                //Message
                //Message Short
                //Break
                // 
                // To subscribe...
                // link to subscription

                var emailService = AyaNova.Util.ServiceProviderProvider.Mailer;
                string Body = "";
                switch (ne.EventType)
                {
                    case NotifyEventType.CustomerServiceImminent:
                        FIELD_Subject = FIELD_NotifyEvent;
                        Body = translations["NotifyEventCustomerServiceImminentMessage"].Replace("{0}", DateUtil.FormatTimeSpan(advanceNotice,
                                                                                                                                translations["TimeSpanDays"],
                                                                                                                                translations["TimeSpanHours"],
                                                                                                                                translations["TimeSpanMinutes"],
                                                                                                                                translations["TimeSpanSeconds"]));
                        Body = Body + "\n" + OpenObjectUrlBuilder(ne.AyaType, ne.ObjectId, ne.EventType) + "\n";
                        break;
                    default:
                        FIELD_Subject = $"AY:{FIELD_AyaTypeName}:{FIELD_Name}:{FIELD_NotifyEvent}";

                        //only display object in opener if there's an item:
                        // - has an objectId
                        // - is a BackupStatus, a new BackupStatus won't have an objectId but we still need a message to be able to click to backup job page

                        if (ne.ObjectId != 0 || ne.EventType == NotifyEventType.BackupStatus)//QUick opener, only if there's an item
                            Body = $"{FIELD_FormattedAge}{FIELD_UserThresholdValueString}{FIELD_AyaTypeName}\n{OpenObjectUrlBuilder(ne.AyaType, ne.ObjectId, ne.EventType)}\n";

                        //Message supplied by event
                        Body += ne.Message;
                        break;
                }

                //make sure there's a crlf leading edge
                if (!Body.EndsWith('\n')) Body += "\n";

                //And a footer
                Body += $"-----\n{FIELD_NotifySubscriptionLinkText}\n{OpenSubscriptionUrlBuilder(ne.NotifySubscriptionId)}\n";

                //If in-Ops setting "For email notifications" "SMTP delivery is:" is set to Disabled 
                //then no email notifications can be delivered so handle accordingly
                //add a log message
                if (!ServerGlobalOpsSettingsCache.Notify.SmtpDeliveryActive)
                {
                    await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.GeneralNotification, $"Email notifications are set to OFF at server, unable to send email notification for this event:{ne}", "Error", null, ne.UserId);
                    log.LogInformation($"** WARNING: SMTP notification is currently set to Active=False; unable to deliver email notification, re-routed to in-app notification instead [UserId={ne.UserId}, Notify subscription={ne.NotifySubscriptionId}].  Change this setting or have users remove email delivery notifications if this is permanent **");
                    DeliveryLogItem.Fail = true;
                    DeliveryLogItem.Error = $"Email notifications are set to OFF at server, unable to send email notification for this event: {ne}";
                    return;
                }

                // Any send exception lands in the catch below, and the finally still removes the
                // event. Failed emails are therefore not retried automatically.
                await emailService.SendEmailAsync(deliveryAddress, FIELD_Subject, Body, ServerGlobalOpsSettingsCache.Notify);


            }//end of outer try
            catch (Exception ex)
            {
                await NotifyEventHelper.AddOpsProblemEvent("SMTP Notification failed", ex);
                await NotifyEventHelper.AddGeneralNotifyEvent(NotifyEventType.GeneralNotification, $"An error prevented delivering the following notification via email. System operator users have been notified:{ne}", "Error", null, ne.UserId);
                DeliveryLogItem.Fail = true;
                DeliveryLogItem.Error = $"SMTP Notification failed to deliver for this event: {ne}, message: {ex.Message}";
                log.LogDebug(ex, $"DeliverSMTP Failure delivering notify event: {ne}");
            }
            finally
            {
                //Remove the NotifyEvent (it's been delivered)
                ct.NotifyEvent.Remove(ne);
                await ct.NotifyDeliveryLog.AddAsync(DeliveryLogItem);
                await ct.SaveChangesAsync();
            }
        }

        /// <summary>
        /// This returns "ok" on success and otherwise the combined exception messages, so the
        /// caller can show the result directly.
        /// </summary>
        public static async Task<string> TestSMTPDelivery(string toAddress)
        {
            //This is used by the "send test" function of the delivery smtp setup
            //which is a valuable tool for making sure the setup is all setup correctly for evaluating it in-context and not deep down in the logs
            var emailService = AyaNova.Util.ServiceProviderProvider.Mailer;
            try
            {
                await emailService.SendEmailAsync(toAddress, "Test from Notification system", "This is a test to confirm notification system is working", ServerGlobalOpsSettingsCache.Notify);
                return "ok";
            }
            catch (Exception ex)
            {
                await NotifyEventHelper.AddOpsProblemEvent("SMTP (TEST) Notification failed", ex);
                return ExceptionUtil.ExtractAllExceptionMessages(ex);
            }
        }


        //Create a system location for the notification correlating to a URL to open in the UI for the object

        /// <summary>
        /// Called by all OpenObject link builders to add the base stuff
        /// </summary>
        private static string OpenObjectUrlBuilder(AyaType aType, long id, NotifyEventType net)
        {
            string url = ServerGlobalOpsSettingsCache.Notify.AyaNovaServerURL;
            if (String.IsNullOrWhiteSpace(url))
            {
                // .Wait() blocks on the async call because this builder is synchronous. An ops
                // problem event is raised each time a link is built while the URL is unset.
                NotifyEventHelper.AddOpsProblemEvent("Notification system: The OPS Notification setting is empty for AyaNova Server URL.  This prevents Notification system from linking events to openable objects.", null).Wait();
                return "OPS ERROR NO SERVER URL CONFIGURED";
            }

            url = url.Trim().TrimEnd('/');

            //route to appropriate handler
            if (net == NotifyEventType.BackupStatus)
            {
                return $"{url}/ops-backup";
            }

            // With no type or id there is nothing to open, so the link points at the server root.
            if (aType == AyaType.NoType || id == 0)
                return url;

            //Can't open deleted things so position at the history record instead
            //this points to window for object history opener app route /history/:ayatype/:id
            //see SYSTEM.md for notes on "magic number rule" for this!
            if (NotifyEventType.ObjectDeleted == net)
            {
                // The numeric type value is used in the route rather than the type name.
                var aytypenum = (int)aType; //the int rather than text to avoid leakage
                return $"{url}/history/{aytypenum}/{id}";
            }
            return $"{url}/open/{(int)aType}/{id}";
        }

        /// <summary>
        /// Called from notification to build URL back to open the subscription that originated the delivery
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private static string OpenSubscriptionUrlBuilder(long id)
        {
            //notification subscription URL path /open/51/:id  (51 = notification subscription type number)
            string url = ServerGlobalOpsSettingsCache.Notify.AyaNovaServerURL;
            if (String.IsNullOrWhiteSpace(url))
            {
                NotifyEventHelper.AddOpsProblemEvent("Notification system: The OPS Notification setting is empty for AyaNova Server URL.  This prevents Notification system from linking events to openable objects.", null).Wait();
                return "OPS ERROR NO SERVER URL CONFIGURED";
            }

            url = url.Trim().TrimEnd('/');
            return $"{url}/open/51/{id}";
        }

    }//eoc
}//eons
