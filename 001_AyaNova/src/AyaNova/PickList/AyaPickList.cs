using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using AyaNova.Biz;

namespace AyaNova.PickList
{
    /// <summary>
    /// Base of every pick list; derived lists set the properties in their constructor.
    /// </summary>
    internal abstract class AyaPickList : IAyaPickList
    {
        public string SQLFrom { get; set; }
        public List<AyaPickListFieldDefinition> ColumnDefinitions { get; set; }
        public AuthorizationRoles AllowedRoles { get; set; }
        public AyaType DefaultListAType { get; set; }
        //JSON array of {"fld":"FieldKey"} naming the columns shown, in order
        public string DefaultTemplate { get; set; }

        /// <summary>
        /// The field keys a template names, in template order.
        /// </summary>
        public List<string> GetFieldListFromTemplate(JArray template)
        {
            var ret = new List<string>();
            foreach (JToken t in template)
                ret.Add(t["fld"].Value<string>());
            return ret;
        }
    }
}
