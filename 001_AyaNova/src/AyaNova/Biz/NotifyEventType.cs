/*
 * Lists every kind of notification event that subscriptions and queued notify events carry as
 * EventType. The rows keep the int value, so the raw SQL deletes compare eventtype against the
 * cast number, and renumbering a member would make stored rows mean a different event.
 */
namespace AyaNova.Biz
{
    /// <summary>
    /// Events a user or customer can subscribe to.
    /// </summary>
    public enum NotifyEventType : int
    {
        /// <summary>
        /// Values start at 1, so an EventType left at 0 is not a defined member and fails the
        /// Enum.IsDefined check when a subscription is validated.
        /// </summary>
        ObjectDeleted = 1,
        ObjectCreated = 2,
        ObjectModified = 3,
        WorkorderStatusChange = 4,
        ContractExpiring = 5,
        CSRAccepted = 6,
        CSRRejected = 7,
        WorkorderCompleted = 8,
        QuoteStatusChange = 9,
        QuoteStatusAge = 10,
        ObjectAge = 11,
        PMInsufficientInventory = 12,
        ReminderImminent = 13,
        ReviewImminent = 14,
        ScheduledOnWorkorder = 15,
        ScheduledOnWorkorderImminent = 16,
        WorkorderCompletedStatusOverdue = 17,
        OutsideServiceOverdue = 18,
        OutsideServiceReceived = 19,
        PartRequestReceived = 20,
        NotifyHealthCheck = 21,
        BackupStatus = 22,
        CustomerServiceImminent = 23,
        PMStopGeneratingDateReached = 24,
        WorkorderTotalExceedsThreshold = 25,
        WorkorderStatusAge = 26,
        UnitWarrantyExpiry = 27,
        UnitMeterReadingMultipleExceeded = 28,
        ServerOperationsProblem = 29,
        GeneralNotification = 30,
        WorkorderCreatedForCustomer = 31,
        PMGenerationFailed = 32,
        NotifyEventDirectSMTPMessage = 33,
        ServerJobQueueInterrupted = 34,
    }
}
