/*
 * Generates C# source for a static SettingsClientExtensions class of ISettingsClient extension
 * methods. Generate opens the class and hands each feature to GenerateFeatureExtensions, which
 * makes two passes over the feature's scope keys. The first pass emits a typed getter per key that
 * calls GetFeatureSettingsAsync with the feature's name, version and class. The second emits a
 * selector overload per key that calls that getter by name and projects its result. Both passes
 * skip the same keys, so every selector overload has a matching getter.
 */
using System.Text;
using Settings.Generator.Utils;

namespace Settings.Generator.Generators;

public class ExtensionMethodsGenerator : IExtensionMethodsGenerator
{
    public string Generate(List<FeatureMetadata> features, string namespaceName)
    {
        var sb = new StringBuilder();
        
        sb.AppendLine("using Settings.Client.Abstractions;");
        sb.AppendLine($"using {namespaceName}.Models;");
        sb.AppendLine();
        sb.AppendLine($"namespace {namespaceName};");
        sb.AppendLine();
        sb.AppendLine("public static class SettingsClientExtensions");
        sb.AppendLine("{");
        
        foreach (var feature in features)
        {
            GenerateFeatureExtensions(sb, feature);
        }
        
        sb.AppendLine("}");
        
        return sb.ToString();
    }

    private void GenerateFeatureExtensions(StringBuilder sb, FeatureMetadata feature)
    {
        var featurePascalCase = NamingHelper.ToPascalCase(feature.FeatureName);
        var className = feature.ClassName;
        // The count includes "global", so keys ["global", "tenant"] give the tenant methods a
        // mergeHierarchy parameter. The key "tenant" alone gives none, and the getter always
        // passes true.
        var hasMultipleScopeKeys = feature.AllowedScopeKeys.Count > 1;
        
        foreach (var scopeKey in feature.AllowedScopeKeys)
        {
            // Global scope, matched case-insensitively, gets no method, so a feature whose only
            // key is global emits nothing.
            if (scopeKey.Equals("global", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            
            var scopeKeyPascalCase = NamingHelper.ToPascalCase(scopeKey);
            // The raw key forms the parameter name: feature "billing-limits" with key "tenant"
            // gives GetBillingLimitsSettingsByTenantAsync(this ISettingsClient client, string
            // tenantId, ...).
            var scopeParamName = scopeKey + "Id";
            
            sb.AppendLine($"    public static async Task<{className}?> Get{featurePascalCase}SettingsBy{scopeKeyPascalCase}Async(");
            sb.AppendLine($"        this ISettingsClient client,");
            sb.AppendLine($"        string {scopeParamName},");
            if (hasMultipleScopeKeys)
            {
                sb.AppendLine($"        bool mergeHierarchy = true,");
            }
            sb.AppendLine($"        CancellationToken ct = default)");
            sb.AppendLine("    {");
            sb.AppendLine($"        var result = await client.GetFeatureSettingsAsync<{className}>(");
            sb.AppendLine($"            feature: \"{feature.FeatureName}\",");
            sb.AppendLine($"            scopeKey: \"{scopeKey}\",");
            sb.AppendLine($"            scopeValue: {scopeParamName},");
            sb.AppendLine($"            version: {feature.Version},");
            sb.AppendLine($"            jsonOptions: null,");
            if (hasMultipleScopeKeys)
            {
                sb.AppendLine($"            mergeHierarchy: mergeHierarchy,");
            }
            else
            {
                sb.AppendLine($"            mergeHierarchy: true,");
            }
            sb.AppendLine($"            cancellationToken: ct);");
            sb.AppendLine();
            // A result that is not successful reaches the caller as null.
            sb.AppendLine($"        return result.IsSuccess ? result.Value : null;");
            sb.AppendLine("    }");
            sb.AppendLine();
        }
        
        foreach (var scopeKey in feature.AllowedScopeKeys)
        {
            if (scopeKey.Equals("global", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            
            var scopeKeyPascalCase = NamingHelper.ToPascalCase(scopeKey);
            var scopeParamName = scopeKey + "Id";
            
            sb.AppendLine($"    public static async Task<TResult?> Get{featurePascalCase}SettingsBy{scopeKeyPascalCase}Async<TResult>(");
            sb.AppendLine($"        this ISettingsClient client,");
            sb.AppendLine($"        string {scopeParamName},");
            sb.AppendLine($"        Func<{className}, TResult> selector,");
            if (hasMultipleScopeKeys)
            {
                sb.AppendLine($"        bool mergeHierarchy = true,");
            }
            sb.AppendLine($"        CancellationToken ct = default)");
            sb.AppendLine("    {");
            // This argument list must mirror the getter's parameters from the first pass,
            // including whether mergeHierarchy exists, or the generated call would not bind.
            var paramsList = hasMultipleScopeKeys 
                ? $"{scopeParamName}, mergeHierarchy, ct"
                : $"{scopeParamName}, ct";
            sb.AppendLine($"        var settings = await client.Get{featurePascalCase}SettingsBy{scopeKeyPascalCase}Async({paramsList});");
            // A null getter result skips the selector and returns default(TResult).
            sb.AppendLine($"        return settings != null ? selector(settings) : default;");
            sb.AppendLine("    }");
            sb.AppendLine();
        }
    }
}
