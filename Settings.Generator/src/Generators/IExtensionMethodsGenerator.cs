/*
 * Contract for producing extension-method source from feature metadata in a namespace.
 */
namespace Settings.Generator.Generators;

public interface IExtensionMethodsGenerator
{
    string Generate(List<FeatureMetadata> features, string namespaceName);
}
