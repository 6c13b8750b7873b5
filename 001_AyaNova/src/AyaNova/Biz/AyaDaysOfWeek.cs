namespace AyaNova.Biz
{
    /// <summary>
    /// Days of the week as flags, so several can be combined.
    /// </summary>
    [System.Flags]
    public enum AyaDaysOfWeek : int
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
    }
}
