namespace AyaNova.Biz
{
    /// <summary>
    /// State of a background job. The scheduler picks up Sleeping jobs whose start time has passed.
    /// </summary>
    public enum JobStatus : int
    {
        Absent = 0,
        Sleeping = 1,
        Running = 2,
        Completed = 3,
        CompletedWithErrors = 4,
        Failed = 5,
        CancelRequested = 6,
    }
}
