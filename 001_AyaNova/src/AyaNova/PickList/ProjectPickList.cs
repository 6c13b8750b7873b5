using System.Collections.Generic;
using AyaNova.Biz;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AyaNova.Util;
using System.Linq;

namespace AyaNova.PickList
{
    /// <summary>
    /// Project list: shows name and tags by default, with id and active taken from the definitions
    /// flagged IsRowId and IsActiveColumn.
    /// </summary>
    internal class ProjectPickList : AyaPickList
    {


        #region Construction
        public ProjectPickList() : base()
        {
            DefaultListAType = AyaType.Project;
            SQLFrom = "from aproject";
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            //NOTE:
            //The definition of the output is done in a JSON object that is passed to the caller
            //The column definitions key is which one of these is to be used FROM the 
            //Template in the call from caller, not the datasource as per the original pickListSpec concept.
            //the template is not the column definitions listen here


            var template = new JArray();
            dynamic purow = new JObject();
            purow.fld = "projectname";
            template.Add(purow);


            dynamic puTags = new JObject();
            puTags.fld = "projecttags";
            template.Add(puTags);

            // The default template is stored as compact JSON text and parsed again on each
            // request, the same way as a custom template.
            DefaultTemplate = template.ToString(Formatting.None);

            ColumnDefinitions = new List<AyaPickListFieldDefinition>();


            // Active is not in the template; it is found through IsActiveColumn and used for
            // plActive and the active filter.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "projectactive",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aproject.active",
                IsActiveColumn = true
            });

            // The name field also carries the id column, because the builder looks up the row id
            // only through IsRowId.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Name",
                FieldKey = "projectname",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aproject.id",
                SqlValueColumnName = "aproject.name",
                IsRowId = true
            });
            // Tags is the column the builder uses for tag-specific search, so a list needs one
            // Tags column for that search to work.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "projecttags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aproject.tags"
            });
        }
        #endregion construction
    }
}
