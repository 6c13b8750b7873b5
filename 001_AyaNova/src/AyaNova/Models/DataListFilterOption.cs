using System.Collections.Generic;

namespace AyaNova.Models
{
    /// <summary>
    /// Individual datalist filter option 
    /// 
    /// </summary>
    public class DataListFilterOption
    {
        /// <summary>
        /// Datalist column key
        /// </summary>
        public string Column { get; set; }


        /// <summary>
        /// Column specific fext values of search operators and values
        /// </summary>
        public List<DataListColumnFilter> Items { get; set; }

        /// <summary>
        /// Use an Or condition to group the clauses instead of an And condition which is default
        /// </summary>
        public bool Any { get; set; }




        /// <summary>
        /// Constructor
        /// </summary>
        public DataListFilterOption()
        {
            // Starts with no clauses, so the column adds no conditions until items are added.
            Items = new List<DataListColumnFilter>();
            // False combines the clauses with And. True groups them with Or.
            Any = false;
        }
    }
}
