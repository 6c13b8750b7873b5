/*
 * Fills the ...Viz fields of a work order and, unless headerOnly is set, of its states and items.
 * It copies the current user's permission flags onto the order first. Customer, project, contract,
 * quote and PM values are read through the shared vc cache, keyed by a tag plus a record id, so
 * repeated calls for the same record skip the database. States are populated before the final
 * block copies the last state's values onto the order.
 */
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using AyaNova.DataList;


namespace AyaNova.Biz;

internal partial class WorkOrderBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
{


    internal async Task WorkOrderPopulateVizFields(WorkOrder o, bool headerOnly = false, bool populateForReporting = false)
    {
        o.UserIsRestrictedType = UserIsRestrictedType; //Note:run through it once so everyone will have the correct value if needed
        o.UserIsTechRestricted = UserIsTechRestricted;
        o.UserIsSubContractorFull = UserIsSubContractorFull;
        o.UserIsSubContractorRestricted = UserIsSubContractorRestricted;
        o.UserCanViewPartCosts = UserCanViewPartCosts;
        o.UserCanViewLaborOrTravelRateCosts = UserCanViewLaborOrTravelRateCosts;
        o.UserCanViewLoanerCosts = UserCanViewLoanerCosts;


        // With headerOnly the states are not populated here, so the LastState values copied at the
        // end are whatever the states already hold.
        if (!headerOnly)
        {
            foreach (var x in o.States)
            {
                await StatePopulateVizFields(x);
            }


            foreach (var x in o.Items)
            {
                await ItemPopulateVizFields(x, populateForReporting);
            }

        }//--headeronly




        // The "wocustname" entry serves as the hit test for the whole customer group, because all
        // of the customer keys are written together in this block.
        if (vc.Get("wocustname", o.CustomerId) == null)
        {
            var srcData = await ct.Customer.AsNoTracking().Where(x => x.Id == o.CustomerId)
            .Select(x => new
            {
                x.AlertNotes,
                x.TechNotes,
                x.Name,
                x.Phone1,
                x.Phone2,
                x.Phone3,
                x.Phone4,
                x.Phone5,
                x.EmailAddress
            })

            .FirstOrDefaultAsync();

            // "woalert" is always written, either as an empty string or as a translated heading
            // followed by the notes and a blank line. For example, notes "Gate code" give
            // "Customer - AlertNotes\nGate code\n\n" with both heading words translated.
            vc.Add(srcData.Name, "wocustname", o.CustomerId);
            if (!string.IsNullOrWhiteSpace(srcData.AlertNotes))
            {
                var vic = $"{await Translate("Customer")} - {await Translate("AlertNotes")}\n{srcData.AlertNotes}\n\n";
                vc.Add(vic, "woalert", o.CustomerId);
                vic = null;
            }
            else
                vc.Add(string.Empty, "woalert", o.CustomerId);

            // Tech notes are cached only when they are not blank, unlike the phone and email
            // values, which are stored as they are.
            if (!string.IsNullOrWhiteSpace(srcData.TechNotes)) vc.Add(srcData.TechNotes, "custtechnotes", o.CustomerId);
            vc.Add(srcData.Phone1, "custphone1", o.CustomerId);
            vc.Add(srcData.Phone2, "custphone2", o.CustomerId);
            vc.Add(srcData.Phone3, "custphone3", o.CustomerId);
            vc.Add(srcData.Phone4, "custphone4", o.CustomerId);
            vc.Add(srcData.Phone5, "custphone5", o.CustomerId);
            vc.Add(srcData.EmailAddress, "custemail", o.CustomerId);
            srcData = null;

        }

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
            var d = vc.Get("projname", o.ProjectId);
            if (d == null)
            {
                d = await ct.Project.AsNoTracking().Where(x => x.Id == o.ProjectId).Select(x => x.Name).FirstOrDefaultAsync();
                vc.Add(d, "projname", o.ProjectId);
            }
            o.ProjectViz = d;
        }

        if (o.ContractId != null)
        {
            if (vc.Get("ctrctname", o.ContractId) == null)
            {
                // The contract's name and alert notes come from one query and are cached under the
                // same contract id, so a later hit on "ctrctname" also covers "ctrctalrt".
                var ctrct = await ct.Contract.AsNoTracking().Where(x => x.Id == o.ContractId).Select(x => new { x.Name, x.AlertNotes }).FirstOrDefaultAsync();
                vc.Add(ctrct.Name, "ctrctname", o.ContractId);
                vc.Add(ctrct.AlertNotes, "ctrctalrt", o.ContractId);
            }
            o.ContractViz = vc.Get("ctrctname", o.ContractId);
            var ctrctAlrt = vc.Get("ctrctalrt", o.ContractId);
            if (!string.IsNullOrWhiteSpace(ctrctAlrt))
            {
                // Any contract alert is appended after the customer alert, so the order shows one
                // combined text: the customer section first, then "Contract\n<notes>\n\n".
                o.AlertViz = $"{o.AlertViz}{await Translate("Contract")}\n{ctrctAlrt}\n\n";
            }
        }
        else
        {
            // When there is no contract, the field shows "-" instead of staying empty.
            o.ContractViz = "-";
        }

        if (o.FromQuoteId != null)
        {
            //If it's not in viz cache, look it up
            var d = vc.Get("woquoteserial", o.FromQuoteId);
            if (d == null)
            {
                // The serial is turned into a string inside the query, so the cache holds strings
                // in the same form as the other entries.
                d = await ct.Quote.AsNoTracking().Where(x => x.Id == o.FromQuoteId).Select(x => x.Serial.ToString()).FirstOrDefaultAsync();
                vc.Add(d, "woquoteserial", o.FromQuoteId);
            }
            o.FromQuoteViz = d;
        }

        if (o.FromPMId != null)
        {
            //If it's not in viz cache, look it up
            var d = vc.Get("wopmserial", o.FromPMId);
            if (d == null)
            {
                d = await ct.PM.AsNoTracking().Where(x => x.Id == o.FromPMId).Select(x => x.Serial.ToString()).FirstOrDefaultAsync();
                vc.Add(d, "wopmserial", o.FromPMId);
            }
            o.FromPMViz = d;
        }

        // LastStatusId acts only as a gate. The values come from the final entry in States, so
        // this depends on the list's order and needs the state values populated above.
        if (o.LastStatusId != null)
        {
            if (o.States.Count > 0)
            {
                var st = o.States[o.States.Count - 1];
                o.LastStateColorViz = st.ColorViz;
                o.LastStateCompletedViz = st.CompletedViz;
                o.LastStateLockedViz = st.LockedViz;
                o.LastStateNameViz = st.NameViz;
                o.LastStateUserViz = st.UserViz;
            }
        }
    }//eoc
}//eoc
