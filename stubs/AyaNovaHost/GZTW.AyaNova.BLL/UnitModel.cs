// Stand-in for the desktop client's unit model object (GZTW.AyaNova.BLL, can't be had): the data file's "UnitModels" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class UnitModel : BizObject
    {
        public string ModelNumber { get; set; }
        public string UPC { get; set; }
        public string IntroducedDate { get; set; }
        public string DiscontinuedDate { get; set; }
        public string WarrantyTerms { get; set; }
        public Guid VendorID { get; set; }
        public Guid UnitModelCategoryID { get; set; }
        public bool LifeTimeWarranty { get; set; }
        public bool Discontinued { get; set; }
        public int WarrantyLength { get; set; }

        public static UnitModel GetItem(Guid id)
        {
            return HostRecords.Get<UnitModel>("UnitModels", id);
        }
    }
}
