/*
 * Contract for turning schemas and generation options into a generated project and its result.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Settings.Generator.Generators;
using Settings.Generator.TypeMapping;

namespace Settings.Generator;

public interface ISchemaGenerator
{
    Task<GenerationResult> GenerateProjectAsync(SchemaInfo[] schemas, GenerationOptions options);
}
