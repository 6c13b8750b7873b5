// Stand-in for the desktop client's tax code (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "TaxCodes" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class TaxCode : BizObject
    {
        public decimal TaxA { get; set; }
        public decimal TaxB { get; set; }
        public bool TaxOnTax { get; set; }
    }
}
