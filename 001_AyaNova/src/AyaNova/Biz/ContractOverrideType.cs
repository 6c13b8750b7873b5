namespace AyaNova.Biz
{
    /// <summary>
    /// How a contract override changes a price.
    /// </summary>
    public enum ContractOverrideType : int
    {
        PriceDiscount = 1,
        CostMarkup = 2,
    }
}
