// Stand-in for the desktop client's work order item collection (GZTW.AyaNova.BLL, can't be had).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class WorkorderItems : List<WorkorderItem>
    {
        public WorkorderItem this[Guid id]
        {
            get { return this.First(i => i.ID == id); }
        }
    }
}
