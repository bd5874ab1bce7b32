using ProtoBuf;
using System.Collections.Generic;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// DTO for feature registration with schema and migrations
/// </summary>
[ProtoContract]
public record FeatureRegistrationDto
{
    /// <summary>
    /// Feature name
    /// </summary>
    [ProtoMember(1)]
    public required string FeatureName { get; init; }

    /// <summary>
    /// JSON Schema content (inline, not file path)
    /// </summary>
    [ProtoMember(2)]
    public required string JsonSchema { get; init; }

    /// <summary>
    /// Migrations for the feature
    /// </summary>
    [ProtoMember(3)]
    public required List<MigrationDto> Migrations { get; init; }

    /// <summary>
    /// Feature metadata
    /// </summary>
    [ProtoMember(4)]
    public required FeatureMetadataDto Metadata { get; init; }
}
