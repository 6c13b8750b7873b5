// Stand-in for the desktop client's part request of a work order item (GZTW.AyaNova.BLL, can't be had): read with
// its work order from the data file.
using System;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemPartRequest
    {
        public Guid ID { get; set; }
        public Guid PartID { get; set; }
        public Guid PartWarehouseID { get; set; }
        public Guid Creator { get; set; }
        public decimal Quantity { get; set; }
        public decimal Received { get; set; }
        public string Created { get; set; }
    }
}
