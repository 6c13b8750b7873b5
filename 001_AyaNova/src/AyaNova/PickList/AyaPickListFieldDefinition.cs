using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.PickList
{
    /// <summary>
    /// One column a pick list template may show.
    /// </summary>
    public class AyaPickListFieldDefinition
    {
        public string TKey { get; set; }//translation key of the column title
        public string FieldKey { get; set; }//name used in templates
        public UiFieldDataType ColumnDataType { get; set; }
        public bool IsRowId { get; set; }//column holds the id a pick returns
        public bool IsActiveColumn { get; set; }//column holds the active flag

        [JsonIgnore]
        public string SqlIdColumnName { get; set; }
        [JsonIgnore]
        public string SqlValueColumnName { get; set; }

        //the value column, or the lowercased field key when none is set
        public string GetSqlValueColumnName()
        {
            return string.IsNullOrEmpty(SqlValueColumnName) ? FieldKey.ToLowerInvariant() : SqlValueColumnName;
        }
    }
}
