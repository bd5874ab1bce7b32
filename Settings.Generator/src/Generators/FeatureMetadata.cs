/*
 * Holds one feature's name, version, class name and allowed scope keys; every property must be set
 * when it is created.
 */
using Microsoft.Extensions.Logging;
using Settings.Server.Grpc.Management.Contracts;
using System.Text.Json;

namespace Settings.Generator.Generators;

public record FeatureMetadata
{
    public required string FeatureName { get; init; }
    public required int Version { get; init; }
    public required string ClassName { get; init; }
    /// <summary>
    /// Only the list reference is fixed; its items can still be added or removed afterward.
    /// </summary>
    public required List<string> AllowedScopeKeys { get; init; }
}
