/*
 * Turns a v7 collection of custom field definitions into a v8 custom-form template and saves it to
 * the server. Each visible field becomes a JSON entry whose UI type comes from its v7 field type.
 * The current server record is read first to get its id and concurrency token for the update. An
 * event log entry then records the creator, modifier and dates taken from the field collection.
 * The method returns the zero-based indexes of the date, date-time and time fields to the caller.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using GZTW.AyaNova.BLL;
using AyaNova.PlugIn;

namespace AyaNova.PlugIn.V8
{

    partial class V8 : IAyaNovaPlugin
    {
        #region V7 3rd party import tool methods

        /// <summary>
        /// Returns the zero-based v7 indexes of visible Date, DateAndTime and Time fields so the
        /// caller can tell which custom values hold dates.
        /// </summary>
        async System.Threading.Tasks.Task<List<int>> ExportCustomFieldSchema(ObjectCustomFields ocf, string v7ObjectName, string RavenCustomTranslationKeyObjectName)
        {
            List<int> customDateFieldIndexes = new List<int>();
            // A null collection returns an empty list and makes no server calls.
            if (ocf == null) return customDateFieldIndexes;
            dynamic JO = new JObject();

            string formKey = RavenCustomTranslationKeyObjectName;
            // WorkOrderItem fields are saved under the WorkOrder form key, but their field names
            // still use the WorkOrderItem prefix set below.
            if (formKey == "WorkOrderItem")
                formKey = "WorkOrder";
            JO.formkey = formKey;

            dynamic fields = new JArray();

            Guid creatorID = Guid.Empty, modifierID = Guid.Empty;
            string modifyDate = string.Empty, createDate = string.Empty;

            foreach (ObjectCustomField oCF in ocf)
            {
                // Audit data comes from the first field with a non-empty creator; fields before it
                // overwrite these values in turn.
                if (creatorID == Guid.Empty)
                {
                    creatorID = oCF.Creator;
                    modifierID = oCF.Modifier;
                    createDate = oCF.Created;
                    modifyDate = oCF.Modified;
                }
                if (oCF.Visible)
                {
                    // v7 names are zero-based and v8 names one-based: "Custom0" gives i = 1 and
                    // the name "<prefix>Custom1". A suffix that is not a number throws here.
                    int i = Convert.ToInt32(oCF.FieldName.Replace("Custom", "")) + 1;
                    dynamic field = new JObject();
                    field.fld = RavenCustomTranslationKeyObjectName + "Custom" + i.ToString();
                    field.tKey = field.fld;
                    field.required = false;
                    switch (oCF.FieldType)
                    {
                        case FormFieldDataTypes.Currency:
                            field.type = util.AyaUiFieldDataType.Currency;
                            break;

                        case FormFieldDataTypes.Date:
                            field.type = util.AyaUiFieldDataType.Date;
                            // i - 1 gives back the v7 index, so "Custom3" adds 3.
                            customDateFieldIndexes.Add(i-1);
                            break;

                        case FormFieldDataTypes.DateAndTime:
                            field.type = util.AyaUiFieldDataType.DateTime;
                            customDateFieldIndexes.Add(i-1);
                            break;

                        case FormFieldDataTypes.Decimal:
                            field.type = util.AyaUiFieldDataType.Decimal;
                            break;

                        case FormFieldDataTypes.Integer:
                            field.type = util.AyaUiFieldDataType.Text;
                            break;

                        case FormFieldDataTypes.Time:
                            field.type = util.AyaUiFieldDataType.Time;
                            customDateFieldIndexes.Add(i-1);
                            break;

                        case FormFieldDataTypes.TrueFalse:
                            field.type = util.AyaUiFieldDataType.Bool;
                            break;

                        default:
                            field.type = util.AyaUiFieldDataType.Text;
                            break;
                    }
                    fields.Add(field);
                }
            }

            // The template is stored as a JSON string, not as a nested array.
            JO.template = fields.ToString();

            // The GET must come before the PUT because the update has to carry the record's
            // current concurrency token.
            util.ApiResponse getCTResult = await util.GetAsync("form-custom/" + formKey);

            long id = util.IdFromResponse(getCTResult);
            uint concurrency = util.CTokenFromResponse(getCTResult);

            JO.concurrency = concurrency;

            await util.PutAsync("form-custom/" + formKey, JO);

            await util.EventLog(util.AyaType.System, id, await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(creatorID), await Getv7v8UserIdAlwaysNoFailSubstituteIfNecessary(modifierID), createDate, modifyDate);
            // Hidden fields are never in this list, even when they are date fields.
            return customDateFieldIndexes;
        }
        #endregion v7 methods
    }//End of class
}//end of namespace
