// Stand-in for the desktop client's user certification assignment (GZTW.AyaNova.BLL, can't be had): a user's "UserCertifications" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class UserCertificationAssigned
    {
        public Guid UserCertificationID { get; set; }
    }
}
