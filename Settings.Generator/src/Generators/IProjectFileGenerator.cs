/*
 * Contract for writing a project file for generated sources into a directory.
 */
namespace Settings.Generator.Generators;

public interface IProjectFileGenerator
{
    Task CreateAsync(string outputDir, string packageName, GenerationOptions options, List<string> generatedFiles);
}
