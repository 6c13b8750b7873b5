using AyaNova.Biz;

namespace AyaNova.KPI
{
    /// <summary>
    /// A key performance indicator: builds its meta and data queries for the requested options and user.
    /// ErrorMessage is set when the options can't be used.
    /// </summary>
    internal interface IAyaKPI
    {
        AuthorizationRoles AllowedRoles { get; }
        string MetaQuery { get; }
        string DataQuery { get; }
        string ErrorMessage { get; }
        void BuildQuery(KPIRequestOptions options, long userId);
    }
}
