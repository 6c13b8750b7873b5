using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Util;

namespace AyaNova.Biz
{
    /// <summary>
    /// Puts NotifyEvent rows in the queue that CoreJobNotify delivers, one per matching
    /// subscription (active user, subscription tags all present on the object).
    /// </summary>
    internal static class NotifyEventHelper
    {
        private static ILogger log = AyaNova.Util.ApplicationLogging.CreateLogger("NotifyEventHelper");

        /// <summary>
        /// Server operations problem for every ServerOperationsProblem subscriber. "~SERVER~" is the
        /// name marker CoreJobNotify translates to the server's name.
        /// </summary>
        internal static async Task AddOpsProblemEvent(string message, Exception except = null)
        {
            await AddGeneralNotifyEvent(NotifyEventType.ServerOperationsProblem, message, "~SERVER~", except);
        }

        /// <summary>
        /// An event not tied to an object. With a userId only that user gets it; a user without a
        /// subscription to a GeneralNotification is given an in-app one so direct messages arrive.
        /// With userId 0 every subscriber of the event type gets it.
        /// </summary>
        internal static async Task AddGeneralNotifyEvent(NotifyEventType eventType, string message, string name, Exception except = null, long userId = 0)
        {
            if (except != null)
                message = (message ?? string.Empty) + "\n" + ExceptionUtil.ExtractAllExceptionMessages(except);
            try
            {
                using AyContext ct = ServiceProviderProvider.DBContext;
                List<NotifySubscription> subs;
                if (userId != 0)
                {
                    subs = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == eventType && z.UserId == userId).ToListAsync();
                    if (subs.Count == 0 && eventType == NotifyEventType.GeneralNotification)
                    {
                        var sub = new NotifySubscription { UserId = userId, EventType = eventType, AyaType = AyaType.NoType, DeliveryMethod = NotifyDeliveryMethod.App };
                        await ct.NotifySubscription.AddAsync(sub);
                        await ct.SaveChangesAsync();
                        subs.Add(sub);
                    }
                }
                else
                    subs = await ct.NotifySubscription.AsNoTracking().Where(z => z.EventType == eventType).ToListAsync();

                foreach (var sub in subs)
                {
                    if (!await UserBiz.UserIsActive(sub.UserId)) continue;
                    var n = new NotifyEvent { EventType = eventType, UserId = sub.UserId, AyaType = AyaType.NoType, ObjectId = 0, NotifySubscriptionId = sub.Id, Name = name ?? string.Empty, Message = message };
                    await ct.NotifyEvent.AddAsync(n);
                    log.LogDebug("Adding NotifyEvent:  [" + n.ToString() + "]");
                }
                await ct.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                //never let a notification failure break the caller (these are often raised from catch blocks)
                log.LogError(ex, $"AddGeneralNotifyEvent failed for {eventType}: {message}");
            }
        }

        /// <summary>
        /// Created, modified and deleted events of a core object for subscribers to that object type.
        /// Created also starts ObjectAge events (delivered once the subscription's age has passed).
        /// Deleted first clears every event still waiting for the object.
        /// </summary>
        internal static async Task ProcessStandardObjectEvents(AyaEvent ayaEvent, ICoreBizObjectModel obj, AyContext ct)
        {
            var types = new List<NotifyEventType>();
            switch (ayaEvent)
            {
                case AyaEvent.Created:
                    types.Add(NotifyEventType.ObjectCreated);
                    types.Add(NotifyEventType.ObjectAge);
                    break;
                case AyaEvent.Modified:
                    types.Add(NotifyEventType.ObjectModified);
                    break;
                case AyaEvent.Deleted:
                    await ct.Database.ExecuteSqlInterpolatedAsync($"delete from anotifyevent where ayatype = {(int)obj.AyaType} and objectid = {obj.Id}");
                    types.Add(NotifyEventType.ObjectDeleted);
                    break;
                default:
                    return;
            }

            var subs = await ct.NotifySubscription.AsNoTracking().Where(z => z.AyaType == obj.AyaType && types.Contains(z.EventType)).ToListAsync();
            bool added = false;
            foreach (var sub in subs)
            {
                if (!await UserBiz.UserIsActive(sub.UserId)) continue;
                if (!ObjectHasAllSubscriptionTags(obj.Tags, sub.Tags)) continue;
                var n = new NotifyEvent { EventType = sub.EventType, UserId = sub.UserId, AyaType = obj.AyaType, ObjectId = obj.Id, NotifySubscriptionId = sub.Id, Name = obj.Name ?? string.Empty };
                await ct.NotifyEvent.AddAsync(n);
                log.LogDebug("Adding NotifyEvent:  [" + n.ToString() + "]");
                added = true;
            }
            if (added)
                await ct.SaveChangesAsync();
        }

        /// <summary>
        /// True when the object carries every tag of the subscription; a subscription with no tags
        /// matches every object.
        /// </summary>
        internal static bool ObjectHasAllSubscriptionTags(List<string> objectTags, List<string> subscriptionTags)
        {
            if (subscriptionTags == null || subscriptionTags.Count == 0) return true;
            if (objectTags == null || objectTags.Count == 0) return false;
            return subscriptionTags.All(t => objectTags.Contains(t));
        }

        /// <summary>
        /// True when both hold the same set of tags, in any order (null counts as none).
        /// </summary>
        internal static bool TwoObjectsHaveSameTags(List<string> firstTags, List<string> secondTags)
        {
            var a = firstTags ?? new List<string>();
            var b = secondTags ?? new List<string>();
            return a.Count == b.Count && !a.Except(b).Any() && !b.Except(a).Any();
        }

        /// <summary>
        /// Removes events of one type still waiting for an object, so a changed object doesn't
        /// leave stale ones queued.
        /// </summary>
        internal static async Task ClearPriorEventsForObject(AyContext ct, AyaType ayaType, long objectId, NotifyEventType eventType)
        {
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from anotifyevent where ayatype = {(int)ayaType} and objectid = {objectId} and eventtype = {(int)eventType}");
        }

        /// <summary>
        /// Same as ClearPriorEventsForObject for the customer notification queue.
        /// </summary>
        internal static async Task ClearPriorCustomerNotifyEventsForObject(AyContext ct, AyaType ayaType, long objectId, NotifyEventType eventType)
        {
            await ct.Database.ExecuteSqlInterpolatedAsync($"delete from acustomernotifyevent where ayatype = {(int)ayaType} and objectid = {objectId} and eventtype = {(int)eventType}");
        }
    }//eoc
}//eons
