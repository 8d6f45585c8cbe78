/*
 * Reads and writes DateTime values as "yyyy-MM-ddTHH:mm:ss" text, dropping any fractional seconds.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;

namespace basis.prerequest
{
    //converter cut millisecons from Json DATE-Time strings for compatibilty with PortalData
    public class DateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            string text = reader.GetString();
            // Cuts at the first dot, so "…T02:00:23.031" becomes "…T02:00:23"; a value without a
            // dot is parsed as is.
            if (text != null && text.IndexOf('.') >= 0)
                text = text.Substring(0, text.IndexOf('.'));
            // Any other shape, such as a time zone suffix, makes ParseExact throw FormatException.
            return DateTime.ParseExact(text, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        }
    }
}
