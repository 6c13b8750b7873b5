namespace AyaNova.Biz
{
    /// <summary>
    /// A user's roles, stored as one bit mask in auser.roles (and in the select/remove masks of statuses
    /// and the roles of reports). The migrate plug-in sends mask 10 (BizAdmin | Service) and 1290
    /// (BizAdmin | Service | Tech | SubContractor), which fixes those bits.
    /// </summary>
    [System.Flags]
    public enum AuthorizationRoles : int
    {
        NoRole = 0,
        BizAdminRestricted = 1,
        BizAdmin = 2,
        ServiceRestricted = 4,
        Service = 8,
        InventoryRestricted = 16,
        Inventory = 32,
        Accounting = 64,
        TechRestricted = 128,
        Tech = 256,
        SubContractorRestricted = 512,
        SubContractor = 1024,
        CustomerRestricted = 2048,
        Customer = 4096,
        OpsAdminRestricted = 8192,
        OpsAdmin = 16384,
        SalesRestricted = 32768,
        Sales = 65536,
        All = BizAdminRestricted | BizAdmin | ServiceRestricted | Service | InventoryRestricted | Inventory | Accounting |
              TechRestricted | Tech | SubContractorRestricted | SubContractor | CustomerRestricted | Customer |
              OpsAdminRestricted | OpsAdmin | SalesRestricted | Sales
    }
}
