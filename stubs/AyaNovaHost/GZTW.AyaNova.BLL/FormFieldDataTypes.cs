// Stand-in for the desktop client's custom field types (GZTW.AyaNova.BLL, can't be had).
namespace GZTW.AyaNova.BLL
{
    public enum FormFieldDataTypes
    {
        Text,
        Currency,
        Date,
        DateAndTime,
        Decimal,
        Integer,
        Time,
        TrueFalse
    }
}
