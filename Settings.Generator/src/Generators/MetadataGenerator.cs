/*
 * Emits C# source for an internal static FeaturesMetadata class whose Features array holds one
 * FeatureInfo initializer per feature, in input order. The FeatureInfo record is emitted in the
 * same text, so the generated code can read each feature's name, version, class name and scope
 * keys as constants.
 */
using System.Text;
using Settings.Generator.Utils;

namespace Settings.Generator.Generators;

public class MetadataGenerator : IMetadataGenerator
{
    public string Generate(List<FeatureMetadata> features, string namespaceName)
    {
        var sb = new StringBuilder();
        
        sb.AppendLine($"namespace {namespaceName};");
        sb.AppendLine();
        sb.AppendLine("internal static class FeaturesMetadata");
        sb.AppendLine("{");
        sb.AppendLine("    public static readonly FeatureInfo[] Features = new[]");
        sb.AppendLine("    {");
        
        for (int i = 0; i < features.Count; i++)
        {
            var feature = features[i];
            sb.AppendLine("        new FeatureInfo");
            sb.AppendLine("        {");
            // Names and scope keys are written as quoted literals and Version as a bare number. A
            // non-empty key list is joined with a quote-comma-quote separator inside outer quotes,
            // so ["global", "tenant"] becomes new[] { "global", "tenant" }.
            sb.AppendLine($"            FeatureName = \"{feature.FeatureName}\",");
            sb.AppendLine($"            Version = {feature.Version},");
            sb.AppendLine($"            ClassName = \"{feature.ClassName}\",");
            // An empty scope key list gives an empty array.
            sb.AppendLine($"            AllowedScopeKeys = {(feature.AllowedScopeKeys.Count == 0 ? "Array.Empty<string>()" : $"new[] {{ \"{string.Join("\", \"", feature.AllowedScopeKeys)}\" }}")}");
            sb.Append("        }");
            // Every initializer except the last is followed by a comma.
            if (i < features.Count - 1)
            {
                sb.AppendLine(",");
            }
            else
            {
                sb.AppendLine();
            }
        }
        
        sb.AppendLine("    };");
        sb.AppendLine("}");
        sb.AppendLine();
        // All four properties are required, which holds here because each initializer above sets
        // every one of them.
        sb.AppendLine("internal record FeatureInfo");
        sb.AppendLine("{");
        sb.AppendLine("    public required string FeatureName { get; init; }");
        sb.AppendLine("    public required int Version { get; init; }");
        sb.AppendLine("    public required string ClassName { get; init; }");
        sb.AppendLine("    public required string[] AllowedScopeKeys { get; init; }");
        sb.AppendLine("}");
        
        return sb.ToString();
    }
}
