/*
 * Declares data lists for quote statuses, reminders, reports and reviews. Each list is described
 * by a constructor that fills inherited settings: the record type, the SQL FROM clause, the roles
 * allowed to open it, the default columns and sort, and a field definition for every column the
 * list can show or filter. Reminders and reviews also implement the internal criteria interface,
 * which returns filters built from the current user and client text. Those filters name a meta
 * field key, so the key must match a definition flagged IsMeta in the same list. Every string that
 * names a field elsewhere must match some FieldKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
namespace AyaNova.DataList
{

    /* 
    
    FieldKey - column request key also serves as sort criteria
    UiFieldDataType - data type name for ui sort and filtering 
    */

    /***************************************************************************************
      
    QUOTESTATUSES

    ****************************************************************************************/
    internal class QuoteStatusDataList : DataListProcessingBase
    {
        /// <summary>
        /// Builds the quote status list from aquotestatus alone. There is no join, so every SQL
        /// column below is qualified with that table name. The translationId argument is not read
        /// here.
        /// </summary>
        public QuoteStatusDataList(long translationId)
        {
            DefaultListAType = AyaType.QuoteStatus;
            // Every SqlValueColumnName and SqlIdColumnName below must refer to a table or alias in
            // this clause. Renaming the table means editing each definition.
            SQLFrom = "from aquotestatus";
            var roles = BizRoles.GetRoleSet(DefaultListAType);
            // The read-full-record and change role sets are joined with a bitwise OR. A user
            // holding a role from either set is allowed to open this list.
            AllowedRoles = roles.ReadFullRecord | roles.Change;

            // Each entry has to match a FieldKey, not a TKey, from FieldDefinitions. StatusNotes,
            // StatusCompleted and StatusLocked are defined but start hidden.
            DefaultColumns = new List<string>(){

            "StatusName", "SelectRoles", "RemoveRoles", "Active"
            };

            // Maps a FieldKey to a direction sign, where "+" is used for name-style sorts in these
            // lists. The key must match a sortable field definition.
            DefaultSortBy = new Dictionary<string, string>(){
            {"StatusName","+"}

            };

            // Only the first definition sets IsRowId, SqlIdColumnName and AType, so it is the
            // column that carries the record id. It also supplies a colour column. The two role
            // columns are flagged enums whose EnumType is the trimmed type name of
            // AuthorizationRoles.
            FieldDefinitions = new List<DataListFieldDefinition>(){

            new DataListFieldDefinition{
                // FieldKey and TKey are the same here, so the column key and the translation key
                // cannot drift apart unless one is edited on its own.
                TKey = "StatusName", FieldKey = "StatusName", AType = AyaType.QuoteStatus, UiFieldDataType =UiFieldDataType.String, SqlIdColumnName = "aquotestatus.id",SqlValueColumnName="aquotestatus.name", SqlColorColumnName="aquotestatus.color", IsRowId = true

            },
             new DataListFieldDefinition{
                TKey = "StatusNotes", FieldKey = "StatusNotes", UiFieldDataType =UiFieldDataType.String, SqlValueColumnName="aquotestatus.notes"

            },

             new DataListFieldDefinition{
                TKey = "Active", FieldKey = "Active", UiFieldDataType =UiFieldDataType.Bool, SqlValueColumnName="aquotestatus.active"

            },
            new DataListFieldDefinition{
                TKey = "StatusCompleted", FieldKey = "StatusCompleted", UiFieldDataType =UiFieldDataType.Bool, SqlValueColumnName="aquotestatus.completed"

            },
             new DataListFieldDefinition{
                TKey = "StatusLocked", FieldKey = "StatusLocked", UiFieldDataType =UiFieldDataType.Bool, SqlValueColumnName="aquotestatus.locked"

            },

            new DataListFieldDefinition{
                TKey = "SelectRoles", FieldKey = "SelectRoles", UiFieldDataType =UiFieldDataType.FlaggedEnum, EnumType= StringUtil.TrimTypeName(typeof(AuthorizationRoles).ToString()),SqlValueColumnName="aquotestatus.selectroles"   },

            new DataListFieldDefinition{
                TKey = "RemoveRoles", FieldKey = "RemoveRoles", UiFieldDataType =UiFieldDataType.FlaggedEnum, EnumType= StringUtil.TrimTypeName(typeof(AuthorizationRoles).ToString()),SqlValueColumnName="aquotestatus.removeroles"   },

            };

        }




    }



    /***************************************************************************************
	
	REMINDERS

	****************************************************************************************/
    internal class ReminderDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Always returns exactly one filter, which limits reminders to those whose userid equals
        /// the caller. No role is checked, so an admin also sees only their own reminders. The
        /// userRoles and clientCriteria arguments are ignored.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {

            var internalCriteria = new List<DataListFilterOption>();

            // The Column value is the FieldKey of the IsMeta definition further down, which maps
            // to areminder.userid. If the two strings differ, the filter names a field the list
            // does not define.
            var meta = new DataListFilterOption
            {
                Column = "metareminderuser"
            };

            // The id is converted to a string because filter values are strings. For example, user
            // 17 yields value "17" with op "=".
            meta.Items.Add(new DataListColumnFilter { value = currentUserId.ToString(), op = "=" });
            internalCriteria.Add(meta);


            return internalCriteria;
        }



        /// <summary>
        /// Builds the reminder list from areminder. Apart from the meta user field, the definitions
        /// read straight columns of that table.
        /// </summary>
        public ReminderDataList(long translationId)
        {
            DefaultListAType = AyaType.Reminder;
            SQLFrom = @"from areminder";
            var roles = BizRoles.GetRoleSet(DefaultListAType);
            // Combines the reminder role sets the same way as the other lists, so the caller's
            // roles decide access before the internal user filter applies.
            AllowedRoles = roles.ReadFullRecord | roles.Change;


            // The tags field and the sixteen custom fields are available but not shown by default.
            DefaultColumns = new List<string>(){

            "ReminderName", "ReminderNotes", "ReminderStartDate", "ReminderStopDate"
            };

            // Uses "-" on the start date where the other lists use "+". This is the only default
            // sort key for reminders.
            DefaultSortBy = new Dictionary<string, string>(){
            {"ReminderStartDate","-"}
            };

            // The tags field uses TKey "Tags" with a list-specific FieldKey, ReminderTags. Client
            // requests must use the FieldKey. The metareminderuser entry has no TKey and is
            // IsMeta, so it serves the internal criteria rather than a visible column.
            FieldDefinitions = new List<DataListFieldDefinition>(){
            new DataListFieldDefinition{
                // This row-id field also supplies the colour column, in the same shape as the
                // quote status name field.
                TKey = "ReminderName", FieldKey = "ReminderName", AType = AyaType.Reminder, UiFieldDataType =UiFieldDataType.String, SqlIdColumnName = "areminder.id",SqlValueColumnName="areminder.name", SqlColorColumnName="areminder.color", IsRowId = true},

            new DataListFieldDefinition{
                TKey = "ReminderNotes", FieldKey = "ReminderNotes", UiFieldDataType =UiFieldDataType.String, SqlValueColumnName="areminder.notes"},

            new DataListFieldDefinition{
                TKey = "ReminderStartDate", FieldKey = "ReminderStartDate", UiFieldDataType =UiFieldDataType.Date, SqlValueColumnName = "areminder.startdate"},
            new DataListFieldDefinition{
                TKey = "ReminderStopDate", FieldKey = "ReminderStopDate", UiFieldDataType =UiFieldDataType.Date, SqlValueColumnName = "areminder.stopdate"},

            new DataListFieldDefinition{
                TKey = "Tags", FieldKey = "ReminderTags", UiFieldDataType =UiFieldDataType.StringArray,  SqlValueColumnName = "areminder.tags"},

            new DataListFieldDefinition { FieldKey = "metareminderuser", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "areminder.userid", SqlValueColumnName = "areminder.userid", IsMeta = true},

            new DataListFieldDefinition{ //custom
                TKey = "ReminderCustom1", FieldKey = "ReminderCustom1",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom2", FieldKey = "ReminderCustom2",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom3", FieldKey = "ReminderCustom3",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom4", FieldKey = "ReminderCustom4",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom5", FieldKey = "ReminderCustom5",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom6", FieldKey = "ReminderCustom6",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom7", FieldKey = "ReminderCustom7",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom8", FieldKey = "ReminderCustom8",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom9", FieldKey = "ReminderCustom9",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom10", FieldKey = "ReminderCustom10",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom11", FieldKey = "ReminderCustom11",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom12", FieldKey = "ReminderCustom12",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom13", FieldKey = "ReminderCustom13",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom14", FieldKey = "ReminderCustom14",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom15", FieldKey = "ReminderCustom15",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            new DataListFieldDefinition{
                TKey = "ReminderCustom16", FieldKey = "ReminderCustom16",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areminder.customfields"},
            };
        }




    }


    /***************************************************************************************
	
	REPORTS

	****************************************************************************************/
    internal class ReportDataList : DataListProcessingBase
    {
        /// <summary>
        /// Builds the report list from aReport. Unlike the other lists, several FieldKeys here are
        /// lower-case (name, aType, active, roles) and differ from their TKeys. DefaultColumns and
        /// DefaultSortBy use those lower-case keys. The translationId argument is not read.
        /// </summary>
        public ReportDataList(long translationId)
        {
            DefaultListAType = AyaType.Report;
            SQLFrom = @"from aReport";
            var roles = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roles.ReadFullRecord | roles.Change;


            // "roles" is defined below but is not in this list, so the role column starts hidden.
            DefaultColumns = new List<string>(){

            "name", "aType", "ReportNotes", "active"
            };

            // Sorting is by the lower-case key "name", which is the row-id field defined first
            // below.
            DefaultSortBy = new Dictionary<string, string>(){
            {"name","+"}

            };

            // The aType field is an AyaType column whose EnumType is the trimmed AyaType type
            // name. The "roles" field reuses the SelectRoles TKey but reads areport.roles.
            FieldDefinitions = new List<DataListFieldDefinition>(){
            new DataListFieldDefinition{
                // The row-id field has no colour column, unlike the quote status and reminder name
                // fields.
                TKey = "Report", FieldKey = "name", AType = AyaType.Report, UiFieldDataType =UiFieldDataType.String, SqlIdColumnName = "aReport.id",SqlValueColumnName="aReport.name", IsRowId = true
            },
             new DataListFieldDefinition{
                TKey = "AyaType", FieldKey = "aType", UiFieldDataType =UiFieldDataType.AyaType, EnumType= StringUtil.TrimTypeName(typeof(AyaType).ToString()), SqlValueColumnName="areport.AType"
            },

            new DataListFieldDefinition{
                TKey = "ReportNotes", FieldKey = "ReportNotes", UiFieldDataType =UiFieldDataType.String, SqlValueColumnName="areport.notes"
            },
             new DataListFieldDefinition{
                TKey = "Active", FieldKey = "active", UiFieldDataType =UiFieldDataType.Bool, SqlValueColumnName="aReport.active"
            },

             new DataListFieldDefinition{
                TKey = "SelectRoles", FieldKey = "roles", UiFieldDataType =UiFieldDataType.FlaggedEnum, EnumType= StringUtil.TrimTypeName(typeof(AuthorizationRoles).ToString()),SqlValueColumnName="areport.roles"   },


            };

        }





    }

    /***************************************************************************************
	
	REVIEWS

	****************************************************************************************/
    internal class ReviewDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        /// <summary>
        /// Builds zero to three filters. The first limits the list to the caller's own reviews
        /// unless they hold a wider role. The other two come from clientCriteria in the form
        /// "objectId,objectType". Any filters produced are returned together in one list.
        /// </summary>
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {

            var internalCriteria = new List<DataListFilterOption>();

            // Holding any one of these five roles counts as full rights. A user whose roles
            // include none of them gets the metareviewuser filter below.
            var fullrights = userRoles.HasFlag(AuthorizationRoles.BizAdmin) || userRoles.HasFlag(AuthorizationRoles.Service) || userRoles.HasFlag(AuthorizationRoles.Inventory) || userRoles.HasFlag(AuthorizationRoles.Sales) || userRoles.HasFlag(AuthorizationRoles.Accounting);

            if (!fullrights)
            {
                // This key matches the IsMeta definition that maps to areview.userid, which is the
                // same column the joined uassto alias uses.
                var meta = new DataListFilterOption
                {
                    Column = "metareviewuser"
                };
                meta.Items.Add(new DataListColumnFilter { value = currentUserId.ToString(), op = "=" });
                internalCriteria.Add(meta);
            }

            // A null criteria string is treated as empty. Each part is trimmed, so "42 , 3" gives
            // the parts "42" and "3".
            var parts = (clientCriteria ?? "").Split(',').Select(z => z.Trim()).ToArray();
            // A string without a comma, such as "42" or an empty string, produces one part and
            // adds no object filters at all. Anything after a second comma is ignored.
            if (parts.Length > 1)
            {
                //even if user is BizAdmin
                if (parts[0] != "0")
                {
                    var metaObjectId = new DataListFilterOption
                    {
                        Column = "metaobjectid"
                    };
                    // The value is passed exactly as the client sent it, apart from trimming. It
                    // is compared with "=" against areview.objectid through the metaobjectid
                    // definition.
                    metaObjectId.Items.Add(new DataListColumnFilter { value = parts[0], op = "=" });
                    internalCriteria.Add(metaObjectId);
                }
                // Checking for whitespace avoids adding a type filter when the text after the
                // comma is blank.
                if (!String.IsNullOrWhiteSpace(parts[1]))
                {
                    // The metaobjecttype definition is an AyaType field over areview.aType, so
                    // parts[1] is compared against the stored type value.
                    var meta = new DataListFilterOption
                    {
                        Column = "metaobjecttype"
                    };
                    meta.Items.Add(new DataListColumnFilter { value = parts[1], op = "=" });
                    internalCriteria.Add(meta);
                }
            }
            return internalCriteria;
        }


        /// <summary>
        /// Builds the review list. This is the one list here whose definitions depend on
        /// translationId, because it is written into the SQL expression for the Object column.
        /// </summary>
        public ReviewDataList(long translationId)
        {
            DefaultListAType = AyaType.Review;
            // Two left joins to auser under the aliases uassto (on userid) and uassby (on
            // assignedbyuserid). A left join keeps reviews that have no matching user row. The
            // ReviewUserId and ReviewAssignedByUserId fields depend on these alias names.
            SQLFrom = @"from areview left join auser uassto on (areview.userid=uassto.id) left join auser uassby on (areview.assignedbyuserid=uassby.id)";
            var roles = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roles.ReadFullRecord | roles.Change;


            // Includes both Object and AyaType, matching the paired definitions at the top of
            // FieldDefinitions. The assigned-by user, completion notes, tags and custom fields
            // start hidden.
            DefaultColumns = new List<string>(){

            "ReviewCompletedDate", "ReviewDate", "ReviewName", "Object", "AyaType", "ReviewNotes", "ReviewUserId"
            };

            // Uses two sort keys, completed date with "-" and then review date with "+". The order
            // of the entries may matter if the keys are applied in dictionary order.
            DefaultSortBy = new Dictionary<string, string>(){
            {"ReviewCompletedDate","-"},
            {"ReviewDate","+"}

            };

            // The review name field, not the Object field, carries IsRowId. Row ids are therefore
            // review ids, while Object carries the linked record's id and type for each row. The
            // three IsMeta fields at the end back the internal criteria filters.
            FieldDefinitions = new List<DataListFieldDefinition>(){

            //Special for editor button to open - SEE OTHER CLASSES WITH "Object" field key
            //NOTE aType is matrix! must resolve per row
            //next two items always go together,
            new DataListFieldDefinition{
                // The value is a SQL function call with translationId formatted into it as a
                // number, so each translation yields a different SQL expression. SqlIdColumnName
                // and SqlATypeColumnName give the id and type needed to open the linked record.
                TKey = "Object", FieldKey = "Object", UiFieldDataType =UiFieldDataType.String , SqlIdColumnName = "areview.objectid",SqlValueColumnName=$"AYGETNAME(areview.objectid, areview.aType,{translationId})",  SqlATypeColumnName="areview.aType", Translate=true

            },
            new DataListFieldDefinition{
                TKey = "AyaType", FieldKey = "AyaType", UiFieldDataType =UiFieldDataType.AyaType, EnumType= StringUtil.TrimTypeName(typeof(AyaType).ToString()), SqlValueColumnName="areview.aType"
            },
            new DataListFieldDefinition{
                TKey = "ReviewName", FieldKey = "ReviewName", AType = AyaType.Review, UiFieldDataType =UiFieldDataType.String, SqlIdColumnName = "areview.id",SqlValueColumnName="areview.name", IsRowId = true
            },

            new DataListFieldDefinition{
                TKey = "ReviewNotes", FieldKey = "ReviewNotes", UiFieldDataType =UiFieldDataType.String, SqlValueColumnName="areview.notes"
            },
            new DataListFieldDefinition{
                TKey = "ReviewDate", FieldKey = "ReviewDate", UiFieldDataType =UiFieldDataType.Date, SqlValueColumnName="areview.reviewdate"
            },

            new DataListFieldDefinition{
                TKey = "ReviewCompletedDate", FieldKey = "ReviewCompletedDate", UiFieldDataType =UiFieldDataType.Date, SqlValueColumnName="areview.completeddate"
            },

             new DataListFieldDefinition{
                TKey = "ReviewCompletionNotes", FieldKey = "ReviewCompletionNotes", UiFieldDataType =UiFieldDataType.String, SqlValueColumnName="areview.completionnotes"
            },
            new DataListFieldDefinition{
                TKey = "ReviewUserId", FieldKey = "ReviewUserId", AType = AyaType.User,  UiFieldDataType =UiFieldDataType.String, SqlIdColumnName = "uassto.id",SqlValueColumnName="uassto.name"
            },
            new DataListFieldDefinition{
                TKey = "ReviewAssignedByUserId", FieldKey = "ReviewAssignedByUserId", AType = AyaType.User,  UiFieldDataType =UiFieldDataType.String, SqlIdColumnName = "uassby.id",SqlValueColumnName="uassby.name"
            },

            new DataListFieldDefinition{
                TKey = "Tags", FieldKey = "ReviewTags", UiFieldDataType =UiFieldDataType.StringArray,  SqlValueColumnName = "areview.tags"},

            //custom
            new DataListFieldDefinition{
                TKey = "ReviewCustom1", FieldKey = "ReviewCustom1",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom2", FieldKey = "ReviewCustom2",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom3", FieldKey = "ReviewCustom3",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom4", FieldKey = "ReviewCustom4",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom5", FieldKey = "ReviewCustom5",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom6", FieldKey = "ReviewCustom6",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom7", FieldKey = "ReviewCustom7",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom8", FieldKey = "ReviewCustom8",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom9", FieldKey = "ReviewCustom9",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom10", FieldKey = "ReviewCustom10",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom11", FieldKey = "ReviewCustom11",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom12", FieldKey = "ReviewCustom12",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom13", FieldKey = "ReviewCustom13",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom14", FieldKey = "ReviewCustom14",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom15", FieldKey = "ReviewCustom15",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},
            new DataListFieldDefinition{
                TKey = "ReviewCustom16", FieldKey = "ReviewCustom16",IsCustomField=true, IsFilterable=false, IsSortable=false, SqlValueColumnName="areview.customfields"},

           

            new DataListFieldDefinition { FieldKey = "metareviewuser", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "areview.userid", SqlValueColumnName = "areview.userid", IsMeta = true},

            new DataListFieldDefinition { FieldKey = "metaobjectid", UiFieldDataType = UiFieldDataType.Id, SqlIdColumnName = "areview.objectid", SqlValueColumnName = "areview.objectid", IsMeta = true},
            new DataListFieldDefinition { FieldKey = "metaobjecttype", UiFieldDataType = UiFieldDataType.AyaType, EnumType= StringUtil.TrimTypeName(typeof(AyaType).ToString()), SqlValueColumnName="areview.aType", IsMeta = true},
           };
        }




    }//eoc



}//eons
