// Stand-in for the desktop client's record reference (GZTW.AyaNova.BLL, can't be had): an object type and id,
// written as "Type:id" and read back by Parse.
using System;

namespace GZTW.AyaNova.BLL
{
    public class TypeAndID
    {
        public TypeAndID(RootObjectTypes rootObjectType, Guid id)
        {
            RootObjectType = rootObjectType;
            ID = id;
        }

        public RootObjectTypes RootObjectType { get; }
        public Guid ID { get; }

        public override string ToString()
        {
            return RootObjectType + ":" + ID;
        }

        public static TypeAndID Parse(string s)
        {
            int i = s.IndexOf(':');
            return new TypeAndID((RootObjectTypes)Enum.Parse(typeof(RootObjectTypes), s.Substring(0, i)), new Guid(s.Substring(i + 1)));
        }
    }
}
