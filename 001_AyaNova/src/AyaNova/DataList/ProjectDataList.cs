using System;
using System.Collections.Generic;
using System.Linq;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.DataList
{
    //NOTE: spelling is important, this handles class to AyaType mapping

    //ALSO: MUST BE INTERNAL because public shows up as endpoints!
    // Dynamically created and run by the DataListExecution class, not by the controller directly
    internal class ProjectDataList : DataListProcessingBase
    {
        //translationId is useful if the lists in question included translation strings (like enum returns) in which case their content would reflect the translation ID
        public ProjectDataList(long translationId) : base()
        {

            //see DataListOutputProcessor
            //If this is not set then no records will be counted or be output 
            //if an object has no appropriate role/access for any given user, so set it sanely!
            //NOTE: AType (aka AyaType) is the business object type (generally same as the DB table) and should be passed along with an ID when
            //it concerns a real object to facilitate client side linking, context menu etc
            //ALSO only define an AType if the sort field is a lookup (id,name) and defined appropriately
            //Leave it at None/0 if it's just a value not a lookup
            DefaultListAType = AyaType.Project;

            //EVERYTHING following uses aliases to allow for future column index obsolescence.  i.e. you can change the query without needing to update client code that references it
            SQLFrom = @"from aproject left join auser on (aproject.projectoverseerid=auser.id)";


            //////////////////////////
            //ROLES
            //Set combined roles needed to get this list which is the single role set OR'ed, (but not for custom columns obviously)
            BizRoleSet roleset = BizRoles.GetRoleSet(DefaultListAType);
            //NOTE: Using "allowedRoles" because including deleted READ is dangerous while FULL is for TECH/SUPERVISOR and HQ deleted objects are full deleted
            AllowedRoles = roleset.ReadFullRecord | roleset.Change;


            //////////////////////////
            //COLUMNS
            //ALSO NOTE: this example code is based on the GET ALL PROJECTS (/api/v9/projects), it is a project-only list so we never include project ID
            // (if this were a common list like parts we would include a projectid of 0 so that the client has it to link to for openinging the "part")
            DefaultColumns = new List<string>() {
                "projectname","ProjectProjectOverseerID","ProjectDateStarted","ProjectDateCompleted","ProjectAccountNumber","projectactive","projecttags"
            };

            //Default sort criteria, must be present even if only default
            DefaultSortBy = new Dictionary<string, string>
            {
                { "projectname", "+" }
            };




            //Field definitions i.e. columns that may be returned
            FieldDefinitions = new List<DataListFieldDefinition>();

            //PROJECT
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "ProjectName",   //see TKey* files for naming, used as translation key
                    FieldKey = "projectname", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    AType = AyaType.Project,    //See aType remarks above
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlIdColumnName = "aproject.id",
                    SqlValueColumnName = "aproject.name",
                    IsRowId = true  //primary key
                });

            // Every field here reads a value only, with no SqlIdColumnName or AType, so the client
            // shows plain text with nothing to link to.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "ProjectNotes",   //see TKey* files for naming, used as translation key
                    FieldKey = "projectnotes", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aproject.notes"
                });

            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "Active",   //see TKey* files for naming, used as translation key
                    FieldKey = "projectactive", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Boolean,
                    SqlValueColumnName = "aproject.active"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "Tags",   //see TKey* files for naming, used as translation key
                    FieldKey = "projecttags", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Tags,
                    SqlValueColumnName = "aproject.tags"
                });

            // Several FieldKeys in this list are mixed case while others are lower case.
            // DefaultColumns and DefaultSortBy name them exactly as written here, so rename them
            // together.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "ProjectAccountNumber",   //see TKey* files for naming, used as translation key
                    FieldKey = "ProjectAccountNumber", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Text,
                    SqlValueColumnName = "aproject.accountnumber"
                });
            // Overseer comes from the left join in SQLFrom. A project with no overseer is still
            // listed, and this column is empty for it. The id is taken from auser.id, so it is
            // also empty when there is no overseer.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    FieldKey = "ProjectProjectOverseerID",   //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    TKey = "ProjectProjectOverseerID",   //see TKey* files for naming, used as translation key
                    UiFieldDataType = UiFieldDataType.Text,    //Type of value you want to be displayed by client, e.g. note in this case it would need to be Lookup listType 3 but
                    AType = AyaType.User, //Where the lookup "id" field points to
                    SqlIdColumnName = "auser.id",
                    SqlValueColumnName = "auser.name"
                });

            // Dates are read straight from the project row, so a project with no start or
            // completion date shows an empty cell.
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "ProjectDateStarted",   //see TKey* files for naming, used as translation key
                    FieldKey = "ProjectDateStarted", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "aproject.datestarted"
                });
            FieldDefinitions.Add(
                new DataListFieldDefinition()
                {
                    TKey = "ProjectDateCompleted",   //see TKey* files for naming, used as translation key
                    FieldKey = "ProjectDateCompleted", //name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                    UiFieldDataType = UiFieldDataType.Date,
                    SqlValueColumnName = "aproject.datecompleted"
                });

            // All 16 custom fields read the same aproject.customfields column, and the FieldKey
            // number picks out which one to show. They can't be filtered or sorted because every
            // key maps to that single column. If you change the upper bound of 16, keep it in line
            // with how many custom fields a project can have.
            for (var i = 1; i <= 16; i++)
                FieldDefinitions.Add(
                    new DataListFieldDefinition()
                    {
                        TKey = $"ProjectCustom{i}",
                        FieldKey = $"projectcustom{i}",//name of field and the column/field name used in query definition, client call and output for all cases where queried and returned
                        IsCustomField = true,
                        IsFilterable = false,
                        IsSortable = false,
                        SqlValueColumnName = "aproject.customfields"
                    }
                );
        }

    }
}
