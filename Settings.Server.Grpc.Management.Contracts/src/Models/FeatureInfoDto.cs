using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// DTO representing a feature for management UI
/// Combines database feature info with latest schema version
/// </summary>
[ProtoContract]
public record FeatureInfoDto
{
    /// <summary>
    /// Feature namespace (unique identifier)
    /// </summary>
    [ProtoMember(1)]
    public required string FeatureNamespace { get; init; }

    /// <summary>
    /// Feature name
    /// </summary>
    [ProtoMember(2)]
    public required string FeatureName { get; init; }

    /// <summary>
    /// Environment (Production, Staging, Development)
    /// </summary>
    [ProtoMember(3)]
    public required string Environment { get; init; }

    /// <summary>
    /// Schema JSON content
    /// </summary>
    [ProtoMember(4)]
    public required string SchemaJson { get; init; }

    /// <summary>
    /// Schema version number
    /// </summary>
    [ProtoMember(5)]
    public required int Version { get; init; }

    /// <summary>
    /// Registration timestamp (ISO 8601 format)
    /// </summary>
    [ProtoMember(6)]
    public required string RegisteredAt { get; init; }

    /// <summary>
    /// List of scope keys this feature supports
    /// </summary>
    [ProtoMember(7)]
    public List<string> AllowedScopeKeys { get; init; } = [];

    /// <summary>
    /// Optional tags for categorization/filtering
    /// </summary>
    [ProtoMember(8)]
    public List<string> Tags { get; init; } = [];

    /// <summary>
    /// Optional owner/team name
    /// </summary>
    [ProtoMember(9)]
    public string? Owner { get; init; }

    /// <summary>
    /// Optional human-readable description
    /// </summary>
    [ProtoMember(10)]
    public string? Description { get; init; }
}
