using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AyaNova.Biz;
using AyaNova.Util;
using System.Linq;
using AyaNova.Models;
using Microsoft.EntityFrameworkCore;

namespace AyaNova.PickList
{

    /// <summary>
    /// Pick list of travel rates; the variant narrows which rates are offered, depending on a
    /// contract's rate settings or a request for contract-only rates.
    /// </summary>
    internal class TravelRatePickList : AyaPickList, IAyaPickListVariant
    {
        public TravelRatePickList()
        {
            DefaultListAType = AyaType.TravelRate;
            SQLFrom = "from atravelrate";
            AllowedRoles = BizRoles.GetRoleSet(DefaultListAType).Select;

            //With template
            dynamic t = new JArray();
            dynamic o;
            o = new JObject();
            o.fld = "Name";
            t.Add(o);
            o = new JObject();
            o.fld = "Tags";
            t.Add(o);
            // Template lists the fields shown per row, in order: name then tags.
            DefaultTemplate = t.ToString(Formatting.None);

            ColumnDefinitions = new List<AyaPickListFieldDefinition>();
            ColumnDefinitions.Add(new AyaPickListFieldDefinition { TKey = "Active", FieldKey = "Active", ColumnDataType = UiFieldDataType.Bool, SqlValueColumnName = "atravelrate.active", IsActiveColumn = true, });
            // The row id comes from atravelrate.id while the displayed value is the name.
            ColumnDefinitions.Add(new AyaPickListFieldDefinition { TKey = "Name", FieldKey = "Name", ColumnDataType = UiFieldDataType.Text, SqlIdColumnName = "atravelrate.id", SqlValueColumnName = "atravelrate.name", IsRowId = true });
            ColumnDefinitions.Add(new AyaPickListFieldDefinition { TKey = "Tags", FieldKey = "Tags", ColumnDataType = UiFieldDataType.Tags, SqlValueColumnName = "atravelrate.tags" });
        }


        /*
      
        VARIANT SUPPORT: INTERFACE IMPLEMENTATION

        */

        public string GetVariantCriteria(string variant)
        {

            // Default criteria: only rates not flagged contract-only, used for empty, unparseable,
            // zero or unknown contract ids.
            const string NONE = "atravelrate.contractonly=false";

            if (String.IsNullOrWhiteSpace(variant))
                return NONE;

            if (variant == "contractrates") 
                return "atravelrate.contractonly=true";
              
            // Any other non-empty variant must be "type:value"; a bare unknown word throws rather
            // than falling back.
            if (!variant.Contains(":"))
                throw new System.ArgumentOutOfRangeException($"TravelRatePickList variant specified \"{variant}\" not valid");

            // "contractid:<someid>"
            string[] parts = variant.Split(":");
            // Split on every colon, so only the first two segments are read; a value with further
            // colons fails to parse as a long.
            string type = parts[0];


            if (type == "contractid")
            {
                if (String.IsNullOrWhiteSpace(parts[1]))
                    return NONE;
                long contractId = 0;
                if (!long.TryParse(parts[1], out contractId))
                    return NONE;
                if (contractId == 0)
                    return NONE;
                //Need to fetch contract but only Headers will do here
                //turn it into a set of IDs to use in the criteria above
                //e.g. "atravelrate.id in (11,15,17,211)"
                //or if no rates specified on contract then they are all allowed
                //"(contractonly=false) or atravelrate.id in (12,18,50)"
                using (var ct = ServiceProviderProvider.DBContext)
                {
                    // AsNoTracking since the contract is only read to collect its travel rate ids.
                    var c = ct.Contract.AsNoTracking()
                    .Include(z => z.TravelRateItems)
                    .Where(z => z.Id == contractId)
                    .FirstOrDefault();

                    //If nothing found just return the non contract rates
                    if (c == null)
                        return NONE;

                    //If service rates only then return them only regardless if they are empty
                    if (c.ContractServiceRatesOnly)
                    {
                        // Yields "false" (no rate) when the contract lists no rates, e.g. ids
                        // 11,15 give "atravelrate.id in (11,15)".
                        return c.TravelRateItems.Count == 0 ? "false" : $"atravelrate.id in ({String.Join(",", c.TravelRateItems.Select(z => z.TravelRateId).ToArray())})";
                    }
                    else
                    {  //if not service rates only then return the non contract rates plus the contract's ones, unless there are none specified
                        // With no rates listed, a non-restricted contract offers just the ordinary
                        // non-contract rates.
                        if (c.TravelRateItems.Count == 0)
                            return NONE;
                        else
                            return $"(atravelrate.contractonly=false) or (atravelrate.id in ({String.Join(",", c.TravelRateItems.Select(z => z.TravelRateId).ToArray())}))";
                    }

                }
            }


            //fall through is unknown value
            return NONE;
        }
    }
}
