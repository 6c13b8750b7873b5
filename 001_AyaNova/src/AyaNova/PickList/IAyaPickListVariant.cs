namespace AyaNova.PickList
{
    /// <summary>
    /// A pick list that narrows its rows by a named variant (for example "tech" users only).
    /// Returns SQL criteria, or null/empty for an unknown variant.
    /// </summary>
    internal interface IAyaPickListVariant
    {
        string GetVariantCriteria(string variant);
    }
}
