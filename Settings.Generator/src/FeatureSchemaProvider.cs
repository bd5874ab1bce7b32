using Settings.Client.Management;

namespace Settings.Generator;

/// <summary>
/// Provides feature schemas from the server via gRPC.
/// </summary>
public class FeatureSchemaProvider : IFeatureSchemaProvider
{
    /// <summary>
    /// Returns an empty array when the server reports a failure or no features; an exception while
    /// fetching or mapping is thrown on with its cause.
    /// </summary>
    public async Task<FeatureSchemaInfo[]> GetAllAsync(string environment, string serverUrl, string[]? featureFilter = null)
    {
        try
        {
            using var client = new SettingsManagementClient(serverUrl, null);

            var response = await client.GetFeaturesAsync(environment);

            if (!response.IsSuccess || response.Features.Count == 0)
            {
                return Array.Empty<FeatureSchemaInfo>();
            }

            // Metadata keeps the numeric version while Version holds its string form, which
            // RecordGenerator parses back with int.Parse.
            var schemas = response.Features.Select(schema => new FeatureSchemaInfo
            {
                FeatureNamespace = schema.FeatureNamespace,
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

            // Filter by feature names if specified
            if (featureFilter is { Length: > 0 })
            {
                // The filter matches FeatureName exactly and is case-sensitive; names absent from
                // the server are silently ignored.
                schemas = schemas.Where(s => featureFilter.Contains(s.FeatureName)).ToList();
            }

            return schemas.ToArray();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to get feature schemas from {serverUrl}: {ex.Message}", ex);
        }
    }
}
