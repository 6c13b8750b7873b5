/*
 * Maps object types to their pick-list classes and builds a translated list of the types that have
 * one. GetAyaPickList creates a fresh pick-list instance for a requested type.
 * GetListOfAllPickListTypes lists the same seventeen types, pairs each enum name with its integer
 * value, and swaps each name for the translation fetched in one batch. The two methods hold
 * separate copies of the type set, so a type added to one must be added to the other.
 */
using AyaNova.Biz;
using AyaNova.Models;

namespace AyaNova.PickList;

internal static class PickListFactory
{
    //Picklist for this type, resides in PickList code
    internal static IAyaPickList GetAyaPickList(AyaType ayaType)
    {
        // Each call returns a new instance. Any type without a case here throws
        // NotImplementedException, with the type name in the message.
        switch (ayaType)
        {

            case AyaType.Contract:
                return new ContractPickList();
            case AyaType.Customer:
                return new CustomerPickList();
            case AyaType.HeadOffice:
                return new HeadOfficePickList();
            case AyaType.User:
                return new UserPickList();
            case AyaType.Vendor:
                return new VendorPickList();
            case AyaType.Part:
                return new PartPickList();
            case AyaType.PartWarehouse:
                return new PartWarehousePickList();
            case AyaType.PartAssembly:
                return new PartAssemblyPickList();
            case AyaType.Project:
                return new ProjectPickList();
            case AyaType.ServiceRate:
                return new ServiceRatePickList();
            case AyaType.TaxCode:
                return new TaxCodePickList();
            case AyaType.TravelRate:
                return new TravelRatePickList();
            case AyaType.UnitModel:
                return new UnitModelPickList();
            case AyaType.Unit:
                return new UnitPickList();
            case AyaType.LoanUnit:
                return new LoanUnitPickList();
            case AyaType.TaskGroup:
                return new TaskGroupPickList();
            case AyaType.Report:
                return new ReportPickList();
            default:
                throw new NotImplementedException($"PICKLIST {ayaType} NOT IMPLEMENTED");

        }
    }


    /// <summary>
    /// This list names the same seventeen types as the switch above, in alphabetical order, and it
    /// must be kept in step with those cases.
    /// </summary>
    internal static List<NameIdItem> GetListOfAllPickListTypes(long TranslationId)
    {
        var lst = new List<string>();
        var BizTypes = new List<NameIdItem>();
        var types = new List<AyaType>();
        types.Add(AyaType.Contract);
        types.Add(AyaType.Customer);
        types.Add(AyaType.HeadOffice);
        types.Add(AyaType.LoanUnit);
        types.Add(AyaType.Part);
        types.Add(AyaType.PartWarehouse);
        types.Add(AyaType.PartAssembly);
        types.Add(AyaType.Project);
        types.Add(AyaType.Report);
        types.Add(AyaType.ServiceRate);
        types.Add(AyaType.TaskGroup);
        types.Add(AyaType.TaxCode);
        types.Add(AyaType.TravelRate);
        types.Add(AyaType.Unit);
        types.Add(AyaType.UnitModel);
        types.Add(AyaType.User);
        types.Add(AyaType.Vendor);

        //translate friendly names for the UI 
        foreach (var v in types)
        {
            var n = v.ToString();
            lst.Add(n);
            // Id is the enum's integer value. Name starts as the enum name, which also serves as
            // the translation key collected in lst.
            BizTypes.Add(new NameIdItem { Name = n, Id = (int)v });
        }
        // .Result blocks until the batch translation finishes. z is indexed by the enum names
        // gathered in lst.
        var z = AyaNova.Biz.TranslationBiz.GetSubsetStaticAsync(lst, TranslationId).Result;
        foreach (var v in BizTypes)
        {
            // Each enum name is replaced with its translated text, so the returned Ids stay the
            // same while the Names are localized.
            v.Name = z[v.Name];
        }

        return BizTypes;
    }
}
