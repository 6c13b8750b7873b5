namespace AyaNova.Biz
{
    /// <summary>
    /// State of a purchase order. The column accepts 1 through 6.
    /// </summary>
    public enum PurchaseOrderStatus : int
    {
        OpenNotYetOrdered = 1,
        OpenOrdered = 2,
        OpenPartialReceived = 3,
        ClosedFullReceived = 4,
        ClosedNoneReceived = 5,
        ClosedPartialReceived = 6,
    }
}
