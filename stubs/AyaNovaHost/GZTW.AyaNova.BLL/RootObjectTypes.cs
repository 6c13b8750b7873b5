// Stand-in for the desktop client's business library (GZTW.AyaNova.BLL, can't be had): the object types the plug-ins name.
namespace GZTW.AyaNova.BLL
{
    public enum RootObjectTypes
    {
        Nothing,
        Blank,
        Global,
        Region,
        User,
        Client,
        ScheduleMarker,
        ScheduleableUserGroup,
        DispatchZone,
        AppointmentList,
        Workorder,
        WorkorderService,
        WorkorderItemScheduledUser,
        WorkorderItemTravel,
        Memo,
        HeadOffice,
        Contract,
        LoanItem,
        Part,
        PartWarehouse,
        Project,
        PurchaseOrder,
        Rate,
        TaxCode,
        Unit,
        UnitModel,
        Vendor,
        WorkOrderStatus,
        WorkorderItem,
        ClientServiceRequest,
        WorkorderQuote,
        WorkorderPreventiveMaintenance,
        Customer = Client,
        LoanUnit = LoanItem,
        TaxRate = TaxCode
    }
}
