using Newtonsoft.Json;
using System;
using System.Globalization;

namespace zenvevan.Core.Helpers
{
    /// <summary>
    /// Reads a server time of day (a UTC date-time, or a UTC time such as "08:00:00") into the
    /// local time "HH:mm", the text shown after "at". Writes it back as the UTC time "HH:mm".
    /// Text that is not a time is kept as it is.
    /// </summary>
    public class StringToLocalDateTimeConverter : JsonConverter
    {
        private const string TimeFormat = "HH:mm";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.Date:
                    return ToLocal(reader.Value is DateTimeOffset offset ? offset.UtcDateTime : (DateTime)reader.Value);
                default:
                    var text = reader.Value?.ToString();
                    if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var utc))
                        return ToLocal(DateTime.SpecifyKind(utc, DateTimeKind.Utc));
                    return text;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var text = value as string;
            if (text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var local))
                text = local.ToUniversalTime().ToString(TimeFormat, CultureInfo.InvariantCulture);
            writer.WriteValue(text);
        }

        /// <summary>
        /// A date-time of unspecified kind is taken as UTC.
        /// </summary>
        private static string ToLocal(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Unspecified)
                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return dateTime.ToLocalTime().ToString(TimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
