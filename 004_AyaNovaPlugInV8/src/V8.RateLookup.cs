using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using AyaNova.PlugIn;
using System.Windows.Forms;
using GZTW.AyaNova.BLL;
using static AyaNova.PlugIn.V8.util;

namespace AyaNova.PlugIn.V8
{
    internal partial class V8 : IAyaNovaPlugin
    {

        /// <summary>
        /// Maps an old rate Guid to the id of its new rate record of the wanted kind. Returns null
        /// when the rate is unknown and mustExist is false.
        /// </summary>
        public async Task<long?> GetRate(bool wantTravel, Guid rateId, bool mustExist = false)
        {
            ///////////////////////////////////////////////////
            //NOTE:
            //Because of some data that's deleted, it's possible
            //for an object to have a  service rate or travel rate that HAS been deleted
            //but null or not
            //if mustExist is OFF and ID not found just return null
            //if mustExist is true and not found (meaning it's deleted) return the first service/travel rate in the database
            ////
            //the point is to prevent a null object error resulting in a transaction abort 
            //or a constraint violation due to being null
            ///////////////////////////////////////////////////
            if (!mustExist && rateId == Guid.Empty)
                return null;

            // Travel lookups check the travel map first and fall back to converting a matching
            // service rate.
            if (wantTravel)
            {
                if (TravelRateMap.ContainsKey(rateId))
                    return TravelRateMap[rateId];

                if (ServiceRateMap.ContainsKey(rateId))
                {
                    //we found it but it's not the right one!                    
                    var v7SvcRate = ServiceRateMap[rateId];
                    // The existing service rate is read back from the new system so the copy keeps
                    // its fields.
                    var resp = await GetAsync("service-rate/" + v7SvcRate);
                    dynamic ayaObj =  resp.ObjectResponse["data"];
                    // The copy is posted inactive so it is not offered for new use.
                    ayaObj.active = false;//so people know it's inactive
                    //add a comment to the comment that it's this and not that
                    ayaObj.notes = ayaObj.notes+"\n### V8 Migrate note: This record created automatically by v8 migrate because a migrated record is using this as a Travel rate but it's currnetly a Service rate in v7";
                    //reset the id to zero just in case
                    ayaObj.Remove("id");
                    // Dropping id and concurrency makes the post create a new record rather than
                    // target the service rate it was copied from.
                    ayaObj.Remove("concurrency");
                    // The cast fails if IdFromResponse returns null, so a failed post throws here
                    // instead of returning null.
                    var trv7ID = (long)IdFromResponse(await PostAsync("travel-rate", ayaObj.ToString()));
                    // Caching the new id in TravelRateMap means later lookups for this Guid return
                    // it directly instead of posting another copy.
                    TravelRateMap.Add(rateId, trv7ID);
                    return trv7ID;
                }
                //doesn't exist as either meaning it's been deleted but still being referrenced, have to reach on in and get it's related v7 id and warn the user to fix it?
                if (mustExist)
                {
                    //not found so og fetch one from the database
                    return await Getv7v8IdMap(rateId, RootObjectTypes.Rate, true, true, 0);
                }
                else
                    return null;//return null since it doesn't exist either as a service nor travel rate
            }
            else
            {

                // The service branch mirrors the travel branch with the two maps swapped.
                if (ServiceRateMap.ContainsKey(rateId))
                    return ServiceRateMap[rateId];

                if (TravelRateMap.ContainsKey(rateId))
                {
                    //we found it but it's not the right one!                    
                    var v7TravelRate = TravelRateMap[rateId];
                    var resp = await GetAsync("travel-rate/" + v7TravelRate);
                    dynamic ayaObj = resp.ObjectResponse["data"];
                    ayaObj.active = false;//in case the record used was inactive, so people know it's inactive
                    //add a comment to the comment that it's this and not that
                    ayaObj.notes = ayaObj.notes + "\n### V8 Migrate note: This record created automatically by v8 migrate because a migrated record is using this as a Service rate but it's currently a Travel rate in v7";
                    //reset the id to zero just in case
                    ayaObj.Remove("id");
                    // Same as the travel branch: without these removals the post would not create
                    // a new record.
                    ayaObj.Remove("concurrency");
                    
                    //fire!
                    var srv7ID = (long)IdFromResponse(await PostAsync("service-rate", ayaObj.ToString()));
                    // The mapping is stored so each Guid produces at most one converted service
                    // rate.
                    ServiceRateMap.Add(rateId, srv7ID);
                    return srv7ID;
                }
                //doesn't exist as either meaning it's been deleted but still being referrenced, have to reach on in and get it's related v7 id and warn the user to fix it?
                if (mustExist)
                {
                    //not found so og fetch one from the database
                   return await Getv7v8IdMap(rateId, RootObjectTypes.Rate, true, true, 1);
                }
                else
                    return null;//return null since it doesn't exist either as a service nor travel rate
            }
        }
    }
}
