// Stand-in for the desktop client's project object (GZTW.AyaNova.BLL, can't be had): the data file's "Projects" records, by ID
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class Project : BizObject
    {
        public string DateStarted { get; set; }
        public string DateCompleted { get; set; }
        public string AccountNumber { get; set; }
        public Guid ProjectOverseerID { get; set; }

        public static Project GetItem(Guid id)
        {
            return HostRecords.Get<Project>("Projects", id);
        }
    }
}
