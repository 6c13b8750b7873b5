using GZTW.AyaNova.BLL;

namespace AyaNova.Plugin.OutlookSchedule
{
    /// <summary>
    /// An item already in the Outlook folder: its AyaNova id and checksum. A struct, as the caller fills it field by field.
    /// </summary>
    public struct aptOut
    {
        public string CheckSum;
        public TypeAndID AyaNovaTypeAndID;
    }
}
