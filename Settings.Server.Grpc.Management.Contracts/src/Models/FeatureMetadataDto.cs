using ProtoBuf;
using System.Collections.Generic;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Metadata for feature registration
/// </summary>
[ProtoContract]
public record FeatureMetadataDto
{
    /// <summary>
    /// Namespace identifier
    /// </summary>
    [ProtoMember(1)]
    public required string Namespace { get; init; }

    /// <summary>
    /// Scope configuration
    /// </summary>
    [ProtoMember(2)]
    public required ScopeConfigurationDto ScopeConfig { get; init; }

    /// <summary>
    /// Optional tags for categorization
    /// </summary>
    [ProtoMember(3)]
    public List<string> Tags { get; init; } = [];

    /// <summary>
    /// Feature owner
    /// </summary>
    [ProtoMember(4)]
    public string? Owner { get; init; }

    /// <summary>
    /// Human-readable description
    /// </summary>
    [ProtoMember(5)]
    public string? Description { get; init; }
}
