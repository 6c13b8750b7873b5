// Stand-in for the desktop client's grid cell (GZTW.AyaNova.BLL, can't be had): a record's id and its display name.
using System;

namespace GZTW.AyaNova.BLL
{
    public class GridNameValueCellItem
    {
        public GridNameValueCellItem(Guid value, string display)
        {
            Value = value;
            Display = display;
        }

        public Guid Value { get; }
        public string Display { get; }

        public override string ToString()
        {
            return Display;
        }
    }
}
