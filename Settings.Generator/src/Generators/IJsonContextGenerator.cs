/*
 * Contract for producing JSON serializer context source for given type names.
 */
namespace Settings.Generator.Generators;

public interface IJsonContextGenerator
{
    string Generate(List<string> allGeneratedClasses, string namespaceName);
}
