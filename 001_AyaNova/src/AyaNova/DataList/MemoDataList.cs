/*
 * Defines the memo list through the same constructor pattern: a FROM clause joining each memo to
 * its sender, a starting column set, and field definitions for the memo columns plus sixteen
 * custom fields. It also implements IDataListInternalCriteria. Its DataListInternalCriteria method
 * returns a filter on a hidden recipient field, limiting the rows to memos addressed to the user
 * making the request. That hidden field, metamemoto, exists only so this filter has a column to
 * act on.
 */
using System.Collections.Generic;
namespace AyaNova.DataList
{
    internal class MemoDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        public MemoDataList(long translationId)
        {
            DefaultListAType = AyaNova.Biz.AyaType.Memo;
            // The LEFT JOIN keeps memos whose fromid matches no user; their sender name and id
            // come back null.
            SQLFrom = "from amemo left join auser on (amemo.fromid=auser.id)";
            AyaNova.Biz.BizRoleSet Roles = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType); AllowedRoles = Roles.ReadFullRecord | Roles.Change;
            DefaultColumns = new System.Collections.Generic.List<string>(new string[] { "MemoSubject", "MemoFromID", "MemoSent", "MemoViewed" });
            // Memos start sorted on the sent date with the "-" marker, unlike the "+" used for the
            // name sorts in the other lists.
            DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>(new KeyValuePair<string, string>[]{
                new KeyValuePair<string, string>("MemoSent","-")});
            FieldDefinitions = new System.Collections.Generic.List<DataListFieldDefinition>();
            // The subject doubles as the row id, so each row carries amemo.id and links to its
            // Memo record.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoSubject", FieldKey = "MemoSubject", AType = AyaNova.Biz.AyaType.Memo, UiFieldDataType = Biz.UiFieldDataType.Text, SqlIdColumnName = "amemo.id", SqlValueColumnName = "amemo.name", IsRowId = true });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoMessage", FieldKey = "MemoMessage", UiFieldDataType = Biz.UiFieldDataType.Text, SqlValueColumnName = "amemo.notes" });
            // Shows the sender's name from auser and links to that User record through auser.id.
            // IsRowId is set to false explicitly, so the row still identifies the memo and not the
            // sender.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoFromID", FieldKey = "MemoFromID", AType = AyaNova.Biz.AyaType.User, UiFieldDataType = Biz.UiFieldDataType.Text, SqlIdColumnName = "auser.id", SqlValueColumnName = "auser.name", IsRowId = false });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoSent", FieldKey = "MemoSent", UiFieldDataType = Biz.UiFieldDataType.Date, SqlValueColumnName = "amemo.sent" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoReplied", FieldKey = "MemoReplied", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "amemo.replied" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoViewed", FieldKey = "MemoViewed", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "amemo.viewed" });
            // The translation key is the shared "Tags", but the FieldKey is "MemoTags". Anything
            // that refers to this field by key must use "MemoTags".
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "MemoTags", UiFieldDataType = Biz.UiFieldDataType.Tags, SqlValueColumnName = "amemo.tags" });
            // A meta field with no translation key, mapping amemo.toid as both id and value. It
            // exists so DataListInternalCriteria has a column to filter on. The FieldKey
            // "metamemoto" must stay identical to the Column string used in that method.
            FieldDefinitions.Add(new DataListFieldDefinition() { FieldKey = "metamemoto", UiFieldDataType = Biz.UiFieldDataType.List, SqlIdColumnName = "amemo.toid", SqlValueColumnName = "amemo.toid", IsMeta = true });
			// The sixteen custom fields share amemo.customfields and differ only in FieldKey. None
			// of them can be filtered or sorted.
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom1", FieldKey = "MemoCustom1", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom2", FieldKey = "MemoCustom2", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom3", FieldKey = "MemoCustom3", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom4", FieldKey = "MemoCustom4", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom5", FieldKey = "MemoCustom5", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom6", FieldKey = "MemoCustom6", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom7", FieldKey = "MemoCustom7", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom8", FieldKey = "MemoCustom8", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom9", FieldKey = "MemoCustom9", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom10", FieldKey = "MemoCustom10", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom11", FieldKey = "MemoCustom11", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom12", FieldKey = "MemoCustom12", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom13", FieldKey = "MemoCustom13", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom14", FieldKey = "MemoCustom14", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom15", FieldKey = "MemoCustom15", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });
			FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "MemoCustom16", FieldKey = "MemoCustom16", IsCustomField = true, IsFilterable = false, IsSortable = false, SqlValueColumnName = "amemo.customfields" });

        }
        /// <summary>
        /// Builds a fresh list holding exactly one filter option on each call, so the result
        /// depends only on currentUserId.
        /// </summary>
        public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AyaNova.Biz.AuthorizationRoles userRoles, string clientCriteria)
        {
            var retList = new List<AyaNova.Models.DataListFilterOption>();
            //If user has a criteria generated for them automatically then this is where it's added
            //this will be added to the client supplied list of filter criteria
            var f = new AyaNova.Models.DataListFilterOption() { Column = "metamemoto" };
            // The user id is passed as a string with an equality operator. For example, a current
            // user id of 42 yields the item value "42" with op "=" against amemo.toid, so only
            // memos with toid 42 remain.
            f.Items.Add(new Models.DataListColumnFilter() { value = currentUserId.ToString(), op = "=" });
            retList.Add(f);

            return retList;
        }
    }
}
