namespace AyaNova.Models
{
    /// <summary>
    /// Returns only the new concurrency token of a saved record.
    /// </summary>
    public class ConCurrencyInfo
    {
        public ConCurrencyInfo(uint concurrency)
        {
            Concurrency = concurrency;
        }

        public uint Concurrency { get; set; }
    }
}
