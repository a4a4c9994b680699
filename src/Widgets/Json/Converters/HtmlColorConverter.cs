/*
 * JSON converter that writes a Color as an HTML colour string. It has no ReadJson override, so
 * reading falls back to the base method, which throws.
 */
using System;
using Newtonsoft.Json;
using System.Drawing;
namespace BrivaTec.Widgets.Json.Converters
{
    public class HtmlColorConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value)
        {
            // Color.FromArgb(255, 0, 0) is written as "#FF0000".
            writer.WriteValue(ColorTranslator.ToHtml((Color) value));
        }

        public override bool CanConvert(Type valueType)
        {
            return typeof(Color).IsAssignableFrom(valueType);
        }
    }
}
