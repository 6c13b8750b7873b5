using System.Collections.Generic;
using System.Linq;
using AyaNova.Biz;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PickList
{
    /// <summary>
    /// Customer names pick list
    /// </summary>
    internal class CustomerPickList : AyaPickList, IAyaPickListVariant
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public CustomerPickList()
        {
            DefaultListAType = AyaType.Customer;
            // The column definitions below qualify every column with the acustomer table name, so
            // the table here must match.
            SQLFrom = "from acustomer ";
            //Roles:  all techs can at least minimal see and deal with customers, and some would do full select with
            //upsert and especial rights for delete customers.  So just making regular 'select' role but that only allows as a minimum if object is locked, not delete etc.
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            //DEFAULT TEMPLATE  
            JArray fields = new JArray();

            JObject col = new JObject();
            col["fld"] = "customername";
            fields.Add(col);

            col = new JObject();
            // This key must match the phone FieldKey exactly, including its letter case, since the
            // template refers to columns by FieldKey.
            col["fld"] = "CustomerPhone1";
            fields.Add(col);


            // Gives the default template [{"fld":"customername"},{"fld":"CustomerPhone1"}]. Any
            // column not listed here still has a definition below.
            DefaultTemplate = fields.ToString(Formatting.None);

            //COLUMN DEFINITÍONS FOR UI CONTROL RENDERING
            ColumnDefinitions = new List<AyaPickListFieldDefinition>();
            // Marks which column holds the active flag for this list.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "customeractive",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "acustomer.active",
                IsActiveColumn = true
            });
            // The name column carries the row id, so a pick returns acustomer.id.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Name",
                FieldKey = "customername",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "acustomer.id",
                SqlValueColumnName = "acustomer.name",
                IsRowId = true
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "customertags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "acustomer.tags"
            });
            // Five phone columns, phone1 to phone5, all use the PhoneNumber type, which sets how
            // the UI renders them.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "CustomerPhone1",
                FieldKey = "CustomerPhone1",
                ColumnDataType = UiFieldDataType.PhoneNumber,
                SqlValueColumnName = "acustomer.phone1"
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "CustomerPhone2",
                FieldKey = "CustomerPhone2",
                ColumnDataType = UiFieldDataType.PhoneNumber,
                SqlValueColumnName = "acustomer.phone2"
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "CustomerPhone3",
                FieldKey = "CustomerPhone3",
                ColumnDataType = UiFieldDataType.PhoneNumber,
                SqlValueColumnName = "acustomer.phone3"
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "CustomerPhone4",
                FieldKey = "CustomerPhone4",
                ColumnDataType = UiFieldDataType.PhoneNumber,
                SqlValueColumnName = "acustomer.phone4"
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "CustomerPhone5",
                FieldKey = "CustomerPhone5",
                ColumnDataType = UiFieldDataType.PhoneNumber,
                SqlValueColumnName = "acustomer.phone5"
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "CustomerAccountNumber",
                FieldKey = "CustomerAccountNumber",
                ColumnDataType = UiFieldDataType.Text,
                SqlValueColumnName = "acustomer.accountnumber"
            });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition()
            {
                TKey = "CustomerEmail",
                FieldKey = "CustomerEmail",
                ColumnDataType = UiFieldDataType.EmailAddress,
                SqlValueColumnName = "acustomer.emailaddress"
            });
        }


        /// <summary>
        /// Accepts variant if need be, client passes variant as "xyz,ayatype" which is like head office 999,9 or have office 123,6 etc
        /// see AyaTypeDetails for types to check against
        /// </summary>
        public string GetVariantCriteria(string variant)
        {
            //string to array for spliting and trimming entries    
            var varr = (variant ?? "").Split(',').Select(z => { return z.Trim(); }).ToArray();
            //Customer is the only AyaPick that supports filtering by headoffice, and allows it
            //"12345,6"
            if (varr.Length > 1)
            {
                //Valid int value
                if (!int.TryParse(varr[1], out int varAyaType))
                    return string.Empty;

                //Valid type?
                var srcAType = (AyaType)varAyaType;
                // Head office is the only source type accepted. Any other type, a non-integer type
                // or a missing part returns empty, which adds no filter.
                if (srcAType != AyaType.HeadOffice)
                    return string.Empty;

                //valid variant id seek value
                if (!long.TryParse(varr[0], out long varId))
                    return string.Empty;

                //must be an Id
                if (varId == 0)
                    return string.Empty;

                //OK, variant value is valid, so build it
                if (srcAType == AyaType.HeadOffice)
                {
                    // varId has already been parsed as a long and is known to be nonzero, so only
                    // a number goes into this SQL text. For example, "123, 6" becomes
                    // "acustomer.headofficeid = 123" when 6 is HeadOffice.
                    return $"acustomer.headofficeid = {varId}";
                }

                // i.e. nonsense input
                return string.Empty;

            }

            // This covers null, empty or single-part input such as "123". With no comma there is
            // nothing to filter on, so no criteria are returned.
            return string.Empty;
        }
    }
}
