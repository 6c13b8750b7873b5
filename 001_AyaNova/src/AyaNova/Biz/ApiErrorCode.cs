namespace AyaNova.Biz
{
    /// <summary>
    /// Error codes sent to clients as numbers (ApiError.Code) and used as translation keys "ErrorAPI" + number.
    /// 2004 (not authorized), 2010 (not found) and 2203 (model binding errors) are fixed by the code that
    /// sends them; 2000s are general errors, 2200s validation errors.
    /// </summary>
    public enum ApiErrorCode : int
    {
        API_CLOSED = 2000,
        API_OPS_ONLY = 2001,
        API_SERVER_ERROR = 2002,
        AUTHENTICATION_FAILED = 2003,
        NOT_AUTHORIZED = 2004,
        CONCURRENCY_CONFLICT = 2005,
        API_MIGRATE_MODE = 2006,
        NOT_FOUND = 2010,
        CHILD_OBJECT_ERROR = 2011,
        INVALID_OPERATION = 2020,
        INSUFFICIENT_INVENTORY = 2021,
        ENTRYDATE_IN_THE_PAST = 2022,
        VALIDATION_FAILED = 2200,
        VALIDATION_REQUIRED = 2201,
        VALIDATION_LENGTH_EXCEEDED = 2202,
        VALIDATION_INVALID_VALUE = 2203,
        VALIDATION_CUSTOM_REQUIRED_EMPTY = 2204,
        VALIDATION_NOT_UNIQUE = 2206,
        VALIDATION_STARTDATE_AFTER_ENDDATE = 2207,
        VALIDATION_REFERENTIAL_INTEGRITY = 2208,
        VALIDATION_NOT_CHANGEABLE = 2209,
        VALIDATION_MISSING_PROPERTY = 2210
    }
}
