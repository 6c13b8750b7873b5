/*
 * Holds the integer codes accepted as custom field types, filled once by the static constructor
 * and read through a single property.
 */
namespace AyaNova.Biz
{
    using System.Collections.Generic;

    ///<summary>
    ///Types of custom fields
    ///</summary>
    public static class CustomFieldType
    {
        private static List<int> _validCustomFieldTypes;

        /// <summary>
        /// Runs once before first use, so readers always see all eight codes.
        /// </summary>
        static CustomFieldType()
        {
            _validCustomFieldTypes = new List<int>();
            // Covers 1 through 8, added unsorted.
            _validCustomFieldTypes.Add(8);
            _validCustomFieldTypes.Add(2);
            _validCustomFieldTypes.Add(3);
            _validCustomFieldTypes.Add(1);
            _validCustomFieldTypes.Add(4);
            _validCustomFieldTypes.Add(7);
            _validCustomFieldTypes.Add(5);
            _validCustomFieldTypes.Add(6);
        }
        public static List<int> ValidCustomFieldTypes
        {
            // Returns the shared list itself, not a copy.
            get { return _validCustomFieldTypes; }
        }
    }
}
