/*
 * Maps a JSON Schema property to a C# type name. GetCSharpType reads the "type" keyword and
 * MapJsonTypeToCSharp dispatches on it, with "format" picking narrower types for strings, integers
 * and numbers. Objects become a named class recorded in both caller-owned lists, and arrays
 * recurse into their items schema, so one call can register several nested classes. The lists
 * carry state across calls, and a name already present is not added again.
 */
using System.Linq;
using System.Text.Json;
using Settings.Generator.Utils;

namespace Settings.Generator.TypeMapping;

public class TypeMapper : ITypeMapper
{
    public (string CSharpType, bool IsNullable) GetCSharpType(
        JsonElement propertySchema,
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix = "")
    {
        // With no "type" keyword, the property becomes a nullable object.
        if (!propertySchema.TryGetProperty("type", out var typeElement))
        {
            return ("object?", true);
        }

        // For an array-form type, the first non-null entry wins and "null" adds nullability. So
        // ["string", "null"] gives ("string?", true), ["integer", "string"] gives int, and
        // ["null"] alone gives object?.
        if (typeElement.ValueKind == JsonValueKind.Array)
        {
            var types = typeElement.EnumerateArray().Select(t => t.GetString()).ToList();
            var isNullable = types.Contains("null");
            var actualType = types.FirstOrDefault(t => t != "null");
            
            if (actualType == null)
            {
                return ("object?", true);
            }

            // Only the type name is kept here, because nullability comes from the array, and the
            // "?" suffix is appended even to lists and classes.
            var csharpType = MapJsonTypeToCSharp(actualType, propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix).CSharpType;
            return (isNullable ? csharpType + "?" : csharpType, isNullable);
        }

        // A JSON null "type" gives a null string, which falls to the default arm and maps to
        // "object".
        var jsonType = typeElement.GetString();
        return MapJsonTypeToCSharp(jsonType!, propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix);
    }

    private (string CSharpType, bool IsNullable) MapJsonTypeToCSharp(
        string jsonType,
        JsonElement propertySchema,
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix)
    {
        // Single-type results are never nullable, and unknown type names map to "object".
        return jsonType switch
        {
            "string" => (MapStringType(propertySchema), false),
            "integer" => (MapIntegerType(propertySchema), false),
            "number" => (MapNumberType(propertySchema), false),
            "boolean" => ("bool", false),
            "array" => (GetArrayType(propertySchema, nestedClasses, nestedClassNames, featureClassPrefix, propertyName), false),
            "object" => (GetObjectType(propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix), false),
            _ => ("object", false)
        };
    }

    private string MapStringType(JsonElement propertySchema)
    {
        // The format is lower-cased first, so "Date-Time" maps to DateTimeOffset, while an unknown
        // or null format stays string.
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString()?.ToLowerInvariant();
            return format switch
            {
                "date" => "DateOnly",
                "date-time" or "datetime" => "DateTimeOffset",
                "time" => "TimeOnly",
                "duration" => "TimeSpan",
                "uuid" or "guid" => "Guid",
                _ => "string"
            };
        }

        return "string";
    }

    private string MapIntegerType(JsonElement propertySchema)
    {
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString()?.ToLowerInvariant();
            // The signed 8-bit format maps to "sbyte", the unsigned ones to "byte". Any other
            // format falls back to "int".
            return format switch
            {
                "int8" => "sbyte",
                "byte" => "byte",
                "int16" or "short" => "short",
                "int32" or "int" => "int",
                "long" or "int64" => "long",
                "uint8" or "ubyte" => "byte",
                "uint16" or "ushort" => "ushort",
                "uint" or "uint32" => "uint",
                "ulong" or "uint64" => "ulong",
                _ => "int"
            };
        }

        return "int";
    }

    private string MapNumberType(JsonElement propertySchema)
    {
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString()?.ToLowerInvariant();
            // An unknown or null format falls back to double.
            return format switch
            {
                "float" or "single" => "float",
                "double" => "double",
                "decimal" => "decimal",
                _ => "double"
            };
        }

        return "double";
    }

    private string GetObjectType(
        JsonElement propertySchema,
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix)
    {
        // The class name is the prefix plus the PascalCased property name: prefix "Billing" and
        // property "retry-policy" give BillingRetryPolicy.
        var nestedClassName = NamingHelper.ToPascalCase(propertyName);
        var fullClassName = string.IsNullOrEmpty(featureClassPrefix)
            ? nestedClassName
            : featureClassPrefix + nestedClassName;
        
        // Two properties with the same name under one prefix share a single class entry.
        if (!nestedClasses.Contains(fullClassName))
        {
            nestedClasses.Add(fullClassName);
            nestedClassNames.Add(fullClassName);
        }
        
        return fullClassName;
    }

    private string GetArrayType(
        JsonElement propertySchema,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix,
        string arrayPropertyName = "")
    {
        // Items are named after the array plus "Item". Because ToPascalCase lower-cases everything
        // after the first letter, "endpoints" with object items and prefix "Billing" gives
        // List<BillingEndpointsitem>. Missing items give List<object>.
        if (propertySchema.TryGetProperty("items", out var itemsElement))
        {
            var itemType = GetCSharpType(itemsElement, arrayPropertyName + "Item", nestedClasses, nestedClassNames, featureClassPrefix);
            return $"List<{itemType.CSharpType}>";
        }

        return "List<object>";
    }
}
