/*
 * Builds the source text of a record for an object-typed schema value, with one init-only property
 * per JSON property. Each property gets a doc comment from its description, a JsonPropertyName
 * attribute and, where the rules allow, the required modifier or an initializer. Property types
 * come from the injected type mapper, which can call back into this generator. Deeper objects
 * therefore come back as further record text, appended after this record's closing brace.
 */
using Settings.Generator.Formatting;
using Settings.Generator.TypeMapping;
using Settings.Generator.Utils;
using System.Text;
using System.Text.Json;

namespace Settings.Generator.Generators;

/// <summary>
/// Generates nested record classes for object-type properties.
/// </summary>
public class NestedRecordGenerator : INestedRecordGenerator
{
    private readonly ITypeMapper _typeMapper;
    private readonly IDefaultValueFormatter _defaultValueFormatter;

    public NestedRecordGenerator(ITypeMapper typeMapper, IDefaultValueFormatter defaultValueFormatter)
    {
        _typeMapper = typeMapper;
        _defaultValueFormatter = defaultValueFormatter;
    }

    /// <inheritdoc />
    public string Generate(string className, JsonElement properties, JsonElement schemaRoot)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"public record {className}");
        sb.AppendLine("{");

        var propertySigs = new List<string>();
        var innerClasses = new List<string>();
        foreach (var prop in properties.EnumerateObject())
        {
            var propName = NamingHelper.ToPascalCase(prop.Name);
            // Records found inside a nested record are collected here, with an empty prefix, and
            // emitted after it.
            var (csharpType, isNullableType) = _typeMapper.GetCSharpType(prop.Value, propName, innerClasses, new List<string>(), "");
            // Requiredness is looked up by the raw JSON name in the required array of the
            // schemaRoot argument.
            var isRequired = IsRequired(prop.Name, schemaRoot);
            var hasDefault = prop.Value.TryGetProperty("default", out var defaultElement);

            var propSb = new StringBuilder();
            if (prop.Value.TryGetProperty("description", out var description) &&
                description.ValueKind == JsonValueKind.String)
            {
                propSb.AppendLine("    /// <summary>");
                // A multi-line description stays inside the doc comment, because each line break
                // is replaced by a newline plus the indented /// prefix.
                propSb.AppendLine($"    /// {description.GetString()!.ReplaceLineEndings(Environment.NewLine + "    /// ")}");
                propSb.AppendLine("    /// </summary>");
            }

            propSb.AppendLine($"    [JsonPropertyName(\"{prop.Name}\")]");
            propSb.Append("    public ");
            // Check if property is required: must be in 'required' array, non-nullable and have no default value
            var isRequiredForCode = isRequired && !isNullableType && !hasDefault;
            if (isRequiredForCode)
            {
                propSb.Append("required ");
            }

            propSb.Append($"{csharpType} {propName} {{ get; init; }}");

            if (hasDefault)
            {
                // No enum type name is passed, since this generator registers no enums. A null
                // from the formatter leaves the property with no initializer at all.
                var defaultValue = _defaultValueFormatter.Format(defaultElement, csharpType, null);
                if (defaultValue != null)
                {
                    propSb.Append($" = {defaultValue};");
                }
            }
            else if (isNullableType)
            {
                // A nullable property without a default is explicitly initialized to null.
                propSb.Append(" = null;");
            }

            propertySigs.Add(propSb.ToString());
        }

        sb.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, propertySigs));
        sb.AppendLine("}");
        foreach (var innerClass in innerClasses)
        {
            sb.AppendLine();
            sb.Append(innerClass);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Checks if a property is required based on the schema's required array.
    /// </summary>
    private bool IsRequired(string propertyName, JsonElement schemaRoot)
    {
        if (schemaRoot.TryGetProperty("required", out var requiredArray) &&
            requiredArray.ValueKind == JsonValueKind.Array)
        {
            // A missing or non-array required entry means optional. GetString throws on an entry
            // that is neither a string nor null.
            return requiredArray.EnumerateArray().Any(r => r.GetString() == propertyName);
        }

        return false;
    }
}
