namespace AyaNova.Biz
{
    /// <summary>
    /// State of a customer service request. Open is 0 (the open-request KPI selects status 0).
    /// </summary>
    public enum CustomerServiceRequestStatus : int
    {
        Open = 0,
        Accepted = 1,
        Declined = 2,
    }
}
