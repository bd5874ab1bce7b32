using Settings.Client.Management;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.Generator;

/// <summary>
/// Downloads feature schemas from a settings server via gRPC.
/// </summary>
public class FeatureSchemaDownloader : IFeatureSchemaDownloader
{
    /// <summary>
    /// Downloads feature schemas from the specified server.
    /// </summary>
    public async Task<FeatureSchemaInfo[]> DownloadAsync(
        string environment,
        string serverUrl,
        string[]? featureFilter = null)
    {
        try
        {
            // The client is disposed when the method returns; no logger is passed.
            using var client = new SettingsManagementClient(
                serverUrl: serverUrl,
                logger: null);

            // Get all features from the server
            var response = await client.GetFeaturesAsync(environment);

            // A failure the server reports and an empty feature list are both returned as an
            // empty array, indistinguishable to the caller; a call that throws is thrown on.
            if (!response.IsSuccess || response.Features.Count == 0)
            {
                return [];
            }

            var downloadedSchemas = response.Features
                .Select(schema => new FeatureSchemaInfo
                {
                    FeatureName = schema.FeatureName,
                    Version = schema.Version.ToString(),
                    SchemaJson = schema.SchemaJson,
                    Metadata = new Dictionary<string, object?>
                    {
                        ["environment"] = schema.Environment,
                        ["registeredAt"] = schema.RegisteredAt,
                        ["schemaVersion"] = schema.Version,
                        ["allowedScopeKeys"] = schema.AllowedScopeKeys,
                        ["tags"] = schema.Tags,
                        ["owner"] = schema.Owner ?? string.Empty,
                        ["description"] = schema.Description ?? string.Empty
                    }
                })
                .ToList();

            // Apply feature filter if specified
            if (featureFilter is { Length: > 0 })
            {
                // Matching is exact and case-sensitive against FeatureName.
                downloadedSchemas = downloadedSchemas
                    .Where(s => featureFilter.Contains(s.FeatureName))
                    .ToList();
            }

            return downloadedSchemas.ToArray();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to download feature schemas from {serverUrl}: {ex.Message}", ex);
        }
    }
}
