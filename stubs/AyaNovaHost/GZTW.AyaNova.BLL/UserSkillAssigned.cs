// Stand-in for the desktop client's user skill assignment (GZTW.AyaNova.BLL, can't be had): a user's "UserSkills" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class UserSkillAssigned
    {
        public Guid UserSkillID { get; set; }
    }
}
