/*
 * Fills a quote's display-only fields from the current user's permission flags, its states and
 * items, and lookups of customer, project, preparer and contract data. Each lookup is first tried
 * through vc, and the database is queried only when that attempt comes back empty, after which the
 * result is stored with vc.Add under a tag and the related id. Customer alert text is built first
 * and contract alert text is appended to it. The last-state fields are copied from the final
 * state, which this method populates only when headerOnly is false.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// Quote business object
    /// </summary>
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        #region Viz fields
        /// <summary>
        /// headerOnly skips populating states and items, and populateForReporting is passed only to
        /// item population.
        /// </summary>
        internal async Task QuotePopulateVizFields(Quote o, bool headerOnly, bool populateForReporting = false)
        {
            o.UserIsRestrictedType = UserIsRestrictedType;
            o.UserIsTechRestricted = UserIsTechRestricted;
            o.UserIsSubContractorFull = UserIsSubContractorFull;
            o.UserIsSubContractorRestricted = UserIsSubContractorRestricted;
            o.UserCanViewPartCosts = UserCanViewPartCosts;
            o.UserCanViewLaborOrTravelRateCosts = UserCanViewLaborOrTravelRateCosts;
            o.UserCanViewLoanerCosts = UserCanViewLoanerCosts;

            // States must be populated here, before the last-state fields are copied from them
            // near the end of the method.
            if (!headerOnly)
            {
                foreach (var state in o.States)
                    await StatePopulateVizFields(state);
                foreach (var i in o.Items)
                    await ItemPopulateVizFields(i, populateForReporting);
            }

            // The customer lookup runs only when no customer name is already stored for this
            // CustomerId, and one query fills every customer tag at once.
            if (vc.Get("wocustname", o.CustomerId) == null)
            {
                var aaa = await ct.Customer.AsNoTracking().Where(x => x.Id == o.CustomerId).Select(x => new { x.AlertNotes, x.TechNotes, x.Name, x.Phone1, x.Phone2, x.Phone3, x.Phone4, x.Phone5, x.EmailAddress }).FirstOrDefaultAsync();
                vc.Add(aaa.Name, "wocustname", o.CustomerId);
                //alert notes
                if (!String.IsNullOrWhiteSpace(aaa.AlertNotes))
                {
                    // The text is the translated heading, for example "Customer - AlertNotes",
                    // then the notes and then two line breaks, so any contract alert appended
                    // later starts on its own paragraph.
                    vc.Add($"{await Translate("Customer")} - {await Translate("AlertNotes")}\n{aaa.AlertNotes}\n\n", "woalert", o.CustomerId);
                }
                else vc.Add(string.Empty, "woalert", o.CustomerId);

                // Blank tech notes are not added, unlike the alert, which stores an empty string.
                if (!String.IsNullOrWhiteSpace(aaa.TechNotes))
                    vc.Add(aaa.TechNotes, "custtechnotes", o.CustomerId);

                vc.Add(aaa.Phone1, "custphone1", o.CustomerId);
                vc.Add(aaa.Phone2, "custphone2", o.CustomerId);
                vc.Add(aaa.Phone3, "custphone3", o.CustomerId);
                vc.Add(aaa.Phone4, "custphone4", o.CustomerId);
                vc.Add(aaa.Phone5, "custphone5", o.CustomerId);
                vc.Add(aaa.EmailAddress, "custemail", o.CustomerId);
            }

            // Whether just added or stored earlier, every customer value is read back through
            // vc.Get.
            o.CustomerViz = vc.Get("wocustname", o.CustomerId);
            o.AlertViz = vc.Get("woalert", o.CustomerId);
            o.CustomerTechNotesViz = vc.Get("custtechnotes", o.CustomerId);
            o.CustomerPhone1Viz = vc.Get("custphone1", o.CustomerId);
            o.CustomerPhone2Viz = vc.Get("custphone2", o.CustomerId);
            o.CustomerPhone3Viz = vc.Get("custphone3", o.CustomerId);
            o.CustomerPhone4Viz = vc.Get("custphone4", o.CustomerId);
            o.CustomerPhone5Viz = vc.Get("custphone5", o.CustomerId);
            o.CustomerEmailAddressViz = vc.Get("custemail", o.CustomerId);

            if (o.ProjectId != null)
            {
                // A project name is queried only when none is stored for this ProjectId.
                string projname = vc.Get("projname", o.ProjectId);
                if (projname == null)
                {
                    projname = await ct.Project.AsNoTracking().Where(x => x.Id == o.ProjectId).Select(x => x.Name).FirstOrDefaultAsync();
                    vc.Add(projname, "projname", o.ProjectId);
                }
                o.ProjectViz = projname;
            }


            if (o.PreparedById != null)
            {
                // The preparer's name is checked with Has rather than a null Get before querying
                // by PreparedById.
                if (!vc.Has("user", o.PreparedById))
                {
                    vc.Add(await ct.User.AsNoTracking().Where(x => x.Id == o.PreparedById).Select(x => x.Name).FirstOrDefaultAsync(), "user", o.PreparedById);
                }
                o.PreparedByViz = vc.Get("user", o.PreparedById);
            }

            if (o.ContractId != null)
            {
                if (vc.Get("ctrctname", o.ContractId) == null)
                {
                    var rt = await ct.Contract.AsNoTracking().Where(x => x.Id == o.ContractId).Select(x => new { x.Name, x.AlertNotes }).FirstOrDefaultAsync();
                    vc.Add(rt.Name, "ctrctname", o.ContractId);
                    vc.Add(rt.AlertNotes, "ctrctalrt", o.ContractId);
                }
                o.ContractViz = vc.Get("ctrctname", o.ContractId);
                // A non-blank contract alert is appended after the customer alert under a
                // translated "Contract" heading.
                string ca = vc.Get("ctrctalrt", o.ContractId);
                //alert notes
                if (!String.IsNullOrWhiteSpace(ca))
                    o.AlertViz += $"{await Translate("Contract")}\n{ca}\n\n";
            }
            else o.ContractViz = "-";


            // The final element of States is taken as the last state, and only when LastStatusId
            // is set and the list is not empty; otherwise these fields are left as they were.
            if (o.LastStatusId != null)
            {
                if (o.States.Count > 0)
                {
                    var lastState = o.States[o.States.Count - 1];
                    o.LastStateColorViz = lastState.ColorViz;
                    o.LastStateCompletedViz = lastState.CompletedViz;
                    o.LastStateLockedViz = lastState.LockedViz;
                    o.LastStateNameViz = lastState.NameViz;
                    o.LastStateUserViz = lastState.UserViz;
                }
            }
        }
        #endregion
    }//eoc
}//eons
