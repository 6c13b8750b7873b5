using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using AyaNova.Models;

namespace AyaNova.Biz;
/// <summary>
/// Checks a proposed business object against the required flags in a form customization template;
/// every empty required field adds one VALIDATION_CUSTOM_REQUIRED_EMPTY error to biz rather than
/// stopping at the first.
/// </summary>
internal static class RequiredFieldsValidator
{
    //check formcustom and if any required fields are empty then add error to biz exception
    // formcustom may be null or have no requirements
    // it may have requirements but be empty so these should all return before validating anything
    // so the expectation is that as long as any required fields pass validation
    internal static void Validate(BizObject biz, FormCustom formCustom, object proposedObject)
    {

        if (formCustom == null || string.IsNullOrWhiteSpace(formCustom.Template))
        {
            //nothing to check
            return;
        }
        //Turn the form customization into something we can compare
        var custom = JArray.Parse(formCustom.Template!);
        var fieldList = FormFieldOptionalCustomizableReference.FormFieldReferenceList(formCustom.FormKey!);
        foreach (JObject formFieldCustom in custom)
        {
            bool required = formFieldCustom["required"]!.Value<bool>();
            if (!required)
                continue;
            var fldKey = formFieldCustom["fld"]!.Value<string>()!;
            // Single throws if the template names a field key that is missing from the reference
            // list or listed twice.
            FormField formField = fieldList.Where(z => z.FieldKey == fldKey).Single();
            // Type name without namespace, with QuoteItem and PMItem mapped to WorkOrderItem so
            // item fields shared across those forms match one section name.
            var tKeySection = proposedObject.GetType().ToString().Replace("AyaNova.Models.", "").Replace("QuoteItem", "WorkOrderItem").Replace("PMItem", "WorkOrderItem");
            if (formField.TKeySection == null)
            {
                //It's often hard to remember or impractical to code the TKeySection so we populate it if not done if possible
                switch (tKeySection)
                {
                    case "WorkOrder":
                    case "Quote":
                    case "PM":
                        // Filling TKeySection writes to the FormField object from the reference
                        // list, so the section set here stays on that object after this call.
                        formField.TKeySection = tKeySection;
                        break;
                }
            }
            // Custom fields are skipped here; only real model properties are checked by
            // reflection.
            if (formField.IsCustomField)
                continue;
            // A field tied to another section belongs to a different object type on the same form,
            // so it is skipped here instead of being looked up by reflection.
            if (formField.TKeySection != null && tKeySection != formField.TKeySection)
                continue;

            //OK field is required and is a real field so check the fields to make sure it's OK
            var fieldName = formField.FieldKey;
            if (formField.ModelProperty != null)
                fieldName = formField.ModelProperty;
            //Dot syntax?
            if (fieldName.Contains("."))
            {
                //Get object property
                string[] subobjectArray = fieldName.Split('.');

                //string[0] = parent collection
                //string[1] = collection items
                //string[2] = property of items (subobject tested for null value)
                if (subobjectArray.Length == 2)
                {
                    //PM "SchedulingSettings.Option"
                    object subobject1 = proposedObject.GetType().GetProperty(subobjectArray[0])!.GetValue(proposedObject, null)!;

                    int subObjectCounter1 = 0;
                    // Each empty item value is reported with its index, for example
                    // "SchedulingSettings[2].Option", so the client can find the row.
                    foreach (var o1 in (subobject1 as System.Collections.IEnumerable)!)
                    {
                        var output1 = o1.GetType().GetProperty(subobjectArray[1])!.GetValue(o1, null)!;
                        if (output1 == null || string.IsNullOrWhiteSpace(output1.ToString()))
                        {
                            biz.AddError(ApiErrorCode.VALIDATION_CUSTOM_REQUIRED_EMPTY, $"{subobjectArray[0]}[{subObjectCounter1}].{subobjectArray[1]}");
                        }
                        ++subObjectCounter1;
                    }
                }
                else if (subobjectArray.Length == 3)
                {
                    //for topmost sub list
                    object subobject1 = proposedObject.GetType().GetProperty(subobjectArray[0])!.GetValue(proposedObject, null)!;
                    int subObjectCounter1 = 0;
                    foreach (var o1 in (subobject1 as System.Collections.IEnumerable)!)
                    {
                        var output1 = o1.GetType().GetProperty(subobjectArray[1])!.GetValue(o1, null)!;

                        //Second list level
                        int subObjectCounter2 = 0;
                        // An empty inner list adds no error; only items that exist are checked.
                        foreach (var o2 in (output1 as System.Collections.IEnumerable)!)
                        {
                            var output2 = o2.GetType().GetProperty(subobjectArray[2])!.GetValue(o2, null)!;
                            if (output2 == null || string.IsNullOrWhiteSpace(output2.ToString()))
                            {
                                // Error path carries both indexes, for example
                                // "Items[0].Parts[3].Name".
                                biz.AddError(ApiErrorCode.VALIDATION_CUSTOM_REQUIRED_EMPTY, $"{subobjectArray[0]}[{subObjectCounter1}].{subobjectArray[1]}[{subObjectCounter2}].{subobjectArray[2]}");
                            }
                            ++subObjectCounter2;
                        }

                        ++subObjectCounter1;
                    }
                }
            }
            else
            {
                //Simple object property
                object? output = proposedObject.GetType().GetProperty(fieldName)!.GetValue(proposedObject, null)!;
                if (output == null)
                {
                    biz.AddError(ApiErrorCode.VALIDATION_CUSTOM_REQUIRED_EMPTY, fieldName);
                }
                else
                {
                    if (fieldName == "Tags")
                    {
                        // Tags is read as List<string>, and an empty list counts as missing even
                        // though it is not null.
                        if (((List<string>)output).Count == 0) biz.AddError(ApiErrorCode.VALIDATION_CUSTOM_REQUIRED_EMPTY, fieldName);
                    }
                    else
                    {
                        //String empty checks
                        if (string.IsNullOrWhiteSpace(output.ToString()))
                        {
                            biz.AddError(ApiErrorCode.VALIDATION_CUSTOM_REQUIRED_EMPTY, fieldName);
                        }
                    }

                }
            }
        }

    }
}
