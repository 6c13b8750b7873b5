/*
 * Lists user accounts, joined to their head office, customer and translation, and limits the rows
 * to head office and customer users. The limit comes from a filter returned by
 * DataListInternalCriteria on the hidden metausertype field. The constructor sets the FROM clause,
 * the roles, the starting columns and sort, and the field definitions in the same way as the other
 * lists.
 */
using System.Collections.Generic;
namespace AyaNova.DataList
{
    internal class OutsideUserDataList : DataListProcessingBase, IDataListInternalCriteria
    {
        public OutsideUserDataList(long translationId)
        {
            // The list's AType and role set come from Customer even though the rows are users, so
            // the roles allowed here follow the Customer type's role set.
            DefaultListAType = AyaNova.Biz.AyaType.Customer;
            // Every join is a LEFT JOIN, so a user with no head office, customer or options row is
            // still listed. The translation is reached in two steps, from auser through
            // auseroptions.translationid.
            SQLFrom = @"from auser left join aheadoffice on (auser.headofficeid=aheadoffice.id) left join acustomer on (auser.customerid=acustomer.id)left join auseroptions on auser.id=auseroptions.userid left join atranslation on auseroptions.translationid = atranslation.id";
            AyaNova.Biz.BizRoleSet Roles = AyaNova.Biz.BizRoles.GetRoleSet(DefaultListAType); AllowedRoles = Roles.ReadFullRecord | Roles.Change;
            // Column and sort names here are lower-case FieldKeys such as "usercustomer", not
            // translation keys such as "Customer".
            DefaultColumns = new System.Collections.Generic.List<string>(new string[] { "name", "active", "allowlogin", "usercustomer", "userheadoffice", "lastlogin" });
            DefaultSortBy = new System.Collections.Generic.Dictionary<string, string>(new KeyValuePair<string, string>[]{
                new KeyValuePair<string, string>("name","+")});
            FieldDefinitions = new System.Collections.Generic.List<DataListFieldDefinition>();
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "User", FieldKey = "name", AType = AyaNova.Biz.AyaType.User, UiFieldDataType = Biz.UiFieldDataType.Text, SqlIdColumnName = "auser.id", SqlValueColumnName = "auser.name", IsRowId = true });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Active", FieldKey = "active", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "auser.active" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AllowLogin", FieldKey = "allowlogin", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "auser.allowlogin" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "UserType", FieldKey = "usertype", UiFieldDataType = Biz.UiFieldDataType.Enum, EnumType = AyaNova.Util.StringUtil.TrimTypeName(typeof(AyaNova.Biz.UserType).ToString()), SqlValueColumnName = "auser.usertype" });
            // Roles are stored as flag bits in auser.roles, so the field is a FlagsEnum and a
            // single value can stand for several roles at once.
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AuthorizationRoles", FieldKey = "roles", UiFieldDataType = Biz.UiFieldDataType.FlagsEnum, EnumType = AyaNova.Util.StringUtil.TrimTypeName(typeof(AyaNova.Biz.AuthorizationRoles).ToString()), SqlValueColumnName = "auser.roles" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "LastLogin", FieldKey = "lastlogin", UiFieldDataType = Biz.UiFieldDataType.Date, SqlValueColumnName = "auser.lastlogin" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "HeadOffice", FieldKey = "userheadoffice", UiFieldDataType = Biz.UiFieldDataType.Text, AType = AyaNova.Biz.AyaType.HeadOffice, SqlIdColumnName = "aheadoffice.id", SqlValueColumnName = "aheadoffice.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Customer", FieldKey = "usercustomer", UiFieldDataType = Biz.UiFieldDataType.Text, AType = AyaNova.Biz.AyaType.Customer, SqlIdColumnName = "acustomer.id", SqlValueColumnName = "acustomer.name" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "AuthTwoFactor", FieldKey = "AuthTwoFactor", UiFieldDataType = Biz.UiFieldDataType.Boolean, SqlValueColumnName = "auser.twofactorenabled" });
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Translation", FieldKey = "Translation", UiFieldDataType = Biz.UiFieldDataType.Text, AType = AyaNova.Biz.AyaType.Translation, SqlIdColumnName = "atranslation.id", SqlValueColumnName = "atranslation.name" });            
            FieldDefinitions.Add(new DataListFieldDefinition() { TKey = "Tags", FieldKey = "Tags", UiFieldDataType = Biz.UiFieldDataType.Tags, SqlValueColumnName = "auser.tags" });
            // Reads the same auser.usertype column as the visible "usertype" field but is marked
            // IsMeta. The internal filter therefore targets "metausertype" and leaves the
            // user-facing field free.
            FieldDefinitions.Add(new DataListFieldDefinition() {FieldKey = "metausertype", UiFieldDataType = Biz.UiFieldDataType.Enum, EnumType = AyaNova.Util.StringUtil.TrimTypeName(typeof(AyaNova.Biz.UserType).ToString()), SqlValueColumnName = "auser.usertype", IsMeta = true });
        }
        public List<AyaNova.Models.DataListFilterOption> DataListInternalCriteria(long currentUserId, AyaNova.Biz.AuthorizationRoles userRoles, string clientCriteria)
        {
            List<AyaNova.Models.DataListFilterOption> retList = new List<AyaNova.Models.DataListFilterOption>();
            //only show portal or head office users
            AyaNova.Models.DataListFilterOption outsideUsers = new AyaNova.Models.DataListFilterOption() { Column = "metausertype" };
            // Any is set true because the two items test the same column for equality with
            // different values. No single row can satisfy both at once, so the filter only admits
            // rows when either item may match.
            outsideUsers.Any = true;
            // Each enum member is cast to int and sent as a string, which suggests the usertype
            // column holds the numeric value.
            outsideUsers.Items.Add(new AyaNova.Models.DataListColumnFilter() { value = ((int)AyaNova.Biz.UserType.HeadOffice).ToString(), op = "=" });
            outsideUsers.Items.Add(new AyaNova.Models.DataListColumnFilter() { value = ((int)AyaNova.Biz.UserType.Customer).ToString(), op = "=" });
            retList.Add(outsideUsers);

            return retList;
        }
    }
}
