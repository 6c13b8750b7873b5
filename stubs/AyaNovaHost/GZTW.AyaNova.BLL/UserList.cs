// Stand-in for the desktop client's user list (GZTW.AyaNova.BLL, can't be had): the rows a host passes to a plug-in.
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class UserList : List<UserList.UserListInfo>
    {
        public class UserListInfo
        {
            public GridNameValueCellItem LT_User_Label_LastName { get; set; }
        }
    }
}
