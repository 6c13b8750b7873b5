namespace AyaNova.Biz
{
    /// <summary>
    /// Unit of a preventive maintenance repeat or lead interval.
    /// </summary>
    public enum PMTimeUnit : int
    {
        Minutes = 1,
        Hours = 2,
        Days = 3,
        Months = 4,
        Years = 5,
    }
}
