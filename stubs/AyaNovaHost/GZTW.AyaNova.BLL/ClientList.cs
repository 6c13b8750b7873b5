// Stand-in for the desktop client's client list (GZTW.AyaNova.BLL, can't be had): its rows come from the data
// file's "ClientList" records {"ID", "Name", "AccountNumber", "Created", "Logo" (base64)} instead of the database.
using System;
using System.Collections.Generic;
using CSLA;
using Newtonsoft.Json.Linq;

namespace GZTW.AyaNova.BLL
{
    public class ClientList : List<ClientList.ClientListInfo>
    {
        /// <summary>The row property that holds the client's id.</summary>
        public static string IDField
        {
            get { return "LT_O_Client"; }
        }

        public static ClientList GetList()
        {
            ClientList list = new ClientList();
            foreach (JObject r in HostData.Records("ClientList"))
            {
                string logo = (string)r["Logo"];
                list.Add(new ClientListInfo
                {
                    LT_O_Client = new GridNameValueCellItem((Guid)r["ID"], (string)r["Name"]),
                    LT_Client_Label_AccountNumber = (string)r["AccountNumber"],
                    LT_Common_Label_Created = new SmartDate((DateTime)r["Created"]),
                    LT_Client_Label_Logo = logo == null ? null : Convert.FromBase64String(logo)
                });
            }
            return list;
        }

        public struct ClientListInfo
        {
            public GridNameValueCellItem LT_O_Client { get; set; }
            public string LT_Client_Label_AccountNumber { get; set; }
            public SmartDate LT_Common_Label_Created { get; set; }
            public byte[] LT_Client_Label_Logo { get; set; }
        }
    }
}
