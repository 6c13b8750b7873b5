using System;
using System.Collections.Generic;
using AyaNova.Biz;
namespace AyaNova.Biz
{
    public static partial class FormFieldOptionalCustomizableReference
    {

        static private System.Collections.Generic.Dictionary<string, List<FormField>> _formFields;
        static private List<string> _formFieldKeys;

        ///<summary>
        ///List of the object types which can have optional fields
        ///</summary>
        public static List<string> FormFieldKeys
        {
            get
            {
                // Built on first read and kept for the process lifetime. Nothing here locks, so
                // two threads reading first at once can each build a list.
                if (_formFieldKeys == null)
                {
                    _formFieldKeys = new List<string>();
                    foreach (AyaType ayatype in
                    Enum.GetValues(typeof(AyaType)))
                    {
                        // Only enum members marked CoreBizObject qualify here. Types without that
                        // attribute must be added by hand below.
                        if (ayatype.HasAttribute(typeof(CoreBizObjectAttribute)))
                        {
                            _formFieldKeys.Add(ayatype.ToString());
                        }
                    }
                    //manually add these
                    _formFieldKeys.Add("Contact");
                    // These types lack the attribute yet still allow optional fields.
                    _formFieldKeys.Add(AyaType.QuoteStatus.ToString());
                    _formFieldKeys.Add(AyaType.WorkOrderStatus.ToString());
                    _formFieldKeys.Add(AyaType.WorkOrderItemStatus.ToString());
                    _formFieldKeys.Add(AyaType.WorkOrderItemPriority.ToString());
                    _formFieldKeys.Add(AyaType.UnitMeterReading.ToString());
                }

                return _formFieldKeys;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. A null key gives false.
        /// </summary>
        public static bool IsValidFormFieldKey(string key)
        {
            return FormFieldKeys.Contains(key);
        }


        /// <summary>
        /// The fields of a form that can be customized: the writable properties of the model the key names (the
        /// model property is the field key; customer contacts are users, so Contact takes the User model) and its 16
        /// custom fields ("{key}Custom1".."{key}Custom16"; work order, quote and PM forms also carry their items'
        /// "WorkOrderItemCustomN"). Null for a key that is not a form.
        /// </summary>
        public static List<FormField> FormFieldReferenceList(string formKey)
        {
            if (_formFields == null)
            {
                var all = new Dictionary<string, List<FormField>>();
                foreach (string key in FormFieldKeys)
                {
                    var l = new List<FormField>();
                    var model = Type.GetType("AyaNova.Models." + (key == "Contact" ? "User" : key));
                    if (model != null)
                        foreach (var p in model.GetProperties())
                            if (p.CanWrite && p.Name != "Id" && p.Name != "Concurrency" && p.Name != "CustomFields" && !p.Name.EndsWith("Viz"))
                                l.Add(new FormField { TKey = p.Name, ModelProperty = p.Name });
                    foreach (var section in key == "WorkOrder" || key == "Quote" || key == "PM" ? new[] { key, "WorkOrderItem" } : new[] { key })
                        for (int i = 1; i < 17; i++)
                            l.Add(new FormField { TKey = $"{section}Custom{i}", IsCustomField = true, TKeySection = section == key ? null : section });
                    all[key] = l;
                }
                _formFields = all;
            }
            return _formFields.TryGetValue(formKey ?? "", out var list) ? list : null;
        }
    }
}
