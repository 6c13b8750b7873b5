using AyaNova.Biz;

namespace AyaNova.Util
{
    /// <summary>
    /// One business event queued on ServerBootConfig.AYANOVA_EVENT_DISPATCH_CHANNEL.
    /// </summary>
    internal class ServerEventDispatchItem
    {
        public AyaEvent ayaEvent { get; set; }
        public AyaType ayaType { get; set; }
        public long objectId { get; set; }
        //type name of the object serialized in jsonObject
        public string objectType { get; set; }
        //copy of the object as it was when the event happened
        public string jsonObject { get; set; }
        public long UserId { get; set; }
        public long TranslationId { get; set; }
    }
}
