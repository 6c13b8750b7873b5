namespace AyaNova.Models
{
    /// <summary>
    /// What a customer contact user may do, worked out from the global settings and the tags of the
    /// contact, its customer or head office and (when given) one work order. EntityId is the
    /// customer or head office id the contact belongs to; the ThisWO* members apply to that work
    /// order.
    /// </summary>
    public record CustomerRightsRecord(
        bool CSR,
        bool CreateUnit,
        bool ViewWO,
        bool WOWiki,
        bool WOAttachments,
        bool UserSettings,
        bool NotifyServiceImminent,
        bool NotifyCSRAccepted,
        bool NotifyCSRRejected,
        bool NotifyWOCreated,
        bool NotifyWOCompleted,
        long EntityId,
        bool EntityActive,
        long? ThisWOEffectiveWOReportId,
        bool ThisWOCanWiki,
        bool ThisWOCanAttachments);
}
