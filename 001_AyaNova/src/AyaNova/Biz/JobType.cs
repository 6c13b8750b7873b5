namespace AyaNova.Biz
{
    /// <summary>
    /// What a background job does.
    /// </summary>
    public enum JobType : int
    {
        NotSet = 0,
        TestJob = 1,
        Backup = 2,
        AttachmentMaintenance = 3,
        BatchCoreObjectOperation = 4,
        SeedTestData = 5,
        RenderReport = 6,
    }
}
