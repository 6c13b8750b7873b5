using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Biz;
namespace AyaNova.PickList
{
    /// <summary>
    /// Pick list of service rates that also takes a variant string to narrow the rows by
    /// contract-only status or by a given contract.
    /// </summary>
    internal class ServiceRatePickList : AyaPickList, IAyaPickListVariant
    {
        public ServiceRatePickList()
        {
            //INIT
            //from
            //Note: For arrays bounding to a list for report it ends up being a list that uses fill alias which means you must use the same alias as the field name or the field won't bind to the list
            this.DefaultListAType = AyaType.ServiceRate;
            this.SQLFrom = "from aservicerate";
            this.AllowedRoles = BizRoles.GetRoleSet(this.DefaultListAType).Select;

            //DEFAULT TEMPLATE

            JArray ja = new JArray();
            JObject jo;

            //Name
            jo = new JObject();
            jo.Add("fld", "Name");
            ja.Add(jo);

            //Tags
            jo = new JObject();
            jo.Add("fld", "Tags");
            ja.Add(jo);

            //done!
            this.DefaultTemplate = ja.ToString(Formatting.None);

            //COLUMN DEFINITIONS

            //NOTE:
            //the sql defined here is commented out in the sql constructor
            //when using full custom sql it must be defined
            //--

            this.ColumnDefinitions = new List<AyaPickListFieldDefinition>();

            //Active
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Active",
                FieldKey = "Active",
                ColumnDataType = UiFieldDataType.Bool,
                SqlValueColumnName = "aservicerate.active",
                IsActiveColumn = true
            });

            //Name
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Name",
                FieldKey = "Name",
                ColumnDataType = UiFieldDataType.Text,
                SqlIdColumnName = "aservicerate.id",
                SqlValueColumnName = "aservicerate.name",
                IsRowId = true
            });

            //Tags
            this.ColumnDefinitions.Add(new AyaPickListFieldDefinition
            {
                TKey = "Tags",
                FieldKey = "Tags",
                ColumnDataType = UiFieldDataType.Tags,
                SqlValueColumnName = "aservicerate.tags"
            });
        }

        /// <summary>
        /// Returns a SQL where fragment. Blank gives non contract-only rates, "contractrates" gives
        /// only contract-only rates, and "contractid:N" gives the rates contract N allows.
        /// </summary>
        public string GetVariantCriteria(string variant)
        {
            string sBaseCriteria = "aservicerate.contractonly=false";

            //IF NO VARIANT THEN RETURN THE DEFAULT CRITERIA THAT EXCLUDES CONTRACTONLY RATES
            if (string.IsNullOrWhiteSpace(variant)) return sBaseCriteria;

            //rates or contract rates only
            if (variant == "contractrates")
                return "aservicerate.contractonly=true";

            // Any variant other than blank or "contractrates" must have a key before a colon, or
            // it is rejected here.
            if (!variant.Contains(":"))
                throw new System.ArgumentOutOfRangeException($@"ServiceRatePickList variant specified ""{variant}"" not valid");

            // Only the first two parts are read, so "contractid:7:x" is treated as contract 7.
            var aParts = variant.Split(":");
            string sKey = aParts[0];

            switch (sKey)
            {
                case "contractid":

                    // A blank, non-numeric or zero id falls back to the base criteria instead of
                    // failing.
                    if (string.IsNullOrWhiteSpace(aParts[1])) return sBaseCriteria;
                    long lContractId = 0;
                    if (!Int64.TryParse(aParts[1], out lContractId)) return sBaseCriteria;

                    if (lContractId == 0) return sBaseCriteria;

                    //Specify that contract only rates must be selectable that are on this contract and not any others
                    //   Get the contract
                    using (AyContext ct = ServiceProviderProvider.DBContext)
                    {
                        // The contract is read untracked with its rate items because only the rate
                        // ids are needed to build the SQL.
                        var contract = ct.Contract.AsNoTracking().Include(z => z.ServiceRateItems).Where(z => z.Id == lContractId).FirstOrDefault();
                        if (contract == null) return sBaseCriteria;
                        // With ContractServiceRatesOnly set, only the contract's own rates are
                        // offered. Contract 7 with rates 3 and 9 gives "aservicerate.id in (3,9)";
                        // with no rates listed none is offered.
                        if (contract.ContractServiceRatesOnly == true)
                            return contract.ServiceRateItems.Count == 0 ? "false" : $"aservicerate.id in ({string.Join(",", contract.ServiceRateItems.Select(z => z.ServiceRateId).ToArray())})";
                        // An empty rate list gives the base criteria here. Without this the next
                        // line would render "in ()".
                        if (contract.ServiceRateItems.Count == 0) return sBaseCriteria;
                        // General rates plus this contract's rates, so contract-only rates from
                        // other contracts stay hidden.
                        return $"(aservicerate.contractonly=false) or (aservicerate.id in ({string.Join(",", contract.ServiceRateItems.Select(z => z.ServiceRateId).ToArray())}))";
                    }
                // An unknown key before the colon is ignored, not treated as an error.
                default:
                    return sBaseCriteria;
            }
            //NOTE: variant is contractid:xx to show only items on contract but no other contract only rates

        }


    }
}
