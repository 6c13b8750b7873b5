using AyaNova.DataList;
using System;
using System.Linq;



namespace AyaNova.Models
{
    /// <summary>
    /// Represents a filtered subset of properties from a workorder for customer web portal access
    /// </summary>
    public class CustomerWorkOrder
    {
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Serial (also called Number/WONumber/#)
        /// </summary>
        public long Serial { get; set; }

        /// <summary>
        /// Wiki
        /// </summary>
        public string Wiki { get; set; }


        /// <summary>
        /// Customer visual
        /// </summary>
        public string CustomerViz { get; set; }

        /// <summary>
        /// Customer reference number - this might have been supplied by the customer for this work
        /// While it's the management company and not the end owner of the asset for example.
        /// </summary>
        public string CustomerReferenceNumber { get; set; }


        /// <summary>
        /// Customer contact name
        /// </summary>
        public string CustomerContactName { get; set; }

        /// <summary>
        /// Service date - time work was done (not necessarily when the workorder was created) (COMPLETED WORKORDERS ONLY)
        /// </summary>
        public DateTime? ServiceDate { get; set; }

        /// <summary>
        /// Invoice number identifier, usually for integration with other systems (COMPLETED WORKORDERS ONLY)
        /// </summary>
        public string InvoiceNumber { get; set; }


        /// <summary>
        /// For WO and Items, pass some special user settings as to limits of action on this object
        /// </summary>
        public bool CanWiki { get; set; }
        /// <summary>
        /// Same kind of per-user limit as CanWiki. It defaults to false unless set for this user
        /// and work order.
        /// </summary>
        public bool CanAttachments { get; set; }
        /// <summary>
        /// Defaults to false unless set, so reporting is withheld by default.
        /// </summary>
        public bool CanReport { get; set; }
    }
}
