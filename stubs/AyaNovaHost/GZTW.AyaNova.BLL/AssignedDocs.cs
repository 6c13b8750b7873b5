// Stand-in for the desktop client's assigned documents collection (GZTW.AyaNova.BLL, can't be had): a record's "Docs".
using System.Collections.Generic;

namespace GZTW.AyaNova.BLL
{
    public class AssignedDocs : List<AssignedDoc>
    {
    }
}
