namespace Settings.Generator;

/// <summary>
/// Options for schema generation
/// </summary>
public class GenerationOptions
{
    /// <summary>
    /// This is a required member, so every object initializer must set it or compilation fails.
    /// </summary>
    public required string PackageName { get; set; }
    public string Namespace { get; set; } = "BRINENOR.Settings.Generated";
    public string PackageVersion { get; set; } = "1.0.0";
    public string Author { get; set; } = "BRINENOR Settings Generator";
    public string Description { get; set; } = "Generated configuration classes";
    public string OutputDirectory { get; set; } = "./generated";
    /// <summary>
    /// The generator only produces a PackagePath when this is true; with it false, only the project
    /// is built.
    /// </summary>
    public bool CreateNuGetPackage { get; set; } = true;
    /// <summary>
    /// Version of the Settings.Client.* package references; null keeps "1.0.*".
    /// </summary>
    public string? BasePackagesVersion { get; set; }
}
