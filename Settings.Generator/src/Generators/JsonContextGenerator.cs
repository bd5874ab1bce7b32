/*
 * Emits C# source for a System.Text.Json source-generation context, SettingsJsonContext,
 * configured for camel-case, non-indented output. It adds one JsonSerializable attribute per
 * listed type, so those types serialize through generated metadata.
 */
using System.Linq;
using System.Text;

namespace Settings.Generator.Generators;

public class JsonContextGenerator : IJsonContextGenerator
{
    public string Generate(List<string> allGeneratedClasses, string namespaceName)
    {
        var sb = new StringBuilder();
        
        sb.AppendLine("using System.Text.Json.Serialization;");
        sb.AppendLine($"using {namespaceName}.Models;");
        sb.AppendLine();
        sb.AppendLine($"namespace {namespaceName};");
        sb.AppendLine();
        sb.AppendLine("[JsonSourceGenerationOptions(WriteIndented = false, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]");
        
        // Distinct drops repeated type names, compared ordinally and case-sensitively, so each
        // name gets a single attribute.
        foreach (var csharpType in allGeneratedClasses.Distinct())
        {
            sb.AppendLine($"[JsonSerializable(typeof({csharpType}))]");
        }
        
        sb.AppendLine("internal partial class SettingsJsonContext : JsonSerializerContext");
        sb.AppendLine("{");
        sb.AppendLine("}");
        
        return sb.ToString();
    }
}
