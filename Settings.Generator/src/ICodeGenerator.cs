namespace Settings.Generator;

/// <summary>
/// Interface for code generation operations.
/// </summary>
public interface ICodeGenerator
{
    /// <summary>
    /// Generates a complete class library project with models, providers, and feature settings.
    /// </summary>
    /// <param name="schemas">Array of feature schemas to process</param>
    /// <param name="options">Generation options including namespace and output settings</param>
    /// <returns>A task representing the asynchronous operation, containing the generation result</returns>
    Task<GenerationResult> GenerateProjectAsync(FeatureSchemaInfo[] schemas, GenerationOptions options);
}
