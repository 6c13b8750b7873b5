/*
 * Configures the user pick list over the auser table, with access limited to the Select roles for
 * users, three default columns and four defined columns. It also maps a named variant to a SQL
 * condition on the user type. The constructor fills the fields inherited from AyaPickList.
 * GetVariantCriteria returns a where-clause fragment or an empty string.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using AyaNova.Biz;

namespace AyaNova.PickList
{
    internal class UserPickList : AyaPickList, IAyaPickListVariant
    {

        public UserPickList()
        {
            DefaultListAType = AyaType.User;
            SQLFrom = "from auser";
            AllowedRoles = Biz.BizRoles.GetRoleSet(DefaultListAType).Select;
            // Each fld in the default template is a FieldKey from ColumnDefinitions below; the two
            // must stay in step.
            DefaultTemplate = new JArray() {

                    new JObject(){
                            { "fld", $"username"}
                            },
                    new JObject(){
                            { "fld", $"useremployeenumber"}
                            },
                    new JObject(){
                            { "fld", $"usertags"}
                            },
                    }.ToString(Newtonsoft.Json.Formatting.None);

            //column definitions
            ColumnDefinitions = new List<AyaPickListFieldDefinition>() {
                //active
                new AyaPickListFieldDefinition{  TKey = "Active", FieldKey ="useractive" , ColumnDataType=UiFieldDataType.Bool, SqlValueColumnName="auser.active",IsActiveColumn=true},
                //name
                new AyaPickListFieldDefinition{  TKey = "Name", FieldKey ="username" , ColumnDataType=UiFieldDataType.Text, SqlIdColumnName="auser.id", SqlValueColumnName="auser.name",
                IsRowId=true},
                //employee number
                new AyaPickListFieldDefinition{ TKey = "UserEmployeeNumber", FieldKey ="useremployeenumber" , ColumnDataType=UiFieldDataType.Text, SqlValueColumnName="auser.employeenumber"},
                //tags
                new AyaPickListFieldDefinition{  TKey = "Tags", FieldKey ="usertags" , ColumnDataType=UiFieldDataType.Tags, SqlValueColumnName="auser.tags"}
            };
        }


        /// <summary>
        /// Matches three exact, case-sensitive names. Any other value, including null or empty,
        /// falls to the default and gives an empty string, so no filter is added.
        /// </summary>
        public string GetVariantCriteria(string variant)
        {
            switch (variant)
            {
                // Enum values are written as their int codes. "inside" excludes customer and
                // head-office users, and "outside" selects only those two types.
                case $"inside": return $"auser.usertype!={(int)Biz.UserType.Customer} and auser.usertype!={(int)Biz.UserType.HeadOffice}";
                case $"outside": return $"auser.usertype={(int)Biz.UserType.Customer} or auser.usertype={(int)Biz.UserType.HeadOffice}";
                // "tech" keeps only service users and service contractors.
                case $"tech": return $"auser.usertype={(int)Biz.UserType.Service} or auser.usertype={(int)Biz.UserType.ServiceContractor}";
                default: return string.Empty;
            }
        }




    }
}
