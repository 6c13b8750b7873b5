// Stand-in for the desktop client's user certification (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "UserCertifications" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class UserCertification
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
