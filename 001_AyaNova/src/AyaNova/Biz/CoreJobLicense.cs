using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AyaNova.Biz;
using AyaNova.Util;
using AyaNova.Models;
using AyaNova.Core;
using License = AyaNova.Core.License;//the static licence class, not the License entity in AyaNova.Models
using static AyaNova.Core.License;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Biz
{
    /// <summary>
    /// Runs on every scheduler tick but only contacts the license server once the interval chosen
    /// from the current key status has elapsed since the last attempt.
    /// </summary>
    internal static class CoreJobLicense
    {//Fetch new license key from license server
        private static readonly TimeSpan FAST_TRACK = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan SLOW_TRACK = TimeSpan.FromDays(1);

        private static ILogger log = ApplicationLogging.CreateLogger("CoreJobLicense");
        /// <summary>
        /// MinValue makes the first call after startup always due, whatever the key status.
        /// </summary>
        private static DateTime _lastCheck = DateTime.MinValue;


        //DO WORK!
        public async static Task DoWorkAsync()
        {
            log.LogTrace($"Job starting");
            //TimeSpan since last check for server key
            var span = (DateTime.UtcNow - _lastCheck);
            TimeSpan checkFrequency;

            //No license, trial or expired purchased license checks every 30 minutes, otherwise it checks once per day
            switch (ActiveKey.Status)
            {
                case (GarroNexLicenseKey.LicenseStatus.NONE):
                case (GarroNexLicenseKey.LicenseStatus.ActiveTrial):
                case (GarroNexLicenseKey.LicenseStatus.ExpiredTrial):
                // Expired purchased keys stay on the 30 minute track so a renewal is picked up
                // quickly.
                case (GarroNexLicenseKey.LicenseStatus.ExpiredPurchased):
                    checkFrequency = FAST_TRACK;
                    break;
                default:
                    checkFrequency = SLOW_TRACK;
                    break;
            }
            log.LogTrace($"Check frequency{checkFrequency}");
            //Is it due for a run?
            if (span < checkFrequency)
            {
                log.LogTrace("Not yet");
                return;
            }

            //Get a db context...
            using AyContext ct = ServiceProviderProvider.DBContext;
            // The finally stamps _lastCheck even when the fetch throws, so a failing license
            // server is retried only on the next interval, not every tick.
            try
            {
                ApiServerState apiServerState = (ApiServerState)ServiceProviderProvider.Provider.GetService(typeof(ApiServerState));
                //FetchKey returns reason string if it fails(no license) or "ok" if success
                string ret = await License.FetchKeyAsync(apiServerState, ct, log, true);

                // "notfound" is an expected outcome and is not logged as a failure.
                if (ret == "ok")
                    await EventLogProcessor.LogEventToDatabaseAsync(new(1, 0, AyaType.License, AyaEvent.LicenseFetch, "FromCoreJob"), ct);
                else if (ret != "notfound")
                    log.LogDebug("FetchLicense - failed: " + ret);
            }
            finally { _lastCheck = DateTime.UtcNow; }
            return;
        }



    }//eoc
}//eons
