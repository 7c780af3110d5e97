/*
 * Converts uint values to and from JSON strings written in hexadecimal with a 0x prefix, so the
 * value 255 is written as "0xFF".
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace lanbenia.pnds.model.json.converters
{
    public class HexConverter : JsonConverter<uint>
    {

        public override uint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Strips any "0x" before base-16 parsing, so "0x1F" and "1F" both read as 31.
            return Convert.ToUInt32(reader.GetString().Replace("0x", ""), 16);
        }

        public override void Write(Utf8JsonWriter writer, uint value, JsonSerializerOptions options)
        {

            writer.WriteStringValue($"0x{value:X}");

        }
    }
}
