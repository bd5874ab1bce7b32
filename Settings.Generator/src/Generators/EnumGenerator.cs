/*
 * Builds C# source for a file-scoped namespace holding one public enum, with members in input
 * order, each renamed by NamingHelper.ToPascalCase; for example ["low-tier", "high"] gives LowTier
 * and High.
 */
using System.Text;
using Settings.Generator.Utils;

namespace Settings.Generator.Generators;

public class EnumGenerator : IEnumGenerator
{
    public string Generate(string enumName, List<string> enumValues, string namespaceName)
    {
        var sb = new StringBuilder();
        
        sb.AppendLine($"namespace {namespaceName};");
        sb.AppendLine();
        sb.AppendLine($"public enum {enumName}");
        sb.AppendLine("{");
        for (var i = 0; i < enumValues.Count; i++)
        {
            var enumValue = enumValues[i];
            var enumMemberName = NamingHelper.ToPascalCase(enumValue);
            sb.Append($"    {enumMemberName}");
            // Every member except the last gets a trailing comma.
            if (i < enumValues.Count - 1)
            {
                sb.AppendLine(",");
            }
            else
            {
                sb.AppendLine();
            }
        }
        sb.AppendLine("}");
        
        return sb.ToString();
    }
}
