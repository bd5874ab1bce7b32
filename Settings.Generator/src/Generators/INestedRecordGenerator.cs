using System.Text.Json;

namespace Settings.Generator.Generators;

/// <summary>
/// Interface for generating nested record classes for object-type properties.
/// </summary>
public interface INestedRecordGenerator
{
    /// <summary>
    /// Generates a nested record class from an object-type property schema.
    /// </summary>
    /// <param name="className">The name for the nested class</param>
    /// <param name="properties">The object properties to generate</param>
    /// <param name="schemaRoot">The root schema element for checking required fields</param>
    /// <returns>The generated record class code</returns>
    string Generate(string className, JsonElement properties, JsonElement schemaRoot);
}
