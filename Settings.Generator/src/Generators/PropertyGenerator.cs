/*
 * Builds the source text of one top-level property of a feature settings record. A property with a
 * non-empty list of string enum values takes the PascalCase property name as its type and may
 * register an enum in the shared table. Every other property gets its type, and possibly nested
 * record code, from the type mapper. The text then gains a doc comment from the description, a
 * JsonPropertyName attribute with the raw name, the required modifier when it applies, and a
 * default or null initializer.
 */
using Settings.Generator.Formatting;
using Settings.Generator.TypeMapping;
using Settings.Generator.Utils;
using System.Text;
using System.Text.Json;

namespace Settings.Generator.Generators;

/// <summary>
/// Generates property signatures for record classes.
/// </summary>
public class PropertyGenerator : IPropertyGenerator
{
    private readonly ITypeMapper _typeMapper;
    private readonly IDefaultValueFormatter _defaultValueFormatter;

    public PropertyGenerator(ITypeMapper typeMapper, IDefaultValueFormatter defaultValueFormatter)
    {
        _typeMapper = typeMapper;
        _defaultValueFormatter = defaultValueFormatter;
    }

    /// <inheritdoc />
    public string Generate(
        string propertyName,
        JsonElement propertySchema,
        JsonElement schemaRoot,
        Dictionary<string, (List<string> Values, string FeatureName)> generatedEnums,
        string featurePrefix,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix)
    {
        var propName = NamingHelper.ToPascalCase(propertyName);

        string? enumTypeName = null;

        // Check for explicit enum values
        if (propertySchema.TryGetProperty("enum", out var enumArray))
        {
            // Unlike CodeGenerator's first pass, empty strings are kept; non-string enum entries
            // are dropped.
            var enumValues = enumArray.EnumerateArray()
                .Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : null)
                .Where(v => v != null)
                .Select(v => v!)
                .ToList();

            // The key checked is featurePrefix plus the PascalCase property name, stored with
            // featurePrefix as its feature, and an existing key is left untouched. In both cases
            // the type is the unprefixed name: with prefix P and property name N, the key is PN
            // and the type is N.
            if (enumValues.Count > 0)
            {
                enumTypeName = propName ?? "";
                var prefixedEnumName = featurePrefix + enumTypeName;
                if (!generatedEnums.ContainsKey(prefixedEnumName))
                {
                    generatedEnums[prefixedEnumName] = (enumValues, featurePrefix);
                    enumTypeName = propName; // Use clean name for type reference
                }
            }
        }

        string typeName;
        bool isNullableType;

        if (enumTypeName != null)
        {
            // Enum types count as non-nullable, so a required enum property without a default gets
            // the required modifier.
            isNullableType = false;
            typeName = enumTypeName;
        }
        else
        {
            (typeName, isNullableType) = _typeMapper.GetCSharpType(propertySchema, propName, nestedClasses, nestedClassNames, featureClassPrefix);
        }

        var isRequired = IsRequired(propertyName, schemaRoot);
        var hasDefault = propertySchema.TryGetProperty("default", out var defaultElement);

        var sb = new StringBuilder();
        if (propertySchema.TryGetProperty("description", out var description) &&
            description.ValueKind == JsonValueKind.String)
        {
            sb.AppendLine("    /// <summary>");
            sb.AppendLine($"    /// {description.GetString()!.ReplaceLineEndings(Environment.NewLine + "    /// ")}");
            sb.AppendLine("    /// </summary>");
        }

        sb.AppendLine($"    [JsonPropertyName(\"{propertyName}\")]");
        sb.Append("    public ");
        // For example, a property listed in required, with a non-nullable type and no default,
        // renders as public required T Name { get; init; }. Adding a default drops required and
        // appends = value;.
        if (isRequired && !isNullableType && !hasDefault)
        {
            sb.Append("required ");
        }

        sb.Append($"{typeName} {propName} {{ get; init; }}");

        if (hasDefault)
        {
            // enumTypeName is passed so the formatter can render an enum default, and it is null
            // for non-enum properties. A null result leaves no initializer.
            var defaultValue = _defaultValueFormatter.Format(defaultElement, typeName, enumTypeName);
            if (defaultValue != null)
            {
                sb.Append($" = {defaultValue};");
            }
        }
        else if (isNullableType)
        {
            // A nullable property without a default gets an explicit null initializer.
            sb.Append(" = null;");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Checks if a property is required.
    /// </summary>
    private bool IsRequired(string propertyName, JsonElement schemaRoot)
    {
        // The raw JSON name is matched against the root required array, and a missing or non-array
        // required means optional. GetString throws on an entry that is neither a string nor null.
        if (!schemaRoot.TryGetProperty("required", out var requiredArray))
        {
            return false;
        }

        if (requiredArray.ValueKind != JsonValueKind.Array)
        {
            return false;
        }

        foreach (var req in requiredArray.EnumerateArray())
        {
            if (req.GetString() == propertyName)
            {
                return true;
            }
        }

        return false;
    }
}
