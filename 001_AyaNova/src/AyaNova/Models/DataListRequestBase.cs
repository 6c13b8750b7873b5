using System;

namespace AyaNova.Models
{
    /// <summary>
    /// Filter for filtered datalist results
    /// </summary>
    public class DataListRequestBase
    {
        /// <summary>
        /// Datalist Key
        /// </summary>
        public string DataListKey { get; set; }


        /// <summary>
        /// Optional client criteria for porcessing the datalist
        /// May be needed to implement a live updatable table so that
        /// delta updates can update all users of the datalist output
        /// Example a workorder list updates when the status of an item changes
        /// </summary>
        public string ClientCriteria { get; set; }


        /// <summary>
        /// Use the filter associated with this id - 0 = no filter to apply
        /// </summary>
        public long FilterId { get; set; }



        /// <summary>
        /// Timestamp of request from client
        /// </summary>
        public DateTimeOffset ClientTimeStamp { get; set; }

    }
}
