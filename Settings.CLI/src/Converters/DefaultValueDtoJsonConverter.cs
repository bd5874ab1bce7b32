/*
 * Converts DefaultValueDto records to and from a flat JSON object whose optional members are named
 * StringValue, IntValue, BoolValue and DoubleValue. Read starts from a fresh record and copies in
 * each recognised property as it streams through the object. Write emits the same member names
 * that Read recognises.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.CLI.Converters;

public class DefaultValueDtoJsonConverter : JsonConverter<DefaultValueDto>
{
    public override DefaultValueDto Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A JSON null yields a null record rather than an exception.
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        if (reader.TokenType == JsonTokenType.StartObject)
        {
            var result = new DefaultValueDto();
            
            // If the input ends before the closing brace, the loop exits and control falls through
            // to the exception below.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    return result;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    // Names are matched case-sensitively, and when a name repeats, the later value
                    // replaces the earlier one.
                    var propertyName = reader.GetString();
                    reader.Read(); // Move to the value

                    // The value of an unknown property is skipped whole, nested objects and arrays
                    // included.
                    switch (propertyName)
                    {
                        case "StringValue":
                            // Each match builds a new record copy with one member changed, keeping
                            // the values read so far.
                            result = result with { StringValue = reader.GetString() };
                            break;
                        case "IntValue":
                            // The null check comes first because GetInt32 needs a number token.
                            // For example, {"IntValue":5,"Extra":[1,2]} gives IntValue 5 and
                            // leaves the other members as a fresh record has them.
                            result = result with { IntValue = reader.TokenType == JsonTokenType.Null ? null : reader.GetInt32() };
                            break;
                        case "BoolValue":
                            result = result with { BoolValue = reader.TokenType == JsonTokenType.Null ? null : reader.GetBoolean() };
                            break;
                        case "DoubleValue":
                            result = result with { DoubleValue = reader.TokenType == JsonTokenType.Null ? null : reader.GetDouble() };
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        // Any other starting token, such as an array or a number, also ends here.
        throw new JsonException("Invalid DefaultValueDto format");
    }

    public override void Write(Utf8JsonWriter writer, DefaultValueDto value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        
        // A null StringValue is left out entirely, while the three nullable members below are
        // always written, as explicit nulls when empty. For example, a record with only BoolValue
        // set to true gives {"IntValue":null,"BoolValue":true,"DoubleValue":null}.
        if (value.StringValue != null)
        {
            writer.WriteString("StringValue", value.StringValue);
        }
        
        if (value.IntValue.HasValue)
        {
            writer.WriteNumber("IntValue", value.IntValue.Value);
        }
        else
        {
            writer.WriteNull("IntValue");
        }
        
        if (value.BoolValue.HasValue)
        {
            writer.WriteBoolean("BoolValue", value.BoolValue.Value);
        }
        else
        {
            writer.WriteNull("BoolValue");
        }
        
        if (value.DoubleValue.HasValue)
        {
            writer.WriteNumber("DoubleValue", value.DoubleValue.Value);
        }
        else
        {
            writer.WriteNull("DoubleValue");
        }
        
        writer.WriteEndObject();
    }
}
