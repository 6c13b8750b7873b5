using System.Collections.Generic;
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.DataList
{
    internal class ContractDataList : DataListProcessingBase
    {
        /// <summary>
        /// translationId is not used by this list, since none of its columns are translated.
        /// </summary>
        public ContractDataList(long translationId) : base()
        {
            DefaultListAType = Biz.AyaType.Contract;
            // A single table with no joins, so every column comes from acontract.
            SQLFrom = "from acontract";
            var role = Biz.BizRoles.GetRoleSet(DefaultListAType);
            // Either the read-full-record role or the change role is enough to see contracts.
            AllowedRoles = role.ReadFullRecord | role.Change;

            // Each entry has to be a FieldKey defined below. Notes, tags and custom fields are
            // available but not shown by default.
            DefaultColumns = new List<string>(new string[] { "contractname", "contractactive" });
            // "+" sorts ascending by name.
            DefaultSortBy = new Dictionary<string, string>() { { "contractname", "+" } };

            FieldDefinitions = new List<DataListFieldDefinition>();
            // The row id column, and its AType lets the client open the contract.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractName",
                FieldKey = "contractname",
                AType = Biz.AyaType.Contract,
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlIdColumnName = "acontract.id",
                SqlValueColumnName = "acontract.name",
                IsRowId = true
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractNotes",
                FieldKey = "contractnotes",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "acontract.notes"
            });
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Active",
                FieldKey = "contractactive",
                UiFieldDataType = Biz.UiFieldDataType.Bool,
                SqlValueColumnName = "acontract.active"
            });

            // Tag data type, so filtering works on the tag array column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Tags",
                FieldKey = "contracttags",
                UiFieldDataType = Biz.UiFieldDataType.Tags,
                SqlValueColumnName = "acontract.tags"
            });

            // FieldKey is mixed case here, while every other key is lower case, so clients have to
            // match it exactly.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AlertNotes",
                FieldKey = "AlertNotes",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "acontract.alertnotes"
            });

            //CUSTOM FIELDS

            //CUSTOM FIELD1
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom1",
                FieldKey = "contractcustom1",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD2
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom2",
                FieldKey = "contractcustom2",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD3
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom3",
                FieldKey = "contractcustom3",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD4
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom4",
                FieldKey = "contractcustom4",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD5
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom5",
                FieldKey = "contractcustom5",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD6
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom6",
                FieldKey = "contractcustom6",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD7
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom7",
                FieldKey = "contractcustom7",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD8
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom8",
                FieldKey = "contractcustom8",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD9
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom9",
                FieldKey = "contractcustom9",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD10
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom10",
                FieldKey = "contractcustom10",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD11
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom11",
                FieldKey = "contractcustom11",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD12
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom12",
                FieldKey = "contractcustom12",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD13
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom13",
                FieldKey = "contractcustom13",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD14
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom14",
                FieldKey = "contractcustom14",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD15
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom15",
                FieldKey = "contractcustom15",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });
            //CUSTOM FIELD16
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "ContractCustom16",
                FieldKey = "contractcustom16",
                IsCustomField = true,//Causes extra column to be added on controller code for live value conversion!
                IsFilterable = false,
                IsSortable = false,
                SqlValueColumnName = "acontract.customfields",
            });


        }
    }//eoc
}//eons
