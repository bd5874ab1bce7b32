/*
 * Contract for turning an enum name and raw values into C# source.
 */
namespace Settings.Generator.Generators;

public interface IEnumGenerator
{
    string Generate(string enumName, List<string> enumValues, string namespaceName);
}
