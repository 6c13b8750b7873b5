// Stand-in for the desktop client's UserCertification collection (GZTW.AyaNova.BLL, can't be had): the data file's "UserCertifications" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UserCertifications : List<UserCertification>
    {
        public static UserCertifications GetItems()
        {
            var list = new UserCertifications();
            list.AddRange(HostRecords.All<UserCertification>("UserCertifications"));
            return list;
        }
    }
}
