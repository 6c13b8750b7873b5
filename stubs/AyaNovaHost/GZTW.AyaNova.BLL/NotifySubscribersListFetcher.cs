// Stand-in for the desktop client's notification subscriber lookup (GZTW.AyaNova.BLL, can't be had): the data
// file's "NotifySubscriptions" records {"UserID", "EventType", "RootObjectType", "RootObjectID" (optional)}.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public static class NotifySubscribersListFetcher
    {
        /// <summary>The users subscribed to an event type on an object type (and on the given object, unless Guid.Empty).</summary>
        public static List<Guid> GetItem(int eventType, RootObjectTypes rootObjectType, Guid rootObjectID)
        {
            List<Guid> users = new List<Guid>();
            foreach (JObject r in HostData.Records("NotifySubscriptions"))
            {
                if ((int)r["EventType"] != eventType || r["RootObjectType"].ToObject<RootObjectTypes>() != rootObjectType)
                    continue;
                Guid id = (Guid?)r["RootObjectID"] ?? Guid.Empty;
                if (rootObjectID != Guid.Empty && id != Guid.Empty && id != rootObjectID)
                    continue;
                Guid user = (Guid)r["UserID"];
                if (!users.Contains(user))
                    users.Add(user);
            }
            return users;
        }
    }
}
