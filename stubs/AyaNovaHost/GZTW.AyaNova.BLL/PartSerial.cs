// Stand-in for the desktop client's serial number (GZTW.AyaNova.BLL, can't be had): "SerialNumbers" entries
using System;
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class PartSerial
    {
        public string SerialNumber { get; set; }
    }
}
