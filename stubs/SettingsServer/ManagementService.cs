// Stand-in for the settings server: answers the management calls the CLI makes from state held in
// memory for the life of the process. Not the real server.
using System.Text.Json;
using Settings.Server.Grpc.Management.Contracts.Models;
using Settings.Server.Grpc.Management.Contracts.Services;

namespace Settings.Server.Stub;

/// <summary>
/// In-memory environments and feature schema versions behind the configuration, features and
/// migrations services.
/// </summary>
public class ManagementService : IConfigurationService, IFeaturesService, IMigrationsService
{
    private readonly object _lock = new();
    private readonly Dictionary<string, (string DisplayName, bool IsDeleted)> _environments = [];
    private readonly Dictionary<(string Environment, string FeatureName), List<FeatureVersion>> _features = [];

    private record FeatureVersion(int Version, string SchemaJson, FeatureMetadataDto? Metadata, string FeatureId, DateTimeOffset RegisteredAt);

    public Task<ApplyConfigurationResponse> ApplyConfigurationAsync(ApplyConfigurationRequest request)
    {
        // Protobuf sends an empty list as null.
        var environments = request.Environments ?? [];
        int added = 0, updated = 0, deleted = 0, restored = 0, unchanged = 0;
        lock (_lock)
        {
            foreach (var environment in environments)
            {
                if (!_environments.TryGetValue(environment.Code, out var held)) added++;
                else if (held.IsDeleted) restored++;
                else if (held.DisplayName != environment.DisplayName) updated++;
                else unchanged++;
                _environments[environment.Code] = (environment.DisplayName, false);
            }

            foreach (var (code, held) in _environments.ToList())
            {
                if (!held.IsDeleted && environments.All(e => e.Code != code))
                {
                    _environments[code] = held with { IsDeleted = true };
                    deleted++;
                }
            }
        }

        return Task.FromResult(new ApplyConfigurationResponse
        {
            IsSuccess = true,
            Message = "Configuration applied",
            EnvironmentsSync = new EnvironmentsSync
            {
                Added = added, Updated = updated, Deleted = deleted, Restored = restored, Unchanged = unchanged
            }
        });
    }

    public Task<ExportConfigurationResponse> ExportConfigurationAsync(ExportConfigurationRequest request)
    {
        lock (_lock)
        {
            var environments = _environments
                .Where(e => request.IncludeDeleted || !e.Value.IsDeleted)
                .Select(e => new EnvironmentDto { Code = e.Key, DisplayName = e.Value.DisplayName })
                .ToList();
            return Task.FromResult(new ExportConfigurationResponse
            {
                IsSuccess = true,
                Message = $"Exported {environments.Count} environment(s)",
                Environments = environments
            });
        }
    }

    public Task<RegisterFeaturesResponse> BatchRegisterAsync(RegisterFeaturesRequest request)
    {
        var results = new List<FeatureRegistrationResult>();
        lock (_lock)
        {
            foreach (var feature in request.Features ?? [])
            {
                var key = (request.Environment, feature.FeatureName);
                if (!_features.TryGetValue(key, out var versions))
                {
                    _features[key] = versions = [];
                }

                var latest = versions.LastOrDefault();
                if (latest?.SchemaJson == feature.JsonSchema)
                {
                    versions[^1] = latest with { Metadata = feature.Metadata };
                }
                else
                {
                    versions.Add(new FeatureVersion((latest?.Version ?? 0) + 1, feature.JsonSchema, feature.Metadata,
                        latest?.FeatureId ?? Guid.NewGuid().ToString(), DateTimeOffset.UtcNow));
                }

                var registered = versions[^1];
                results.Add(new FeatureRegistrationResult
                {
                    IsSuccess = true,
                    Message = registered.Version == latest?.Version
                        ? $"Schema unchanged, version {registered.Version} kept"
                        : $"Registered version {registered.Version}",
                    FeatureName = feature.FeatureName,
                    Version = registered.Version,
                    FeatureId = registered.FeatureId
                });
            }
        }

        return Task.FromResult(new RegisterFeaturesResponse
        {
            IsSuccess = true,
            Message = $"Registered {results.Count} feature(s)",
            Results = results
        });
    }

    public Task<GetFeatureResponse> GetAsync(GetFeatureRequest request)
    {
        lock (_lock)
        {
            _features.TryGetValue((request.Environment, request.FeatureName), out var versions);
            var found = request.Version is null
                ? versions?.LastOrDefault()
                : versions?.FirstOrDefault(v => v.Version == request.Version);
            return Task.FromResult(found is null
                ? new GetFeatureResponse
                {
                    IsSuccess = false,
                    Message = $"Feature '{request.FeatureName}' version {request.Version?.ToString() ?? "latest"} not found in environment '{request.Environment}'"
                }
                : new GetFeatureResponse
                {
                    IsSuccess = true,
                    Message = $"Feature '{request.FeatureName}' version {found.Version}",
                    Feature = ToInfo(request.Environment, request.FeatureName, found)
                });
        }
    }

    public Task<GetFeaturesResponse> GetAllAsync(GetFeaturesRequest request)
    {
        lock (_lock)
        {
            var features = _features
                .Where(f => f.Key.Environment == request.Environment)
                .Select(f => ToInfo(f.Key.Environment, f.Key.FeatureName, f.Value[^1]))
                .ToList();
            return Task.FromResult(new GetFeaturesResponse
            {
                IsSuccess = true,
                Message = $"Found {features.Count} feature(s)",
                Features = features
            });
        }
    }

    public Task<GenerateMigrationResponse> GenerateMigrationAsync(GenerateMigrationRequest request)
    {
        string? registeredSchema;
        lock (_lock)
        {
            registeredSchema = _features.TryGetValue((request.Environment, request.FeatureName), out var versions)
                ? versions[^1].SchemaJson
                : null;
        }

        Dictionary<string, JsonElement> current, registered;
        try
        {
            current = Properties(request.JsonSchema);
            registered = registeredSchema is null ? [] : Properties(registeredSchema);
        }
        catch (JsonException ex)
        {
            return Task.FromResult(new GenerateMigrationResponse { IsSuccess = false, Message = $"Invalid schema JSON: {ex.Message}" });
        }

        var up = new List<MigrationOperationDto>();
        var down = new List<MigrationOperationDto>();
        foreach (var (name, property) in current.Where(p => !registered.ContainsKey(p.Key)))
        {
            up.Add(AddField(name, property));
            down.Insert(0, RemoveField(name));
        }

        foreach (var (name, property) in registered.Where(p => !current.ContainsKey(p.Key)))
        {
            up.Add(RemoveField(name));
            down.Insert(0, AddField(name, property));
        }

        if (up.Count == 0)
        {
            return Task.FromResult(new GenerateMigrationResponse
            {
                IsSuccess = false,
                Message = $"No changes detected for feature '{request.FeatureName}' in environment '{request.Environment}'"
            });
        }

        var migrationId = $"{DateTime.UtcNow:yyyyMMddHHmmss}_{Guid.NewGuid().ToString("N")[..8]}";
        return Task.FromResult(new GenerateMigrationResponse
        {
            IsSuccess = true,
            Message = $"{up.Count} change(s) detected",
            MigrationId = migrationId,
            Migration = new MigrationDto { MigrationId = migrationId, UpOperations = up, DownOperations = down }
        });
    }

    private static FeatureInfoDto ToInfo(string environment, string featureName, FeatureVersion version) => new()
    {
        FeatureNamespace = version.Metadata?.Namespace ?? string.Empty,
        FeatureName = featureName,
        Environment = environment,
        SchemaJson = version.SchemaJson,
        Version = version.Version,
        RegisteredAt = version.RegisteredAt.ToString("O"),
        AllowedScopeKeys = version.Metadata?.ScopeConfig?.Scopes?.Select(s => s.Key).ToList() ?? [],
        Tags = version.Metadata?.Tags ?? [],
        Owner = version.Metadata?.Owner,
        Description = version.Metadata?.Description
    };

    private static Dictionary<string, JsonElement> Properties(string schemaJson)
    {
        using var document = JsonDocument.Parse(schemaJson);
        return document.RootElement.TryGetProperty("properties", out var properties)
            ? properties.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone())
            : [];
    }

    private static MigrationOperationDto AddField(string name, JsonElement property) => new()
    {
        Type = "AddField",
        FieldName = name,
        FieldType = Text(property, "type"),
        Format = Text(property, "format"),
        FieldDescription = Text(property, "description"),
        EnumValues = property.TryGetProperty("enum", out var values) && values.ValueKind == JsonValueKind.Array
            ? values.EnumerateArray().Select(v => v.ToString()).ToList()
            : null,
        DefaultValue = property.TryGetProperty("default", out var value) ? DefaultValue(value) : null
    };

    private static MigrationOperationDto RemoveField(string name) => new() { Type = "RemoveField", FieldName = name };

    private static string? Text(JsonElement property, string name) =>
        property.TryGetProperty(name, out var value) ? value.ToString() : null;

    private static DefaultValueDto? DefaultValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => new DefaultValueDto { StringValue = value.GetString() },
        JsonValueKind.Number when value.TryGetInt32(out var number) => new DefaultValueDto { IntValue = number },
        JsonValueKind.Number => new DefaultValueDto { DoubleValue = value.GetDouble() },
        JsonValueKind.True or JsonValueKind.False => new DefaultValueDto { BoolValue = value.GetBoolean() },
        _ => null
    };
}
