using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using AyaNova.Biz;
using AyaNova.Models;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace AyaNova.DataList
{
    /// <summary>
    /// Base class for all further derived DataList Classes
    /// Contains all implementation that doesn't contain any actual SQL or statics specific to a given list.
    /// </summary>
    internal abstract class DataListProcessingBase : IDataListProcessing
    {


        public DataListProcessingBase()
        {
        }


        //Derived types implement the constructor to provide these

        public string SQLFrom { get; set; }//SQL "FROM" clause

        public List<DataListFieldDefinition> FieldDefinitions { get; set; }//List of fields supported by this datalist type


        public AuthorizationRoles AllowedRoles { get; set; }//Roles allowed to use this rep

        public AyaType DefaultListAType { get; set; }//ATYPE for a selected list of this kind to be returned to the client        

        //Default columns if client didn't provide any, i.e. client asks for a list but doesn't provide a list of columns it wants
        //these should all be valid names as per the TKey and contained in the FieldDefinitions list
        public List<string> DefaultColumns { get; set; }

        //Default sort on this column and if null in the method below 
        public Dictionary<string, string> DefaultSortBy { get; set; }

        //Sets the instance default columns and sort per the properties if client didn't supply any
        public void SetListOptionDefaultsIfNecessary(AyaNova.Models.DataListProcessingBase listOptions)
        {

            // Null collections are replaced with empty ones so later code can read Count and
            // iterate without null checks.
            if (listOptions.Filter == null)
                listOptions.Filter = new List<DataListFilterOption>();

            if (listOptions.SortBy == null)
                listOptions.SortBy = new Dictionary<string, string>();

            if (listOptions is AyaNova.Models.DataListTableProcessingOptions)
            {
                AyaNova.Models.DataListTableProcessingOptions op = (AyaNova.Models.DataListTableProcessingOptions)listOptions;
                if (op.Columns == null)
                    op.Columns = new List<string>();

                // An empty column request falls back to the list defaults by sharing the same list
                // instance, not a copy.
                if (op.Columns.Count == 0)
                    op.Columns = DefaultColumns;
            }
            //If no sorting options provided, use default sort
            if (listOptions.SortBy.Count == 0)
                listOptions.SortBy = DefaultSortBy;

        }

        //Create a JArray of the requested columns formatted as required for the client
        public JArray GenerateReturnListColumns(List<string> columns)
        {

            var fieldDefinitionCustomObjectPropertyNameDataTypeList = GetCustomFieldDefinitionsForList();
            var colTemplate = new StringBuilder();
            colTemplate.Append("[");
            // Despite its name, this flag becomes true after the first column is written and gates
            // the comma before later ones.
            var firstTime = false;
            foreach (string s in columns)
            {
                // Unknown column keys are skipped so the output matches the row entries built by
                // the fetcher.
                DataListFieldDefinition f = FieldDefinitions.FirstOrDefault(z => z.FieldKey == s);
                if (f != null)
                {
                    if (firstTime) colTemplate.Append(",");
                    colTemplate.Append("{");

                    //get the dt data type for customized fields
                    if (!f.IsCustomField)
                    {
                        // Values are inserted without JSON escaping, so keys and type names must
                        // not contain quotes or backslashes.
                        colTemplate.Append($"\"cm\":\"{f.TKey}\",\"dt\":{f.UiFieldDataType}");
                    }
                    else
                    {
                        //The data type for customized fields are From the form definition of the named field
                        if (fieldDefinitionCustomObjectPropertyNameDataTypeList.ContainsKey(f.TKey))
                        {
                            int type = fieldDefinitionCustomObjectPropertyNameDataTypeList[f.TKey];
                            colTemplate.Append($"\"cm\":\"{f.TKey}\",\"dt\":{type}");
                        }
                        else
                        {
                            //Default it to text, will be ignored so doesn't matter
                            colTemplate.Append($"\"cm\":\"{f.TKey}\",\"dt\":{4}");
                        }

                    }


                    //drop any 0 values for attributes
                    if (f.AType != 0)
                        colTemplate.Append($",\"ay\":{f.AType}");
                    if (f.IsRowId)
                        colTemplate.Append($",\"rid\":1");
                    if (!string.IsNullOrEmpty(f.EnumType))
                        colTemplate.Append($",\"et\":\"{StringUtil.TrimTypeName(f.EnumType)}\"");

                    //send field name back because used in editing for making row observable and copying of inline row edits
                    colTemplate.Append($",\"fk\":\"{f.FieldKey}\"");
                    //send sortable nonsortable exceptions
                    if (!f.IsSortable)
                        colTemplate.Append($",\"ns\":1");
                    if (!f.IsFilterable)
                        colTemplate.Append($",\"nf\":1");

                    //for client if this field is translateable they can take the data returned and use to get the translation per the object type
                    if (f.Translate)
                        colTemplate.Append($",\"tra\":1");
                    colTemplate.Append("}");
                    // Set only after a column is written, so skipped keys never produce a leading
                    // or doubled comma.
                    firstTime = true;

                }
            }
            colTemplate.Append("]");
            //parse the template into a jarray for the client
            return JArray.Parse(colTemplate.ToString());
        }
        //------------------------------------------




        //Dictionary<string TemplateProperty, int DataType>
        private Dictionary<string, int> GetCustomFieldDefinitionsForList()
        {
            //FORM CUSTOMIZE from database as JSON
            var retList = new Dictionary<string, int>();

            List<string> TemplatesFetched = new List<string>();
            foreach (var f in FieldDefinitions)
            {
                if (f.IsCustomField)
                {
                    // The text before "Custom" in the key is taken as the form key, e.g.
                    // "CustomerCustom1" gives "Customer", so each form is fetched once.
                    string ayatypename = f.TKey.Split("Custom")[0];
                    if (!TemplatesFetched.Contains(ayatypename))
                    {
                        TemplatesFetched.Add(ayatypename);

                        // A separate context is opened per form; no tracking is needed since the
                        // template is only read.
                        using (AyContext ct = ServiceProviderProvider.DBContext)
                        {
                            var fc = ct.FormCustom.AsNoTracking().SingleOrDefault(z => z.FormKey == ayatypename);
                            if (fc != null)
                            {
                                Newtonsoft.Json.Linq.JArray ja = Newtonsoft.Json.Linq.JArray.Parse(fc.Template);
                                foreach (JToken jt in ja)
                                {
                                    if (jt["type"] != null)
                                        retList.Add(jt["fld"].Value<string>(), jt["type"].Value<int>());
                                }
                            }
                        }
                    }
                }
            }
            return retList;
        }
        //end FORM CUSTOMIZE Section


    }//end class DataListProcessingBase
}//end namespace
