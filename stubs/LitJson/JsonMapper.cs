// Stand-in for LitJson (no LitJson package is served here): the JsonMapper calls and the JsonReader constructor that
// the game uses, handed on to Newtonsoft.Json. Public fields, arrays, lists and DateTimes round-trip.
using System.IO;
using Newtonsoft.Json;

namespace LitJson
{
    public class JsonReader
    {
        /// <summary>
        /// Only holds the reader; LitJson's JsonReader also reads token by token.
        /// </summary>
        internal readonly TextReader m_reader;

        public JsonReader(TextReader reader)
        {
            m_reader = reader;
        }
    }

    public static class JsonMapper
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, s_settings);
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        public static T ToObject<T>(JsonReader reader)
        {
            return ToObject<T>(reader.m_reader.ReadToEnd());
        }
    }
}
