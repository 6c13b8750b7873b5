// Stand-in for the desktop client's user skill (GZTW.AyaNova.BLL, can't be had): an entry of the data file's "UserSkills" records
using System;

namespace GZTW.AyaNova.BLL
{
    public class UserSkill
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }
}
