namespace AyaNova.Biz
{
    /// <summary>
    /// State of a task on a work order, quote or PM item. Incomplete is 1, the column default.
    /// </summary>
    public enum WorkOrderItemTaskCompletionType : int
    {
        Incomplete = 1,
        Complete = 2,
        NotApplicable = 3,
        Failed = 4,
    }
}
