using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace AyaNova.Biz
{
    using System.Linq;
    using AyaNova.Api.ControllerHelpers;
    using AyaNova.Models;

    /// <summary>
    /// Checks that every required custom field defined for a form is present and non-blank in the
    /// stored custom fields JSON, adding errors to the given biz object rather than throwing.
    /// </summary>
    internal static class CustomFieldsValidator
    {
        internal static void Validate(BizObject biz, FormCustom formCustom, string customFields, string onlyIfStartsWith = null)
        {
            if (formCustom == null)
            {
                //No form so nothing to do
                return;
            }

            // Blank input is treated as an empty object so every required field is then reported
            // as a missing property instead of JObject.Parse failing.
            if (string.IsNullOrWhiteSpace(customFields))
            {
                customFields = "{}";
            }

            // When a prefix is given only keys starting with it are checked; without one, keys
            // starting with "WorkOrderItem" are skipped entirely.
            bool usingOnlyIf = !string.IsNullOrEmpty(onlyIfStartsWith);

            JArray FormTemplate = JArray.Parse(formCustom.Template);

            //Form exists so check if any custom field keys are missing from the CustomFields json
            var expectedKeys = FormFieldOptionalCustomizableReference.FormFieldReferenceList(formCustom.FormKey).Where(z => z.IsCustomField).Select(z => z.TKey).ToList<string>();

            //Replace app side names on the fly for legacy objects and required field check
            JObject customFieldsAsJO = JObject.Parse(customFields);

            // Expected keys come from the form's reference list, not from the JSON, so extra keys
            // in the JSON are never checked.
            foreach (var verificationKeyName in expectedKeys)
            {
                //This fixes the issue around workorder items tentatively but 
                //ideally only Items of that type would be processed
                if (usingOnlyIf && !verificationKeyName.StartsWith(onlyIfStartsWith)) continue;
                if (!usingOnlyIf && verificationKeyName.StartsWith("WorkOrderItem")) continue;

                //The AyaType object key's match the app internal field names they embed, 
                //translate string for stored version if necessary
                string verificationInternalKeyName = FormFieldOptionalCustomizableReference.TranslateLTCustomFieldToInternalCustomFieldName(verificationKeyName);

                // The template is matched on the app-side key, while the JSON lookup below uses
                // the translated internal name.
                bool thisFieldRequired = CustomFieldIsSetToRequired(FormTemplate, verificationKeyName);
                if (thisFieldRequired)
                {
                    //if obj is null ignore this, or more accurately assume false
                    //they may have been created before the use of fields and hence the requirement message is annoying
                    //or were just never validated with the field requirements before
                    if (customFieldsAsJO.ContainsKey(verificationInternalKeyName))
                    {
                        // A present key holding JSON null or whitespace text counts as empty and
                        // yields a required-empty error rather than a missing-property error.
                        string checkValue = customFieldsAsJO[verificationInternalKeyName].Value<string>();
                        if (string.IsNullOrWhiteSpace(checkValue))
                        {
                            biz.AddError(ApiErrorCode.VALIDATION_CUSTOM_REQUIRED_EMPTY, verificationKeyName);
                        }
                    }
                    else
                    {
                        // A required key absent from the JSON is reported separately from a key
                        // that is present but blank.
                        biz.AddError(ApiErrorCode.VALIDATION_MISSING_PROPERTY, verificationKeyName);
                    }
                }
            }
        }


        ///<summary>
        /// Check tag object for specific custom field name and see if it's set to required
        ///</summary>
        private static bool CustomFieldIsSetToRequired(JArray FormTemplate, string FieldKey)
        {
            foreach (JObject jsonTag in FormTemplate)
            {
                // The first template entry with a matching "fld" decides; a field with no template
                // entry is treated as not required.
                if (jsonTag["fld"].Value<string>() == FieldKey) return jsonTag["required"].Value<bool>();
            }
            return false;
        }

    }
}
