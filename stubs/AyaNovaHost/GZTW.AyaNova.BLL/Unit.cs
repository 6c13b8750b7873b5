// Stand-in for the desktop client's unit object (GZTW.AyaNova.BLL, can't be had): the data file's "Units" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class Unit : BizObject
    {
        public string Serial { get; set; }
        public string Receipt { get; set; }
        public string PurchasedDate { get; set; }
        public string Description { get; set; }
        public string WarrantyTerms { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public string Text4 { get; set; }
        public Guid ClientID { get; set; }
        public Guid UnitModelID { get; set; }
        public Guid PurchasedFromID { get; set; }
        public Guid ReplacedByUnitID { get; set; }
        public Guid ParentID { get; set; }
        public bool UnitHasOwnAddress { get; set; }
        public bool BoughtHere { get; set; }
        public bool OverrideModelWarranty { get; set; }
        public bool UsesBanking { get; set; }
        public bool Metered { get; set; }
        public bool LifeTimeWarranty { get; set; }
        public int WarrantyLength { get; set; }
        public Address GoToAddress { get; set; } = new Address();

        public static Unit GetItem(Guid id)
        {
            return HostRecords.Get<Unit>("Units", id);
        }
    }
}
