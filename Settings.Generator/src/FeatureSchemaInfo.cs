namespace Settings.Generator;

/// <summary>
/// Feature schema information.
/// </summary>
public class FeatureSchemaInfo
{
    /// <summary>
    /// Feature namespace.
    /// </summary>
    public string FeatureNamespace { get; set; } = string.Empty;

    /// <summary>
    /// Feature name.
    /// </summary>
    public string FeatureName { get; set; } = string.Empty;

    /// <summary>
    /// Schema version.
    /// </summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// JSON Schema definition.
    /// </summary>
    public string SchemaJson { get; set; } = string.Empty;

    /// <summary>
    /// Additional metadata.
    /// </summary>
    public Dictionary<string, object?> Metadata { get; set; } = [];
}
