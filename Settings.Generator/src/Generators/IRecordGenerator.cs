/*
 * Contract for turning one feature schema into C# record source, with an enum registry and nested
 * class names passed in by the caller.
 */
using System.Text.Json;

namespace Settings.Generator.Generators;

public interface IRecordGenerator
{
    string Generate(FeatureSchemaInfo featureSchema, JsonElement schemaRoot, string namespaceName,
        Dictionary<string, (List<string> Values, string FeatureName)> generatedEnums,
        string currentFeatureName, List<string> nestedClassNames);
}
