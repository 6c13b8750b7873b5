// Stand-in for the enums of Microsoft.Office.Interop.Outlook (Outlook can't be had here): the members 006 uses.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderCalendar = 9 }
    public enum OlItemType { olAppointmentItem = 1 }
    public enum OlUserPropertyType { olText = 1 }
    public enum OlBusyStatus { olFree = 0, olTentative = 1, olBusy = 2, olOutOfOffice = 3 }
}
