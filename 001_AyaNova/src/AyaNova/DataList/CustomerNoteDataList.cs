/*
 * Defines the list of notes for one customer, each joined to the user who wrote it.
 * DataListInternalCriteria treats the whole client criteria string as a customer id and filters on
 * the hidden metacustomer field, which reads acustomernote.customerid.
 */
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using System.Collections.Generic;
using System.Linq;

namespace AyaNova.DataList
{
    //CusomterNote
    //from customerid
    internal class CustomerNoteDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        public CustomerNoteDataList(long translationId)
        {
            DefaultListAType = AyaType.CustomerNote;
            // The LEFT JOIN keeps notes whose user row is missing; their username field is then
            // null.
            SQLFrom = "from acustomernote left join auser on (acustomernote.userid=auser.id)";
            var roleSet = BizRoles.GetRoleSet(DefaultListAType);
            AllowedRoles = roleSet.ReadFullRecord | roleSet.Change;
            DefaultColumns = new List<string> { "notedate", "notes", "username" };
            // Notes sort on notedate with the "-" marker, the opposite marker to the customer
            // list's "+".
            DefaultSortBy = new Dictionary<string, string> { { "notedate", "-" } };
            FieldDefinitions = new List<DataListFieldDefinition>();

            FieldDefinitions.Add(new DataListFieldDefinition
            {//parent
                TKey = "User",
                FieldKey = "username",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.User,
                SqlIdColumnName = "auser.id",
                SqlValueColumnName = "auser.name",
                IsRowId = false
            });
            // The row id field: acustomernote.id identifies the row and the note text is shown.
            // The user field above sets IsRowId to false.
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerNoteNotes",
                FieldKey = "notes",
                UiFieldDataType = UiFieldDataType.Text,
                AType = AyaType.CustomerNote,
                SqlIdColumnName = "acustomernote.id",
                SqlValueColumnName = "acustomernote.notes",
                IsRowId = true
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "CustomerNoteNoteDate",
                FieldKey = "notedate",
                UiFieldDataType = UiFieldDataType.Date,
                SqlValueColumnName = "acustomernote.notedate"
            });
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "customernotetags",
                UiFieldDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "acustomernote.tags"
            });

            //meta for internal criteria/parent
            FieldDefinitions.Add(new DataListFieldDefinition
            {
                FieldKey = "metacustomer",
                UiFieldDataType = UiFieldDataType.InternalId,
                SqlIdColumnName = "acustomernote.customerid",
                SqlValueColumnName = "acustomernote.customerid",
                IsMeta = true
            });
        }

        //
        public List<DataListFilterOption> DataListInternalCriteria(long currentUserId, AuthorizationRoles userRoles, string clientCriteria)
        {
            var filterOptionsHolder = new List<DataListFilterOption> { };

            //must have the parent set or it'll get all!
            if (string.IsNullOrWhiteSpace(clientCriteria))
            {
                // Unlike the other lists in this folder, a null, empty or whitespace criteria
                // throws ArgumentNullException instead of returning no filter.
                throw new System.ArgumentNullException("CustomerNoteDataList - ClientCriteria is empty, should be Customer ID");
            }

            var thisFilter = new DataListFilterOption { Column = "metacustomer" };
            // The criteria string is used as the value untouched, with no split, trim or number
            // check. "42" filters on customer id 42, while "42,N" is passed whole.
            thisFilter.Items.Add(new DataListColumnFilter { value = clientCriteria, op = "=" });
            filterOptionsHolder.Add(thisFilter);
            return filterOptionsHolder;
        }
    }//eoc
}//eons
