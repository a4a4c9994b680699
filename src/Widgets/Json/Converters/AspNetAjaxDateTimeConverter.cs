/*
 * JSON converter that writes a DateTime as its JavaScript tick count wrapped in @ signs and reads
 * that form back.
 */
using System;
using Newtonsoft.Json;
using System.Globalization;
namespace BrivaTec.Widgets.Json.Converters
{
    public class AspNetAjaxDateTimeConverter : JsonConverter
    {
        /// <summary>
        /// Converts to json.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value)
        {
            DateTime dateTime = (DateTime)value;

            long ticks = JavaScriptConvert.ConvertDateTimeToJavaScriptTicks(dateTime);

            // Invariant culture keeps the digits free of culture-specific formatting; for example,
            // ticks 1000 is written as the string "@1000@".
            writer.WriteValue(@"@" + ticks.ToString(null, CultureInfo.InvariantCulture) + "@");
        }

        /// <summary>
        /// Converts from json.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType)
        {
            string strValue = (string)reader.Value;

            // Strips the first and last characters without checking them, so "@1000@" becomes
            // "1000"; the value must be a string of at least two characters.
            strValue = strValue.Substring(1, strValue.Length - 2);

            long ticks = Convert.ToInt64(strValue);

            return JavaScriptConvert.ConvertJavaScriptTicksToDateTime(ticks);
        }

        public override bool CanConvert(Type valueType)
        {
            return typeof(DateTime).IsAssignableFrom(valueType);
        }
    }
}
