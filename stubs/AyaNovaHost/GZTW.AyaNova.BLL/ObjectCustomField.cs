// Stand-in for the desktop client's object custom field (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "ObjectCustomFields" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class ObjectCustomField
    {
        public Guid ID { get; set; }
        public string ObjectName { get; set; }
        public string FieldName { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public FormFieldDataTypes FieldType { get; set; }
        public bool Visible { get; set; }
        public Guid Creator { get; set; }
        public Guid Modifier { get; set; }
    }
}
