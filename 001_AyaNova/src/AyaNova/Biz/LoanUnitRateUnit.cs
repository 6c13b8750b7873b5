namespace AyaNova.Biz
{
    /// <summary>
    /// The period a loan unit is charged by.
    /// </summary>
    public enum LoanUnitRateUnit : int
    {
        None = 0,
        Hours = 1,
        HalfDays = 2,
        Days = 3,
        Weeks = 4,
        Months = 5,
        Years = 6,
    }
}
