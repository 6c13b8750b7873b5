using AyaNova.Models;
using Microsoft.EntityFrameworkCore;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using Microsoft.EntityFrameworkCore.Storage;
namespace AyaNova.Biz
{
    internal partial class QuoteBiz : BizObject, IJobObject, ISearchAbleObject, IReportAbleObject, IExportAbleObject
    {
        /// <summary>
        /// Fills the display-only fields of a quoted unit from the shared value cache vc, so
        /// repeated units on a quote query the database only once. Reporting adds address and
        /// coordinates.
        /// </summary>
        private async Task PopulateQuoteItemUnitHelperProperties(QuoteItemUnit o, bool populateForReporting = false)
        {
            // The description key marks the whole unit group (an outside service caches only the
            // serial), so a cached unit skips every unit, model and vendor lookup below.
            if (!vc.Has("unitdesc", o.UnitId))
            {

                var unitInfo = await ct.Unit.AsNoTracking()
                        .Where(x => x.Id == o.UnitId)
                        .Select(x => new { x.Serial, x.Description, x.UnitModelId, x.Address, x.City, x.Region, x.Country, x.Latitude, x.Longitude, x.Metered })
                        .FirstOrDefaultAsync();

                // FirstOrDefaultAsync returns null for a missing unit, and the member access here
                // then throws, so UnitId must name an existing unit.
                vc.Add(unitInfo.Serial, "unitserial", o.UnitId);
                vc.Add(unitInfo.Description, "unitdesc", o.UnitId);
                vc.Add(unitInfo.Address, "unitaddr", o.UnitId);
                vc.Add(unitInfo.City, "unitcity", o.UnitId);
                vc.Add(unitInfo.Region, "unitregion", o.UnitId);
                vc.Add(unitInfo.Country, "unitcountry", o.UnitId);
                // Coordinates and the metered flag are stored as text, and a null value becomes an
                // empty string. They are read back with GetAsDecimal.
                vc.Add($"{unitInfo.Latitude}", "unitlat", o.UnitId);
                vc.Add($"{unitInfo.Longitude}", "unitlong", o.UnitId);
                vc.Add($"{unitInfo.Metered}", "unitmetered", o.UnitId);

                //Reusable unitmodel and vendor caching
                if (unitInfo.UnitModelId != null)
                {
                    // Model data is cached under two keys: by model id so units sharing a model
                    // reuse it, and by unit id for the reads below.
                    if (!vc.Has("unitsmodelname", o.UnitId) && !vc.Has("unitmodelname", unitInfo.UnitModelId))
                    {

                        var unitModelInfo = await ct.UnitModel.AsNoTracking()
                            .Where(x => x.Id == unitInfo.UnitModelId)
                            .Select(x => new { x.Name, x.VendorId })
                            .FirstOrDefaultAsync();

                        // If the unit's model id names no model, unitModelInfo is null and this
                        // line throws.
                        vc.Add(unitModelInfo.Name, "unitmodelname", unitInfo.UnitModelId);
                        vc.Add(unitModelInfo.Name, "unitsmodelname", o.UnitId);
                        if (unitModelInfo.VendorId != null)
                        {
                            var vendorName = vc.Get("unitsmodelvendorname", o.UnitId);
                            if (vendorName == null)
                            {

                                // Another unit of a model with the same vendor may already have
                                // cached the vendor name by vendor id.
                                vendorName = vc.Get("vendorname", unitModelInfo.VendorId);

                                if (vendorName == null)

                                {
                                    vendorName = await ct.Vendor.AsNoTracking()
                                            .Where(x => x.Id == unitModelInfo.VendorId)
                                            .Select(x => x.Name)
                                            .FirstOrDefaultAsync();

                                    // A vendor id with no matching row caches a null name, so a
                                    // later lookup for that vendor queries again.
                                    vc.Add(vendorName, "vendorname", unitModelInfo.VendorId);


                                    vc.Add(vendorName, "unitsmodelvendorname", o.UnitId);
                                }
                                else
                                {
                                    //from cache but doesn't have an assigned vendor so assigned it
                                    vc.Add(vendorName, "unitsmodelvendorname", o.UnitId);
                                }
                            }
                        }
                        vc.Add(vc.Get("unitsmodelvendorname", o.UnitId), "modelvendorname", unitInfo.UnitModelId);
                    }
                    else
                    {
                        vc.Add(vc.Get("unitmodelname", unitInfo.UnitModelId), "unitsmodelname", o.UnitId);
                        vc.Add(vc.Get("modelvendorname", unitInfo.UnitModelId), "unitsmodelvendorname", o.UnitId);
                    }
                }

            }

            // Every unit with a model, loaded now or before, has its model name cached by unit id;
            // a unit with no model keeps whatever model and vendor fields it already has.
            if (vc.Has("unitsmodelname", o.UnitId))
            {
                o.UnitModelNameViz = vc.Get("unitsmodelname", o.UnitId);
                o.UnitModelVendorViz = vc.Get("unitsmodelvendorname", o.UnitId);
            }

            o.UnitViz = vc.Get("unitserial", o.UnitId);
            o.UnitDescriptionViz = vc.Get("unitdesc", o.UnitId);

            //Don't populate for normal puts, updates because lookinfo will not be used for these so as to preserve original info when displayed
            if (populateForReporting)
            {
                o.AddressViz = vc.Get("unitaddr", o.UnitId);
                o.CityViz = vc.Get("unitcity", o.UnitId);
                o.RegionViz = vc.Get("unitregion", o.UnitId);
                o.CountryViz = vc.Get("unitcountry", o.UnitId);
                o.LatitudeViz = vc.GetAsDecimal("unitlat", o.UnitId);
                o.LongitudeViz = vc.GetAsDecimal("unitlong", o.UnitId);
            }
        }
    }//eoc
}//eons
