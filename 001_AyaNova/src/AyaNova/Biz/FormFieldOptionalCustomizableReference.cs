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

    }
}
