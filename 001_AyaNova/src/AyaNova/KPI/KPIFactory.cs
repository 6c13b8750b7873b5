/*
 * Turns the KPI name from a request into a fresh instance of the matching IAyaKPI class;
 * KPIFetcher.GetResponseAsync calls it first, then authorizes, builds and runs whatever it
 * returns.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace AyaNova.KPI
{

    internal static class KPIFactory
    {
        /// <summary>
        /// A new object is returned on every call, so the query strings and error message a KPI
        /// stores in BuildQuery belong to one request only.
        /// </summary>
        internal static IAyaKPI GetAyaKPI(string name)
        {
            switch (name)
            {
                //WO ITEM LISTS
                case "WorkOrderItemLaborQuantitySummary":
                    return new WorkOrderItemLaborQuantitySummary();
                case "WorkOrderUnscheduledOpenList":
                    return new WorkOrderUnscheduledOpenList();
                case "WorkOrderItemLaborQuantityEveryoneSummary":
                    return new WorkOrderItemLaborQuantityEveryoneSummary();

                //CSR LISTS
                case "CSROpenList":
                    return new CSROpenList();

                //WO LISTS
                case "WorkOrderOverduePersonalList":
                    return new WorkOrderOverduePersonalList();
                case "WorkOrderOverdueAllList":
                    return new WorkOrderOverdueAllList();
                case "WorkOrderByStatusList":
                    return new WorkOrderByStatusList();

                //WORKORDER CHARTS
                case "WorkOrderCreatedCount":
                    return new WorkOrderCreatedCount();
                case "WorkOrderStatusCount":
                    return new WorkOrderStatusCount();
                case "WorkOrderStatusPct":
                        return new WorkOrderStatusPct();
                case "WorkOrderCompletedOnTimePct":
                        return new WorkOrderCompletedOnTimePct();

                default:
                    // Matching is exact and case-sensitive, so "csropenlist" lands here; the
                    // exception is thrown before any role check and is not caught in KPIFetcher.
                    throw new System.NotImplementedException("KPI " + name + " NOT IMPLEMENTED");
            }
        }
    }
}
