namespace AyaNova.Biz
{
    /// <summary>
    /// Urgency of a customer service request.
    /// </summary>
    public enum CustomerServiceRequestPriority : int
    {
        NotUrgent = 0,
        ASAP = 1,
        Emergency = 2,
    }
}
