/*
 * Turns a JSON Schema property into a C# type name and also writes C# record source for object
 * schemas that declare properties. GetCSharpType reads "type", handles nullable type arrays, and
 * dispatches through MapJsonTypeToCSharp to the string, integer, number, array and object mappers.
 * Object and array mapping call back into GetCSharpType, so records for deeper objects land in the
 * caller's shared nestedClasses and nestedClassNames lists ahead of the record that uses them. The
 * same prefix is carried down every level, and defaults are rendered by the injected formatter.
 */
using System.Text;
using System.Text.Json;
using Settings.Generator.Formatting;
using Settings.Generator.Utils;

namespace Settings.Generator.TypeMapping;

public class ModelTypeMapper : IModelTypeMapper
{
    /// <summary>
    /// Renders schema "default" values as C# initializer text; a null result means no initializer
    /// is written.
    /// </summary>
    private readonly IDefaultValueFormatter _defaultValueFormatter;

    public ModelTypeMapper(IDefaultValueFormatter defaultValueFormatter)
    {
        _defaultValueFormatter = defaultValueFormatter;
    }

    public (string CSharpType, bool IsNullable) GetCSharpType(
        JsonElement propertySchema,
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix = "")
    {
        // A schema with no "type" keyword is treated as an untyped, nullable property.
        if (!propertySchema.TryGetProperty("type", out var typeElement))
            return ("object?", true);

        // Union types such as ["null", "integer"] give ("int?", true): "null" only sets
        // nullability and the first other entry picks the type; an array holding only "null" falls
        // back to object?.
        if (typeElement.ValueKind == JsonValueKind.Array)
        {
            var types = typeElement.EnumerateArray().Select(t => t.GetString()).ToList();
            bool isNullable = types.Contains("null");
            var primaryType = types.FirstOrDefault(t => t != "null");

            if (primaryType == null)
                return ("object?", true);

            var mappedType = MapJsonTypeToCSharp(primaryType, propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix);
            
            // The "?" is appended to whatever the mapper returned, so nullable objects and arrays
            // become names like "AuthRetryObject?" or "List<int>?".
            if (isNullable)
                return (mappedType + "?", true);
            
            return (mappedType, false);
        }

        // A single type string is never reported nullable; only a JSON null in "type" yields
        // object?.
        var jsonType = typeElement.GetString();
        if (jsonType == null)
            return ("object?", true);
            
        var csharpType = MapJsonTypeToCSharp(jsonType, propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix);
        return (csharpType, false);
    }

    public string MapStringType(JsonElement propertySchema)
    {
        // Unrecognized formats fall back to string, just like a missing one; "duration" and
        // "timespan" both give TimeSpan.
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString();
            return format switch
            {
                "date-time" => "DateTimeOffset",
                "date" => "DateOnly",
                "time" => "TimeOnly",
                "duration" => "TimeSpan",
                "timespan" => "TimeSpan",
                "uuid" => "Guid",
                "guid" => "Guid",
                _ => "string"
            };
        }

        return "string";
    }

    public string MapIntegerType(JsonElement propertySchema)
    {
        // Unlisted formats such as "uint32" map to int, the same as no format.
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString();
            return format switch
            {
                "int32" => "int",
                "int64" => "long",
                "int16" => "short",
                "int8" => "sbyte",
                "byte" => "byte",
                _ => "int"
            };
        }

        return "int";
    }

    public string MapNumberType(JsonElement propertySchema)
    {
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString();
            return format switch
            {
                "float" => "float",
                "double" => "double",
                "decimal" => "decimal",
                _ => "double"
            };
        }

        return "double";
    }

    private string MapJsonTypeToCSharp(
        string jsonType,
        JsonElement propertySchema,
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix)
    {
        // A lone "null" or any unknown type name reaches the default arm and becomes non-nullable
        // object.
        return jsonType switch
        {
            "string" => MapStringType(propertySchema),
            "integer" => MapIntegerType(propertySchema),
            "number" => MapNumberType(propertySchema),
            "boolean" => "bool",
            "array" => GetArrayType(propertySchema, nestedClasses, nestedClassNames, featureClassPrefix, propertyName),
            "object" => GetObjectType(propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix),
            _ => "object"
        };
    }

    private string GetObjectType(JsonElement propertySchema, string propertyName, List<string> nestedClasses, List<string> nestedClassNames, string featureClassPrefix)
    {
        // Only objects with a "properties" keyword get a generated record; free-form objects stay
        // object.
        if (propertySchema.TryGetProperty("properties", out var properties))
        {
            // With prefix "Auth" and property "Retry" this yields "AuthRetryObject".
            var nestedClassName = featureClassPrefix + propertyName + "Object";
            // The record is built before it is added, so records created for its own properties
            // are already in the lists ahead of it.
            var nestedClass = GenerateNestedRecord(nestedClassName, properties, propertySchema, nestedClasses, nestedClassNames, featureClassPrefix);
            nestedClasses.Add(nestedClass);
            nestedClassNames.Add(nestedClassName);
            return nestedClassName;
        }

        return "object";
    }

    private string GetArrayType(JsonElement propertySchema, List<string> nestedClasses, List<string> nestedClassNames, string featureClassPrefix, string arrayPropertyName = "")
    {
        if (propertySchema.TryGetProperty("items", out var items))
        {
            // Items are named after the array property: an object item under "Servers" becomes
            // prefix + "ServersItemObject"; the item's nullability flag is dropped, but a "?"
            // already in its type name stays, giving e.g. List<string?>.
            var itemTypeName = string.IsNullOrEmpty(arrayPropertyName) ? "Item" : arrayPropertyName + "Item";
            var (itemType, _) = GetCSharpType(items, itemTypeName, nestedClasses, nestedClassNames, featureClassPrefix);
            return $"List<{itemType}>";
        }
        return "List<object>";
    }

    private string GenerateNestedRecord(string className, JsonElement properties, JsonElement schemaRoot, List<string> nestedClasses, List<string> nestedClassNames, string featureClassPrefix)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"public record {className}");
        sb.AppendLine("{");

        var propertyLines = new List<string>();
        // Properties are written in schema order; the C# name is PascalCased while
        // JsonPropertyName keeps the raw JSON name.
        foreach (var prop in properties.EnumerateObject())
        {
            var name = NamingHelper.ToPascalCase(prop.Name);
            // Records found inside a nested record go to the caller's lists, with the same prefix.
            var (type, isNullable) = GetCSharpType(prop.Value, name, nestedClasses, nestedClassNames, featureClassPrefix);
            // Looked up by the raw JSON name in the enclosing object schema's "required" array.
            var required = IsRequired(prop.Name, schemaRoot);
            
            var hasDefault = prop.Value.TryGetProperty("default", out var defaultElement);

            var propLines = new StringBuilder();
            
            // Description
            if (prop.Value.TryGetProperty("description", out var descElement) && descElement.ValueKind == JsonValueKind.String)
            {
                propLines.AppendLine($"    /// <summary>");
                // Multi-line descriptions are re-prefixed so every line stays inside the XML doc
                // comment.
                propLines.AppendLine($"    /// {descElement.GetString()!.ReplaceLineEndings(Environment.NewLine + "    /// ")}");
                propLines.AppendLine($"    /// </summary>");
            }

            propLines.AppendLine($"    [JsonPropertyName(\"{prop.Name}\")]");

            propLines.Append("    public ");
            // required is emitted only when the caller must supply the value: listed as required,
            // not nullable and without a default.
            if (required && !isNullable && !hasDefault)
                propLines.Append("required ");

            propLines.Append($"{type} {name} {{ get; init; }}");

            if (hasDefault)
            {
                var defaultValue = _defaultValueFormatter.Format(defaultElement, type, null);
                if (defaultValue != null)
                    propLines.Append($" = {defaultValue};");
            }
            else if (isNullable)
            {
                // Reached only when no default exists, so a default, even one the formatter
                // declines, takes precedence over the null initializer.
                propLines.Append(" = null;");
            }

            propertyLines.Add(propLines.ToString());
        }

        // Properties are separated by a blank line; an empty "properties" object produces a record
        // with an empty body.
        sb.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, propertyLines));
        sb.AppendLine("}");
        return sb.ToString();
    }

    private bool IsRequired(string propertyName, JsonElement schemaRoot)
    {
        // A missing or non-array "required" keyword means no property is required.
        if (schemaRoot.TryGetProperty("required", out var requiredElement) &&
            requiredElement.ValueKind == JsonValueKind.Array)
        {
            return requiredElement.EnumerateArray().Any(r => r.GetString() == propertyName);
        }
        return false;
    }
}
