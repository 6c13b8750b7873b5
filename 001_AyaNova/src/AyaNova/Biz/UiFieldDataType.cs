namespace AyaNova.Biz
{
    /// <summary>
    /// How the client shows, sorts and filters a list column or pick list field. The number is sent to the
    /// client ("dt"); the numbers 1, 4, 5, 6, 7, 9, 13 and 14 are fixed by data lists that give them as
    /// plain numbers. The names after the blank line are other spellings the list definitions use for
    /// the same kinds.
    /// </summary>
    public enum UiFieldDataType : int
    {
        NoType = 0,
        DateTime = 1,
        Date = 2,
        Time = 3,
        Text = 4,
        Integer = 5,
        Bool = 6,
        Decimal = 7,
        Currency = 8,
        Tags = 9,
        Enum = 10,
        EmailAddress = 11,
        HTTP = 12,
        InternalId = 13,
        MemorySize = 14,
        PhoneNumber = 15,
        TimeSpan = 16,
        FlaggedEnum = 17,

        String = Text,
        AutoString = Text,
        Boolean = Bool,
        Number = Integer,
        Numeric = Integer,
        Int = Integer,
        Long = Integer,
        LongInteger = Integer,
        WholeNumber = Integer,
        Numeric_Integer = Integer,
        Object = Integer,
        Float = Decimal,
        Real = Decimal,
        Numeric_Float = Decimal,
        Coordinate = Decimal,
        Location = Decimal,
        Money = Currency,
        Tag = Tags,
        TagList = Tags,
        StringCsv = Tags,
        StringArray = Tags,
        AyaObjectList = Tags,
        ArrayOfInt = Tags,
        AyaType = Enum,
        FlagsEnum = FlaggedEnum,
        Email = EmailAddress,
        Url = HTTP,
        Id = InternalId,
        IdNumber = InternalId,
        Meta = InternalId,
        MetaId = InternalId,
        MetaHid = InternalId,
        Guid = InternalId,
        Guidref = InternalId,
        Numeric2 = InternalId,
        Link = InternalId,
        List = InternalId,
        Phone = PhoneNumber,
        Elapsed = TimeSpan,
        Duration = TimeSpan,
        DurationSpan = TimeSpan,
        DatetimeOnlyString = DateTime
    }
}
