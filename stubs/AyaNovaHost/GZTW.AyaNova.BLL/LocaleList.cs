// Stand-in for the desktop client's locale list (GZTW.AyaNova.BLL, can't be had): the data file's "Locales" records.
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class LocaleList : List<LocaleList.LocaleListInfo>
    {
        public static LocaleList GetList()
        {
            var list = new LocaleList();
            list.AddRange(HostRecords.All<LocaleListInfo>("Locales"));
            return list;
        }

        public struct LocaleListInfo
        {
            public string Locale { get; set; }
        }
    }
}
