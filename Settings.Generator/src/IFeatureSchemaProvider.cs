namespace Settings.Generator;

/// <summary>
/// Provides feature schemas from the server.
/// </summary>
public interface IFeatureSchemaProvider
{
    /// <summary>
    /// featureFilter null or empty returns every schema for the environment.
    /// </summary>
    Task<FeatureSchemaInfo[]> GetAllAsync(string environment, string serverUrl, string[]? featureFilter = null);
}
