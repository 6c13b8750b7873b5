using System.Security.Claims;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AyaNova.Models;
using AyaNova.Biz;
using AyaNova.Api.ControllerHelpers;
using AyaNova.Util;
using System.Net;


namespace AyaNova.Core
{
    ///<summary>
    ///License key handling: fetching, validating, installing and reporting the active license
    ///Exceptions are passed up to the caller
    ///</summary>
    internal static class License
    {
        ///<summary>
        ///License servers, tried in order when fetching a key
        ///</summary>
        private const string LICENSE_SERVER_URL_ROCKFISH = "https://license-a.example/";
        private const string LICENSE_SERVER_URL_IO = "https://license-b.example/";
        private const string LICENSE_SERVER_URL_EUROPA = "https://license-c.example/";
        private const string LICENSE_SERVER_URL_CALLISTO = "https://license-d.example/";
        private const string LICENSE_SERVER_URL_SOCKEYE = "https://license-e.example/";

        ///<summary>
        ///Client token signifying the key has not been updated / installed yet
        ///</summary>
        private const string UNLICENSED_TOKEN = "UNLICENSED";


        ///<summary>
        ///Client token signifying the key has been revoked therefore no access to server until license is restored
        ///</summary>
        private const string REVOKED_TOKEN = "REVOKED";

        ///<summary>
        ///Error text when the license does not cover this build
        ///</summary>
        internal const string LICENSE_MISMATCH_TO_BUILD_ERROR = "E1020 - Not licensed for this version of GarroNex. Fix: revert to previous version used or contact technical support for options";

        ///<summary>
        ///Error text when the active user count exceeds the license
        ///</summary>
        internal const string SERVER_STATE_LOCKOUT_DUE_TO_LICENSE_EXCEEDED_CAPACITY_ERROR = "E1020 - Active count exceeded capacity";

        ///<summary>
        ///License feature names
        ///</summary>
        private const string ACTIVE_INTERNAL_USERS_FEATURE_NAME = "ActiveInternalUsers";
        private const string ACTIVE_CUSTOMER_USERS_FEATURE_NAME = "ActiveCustomerUsers";
        private const string TRIAL_FEATURE_NAME = "TrialMode";

        ///<summary>
        ///License - DB ID
        ///</summary>
        ///
        ///<remarks>Populated via Initialize</remarks>
        private static string LicenseDbId { get; set; } = null!;


        internal static string ServerDbId { get; private set; } = null!;


        //this flag is always present as output
        //to the client on the /sysinfo/token
        internal static bool LicenseConsentRequired { get; private set; } = false;

        ///<summary>
        ///LicenseInfo
        ///
        ///Current license info for feed to system and log (like a ToString() for the license)
        ///</summary>
        internal static string LicenseInfo
        {
            get
            {
                //IF NO KEY Report accordingly
                System.Text.StringBuilder sb = new();
                if (ActiveKey.IsEmpty)
                {
                    sb.AppendLine(UNLICENSED_TOKEN);
                    sb.AppendLine($"Server DB ID: {ServerDbId}");
                }
                else
                {

                    if (ActiveKey.TrialLicense)
                    {
                        sb.AppendLine("TRIAL LICENSE FOR EVALUATION PURPOSES ONLY");
                    }

                    sb.AppendLine($"Registered to: {ActiveKey.RegisteredTo}");
                    sb.AppendLine($"Type: {(ActiveKey.Perpetual ? "Perpetual" : "Subscription")}");
                    if (ActiveKey.WillExpire)
                    {
                        sb.AppendLine($"License expires: {DateUtil.ServerDateTimeString(ActiveKey.LicenseExpiration)} (server time)");
                    }
                    sb.AppendLine($"Maintenance subscription expires: {DateUtil.ServerDateTimeString(ActiveKey.MaintenanceExpiration)} (server time)");
                    sb.AppendLine("Features:");
                    foreach (LicenseFeature f in ActiveKey.Features)
                    {
                        //the trial marker is not listed as a feature
                        if (f.Feature != TRIAL_FEATURE_NAME)
                        {
                            // A count of 0 marks a feature with no quantity, so only the name is
                            // printed.
                            if (f.Count != 0)
                            {
                                sb.AppendLine($"{f.Feature} - {f.Count}");
                            }
                            else
                            {
                                sb.AppendLine($"{f.Feature}");
                            }
                        }
                    }

                }
                return sb.ToString();
            }
        }

        ///<summary>
        ///LicenseInfoLogFormat
        ///
        ///Current license info for feed to logs (like a ToString() for the license in a single line)
        ///</summary>
        internal static string LicenseInfoLogFormat
        {
            get
            {
                //IF NO KEY Report accordingly
                System.Text.StringBuilder sb = new();
                if (ActiveKey.IsEmpty)
                {
                    // The log format reports the locally cached LicenseDbId; LicenseInfo reports
                    // ServerDbId. The two match after InitializeAsync.
                    return $"UNLICENSED, DB ID: {LicenseDbId}";
                }
                if (ActiveKey.TrialLicense)
                {
                    sb.Append("TRIAL, ");
                }

                sb.Append($"regto: {ActiveKey.RegisteredTo}, ");
                sb.Append($"keyid: {ActiveKey.Id}, ");
                sb.Append($"dbid: {LicenseDbId}, ");
                sb.Append($"type: {(ActiveKey.Perpetual ? "perpetual" : "subscription")}, ");
                if (ActiveKey.WillExpire)
                {
                    sb.Append($"exp: {DateUtil.ServerDateTimeString(ActiveKey.LicenseExpiration)} (server time), ");
                }
                sb.Append($"maint. sub. exps: {DateUtil.ServerDateTimeString(ActiveKey.MaintenanceExpiration)} (server time), ");
                sb.Append($"feat:");
                foreach (LicenseFeature f in ActiveKey.Features)
                {
                    //the trial marker is not listed as a feature
                    if (f.Feature != TRIAL_FEATURE_NAME)
                    {
                        if (f.Count != 0)
                        {
                            sb.Append($"{f.Feature} - {f.Count}, ");
                        }
                        else
                        {
                            sb.Append($"{f.Feature}, ");
                        }
                    }
                }

                // This trims the trailing ", " left after the last entry.
                return sb.ToString().Trim().TrimEnd(',');//trim extra space and final comma when returning               
            }
        }

        ///<summary>
        ///Return license info for the info endpoint
        ///</summary>
        internal static object LicenseInfoAsJson
        {
            get
            {
                JObject? o = JObject.FromObject(new
                {
                    ServerDbId,
                    ActiveKey.RegisteredTo,
                    ActiveKey.DbId,
                    ActiveKey.Perpetual,
                    ActiveKey.Id,
                    ActiveKey.LicenseExpiration,
                    ActiveKey.WillExpire,
                    ActiveKey.MaintenanceExpired,
                    ActiveKey.MaintenanceExpiration,
                    Features = from f in ActiveKey.Features orderby f.Feature select new { f.Feature, f.Count },
                    BuildMajorMinor = "GarroNex server 8.2.4",
                    BuildMajorMinorSubString = "Perpetual",
                    ActiveCustomerContactUserCount = UserBiz.ActiveCustomerContactUserCountAsync().Result,
                    ActiveInternalUserCount = UserBiz.ActiveInternalUserCountAsync().Result
                });
                return o!;
            }
        }

        ///<summary>
        ///The license key
        ///Empty if not applied for some reason (error etc)
        ///</summary>
        internal static GarroNexLicenseKey ActiveKey
        {
            get
            {
                return _ActiveLicense;
            }
        }

        ///<summary>
        ///Set the flag saying that the EULA / license conditions have been agreed to
        ///</summary>
        ///<remarks>Called from Setup install controller</remarks>
        internal async static Task FlagEULA(AyContext ct, ILogger log)
        {
            try
            {
                // This takes the lowest-Id record, the same one InstallAsync updates, so the
                // agreement and the key stay on one row.
                var rec = await ct.License.OrderBy(z => z.Id).FirstOrDefaultAsync();
                if (rec == null) { throw new ApplicationException("E1020 - Can't update EULA agreement, no key record found"); }
                rec.LicenseAgree = true;
                await ct.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                var msg = "E1020 - Error during EULA agreement flagging";
                log.LogError(ex, msg);
                throw new ApplicationException(msg, ex);
            }
            // Consent is cleared in memory only after the save succeeded; any failure throws
            // before this line.
            LicenseConsentRequired = false;
        }


        ///<summary>
        ///used for license trial request
        ///</summary>
        internal async static Task<string> RequestTrialAsync(RequestTrial trialRequest, ILogger log)
        {
            // The trial request always carries this server's DbId and asks for a perpetual key,
            // whatever the caller set.
            trialRequest.DbId = ServerDbId;
            trialRequest.Perpetual = true;
            log.LogDebug("Requesting trial license for DBID " + LicenseDbId);
            string requestUrl = LICENSE_SERVER_URL_ROCKFISH + "rvr";
            try
            {
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(trialRequest), System.Text.Encoding.UTF8, "application/json");
                var client = ServiceProviderProvider.HttpClientFactory.CreateClient();
                var res = await client.PostAsync(requestUrl, content);
                var resContent = await res.Content.ReadAsStringAsync();
                if (res.IsSuccessStatusCode)
                {
                    if (string.IsNullOrWhiteSpace(resContent))
                    {
                        // An empty success body means the key will arrive by email, not in the
                        // response.
                        return "ok";//this causes ui to alert trial process started and check email for key
                    }
                    else
                    {
                        return resContent;
                    }
                }
                else//didn't work, result from request was no success code
                {
                    return "E1020 - Error requesting trial license key: " + res.ReasonPhrase + "," + resContent;
                }

            }

            catch (Exception ex)
            {
                var msg = "E1020 - Error requesting trial license key see log for details";
                log.LogError(ex, msg);
                return msg;
            }
        }

        ///<summary>
        ///Fetch the license key for this database from the license server and install it
        ///Returns "ok" on success, "notfound" if the server has no key for this database
        ///or an error message otherwise
        ///</summary>
        ///<param name="apiServerState"></param>
        ///<param name="ct"></param>
        ///<param name="log"></param>
        ///<param name="calledFromInternalJob">errors are quieter and unexpected ones are thrown when true</param>
        ///<returns>Task<string></returns>

        internal async static Task<string> FetchKeyAsync(ApiServerState apiServerState, AyContext ct, ILogger log, bool calledFromInternalJob)
        {
            if (calledFromInternalJob)
            {
                log.LogDebug("Fetching license for DBID " + LicenseDbId + " (called by job)");
            }
            else
            {
                log.LogInformation("Fetching license for DBID " + LicenseDbId);
            }

            var dto = new dtoFetchRequest
            {
                DbId = LicenseDbId
            };
            string LicenseUrlParameters = "rvf";
            try
            {
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(dto), System.Text.Encoding.UTF8, "application/json");
                var client = ServiceProviderProvider.HttpClientFactory.CreateClient();
                HttpResponseMessage? result = null;
                result = await DoFetchAsync(LicenseUrlParameters, content, client);
                if (result!.IsSuccessStatusCode)
                {
                    var responseContent = await result.Content.ReadAsStringAsync();
                    JObject resObj = JObject.Parse(responseContent);
                    // A response without data.key throws here and falls into the general catch
                    // below.
                    string key = resObj["data"]["key"].Value<string>();
                    var ParsedNewKey = Parse(key, log);
                    if (ParsedNewKey != null)
                    {
                        await InstallAsync(key, ParsedNewKey, apiServerState, ct, log);
                        log.LogInformation("License - new key installed [" + LicenseInfoLogFormat + "]");
                        return "ok";
                    }
                    else
                    {
                        var msg = "E1020 - Error fetching license key: No key was returned";
                        return msg;
                    }
                }
                else//didn't work, result from request was no success code
                {
                    // Status codes 500 and above are reported as faults on the license server
                    // side; 404 means no key exists yet for this database and is returned as the
                    // "notfound" token the caller checks for.
                    if ((int)result.StatusCode > 499)//server side error on the license server
                    {
                        return "E1020 - License server error fetching license key, contact technical support: " + result!.ReasonPhrase;
                    }
                    if (result.StatusCode == HttpStatusCode.NotFound)
                    {
                        return "notfound";
                    }
                    return "E1020 - Error fetching license key: " + result!.ReasonPhrase;
                }

            }
            catch (Exception ex)
            {
                // Catch communications type errors and return message rather that abort
                if (ex is HttpRequestException)
                {
                    if (!calledFromInternalJob)
                    {
                        var msg = "E1020 - COMM Error fetching / installing license key: " + ex.Message;
                        log.LogError(ex, msg);
                        return msg;
                    }
                    else//fail silently and allow it to retry later if scheduled, log for debugging purposes
                    {
                        var msg = "E1020 - COMM Error fetching / installing license key (From Job)";
                        log.LogDebug(ex, msg);
                        return msg;
                    }
                }
                else
                {//if called from job then it throws up otherwise the error is returned to the caller
                    // For a job, unexpected errors are rethrown so the job runner sees the
                    // failure; interactive callers receive a message instead.
                    if (calledFromInternalJob)
                    {
                        throw;
                    }
                    var msg = "E1020 - Error fetching / installing license key";
                    log.LogError(ex, msg);
                    return msg;
                }
            }
        }

        private static async Task<HttpResponseMessage?> DoFetchAsync(string LicenseUrlParameters, StringContent content, HttpClient client)
        {
            string LicenseServer = String.Empty;
            // The five servers are tried in fixed order. Only connection failures move on to the
            // next one; any HTTP response, including an error status, is returned at once.
            for (int x = 0; x < 5; x++)
            {
                try
                {
                    switch (x)
                    {
                        case 0:
                            LicenseServer = LICENSE_SERVER_URL_ROCKFISH;
                            break;
                        case 1:
                            LicenseServer = LICENSE_SERVER_URL_IO;
                            break;
                        case 2:
                            LicenseServer = LICENSE_SERVER_URL_EUROPA;
                            break;
                        case 3:
                            LicenseServer = LICENSE_SERVER_URL_CALLISTO;
                            break;
                        case 4:
                            LicenseServer = LICENSE_SERVER_URL_SOCKEYE;
                            break;
                    }//end switch

                    return await client.PostAsync(LicenseServer + LicenseUrlParameters, content);
                }
                catch (HttpRequestException)
                {
                    // Earlier connection failures are swallowed; only the error from the final
                    // server reaches the caller.
                    if (x != 4)//only raise the real error on the last attempt
                    {
                        continue;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            // This is reachable only if the loop finishes without a return or throw, which the
            // last catch prevents; the caller dereferences the result without checking it.
            return null;
        }


        ///<summary>
        ///Boot database safety check to make sure it's the right db
        ///</summary>
        /// <seealso cref="Program"/>
        internal static void BootSafetyCheck(AyContext ct, ILogger log)
        {
            log.LogDebug("Boot database safety check");
            // SingleOrDefault throws if rows are duplicated; this check parses only to warn early,
            // and the result is thrown away.
            var sv = ct.SchemaVersion.AsNoTracking().SingleOrDefault();
            var ld = ct.License.AsNoTracking().SingleOrDefault();
            if (sv == null || ld == null || String.IsNullOrWhiteSpace(sv.Id))
            {
                return;
                //indicates OOBE and there is nothing to be read in the db ready yet
            }
            //no key installed, nothing to parse
            if (ld.Key == "none")
            {
                return;
            }
            ServerDbId = sv.Id;
            // Parse throws on an invalid key, which stops boot on a database with a mismatched or
            // tampered key.
            Parse(ld.Key, log);
        }

        ///<summary>
        ///Initialize license key, should be called when system license is being initialized on boot or after some update op
        ///
        ///Parsed key is set to static ActiveKey property. (see LicenseInfo for usage and output of its content) 
        ///
        /// </summary>
        internal async static Task InitializeAsync(ApiServerState apiServerState, AyContext ct, ILogger log)
        {
            log.LogDebug("Initializing license");
            try
            {
                var sv = await ct.SchemaVersion.AsNoTracking().SingleOrDefaultAsync();
                //get the SERVER ID, this is used in the license key retrieval and validation process
                if (sv == null || String.IsNullOrWhiteSpace(sv.Id))
                {
                    //Must get this before we can continue, no ID no service...
                    var msg = "E1030 - Database integrity check failed (2). Contact support.";
                    apiServerState.SetOpsOnly(msg);//locks down the server to admins and applies a message the UI knows to give the user          
                    log.LogCritical(msg);
                    return;
                }

                ServerDbId = sv.Id;

                var ldb = await ct.License.AsNoTracking().SingleOrDefaultAsync<AyaNova.Models.License>();

                //Check for new OOBE condition (no record in the DB yet for license at all)
                if (ldb == null)
                {
                    ldb = new AyaNova.Models.License
                    {
                        DbId = ServerDbId,
                        Key = "none",
                        LicenseAgree = false
                    };
                    ct.License.Add(ldb);
                    await ct.SaveChangesAsync();
                }
                // Older records may not have a DbId; when one is added, consent is reset so the
                // EULA must be agreed to again.
                if (String.IsNullOrWhiteSpace(ldb.DbId))
                {
                    //record missing the dbid, add it in and re-save it
                    ldb.DbId = ServerDbId;
                    ldb.LicenseAgree = false;
                    ct.Entry(ldb).State = EntityState.Modified;
                    await ct.SaveChangesAsync();
                }
                //License requires a local cache of the DB id for async operation
                //(called by internal job) as sv is not available there
                LicenseDbId = ldb.DbId;

                LicenseConsentRequired = !ldb.LicenseAgree;




                // "none" is the sentinel stored when the database is first created; it is not a
                // key to parse.
                if (ldb.Key == "none")
                {
                    //No key, this is the normal condition when no key is installed
                    var msg = "E1020 - License key not found in database, running in unlicensed mode";
                    apiServerState.SetSystemLock(msg);
                    log.LogWarning(msg);
                    return;
                }

                var newActiveKey = Parse(ldb.Key, log);
                if (newActiveKey == null)
                {
                    //Key invalid
                    var msg = "E1020 - License key in database is not valid, running in unlicensed mode";
                    apiServerState.SetSystemLock(msg);
                    log.LogCritical(msg);
                    return;
                }

                _ActiveLicense = newActiveKey;


                // The checks run from cheapest to most costly, and the active key is already
                // replaced before them, so LicenseInfo shows an expired or revoked key even while
                // the server is locked.
                if (_ActiveLicense.LicenseExpired)
                {
                    var msg = "E1020 - License key expired " + DateUtil.ServerDateTimeString(_ActiveLicense.LicenseExpiration);
                    apiServerState.SetSystemLock(msg);
                    log.LogCritical(msg);
                    return;
                }

                if (_ActiveLicense.Status == GarroNexLicenseKey.LicenseStatus.Revoked)
                {
                    var msg = "E1020 - License key revoked";
                    apiServerState.SetSystemLock(msg);
                    log.LogCritical(msg);
                    return;
                }

                long license_active_user_count = await UserBiz.ActiveInternalUserCountAsync();
                // A missing ActiveInternalUsers feature gives a limit of 0, so any active internal
                // user locks a key that lacks the feature.
                if (license_active_user_count > _ActiveLicense.ActiveInternalUsersCount)
                {
                    var msg = "E1020 - Active count exceeded capacity (internal staff User count)";
                    apiServerState.SetSystemLock(msg);
                    log.LogCritical(msg);
                    return;
                }

                // The lock is cleared only after every check has passed; each failure above
                // returns early with the lock set.
                if (apiServerState.IsSystemLocked)
                {
                    apiServerState.ClearSystemLock();
                }

                log.LogDebug("License key OK");
            }//try
            catch (Exception ex)
            {
                var msg = "E1020 - Error initializing license key";
                log.LogCritical(ex, msg);
                // More than one License or SchemaVersion row makes SingleOrDefault throw; this
                // hint points at the usual reason for duplicates.
                if (ex.Message.Contains("Sequence contains more than one element"))
                {
                    log.LogCritical("The preceding error may have been caused by GarroNex database recently restored without using the -c CLEAN option in the restore command");
                }
                //If in here we defiantly want to limit user/UI access
                apiServerState.SetSystemLock(msg);
                throw new ApplicationException(msg, ex);
            }//catch
        }//initialize license




        ///<summary>
        ///Install a new key
        ///On error throws
        ///on success returns true and initializes license
        ///</summary>
        private async static Task<bool> InstallAsync(string RawTextNewKey, GarroNexLicenseKey ParsedNewKey, ApiServerState apiServerState, AyContext ct, ILogger log)
        {

            try
            {
                //get the value from the db and edit it and save it back
                var CurrentInDbKeyRecord = await ct.License.OrderBy(z => z.Id).FirstOrDefaultAsync();
                if (CurrentInDbKeyRecord == null) { throw new ApplicationException("E1020 - Can't install key, no key record found"); }
                if (ParsedNewKey == null) { throw new ApplicationException("E1020 - License.Install -> key could not be parsed"); }

                //Check that empty database for trial key
                if (ParsedNewKey.TrialLicense && !(await DbUtil.DBIsEmptyAsync(ct, log))) { throw new ApplicationException("E1020 - Can't install a trial key into a non empty GarroNex database.  Erase the database first."); }

                // A revoked key has no user limit to enforce; skipping this keeps a revocation
                // from deactivating users whose access returns once the license is restored.
                if (ParsedNewKey.RegisteredTo != REVOKED_TOKEN)
                {
                    //a new key cannot leave the server in violation of the active user set in the new license
                    await UserBiz.DeActivateExcessiveInternallUsers(ParsedNewKey.ActiveInternalUsersCount, log);
                }
                // The raw text is stored, not the parsed object, so every boot re-verifies the
                // signature through Parse before trusting it.
                CurrentInDbKeyRecord.Key = RawTextNewKey;
                await ct.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                var msg = "E1020 - Error installing license key";
                log.LogError(ex, msg);
                throw new ApplicationException(msg, ex);
            }
            finally
            {
                // The finally block reinitializes even when the install threw, so the server lock
                // state always reflects what is now in the database: on failure the old key is
                // re-read and revalidated.
                await InitializeAsync(apiServerState, ct, log);
            }
            return true;
        }




        ///<summary>
        ///Take string, parse and validate it, on success returns the parsed key
        ///on fail throws here
        ///</summary>
        ///<param name="k">a license</param>
        private static GarroNexLicenseKey Parse(string k, ILogger log)
        {
            GarroNexLicenseKey ret = new GarroNexLicenseKey();
            log.LogDebug("Parsing and validating license");
            // Parse never returns null; it throws on failure, so callers that test for null are
            // never given one by this method.
            if (String.IsNullOrWhiteSpace(k)) { throw new ApplicationException("E1020 - License.Parse -> License key is empty and can't be validated"); }
            try
            {
                //Validate cryptographic integrity of the key
                //-------------------
                if (!k.Contains("[KEY") || !k.Contains("KEY]") || !k.Contains("[SIGNATURE") || !k.Contains("SIGNATURE]")) { throw new ApplicationException("E1020 - License.Parse -> License key is missing required delimiters"); }

                //removes outer whitespace then removes whitespace outside of quoted strings in the json doc
                var contents = Regex.Replace(StringUtil.Extract(k, "[KEY", "KEY]").Trim(), "(\"(?:[^\"\\\\]|\\\\.)*\")|\\s+", "$1");
                var signature = StringUtil.Extract(k, "[SIGNATURE", "SIGNATURE]").Trim();
                //public RSA key used to verify the license signature
                var pubKeyString = @"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAz7wrvLDcKVMZ31HFGBnL
WL08IodYIV5VJkKy1Z0n2snprhSiu3izxTyz+SLpftvKHJpky027ii7l/pL9Bo3J
cjU5rKrxXavnE7TuYPjXn16dNLd0K/ERSU+pXLmUaVN0nUWuGuUMoGJMEXoulS6p
JiG11yu3BM9fL2Nbj0C6a+UwzEHFmns3J/daZOb4gAzMUdJfh9OJ0+wRGzR8ZxyC
99Na2gDmqYglUkSMjwLTL/HbgwF4OwmoQYJBcET0Wa6Gfb17SaF8XRBV5ZtpCsbS
tkthGeoXZkFriB9c1eFQLKpBYQo2DW3H1MPG2nAlQZLbkJj5cSh7/t1bRF08m6P+
EQIDAQAB
-----END PUBLIC KEY-----";
                var pemReader = new PemReader(new StringReader(pubKeyString));
                var asymmetricKeyParameter = (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)pemReader.ReadObject();
                var signer = SignerUtilities.GetSigner("SHA256WITHRSA");
                signer.Init(false, asymmetricKeyParameter);//Bouncy castle
                var signatureBytes = Convert.FromBase64String(signature);
                var contentBytes = System.Text.Encoding.UTF8.GetBytes(contents);
                signer.BlockUpdate(contentBytes, 0, contentBytes.Length);
                if (!signer.VerifySignature(signatureBytes))
                {
                    throw new ApplicationException("E1020 - License.Parse -> License key failed integrity check and is not valid");
                }
                //-------------------
                //END validate cryptographic integrity of key
                //We know that the contents are in the correct format and have not been chaged at this point

                JToken token = JObject.Parse(contents);
                ret.LicenseFormat = (string)token.SelectToken("Key.LicenseFormat")!;
                //only format 8 is supported
                if (ret.LicenseFormat != "8")
                {
                    throw new ApplicationException("E1020 - License.Parse -> License key format " + ret.LicenseFormat + " not recognized");
                }
                ret.Id = (string)token.SelectToken("Key.Id")!;
                ret.RegisteredTo = (string)token.SelectToken("Key.RegisteredTo")!;
                ret.DbId = (string)token.SelectToken("Key.DBID")!;
                // A key without the Perpetual field counts as perpetual.
                if (token.SelectToken("Key.Perpetual") != null)
                {
                    ret.Perpetual = (bool)token.SelectToken("Key.Perpetual")!;
                }
                else
                {
                    ret.Perpetual = true;
                }
                // The DbId is compared only after the signature check, so a key issued for another
                // database fails here even though it is authentic. ServerDbId must be set before
                // Parse is called, which both BootSafetyCheck and InitializeAsync do first.
                if (ret.DbId != ServerDbId) { throw new ApplicationException("E1020 - License.Parse -> License key does not match this server"); }
                ret.LicenseExpiration = (DateTime)token.SelectToken("Key.LicenseExpiration")!;
                ret.MaintenanceExpiration = (DateTime)token.SelectToken("Key.MaintenanceExpiration")!;

                JArray f = (JArray)token.SelectToken("Key.Features")!;
                for (int i = 0; i < f.Count; i++)
                {
                    LicenseFeature nf = new LicenseFeature();

                    nf.Feature = (string)f[i].SelectToken("Name")!;
                    // A feature without a Count gets 0, which the info output treats as an
                    // unlimited or flag-only feature and prints without a number.
                    if (f[i].SelectToken("Count") != null)
                    {
                        nf.Count = (long)f[i].SelectToken("Count")!;
                    }
                    else
                    {
                        nf.Count = 0;
                    }



                    ret.Features.Add(nf);
                }

                // Revoked keys skip the build and subscription checks so that revocation can
                // always be installed and recognised, whatever the build date.
                if (ret.RegisteredTo != REVOKED_TOKEN)
                {
                    //Test if the build is compatible with this license
                    if (MExBB(FileUtil.GetLinkerTimestampUtc(System.Reflection.Assembly.GetExecutingAssembly()), ret))
                    {
                        //Try and sysout - which goes the default output can sometimes get lost in a SERVICE log
                        Console.WriteLine(LICENSE_MISMATCH_TO_BUILD_ERROR);
                        log.LogError("E1020 - build too new for license");
                        throw new ApplicationException(LICENSE_MISMATCH_TO_BUILD_ERROR);
                    }

                    // This server build accepts only perpetual keys; a subscription key is
                    // rejected with the same build-mismatch text shown to the user.
                    if (!ret.Perpetual)
                    {
                        //Try and sysout - which goes the default output can sometimes get lost in a SERVICE log
                        Console.WriteLine(LICENSE_MISMATCH_TO_BUILD_ERROR);
                        log.LogError("E1020 - perpetual build but subscription key");
                        throw new ApplicationException(LICENSE_MISMATCH_TO_BUILD_ERROR);
                    }
                }




                return ret;
            }
            catch (Exception ex)
            {
                var msg = "E1020 - License key not valid";
                log.LogError(ex, msg);
                throw new ApplicationException(msg, ex);
            }

        }//ParseAndValidate

        ///<summary>
        ///is it's maintenance expired before the build date?
        ///</summary>
        ///<param name="dtB">Build date</param>
        ///<param name="k">Key to check build compatibility with</param>
        internal static bool MExBB(DateTime dtB, GarroNexLicenseKey k)
        {
            // The trial check must come first, because trial keys are handled as perpetual by the
            // checks that follow it.
            if (k.TrialLicense)
            {
                return false; //trial builds good for entire trial period
            }
            if (!k.Perpetual)
            {
                return false; //subscriptions are good for build always
            }
            // A perpetual key covers only builds made before its maintenance ran out. For example
            // maintenance ending at the start of March and a build linked in April returns true,
            // which blocks the key.
            return k.MaintenanceExpiration < dtB;
        }





        ///<summary>
        ///DTO's
        ///</summary>
        public class dtoFetchRequest
        {
            public string? DbId { get; set; }
        }//end class


        /// <summary>
        /// This starts as an empty key reporting UNLICENSED, so ActiveKey is never null before a
        /// key is installed.
        /// </summary>
        private static GarroNexLicenseKey _ActiveLicense = new GarroNexLicenseKey();

        ///<summary>
        ///LicenseFeature
        ///
        ///A license feature
        ///</summary>
        internal class LicenseFeature
        {
            public string Feature { get; set; }
            public long Count { get; set; }

        }//class end

        ///<summary>
        ///GarroNexLicenseKey
        ///
        ///Ready to use license object, usable for license status display and anything else 
        ///required.  this is loaded from an active key in the database and is validated
        ///before it is used
        ///
        ///Key format:
        ///========
        ///[KEY
        ///{json key contents}
        ///KEY]
        ///[SIGNATURE
        ///base64 SHA256WithRSA signature of the key contents
        ///SIGNATURE]
        ///=========
        ///Whitespace is allowed, all that is checked for is that things
        ///are in the right place
        ///</summary>
        internal class GarroNexLicenseKey
        {
            public GarroNexLicenseKey()
            {
                Features = new List<LicenseFeature>();
                // Using the unlicensed token here makes an unset key report LicenseStatus.NONE,
                // and its empty feature list makes IsEmpty true.
                RegisteredTo = UNLICENSED_TOKEN;
                //non null value expected by the client
                Id = RegisteredTo;
            }

            public LicenseFeature? GetLicenseFeature(string Feature)
            {
                if (IsEmpty) { return null; }
                // Feature names are matched without regard to case, using invariant lowercasing.
                var lcFeature = Feature.ToLowerInvariant();
                foreach (LicenseFeature f in Features)
                {
                    if (f.Feature.ToLowerInvariant() == lcFeature)
                    {
                        return f;
                    }
                }
                return null;
            }
            public long ActiveInternalUsersCount { get { return GetLicenseFeature(ACTIVE_INTERNAL_USERS_FEATURE_NAME)?.Count ?? 0; } }
            public long ActiveCustomerContactUsersCount { get { return GetLicenseFeature(ACTIVE_CUSTOMER_USERS_FEATURE_NAME)?.Count ?? 0; } }

            ///<summary>
            /// Property accessors              
            ///</summary>
            ///<param name="Feature">Case insensitive</param>
            public bool HasLicenseFeature(string Feature)
            {
                if (IsEmpty) { return false; }
                var lcFeature = Feature.ToLowerInvariant();
                foreach (LicenseFeature f in Features)
                {
                    if (f.Feature.ToLowerInvariant() == lcFeature)
                    {
                        return true;
                    }
                }
                return false;
            }

            public enum LicenseStatus
            {
                NONE,
                ActiveTrial,
                ExpiredTrial,
                ActivePurchased,
                ExpiredPurchased,
                Revoked
            }

            public LicenseStatus Status
            {
                get
                {
                    //make these checks safe if not initialized
                    if (String.IsNullOrWhiteSpace(RegisteredTo) || RegisteredTo == UNLICENSED_TOKEN)
                    {
                        return LicenseStatus.NONE;
                    }
                    if (RegisteredTo == REVOKED_TOKEN)
                    {
                        return LicenseStatus.Revoked;
                    }
                    if (TrialLicense && !LicenseExpired)
                    {
                        return LicenseStatus.ActiveTrial;
                    }
                    if (TrialLicense && LicenseExpired)
                    {
                        return LicenseStatus.ExpiredTrial;
                    }
                    if (!TrialLicense && !LicenseExpired)
                    {
                        return LicenseStatus.ActivePurchased;
                    }
                    if (!TrialLicense && LicenseExpired)
                    {
                        return LicenseStatus.ExpiredPurchased;
                    }
                    // This is unreachable; the four trial and expiry combinations above cover
                    // every case.
                    throw new Exception("License::Status - unable to determine license status");
                }//end get
            }//end Status

            /// <summary>
            /// Revoked, expired and unlicensed keys all need attention; only active trial or
            /// purchased keys do not.
            /// </summary>
            public bool KeyDoesNotNeedAttention { get { return Status == LicenseStatus.ActivePurchased || Status == LicenseStatus.ActiveTrial ? true : false; } }

            /// <summary>
            /// A key with no features counts as empty, even if it is registered.
            /// </summary>
            public bool IsEmpty { get { return String.IsNullOrWhiteSpace(RegisteredTo) || Features == null || Features.Count == 0; } }
            /// <summary>
            /// A key expires only when its expiration is earlier than the empty-date value, which
            /// marks a key that does not expire.
            /// </summary>
            public bool WillExpire { get { return LicenseExpiration < DateUtil.EmptyDateValue; } }
            public bool LicenseExpired { get { return LicenseExpiration.ToUniversalTime() < DateTime.UtcNow; } }

            public bool MaintenanceExpired { get { return MaintenanceExpiration.ToUniversalTime() < DateTime.UtcNow; } }
            public bool TrialLicense { get { return HasLicenseFeature(TRIAL_FEATURE_NAME); } }
            /// <summary>
            /// The day count truncates toward zero, so an expiry less than a day away gives 0 and a
            /// past expiry gives a negative number. -1 also means the key never expires.
            /// </summary>
            public int LicenseExpirationDays { get { if (WillExpire) { return (int)(LicenseExpiration.ToUniversalTime() - DateTime.UtcNow).TotalDays; } else { return -1; } } }

            ///<summary>
            ///Format version of the license key
            ///</summary>
            public string LicenseFormat { get; set; }
            ///<summary>
            ///A unique identifier for this license key, used to manage license in the database 
            ///(cancel, update etc)
            ///</summary>
            public string? Id { get; set; }

            ///<summary>
            ///Who the license is registered to
            ///</summary>
            public string RegisteredTo { get; set; }
            ///<summary>
            ///Database id the license is issued for
            ///</summary>
            public string DbId { get; set; }
            public bool Perpetual { get; set; }
            ///<summary>
            ///When the license expires
            ///</summary>
            public DateTime LicenseExpiration { get; set; }
            ///<summary>
            ///When the maintenance subscription expires
            ///</summary>
            public DateTime MaintenanceExpiration { get; set; }

            public List<LicenseFeature> Features { get; set; }


        }//end class

    }//end license class
}//end ns
