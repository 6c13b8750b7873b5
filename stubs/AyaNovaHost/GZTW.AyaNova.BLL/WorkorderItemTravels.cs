// Stand-in for the desktop client's travel entries of a work order item (GZTW.AyaNova.BLL, can't be had): read with its work order from the data file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItemTravels : List<WorkorderItemTravel>
    {
        public WorkorderItemTravel this[string id]
        {
            get { return this.First(t => t.ID == new Guid(id)); }
        }
    }
}
