namespace AyaNova.Biz
{
    /// <summary>
    /// What happened to an object, as stored in the event log (aevent.ayevent).
    /// </summary>
    public enum AyaEvent : int
    {
        Deleted = 0,
        Created = 1,
        Retrieved = 2,
        Modified = 3,
        AttachmentCreate = 4,
        AttachmentDelete = 5,
        AttachmentDownload = 6,
        LicenseFetch = 7,
        LicenseTrialRequest = 8,
        ServerStateChange = 9,
        SeedDatabase = 10,
        AttachmentModified = 11,
        EraseAllData = 12,
        UtilityFileDownload = 13,
        Notification = 14,
        DirectSMTP = 15,
        NotifyEventDirectSMTPMessage = 16,
        ResetSerial = 17,
        AdminEraseDatabase = 18,
        Deleted_PreviouslyPublished = 19
    }
}
