using System;
using Newtonsoft.Json;
using AyaNova.Biz;

namespace AyaNova.DataList
{
    /// <summary>
    /// The number held by DataListFieldDefinition.AType and .UiFieldDataType. List definitions set these
    /// from an AyaType or UiFieldDataType value; each is kept as the int, which is what readers compare
    /// and what the client receives.
    /// </summary>
    [JsonConverter(typeof(DataListTypeCodeJsonConverter))]
    public readonly struct DataListTypeCode
    {
        private readonly int _value;
        public DataListTypeCode(int value) { _value = value; }

        public static implicit operator DataListTypeCode(int value) => new DataListTypeCode(value);
        public static implicit operator DataListTypeCode(AyaType value) => new DataListTypeCode((int)value);
        public static implicit operator DataListTypeCode(UiFieldDataType value) => new DataListTypeCode((int)value);
        public static implicit operator int(DataListTypeCode code) => code._value;

        public override string ToString() => _value.ToString();
    }

    /// <summary>
    /// Writes and reads a DataListTypeCode as a plain JSON number.
    /// </summary>
    public class DataListTypeCodeJsonConverter : JsonConverter<DataListTypeCode>
    {
        public override void WriteJson(JsonWriter writer, DataListTypeCode value, JsonSerializer serializer)
        {
            writer.WriteValue((int)value);
        }

        public override DataListTypeCode ReadJson(JsonReader reader, Type objectType, DataListTypeCode existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return Convert.ToInt32(reader.Value);
        }
    }
}
