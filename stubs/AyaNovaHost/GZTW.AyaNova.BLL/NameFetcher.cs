// Stand-in for the desktop client's record name lookup (GZTW.AyaNova.BLL, can't be had): the name of a client,
// user or schedule marker record in the data file ("" for other types or unknown ids).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class NameFetcher
    {
        public string RecordName { get; private set; }

        public static NameFetcher GetItem(TypeAndID typeAndID)
        {
            string section = typeAndID.RootObjectType == RootObjectTypes.Client ? "ClientList"
                : typeAndID.RootObjectType == RootObjectTypes.User ? "Users"
                : typeAndID.RootObjectType == RootObjectTypes.ScheduleMarker ? "ScheduleMarkers" : null;
            JToken r = section == null ? null : HostData.Records(section).FirstOrDefault(x => (Guid)x["ID"] == typeAndID.ID);
            return new NameFetcher { RecordName = r == null ? "" : (string)r["Name"] };
        }
    }
}
