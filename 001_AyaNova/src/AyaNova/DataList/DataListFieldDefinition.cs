using System;

using Newtonsoft.Json;
namespace AyaNova.DataList
{
    public class DataListFieldDefinition
    {

        /// <summary>
        /// Must be unique within a list, since lookups take the first match.
        /// </summary>
        public string FieldKey { get; set; } //as templated by the caller, i.e. the name of the field required
        public string TKey { get; set; }//as known in the application resource files  
        public string TKeySection { get; set; }//if not null use this TKey section instead of list section to get the column translation
        public bool IsCustomField { get; set; }//true if a custom field, false if normal field
        public bool IsFilterable { get; set; }
        public bool IsSortable { get; set; }
        public bool IsMeta { get; set; }//when true used as a meta query criteria only and does not get returned nor is it supplied by default - for example customers list has a meta lookup for "noactivitysince"
        public DataListTypeCode UiFieldDataType { get; set; }//see UiFieldDataType
        public string EnumType { get; set; }//Using full path of type i.e. AyaNova.Biz.AyaType, if you want the "value translated" as refernce
        public bool IsRowId { get; set; } //True if row contains the ID value for the linked object (i.e. may be server.ObjectID for related objects, server.ID for own oects)
        /// <summary>
        /// 0 means no type and is dropped from the column description; -1 marks a parent type.
        /// </summary>
        public DataListTypeCode AType { get; set; } // != 0 if the value returned contains the  Aytype for the object or -1 if this value is an AT for the parent object like customer name field are parent name field (-1)

        //Used when the related object in the DB is succeptible to name change like a skill name, region name, workorderstate name

        public bool Translate { get; set; }

        //SQL column names are explicitly required for important data
        //any that are null aren't returned
        [JsonIgnore]
        public string SqlIdColumnName { get; set; }
        [JsonIgnore]
        public string SqlValueColumnName { get; set; }
        [JsonIgnore]
        public string SqlATypeColumnName { get; set; }
        [JsonIgnore]
        public string SqlColorColumnName { get; set; }


        public DataListFieldDefinition()
        {
            // By default a field is a plain value that can be filtered and sorted, with no type or
            // color columns.
            IsCustomField = false;
            IsFilterable = true;
            IsSortable = true;
            IsRowId = false;
            IsMeta = false;
            Translate = false;
            AType = 0;
            SqlATypeColumnName = null;
            SqlColorColumnName = null;
        }

        public string GetSqlValueColumnName()
        {
            // Without an explicit column the lowercased field key is used, e.g. "CustomerName"
            // reads column "customername".
            if (String.IsNullOrEmpty(SqlValueColumnName))
                return FieldKey.ToLowerInvariant();
            else
                return SqlValueColumnName;
        }
        public bool HasIdColumn()
        {
            return !String.IsNullOrWhiteSpace(SqlIdColumnName);
        }
    }
}
