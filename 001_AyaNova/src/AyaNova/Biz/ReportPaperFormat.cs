namespace AyaNova.Biz
{
    /// <summary>
    /// Paper size of a rendered report.
    /// </summary>
    public enum ReportPaperFormat : int
    {
        Letter = 1,
        Legal = 2,
        Tabloid = 3,
        Ledger = 4,
        A0 = 5,
        A1 = 6,
        A2 = 7,
        A3 = 8,
        A4 = 9,
        A5 = 10,
        A6 = 11,
    }
}
