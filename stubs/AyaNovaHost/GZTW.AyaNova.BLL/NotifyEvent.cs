// Stand-in for the desktop client's notification queue (GZTW.AyaNova.BLL, can't be had): queued events are
// records of the data file's "NotifyEvents" section {"RootObjectType", "RootObjectID", "EventType",
// "SubscriberID", "Message"}, written back to the file.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public static class NotifyEvent
    {
        /// <summary>Queues an event for a subscriber; one already queued for the same object, event and subscriber takes the new message.</summary>
        public static void AddOrUpdateEvent(RootObjectTypes rootObjectType, Guid rootObjectID, int eventType, Guid subscriberID, string message)
        {
            JArray events = HostData.Table("NotifyEvents");
            JObject e = events.OfType<JObject>().FirstOrDefault(x => (string)x["RootObjectType"] == rootObjectType.ToString()
                && (Guid)x["RootObjectID"] == rootObjectID && (int)x["EventType"] == eventType && (Guid)x["SubscriberID"] == subscriberID);
            if (e == null)
            {
                e = new JObject { ["RootObjectType"] = rootObjectType.ToString(), ["RootObjectID"] = rootObjectID, ["EventType"] = eventType, ["SubscriberID"] = subscriberID };
                events.Add(e);
            }
            e["Message"] = message;
            HostData.Save();
        }
    }
}
