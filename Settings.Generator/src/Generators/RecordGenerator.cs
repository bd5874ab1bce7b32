/*
 * Builds the C# source of one settings record from the schema's "properties" object. A first pass
 * registers top-level string enums in the caller's shared dictionary and decides whether the file
 * must import the Enums namespace. A second pass hands each property to the property generator,
 * which also collects nested type definitions that are appended after the record. The record
 * carries a FeatureSettings attribute holding the qualified feature name and its integer version.
 */
using System.Text;
using System.Text.Json;
using Settings.Generator.Utils;

namespace Settings.Generator.Generators;

/// <summary>
/// Generates C# record code from feature schema by delegating to the property generator.
/// </summary>
public class RecordGenerator : IRecordGenerator
{
    private readonly IPropertyGenerator _propertyGenerator;

    public RecordGenerator(IPropertyGenerator propertyGenerator)
    {
        _propertyGenerator = propertyGenerator;
    }

    public string Generate(FeatureSchemaInfo featureSchema, JsonElement schemaRoot,
        string namespaceName,
        Dictionary<string, (List<string> Values, string FeatureName)> generatedEnums,
        string currentFeatureName, List<string> nestedClassNames)
    {
        var className = $"{featureSchema.FeatureName.ToPascalCase()}Settings";

        if (!schemaRoot.TryGetProperty("properties", out var properties))
        {
            // A schema without "properties" yields a bare record line with no usings and no
            // FeatureSettings attribute.
            return $"namespace {namespaceName};{Environment.NewLine}{Environment.NewLine}public record {className};";
        }

        // Filled by the property generator and written after the record's closing brace.
        var nestedDefinitions = new List<string>();
        // Set by any top-level enum property, new or shared with an earlier feature, to decide
        // whether this file needs the Enums using directive.
        var hasEnums = false;

        // Determine the nested class context name (same as what property generators will use)
        var nestedClassNamePrefix = currentFeatureName.ToPascalCase();
        // Taken from the schema's own name, while the nested prefix comes from currentFeatureName;
        // both reach the property generator.
        var featurePrefix = featureSchema.FeatureName.ToPascalCase();

        // Pre-generate top-level enums so we can declare the correct using directive
        foreach (var property in properties.EnumerateObject())
        {
            if (!property.Value.TryGetProperty("enum", out var enumElement) ||
                enumElement.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            // Only non-empty strings count, so ["a", 1, ""] gives ["a"].
            var values = enumElement.EnumerateArray()
                .Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : null)
                .Where(e => !string.IsNullOrEmpty(e))
                .Select(e => e!)
                .ToList();

            // An enum with no usable values is skipped and does not make the file import Enums.
            if (values.Count == 0)
            {
                continue;
            }

            hasEnums = true;
            var baseEnumName = property.Name.ToPascalCase();
            var uniqueEnumName = baseEnumName;

            // Handle enum name collisions with prefix
            if (generatedEnums.TryGetValue(baseEnumName, out var existing))
            {
                // The check is order-sensitive. ["A","B"] reuses an existing ["A","B"] enum, but
                // ["B","A"] gets a feature-prefixed name.
                if (existing.Values.SequenceEqual(values))
                {
                    continue;
                }
                uniqueEnumName = $"{nestedClassNamePrefix}{baseEnumName}";
            }

            // If the prefixed name is already registered, the earlier entry is kept and not
            // overwritten.
            if (!generatedEnums.ContainsKey(uniqueEnumName))
            {
                generatedEnums[uniqueEnumName] = (values, currentFeatureName);
            }
        }

        var sb = new StringBuilder();
        sb.AppendLine("using System.Text.Json.Serialization;");
        sb.AppendLine("using Settings.Client.Abstractions;");
        sb.AppendLine();

        if (hasEnums)
        {
            // "App.Models" becomes "App.Enums". A namespace without ".Models" imports itself
            // unchanged.
            sb.AppendLine($"using {namespaceName.Replace(".Models", ".Enums")};");
            sb.AppendLine();
        }

        sb.AppendLine($"namespace {namespaceName};");
        sb.AppendLine();

        // Parse version to int for the attribute
        var versionInt = int.Parse(featureSchema.Version);
        sb.AppendLine($"[FeatureSettings(\"{featureSchema.FeatureNamespace}.{featureSchema.FeatureName}\", {versionInt})]");
        sb.Append($"public record {className}");
        sb.AppendLine();
        sb.AppendLine("{");

        var propertyDefs = new List<string>();
        foreach (var property in properties.EnumerateObject())
        {
            // The enum dictionary and nested lists are shared and may be extended here. A null
            // result means the property emits nothing.
            var propertyDef = _propertyGenerator.Generate(
                property.Name, property.Value, schemaRoot,
                generatedEnums, nestedClassNamePrefix, nestedDefinitions,
                nestedClassNames, featurePrefix);

            if (propertyDef != null)
            {
                propertyDefs.Add(propertyDef);
            }
        }

        // Separates property definitions with one blank line.
        sb.AppendLine(string.Join($"{Environment.NewLine}{Environment.NewLine}", propertyDefs));
        sb.AppendLine("}");

        // Without nested types, the output ends at the record's closing brace.
        if (nestedDefinitions.Count <= 0)
        {
            return sb.ToString();
        }

        sb.AppendLine();
        sb.AppendLine(string.Join($"{Environment.NewLine}{Environment.NewLine}", nestedDefinitions));

        return sb.ToString();
    }
}
