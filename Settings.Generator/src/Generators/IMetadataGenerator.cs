/*
 * Contract for producing feature metadata source from a list of features.
 */
namespace Settings.Generator.Generators;

public interface IMetadataGenerator
{
    string Generate(List<FeatureMetadata> features, string namespaceName);
}
