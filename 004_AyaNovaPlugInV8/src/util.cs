/*
 * Keeps one shared HttpClient for a v8 server's JSON API, plus the conversions the export code
 * needs. Login sets both base addresses and builds a client with no token. It then posts the
 * credentials, and a two-factor pin when asked. Finally it stores the token and rebuilds the
 * client, so every later request carries it. GetAsync, PostAsync, PutAsync and PostFormDataAsync
 * all go through SendAsync. SendAsync throws on a non-2xx reply and otherwise parses the body as a
 * JToken, which IdFromResponse and CTokenFromResponse read. InitClient, which Login calls, must
 * run before any request. The remaining helpers turn v7 dates, tags, names and object types into
 * the server's forms.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.PlugIn.V8
{
    /// <summary>
    /// The plug-in's link to the v8 server: one HTTP client with the server's base address, the login token and
    /// the time-out, plus the conversions the export stages share.
    /// </summary>
    public static class util
    {
        public static string ApiBaseUrl = "";           //e.g. http://server:7575/api/v8/
        public static string GuessClientUrl = "";       //e.g. http://server:7575/
        public static string RELEASE_VERSION_STRING = "";
        /// <summary>
        /// Read only by InitClient, so a change takes effect at the next InitClient or Login.
        /// </summary>
        public static int HTTPCLIENT_TIMEOUT_SECONDS = 100;
        public static LocalizedTextTable LocaleText;
        /// <summary>
        /// Empty means no Authorization header is added when the client is built.
        /// </summary>
        public static string JWT = "";
        /// <summary>
        /// Null until InitClient runs; SendAsync uses it directly.
        /// </summary>
        static HttpClient client;

        /// <summary>The server's numbers for the kinds of object (server enum AyaType).</summary>
        public enum AyaType : int
        {
            /// <summary>
            /// Values are sent to the server as plain ints (EventLog casts them), so each must
            /// match the server's number exactly; the gaps are the server's own.
            /// </summary>
            NONE = 0, System = 1, User = 3, Customer = 8, Contract = 10, HeadOffice = 15, LoanUnit = 16, Part = 20,
            PM = 21, Project = 25, PurchaseOrder = 26, Quote = 27, Unit = 31, UnitModel = 32, Vendor = 33, WorkOrder = 34,
            Reminder = 52, UnitMeterReading = 53, CustomerServiceRequest = 54, CustomerNote = 59, Memo = 60,
            ServiceRate = 62, TravelRate = 63, TaxCode = 64, PartAssembly = 65, PartWarehouse = 66, WorkorderStatus = 71,
            TaskGroup = 72, WorkOrderItemPriority = 74, WorkorderItemStatus = 75
        }

        /// <summary>The server's numbers for custom field types (server enum UiFieldDataType).</summary>
        public enum AyaUiFieldDataType : int
        {
            DateTime = 1, Date = 2, Time = 3, Text = 4, Bool = 6, Decimal = 7, Currency = 8
        }

        public class ApiResponse
        {
            /// <summary>
            /// Holds the parsed JToken, or null for an empty body; dynamic so callers can index
            /// ["data"]["id"] without casts.
            /// </summary>
            public dynamic ObjectResponse { get; set; }
        }

        /// <summary>(Re)creates the client with the current base address, time-out and token.</summary>
        public static void InitClient()
        {
            client = new HttpClient { BaseAddress = new Uri(ApiBaseUrl), Timeout = TimeSpan.FromSeconds(HTTPCLIENT_TIMEOUT_SECONDS) };
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Login clears JWT before its first InitClient, so the auth request itself goes
            // without a stale token.
            if (!string.IsNullOrEmpty(JWT))
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", JWT);
        }

        /// <summary>
        /// Logs in at the server (base address "url"); answers null when logged in, else the reason. A user with
        /// two-factor login is asked for the pin through getPin.
        /// </summary>
        public static async Task<string> Login(string url, string login, string password, Func<string, string> getPin)
        {
            url = url.Trim().TrimEnd('/');
            GuessClientUrl = url + "/";
            ApiBaseUrl = url + "/api/v8/";
            // If login then fails, JWT stays empty and the client stays without a token.
            JWT = "";
            InitClient();
            try
            {
                var r = await PostAsync("auth", new JObject { ["login"] = login, ["password"] = password });
                var data = r.ObjectResponse["data"];
                // The nullable cast lets a missing flag count as no two-factor login.
                if ((bool?)data["twoFactorEnabled"] == true)
                {
                    // The prompt falls back to "Pin" when the server sends none. A blank answer
                    // ends the login with "Cancelled", leaving no token.
                    string pin = getPin((string)data["totpPrompt"] ?? "Pin");
                    if (string.IsNullOrWhiteSpace(pin))
                        return "Cancelled";
                    // The temporary token from the first reply goes back with the pin, and the
                    // second reply's data then holds the real token.
                    r = await PostAsync("auth/tfa-authenticate", new JObject { ["pin"] = pin, ["tempToken"] = data["tempToken"] });
                    data = r.ObjectResponse["data"];
                }
                JWT = (string)data["token"];
                // Rebuilding puts the token in the Authorization header of every later request.
                InitClient();
                return null;
            }
            catch (Exception ex)
            {
                // Any exception comes back as its message instead of being thrown. This covers a
                // network error, a time-out, a non-2xx reply (message carries status and body) or
                // a reply without the expected fields.
                return ex.Message;
            }
        }

        public static Task<ApiResponse> GetAsync(string route)
        {
            return SendAsync(HttpMethod.Get, route, null);
        }

        public static Task<ApiResponse> PostAsync(string route, object body = null)
        {
            // A null body is sent as the literal JSON null (see Content).
            return SendAsync(HttpMethod.Post, route, Content(body));
        }

        public static Task<ApiResponse> PutAsync(string route, object body = null)
        {
            return SendAsync(HttpMethod.Put, route, Content(body));
        }

        public static Task<ApiResponse> PostFormDataAsync(string route, MultipartFormDataContent formContent)
        {
            // The multipart content is passed as is and keeps its own content type and boundary.
            return SendAsync(HttpMethod.Post, route, formContent);
        }

        static HttpContent Content(object body)
        {
            string json;
            // A string is taken as JSON that is already serialized and sent unchanged. A JToken is
            // written compactly, and anything else goes through JsonConvert; all are sent as UTF-8
            // application/json.
            if (body == null) json = "null";
            else if (body is string) json = (string)body;
            else if (body is JToken) json = ((JToken)body).ToString(Formatting.None);
            else json = JsonConvert.SerializeObject(body);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        /// <summary>Sends a request; a reply outside 2xx throws with the status code in the message.</summary>
        static async Task<ApiResponse> SendAsync(HttpMethod method, string route, HttpContent content)
        {
            // Disposing the request also disposes its content, so content objects can't be reused
            // after a call.
            using (var request = new HttpRequestMessage(method, route) { Content = content })
            using (var response = await client.SendAsync(request))
            {
                // The body is read before the status check so the server's error text ends up in
                // the exception message.
                string text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new Exception(method + " " + route + " failed: " + (int)response.StatusCode + " " + response.ReasonPhrase + "\n" + text);
                // An empty or whitespace body gives ObjectResponse null, so IdFromResponse and
                // CTokenFromResponse fail on such a reply.
                return new ApiResponse
                {
                    ObjectResponse = string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text)
                };
            }
        }

        public static long IdFromResponse(ApiResponse r)
        {
            // Expects a reply shaped {"data":{"id":...}}.
            return (long)r.ObjectResponse["data"]["id"];
        }

        public static uint CTokenFromResponse(ApiResponse r)
        {
            return (uint)r.ObjectResponse["data"]["concurrency"];
        }

        /// <summary>
        /// A v7 date string as the server's UTC ISO form; the desktop stores local times unless isUtc. Empty gives null.
        /// </summary>
        public static string DateToV8(string date, bool isUtc = false)
        {
            if (string.IsNullOrWhiteSpace(date)) return null;
            // RoundtripKind keeps a trailing Z or offset, and a string without one parses as
            // Unspecified. ToUniversalTime treats Unspecified as local time. On a UTC-8 machine,
            // "2020-01-01T10:00:00" gives "2020-01-01T18:00:00.000Z", or
            // "2020-01-01T10:00:00.000Z" with isUtc. Parsing uses the current culture and throws
            // FormatException on text it can't read.
            DateTime d = DateTime.Parse(date, null, System.Globalization.DateTimeStyles.RoundtripKind);
            d = isUtc ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : d.ToUniversalTime();
            // Invariant culture keeps the separators fixed whatever the machine's settings;
            // milliseconds are kept.
            return d.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Sets an object's created and modified events (server route event-log/v7).</summary>
        public static async Task EventLog(AyaType ayaType, long objId, long creatorId, long modifierId, string created, string modified)
        {
            // Both dates go through DateToV8 as local times, and an empty date is sent as JSON
            // null.
            var d = new JObject
            {
                ["ayaType"] = (int)ayaType,
                ["ayId"] = objId,
                ["creator"] = creatorId,
                ["modifier"] = modifierId,
                ["created"] = DateToV8(created),
                ["modified"] = DateToV8(modified)
            };
            // The reply is ignored, but a non-2xx status still throws from SendAsync.
            await PostAsync("event-log/v7", d);
        }

        static readonly Random rnd = new Random();
        public static string RandomString()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            // Random is not thread-safe, so the shared instance is locked. Each call yields 32
            // characters drawn from the 62-character alphabet.
            lock (rnd)
                return new string(Enumerable.Range(0, 32).Select(i => chars[rnd.Next(chars.Length)]).ToArray());
        }

        /// <summary>A tag as the server stores it (same rule as the server's TagBiz.NormalizeTag).</summary>
        public static string NormalizeTag(string inObj)
        {
            if (string.IsNullOrWhiteSpace(inObj)) return null;
            // Lower-casing uses the current culture, so results can differ between machines.
            // Worked example: "  My  Tag " becomes "--my--tag-", then "-my-tag-", then "my-tag".
            // Input made only of dashes ends as an empty string, not null.
            inObj = inObj.ToLower(System.Globalization.CultureInfo.CurrentCulture);
            inObj = inObj.Replace(" ", "-");
            inObj = Regex.Replace(inObj, "-+", "-");
            inObj = inObj.Trim('-');
            return inObj.Length > 255 ? inObj.Substring(0, 255) : inObj;
        }

        /// <summary>name + " " + number, the name shortened so the whole fits in maxLength.</summary>
        public static string UniqueNameBuilder(string name, long number, int maxLength)
        {
            // Example: "Acme Corporation", 12 and 10 give suffix " 12" (3 characters), so the name
            // is cut to 7 and the result is "Acme Co 12". A suffix longer than maxLength makes
            // Substring throw.
            string suffix = " " + number;
            if (name.Length + suffix.Length > maxLength)
                name = name.Substring(0, maxLength - suffix.Length);
            return name + suffix;
        }

        /// <summary>The four stock locales come with the server; any other locale is the user's own.</summary>
        public static bool LocaleIsCustomized(string locale, LocalizedTextTable lt, ProgressForm progress)
        {
            // An exact, case-sensitive match on the four names; the result is also reported to the
            // progress form as a sub-step.
            bool custom = !new[] { "English", "Español", "Français", "Deutsch" }.Contains(locale);
            progress.SubOp(locale + (custom ? " is customized" : " is a stock locale"));
            return custom;
        }

        public static AyaType RootObjectToAyaType(RootObjectTypes t)
        {
            // Any type without a case here gives AyaType.NONE.
            switch (t)
            {
                case RootObjectTypes.Client: return AyaType.Customer;
                case RootObjectTypes.HeadOffice: return AyaType.HeadOffice;
                case RootObjectTypes.Contract: return AyaType.Contract;
                case RootObjectTypes.LoanItem: return AyaType.LoanUnit;
                case RootObjectTypes.Part: return AyaType.Part;
                case RootObjectTypes.PartWarehouse: return AyaType.PartWarehouse;
                case RootObjectTypes.Project: return AyaType.Project;
                case RootObjectTypes.PurchaseOrder: return AyaType.PurchaseOrder;
                case RootObjectTypes.TaxCode: return AyaType.TaxCode;
                case RootObjectTypes.Unit: return AyaType.Unit;
                case RootObjectTypes.UnitModel: return AyaType.UnitModel;
                case RootObjectTypes.User: return AyaType.User;
                case RootObjectTypes.Vendor: return AyaType.Vendor;
                case RootObjectTypes.Memo: return AyaType.Memo;
                case RootObjectTypes.Workorder: return AyaType.WorkOrder;
                default: return AyaType.NONE;
            }
        }
    }
}
