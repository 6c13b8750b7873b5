using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AyaNova.Api.ControllerHelpers
{
    /// <summary>
    /// A plain message reply (e.g. why a KPI can't be shown).
    /// </summary>
    public class ApiMessageString
    {
        [JsonProperty("message")]
        public string Message { get; }

        public ApiMessageString(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// A reply holding a meta data list and a data list (KPI results).
    /// </summary>
    public class ApiMessageDataList
    {
        [JsonProperty("meta")]
        public JArray Meta { get; }
        [JsonProperty("data")]
        public JArray Data { get; }

        public ApiMessageDataList(JArray meta, JArray data)
        {
            Meta = meta;
            Data = data;
        }
    }

    /// <summary>
    /// Names shared by the controllers and the Biz objects.
    /// </summary>
    public static class ApiBaseController
    {
        //error target for an error not tied to one field
        public const string GENERAL_ERROR_KEY = "generalerror";
    }
}
