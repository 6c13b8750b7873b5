// Stand-in for the desktop client's UserSkill collection (GZTW.AyaNova.BLL, can't be had): the data file's "UserSkills" records
using System;
using System.Collections.Generic;
using System.Linq;

namespace GZTW.AyaNova.BLL
{
    public class UserSkills : List<UserSkill>
    {
        public static UserSkills GetItems()
        {
            var list = new UserSkills();
            list.AddRange(HostRecords.All<UserSkill>("UserSkills"));
            return list;
        }
    }
}
