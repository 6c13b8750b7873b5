// Stand-in for the desktop client's contract object (GZTW.AyaNova.BLL, can't be had): the data file's "Contracts" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class Contract : BizObject
    {
        public bool ContractRatesOnly { get; set; }
        public decimal DiscountParts { get; set; }
        public List<ContractRate> Rates { get; set; } = new List<ContractRate>();

        public static Contract GetItem(Guid id)
        {
            return HostRecords.Get<Contract>("Contracts", id);
        }
    }
}
