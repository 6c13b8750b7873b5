namespace AyaNova.Biz
{
    /// <summary>
    /// The operation of a batch job. Every tag operation is handled by TagBiz.ProcessBatchTagOperation.
    /// </summary>
    public enum JobSubType : int
    {
        NotSet = 0,
        TagAdd = 1,
        TagAddAny = 2,
        TagRemove = 3,
        TagRemoveAny = 4,
        TagReplace = 5,
        TagReplaceAny = 6,
        Delete = 7,
        DirectSMTP = 8,
    }
}
