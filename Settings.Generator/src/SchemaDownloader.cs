using Settings.Client.Management;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Settings.Generator;

public class SchemaDownloader : ISchemaDownloader
{
    /// <summary>
    /// Returns null instead of throwing when the server reports a failure, no feature comes back,
    /// or any exception occurs.
    /// </summary>
    public async Task<SchemaInfo> DownloadSchemaAsync(string featureName, string version, string environment, string serverUrl)
    {
        try
        {
            // A new client is created and disposed on every call; no connection is reused between
            // calls.
            using var client = new SettingsManagementClient(serverUrl);

            // Convert version string to int to avoid ambiguity (1.0 vs 100)
            int? versionInt = null;
            // A version that does not parse as an integer, such as "1.0", becomes null and is sent
            // with no version at all.
            if (int.TryParse(version, out var parsedVersion))
            {
                versionInt = parsedVersion;
            }

            var response = await client.GetFeatureAsync(featureName, environment, versionInt);

            if (!response.IsSuccess || response.Feature == null)
            {
                // The null-forgiving operator hides this null from callers, even though the
                // declared return type is non-nullable.
                return null!;
            }

            var schema = response.Feature;
            return new SchemaInfo
            {
                FeatureName = schema.FeatureName,
                Version = schema.Version.ToString(),
                SchemaJson = schema.SchemaJson,
                Metadata = new Dictionary<string, object>
                {
                    ["environment"] = schema.Environment,
                    ["registeredAt"] = schema.RegisteredAt,
                    ["schemaVersion"] = schema.Version,
                    ["allowedScopeKeys"] = schema.AllowedScopeKeys,
                    ["tags"] = schema.Tags,
                    ["owner"] = schema.Owner ?? string.Empty,
                    ["description"] = schema.Description ?? string.Empty
                }
            };
        }
        catch (Exception)
        {
            return null!;
        }
    }

    /// <summary>
    /// Always returns an array and never null: it is empty when the server reports a failure, on an
    /// empty environment, or when nothing matches the filter; an exception is thrown on with its
    /// cause.
    /// </summary>
    public async Task<SchemaInfo[]> DownloadSchemasAsync(string environment, string serverUrl, string[]? featureFilter = null)
    {
        try
        {
            using var client = new SettingsManagementClient(serverUrl);

            // Get all features from the environment
            var response = await client.GetFeaturesAsync(environment);

            // A failure the server reports and an environment with no features look the same to
            // the caller, because both return an empty array.
            if (!response.IsSuccess || response.Features.Count == 0)
            {
                return Array.Empty<SchemaInfo>();
            }

            // Convert to SchemaInfo[]
            var schemas = response.Features.Select(schema => new SchemaInfo
            {
                FeatureName = schema.FeatureName,
                Version = schema.Version.ToString(),
                SchemaJson = schema.SchemaJson,
                Metadata = new Dictionary<string, object>
                {
                    ["environment"] = schema.Environment,
                    ["registeredAt"] = schema.RegisteredAt,
                    ["schemaVersion"] = schema.Version,
                    ["allowedScopeKeys"] = schema.AllowedScopeKeys,
                    ["tags"] = schema.Tags,
                    ["owner"] = schema.Owner ?? string.Empty,
                    ["description"] = schema.Description ?? string.Empty
                }
            }).ToList();

            // Apply feature filter if specified
            if (featureFilter != null && featureFilter.Length > 0)
            {
                // Names are matched exactly and case-sensitively, duplicate names in the filter
                // have no effect, and output keeps the server's order.
                schemas = schemas.Where(s => featureFilter.Contains(s.FeatureName)).ToList();
            }

            return schemas.ToArray();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to download schemas from {serverUrl}: {ex.Message}", ex);
        }
    }
}
