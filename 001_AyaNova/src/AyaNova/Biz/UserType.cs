namespace AyaNova.Biz
{
    /// <summary>
    /// The kind of user an account belongs to. Service (1) and ServiceContractor (5) are fixed by the labor KPI's SQL.
    /// </summary>
    public enum UserType : int
    {
        Service = 1,
        NotService = 2,
        Customer = 3,
        HeadOffice = 4,
        ServiceContractor = 5,
    }
}
