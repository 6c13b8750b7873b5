using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.PickList
{
    /// <summary>
    /// Pick list of task groups. Its field keys are prefixed with "taskgroup" instead of the plain
    /// "Name" and "Active" that the other lists use.
    /// </summary>
    internal class TaskGroupPickList : AyaPickList
    {
        public TaskGroupPickList()
        {
            //INIT
            //from
            //Note: For arrays bounding to a list for report it ends up being a list that uses fill alias which means you must use the same alias as the field name or the field won't bind to the list
            this.DefaultListAType = AyaType.TaskGroup;
            // Every SqlValueColumnName and SqlIdColumnName below is qualified with this table
            // name.
            this.SQLFrom = "from ataskgroup";
            this.AllowedRoles = BizRoles.GetRoleSet(this.DefaultListAType).Select;

            //DEFAULT TEMPLATE

            JArray ja = new JArray();
            JObject jo;

            //name
            jo = new JObject();
            // This must equal the Name column's FieldKey "taskgroupname", or the default template
            // names no defined column.
            jo.Add("fld", "taskgroupname");
            ja.Add(jo);

            //done!
            this.DefaultTemplate = ja.ToString(Formatting.None);

            //COLUMN DEFINITIONS

            //NOTE:
            //the sql defined here is commented out in the sql constructor
            //when using full custom sql it must be defined
            //--

            this.ColumnDefinitions = new List<AyaPickListFieldDefinition>();

            //Active
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "taskgroupactive",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "ataskgroup.active",
                IsActiveColumn = true
            });

            //Name
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Name",
                FieldKey = "taskgroupname",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "ataskgroup.id",
                SqlValueColumnName = "ataskgroup.name",
                IsRowId = true
            });

        }

    }
}
