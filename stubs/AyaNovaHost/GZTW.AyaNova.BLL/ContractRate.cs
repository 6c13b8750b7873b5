// Stand-in for the desktop client's contract rate (GZTW.AyaNova.BLL, can't be had): a contract's "Rates" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class ContractRate
    {
        public Guid RateID { get; set; }
    }
}
