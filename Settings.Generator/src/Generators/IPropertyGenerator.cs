using System.Text.Json;

namespace Settings.Generator.Generators;

/// <summary>
/// Interface for generating property signatures for record classes.
/// </summary>
public interface IPropertyGenerator
{
    /// <summary>
    /// Generates a property signature for a record class.
    /// </summary>
    /// <param name="propertyName">The name of the property from the schema</param>
    /// <param name="propertySchema">The schema definition for this property</param>
    /// <param name="schemaRoot">The root schema element for checking required fields</param>
    /// <param name="generatedEnums">Dictionary of enums that have been generated so far</param>
    /// <param name="featurePrefix">Prefix to add to enum names to avoid conflicts</param>
    /// <param name="nestedClasses">List to append any nested class definitions to</param>
    /// <param name="nestedClassNames">List to track nested class names for JSON serialization</param>
    /// <param name="featureClassPrefix">Prefix for naming nested classes</param>
    /// <returns>The generated property signature and definition, or null if the property should be skipped</returns>
    string? Generate(
        string propertyName,
        JsonElement propertySchema,
        JsonElement schemaRoot,
        Dictionary<string, (List<string> Values, string FeatureName)> generatedEnums,
        string featurePrefix,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix);
}
