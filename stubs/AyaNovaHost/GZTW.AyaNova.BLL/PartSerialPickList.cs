// Stand-in for the desktop client's part serial pick list (GZTW.AyaNova.BLL, can't be had): the serial numbers of
// an inventory row ("Serials" of a "PartInventory" record).
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PartSerialPickList : List<PartSerialPickList.PartSerialPickListInfo>
    {
        public class PartSerialPickListInfo
        {
            public string SerialNumber { get; set; }
        }
    }
}
