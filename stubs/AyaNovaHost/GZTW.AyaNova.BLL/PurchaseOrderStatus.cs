// Stand-in for the desktop client's purchase order status (GZTW.AyaNova.BLL, can't be had); the numbers are those
// the server uses for the same states.
namespace GZTW.AyaNova.BLL
{
    public enum PurchaseOrderStatus
    {
        OpenNotYetOrdered = 1,
        OpenOrdered = 2,
        OpenPartialReceived = 3,
        ClosedFullReceived = 4,
        ClosedNoneReceived = 5,
        ClosedPartialReceived = 6
    }
}
