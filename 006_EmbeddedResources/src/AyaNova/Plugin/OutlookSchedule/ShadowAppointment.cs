using System;
using GZTW.AyaNova.BLL;

namespace AyaNova.Plugin.OutlookSchedule
{
    /// <summary>
    /// An AyaNova schedule entry as it would be written to Outlook, with the checksum used to match it.
    /// </summary>
    public class ShadowAppointment
    {
        public string Subject;
        public string Location;
        public DateTime Start;
        public DateTime End;
        public string BodyText;
        public bool ShowTimeAsBusy;
        public TypeAndID AyaNovaTypeAndID;
        public string CheckSum;
    }
}
