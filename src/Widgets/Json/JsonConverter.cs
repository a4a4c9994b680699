/*
 * Abstract base for these JSON converters: subclasses declare the types they handle through
 * CanConvert and override WriteJson and ReadJson as needed.
 */
using System;
using Newtonsoft.Json;

namespace BrivaTec.Widgets.Json
{
    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type objectType);

        /// <summary>
        /// Writes the specified value as JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        public virtual void WriteJson(JsonWriter writer, object value)
        {
            // The default writes the value with a new default JsonSerializer, so no settings from
            // an outer serializer apply.
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer, value);
        }

        public virtual object ReadJson(JsonReader reader, Type objectType)
        {
            // Subclasses that do not override ReadJson throw here, with their own type name in the
            // message.
            throw new NotImplementedException(
                string.Format("{0} has not overriden FromJson method.", GetType().Name));
        }
    }
}
