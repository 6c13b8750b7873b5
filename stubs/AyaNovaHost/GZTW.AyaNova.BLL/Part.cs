// Stand-in for the desktop client's part object (GZTW.AyaNova.BLL, can't be had): the data file's "Parts" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class Part : BizObject
    {
        public string PartNumber { get; set; }
        public string ManufacturerNumber { get; set; }
        public string WholesalerNumber { get; set; }
        public string AlternativeWholesalerNumber { get; set; }
        public string UPC { get; set; }
        public Guid ManufacturerID { get; set; }
        public Guid WholesalerID { get; set; }
        public Guid AlternativeWholesalerID { get; set; }
        public Guid UnitOfMeasureID { get; set; }
        public Guid PartCategoryID { get; set; }
        public decimal Cost { get; set; }
        public decimal Retail { get; set; }

        public static Part GetItem(Guid id)
        {
            return HostRecords.Get<Part>("Parts", id);
        }
    }
}
