/*
 * Defines the file attachment list for the shared data list processing: the constructor fills the
 * inherited settings with the list's object type, its FROM clause, the roles allowed to use it,
 * the default columns and sort, and one field definition per column. Every key in DefaultColumns
 * and DefaultSortBy is a FieldKey defined below. The translation id passed in is written into the
 * SQL of the object column, so each instance is built for one translation.
 */
using System.Collections.Generic;
namespace AyaNova.DataList
{
    internal class AttachmentDataList : DataListProcessingBase
    {
        public AttachmentDataList(long translationId) : base()
        {
            DefaultListAType = Biz.AyaType.FileAttachment;
            // The left join keeps attachments whose attachedByUserId matches no user; their
            // username column is then null.
            SQLFrom = @"from afileattachment left join auser on (afileattachment.attachedByUserId=auser.id)";
            var role = Biz.BizRoles.GetRoleSet(DefaultListAType);
            // ORs the read-full-record and change flags of the file attachment role set into one
            // allowed set.
            AllowedRoles = role.ReadFullRecord | role.Change ;


            DefaultColumns = new List<string>(new string[] { "displayfilename", "object", "size", "username", "notes", "exists" });

            // Two sort keys, display file name first and then size, each paired with its direction
            // string.
            DefaultSortBy = new Dictionary<string, string>()
            {
                { "displayfilename", "+" },
                { "size", "-" }
            };

            FieldDefinitions = new List<DataListFieldDefinition>();

            // The row id field: afileattachment.id identifies each row, which is shown by its
            // display file name.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "FileAttachment",
                FieldKey = "displayfilename",
                AType = Biz.AyaType.FileAttachment,
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlIdColumnName = "afileattachment.id",
                SqlValueColumnName = "afileattachment.displayfilename",
                IsRowId = true
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "User",
                FieldKey = "username",
                AType = Biz.AyaType.User,
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlIdColumnName = "auser.id",
                SqlValueColumnName = "auser.name",
                IsRowId = false
            });

            // Boolean column with a value only and no id column.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AttachmentExists",
                FieldKey = "exists",
                UiFieldDataType = Biz.UiFieldDataType.Bool,
                SqlValueColumnName = "afileattachment.exists"
            });




         

            // The attached object's name comes from the database function AYGETNAME, called with
            // the object id, its type column and the translation id. The type column is exposed as
            // well, so the id can be read against the right object type.
            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "Object",
                FieldKey = "object",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlIdColumnName = "afileattachment.AttachToObjectid",
                //Generates once and is cached per query which is only one item so best choice for only getting once per query run
                SqlValueColumnName = $"AYGETNAME(afileattachment.AttachToObjectid, afileattachment.attachtoatype,{translationId})",
                SqlATypeColumnName = "afileattachment.attachtoatype",
                Translate = true
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "FileSize",
                FieldKey = "size",
                UiFieldDataType = Biz.UiFieldDataType.MemorySize, //massaged to be actual size in MB on the controller as a derived column
                SqlValueColumnName = "afileattachment.size",
            });

            FieldDefinitions.Add(new DataListFieldDefinition()
            {
                TKey = "AttachmentNotes",
                FieldKey = "notes",
                UiFieldDataType = Biz.UiFieldDataType.Text,
                SqlValueColumnName = "afileattachment.notes"
            });


        }

    }//eoc
}//eons
