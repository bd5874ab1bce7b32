namespace Settings.Generator;

/// <summary>
/// Interface for downloading feature schemas from settings server.
/// </summary>
public interface IFeatureSchemaDownloader
{
    /// <summary>
    /// Downloads feature schemas from the specified server.
    /// </summary>
    /// <param name="environment">Environment name to download from</param>
    /// <param name="serverUrl">Server URL</param>
    /// <param name="featureFilter">Optional list of feature names to filter</param>
    /// <returns>Array of downloaded feature schemas</returns>
    Task<FeatureSchemaInfo[]> DownloadAsync(
        string environment,
        string serverUrl,
        string[]? featureFilter = null);
}
