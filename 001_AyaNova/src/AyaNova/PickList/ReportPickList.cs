using System.Collections.Generic;
using AyaNova.Biz;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Util;
using System.Linq;

namespace AyaNova.PickList
{
    /// <summary>
    /// Report list: implements the variant interface so callers can limit the reports to one report
    /// type.
    /// </summary>
    internal class ReportPickList : AyaPickList, IAyaPickListVariant
    {

        #region Construction
        /// <summary>
        /// Only the name appears in the default template; the list has no tags column.
        /// </summary>
        public ReportPickList() : base()
        {
            DefaultListAType = AyaType.Report;
            SQLFrom = "from areport";
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            //NOTE:
            //The definition of the output is done in a JSON object that is passed to the caller
            //The column definitions key is which one of these is to be used FROM the 
            //Template in the call from caller, not the datasource as per the original pickListSpec concept.
            //the template is not the column definitions listen here


            var template = new JArray();
            dynamic purow = new JObject();
            purow.fld = "reportname";
            template.Add(purow);

            DefaultTemplate = template.ToString(Formatting.None);

            ColumnDefinitions = new List<AyaPickListFieldDefinition>();


            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "reportactive",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "areport.active",
                IsActiveColumn = true
            });

            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Name",
                FieldKey = "reportname",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "areport.id",
                SqlValueColumnName = "areport.name",
                IsRowId = true
            });
        }

        //Report queries are different based on the type of report so we use the variant criteria, here we return the right
        //criteria for the requested report type
        public string GetVariantCriteria(string variant)
        {
            // An empty or non-integer variant yields no criteria, so the full report list is
            // returned instead of an error.
            if (string.IsNullOrWhiteSpace(variant)) return string.Empty;
            if (!int.TryParse(variant, out int rTypeInt)) return string.Empty;
            // The variant is parsed as an int before it goes into the SQL, so only a number can
            // reach the query; for example "3" gives areport.atype=3.
            return $"areport.atype={rTypeInt}";
        }
        #endregion construction
    }
}
