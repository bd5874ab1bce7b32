using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Request to generate a migration preview
/// </summary>
[ProtoContract]
public record GenerateMigrationRequest
{
    /// <summary>
    /// Feature name to compare against existing schema
    /// </summary>
    [ProtoMember(1)]
    public required string FeatureName { get; init; }

    /// <summary>
    /// Target environment
    /// </summary>
    [ProtoMember(2)]
    public required string Environment { get; init; }

    /// <summary>
    /// New schema JSON to compare against existing
    /// </summary>
    [ProtoMember(3)]
    public required string JsonSchema { get; init; }
}
