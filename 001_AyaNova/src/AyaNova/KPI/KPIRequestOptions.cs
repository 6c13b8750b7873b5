using System;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using AyaNova.Api.ControllerHelpers;
using AyaNova.DataList;

namespace AyaNova.KPI
{
    //Models a KPI request, contractor for valid incoming json
    public sealed class KPIRequestOptions
    {

        ///
        ///Name of the KPI 
        ///
        [FromBody]
        public string KPIName { get; set; }

        ///
        ///In JSON format, arguments specific to each KPI
        /// The criteria are optional if they are missing 
        /// the the KPI is called with default criteria
        ///
        [FromBody]
        public Newtonsoft.Json.Linq.JObject Criteria { get; set; }


        ///
        ///Client time stamp in RFC3339 for accurate client vs. server comparison
        ///Relevant for filtering based on date ranges when the server timezone doesn't reflect the client timezone
        ///
        [FromBody]
        public DateTimeOffset ClientTimeStamp { get; set; }


        /// <summary>
        /// Criteria starts null, and the KPIs shown read it without a null check, so every request
        /// must supply it.
        /// </summary>
        public KPIRequestOptions()
        {

            KPIName = string.Empty;
            Criteria = null;
        }


    }
}
