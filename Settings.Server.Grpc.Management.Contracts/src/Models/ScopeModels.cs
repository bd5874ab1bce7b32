using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Represents a scope with its key and value for updates
/// </summary>
[ProtoContract]
public record ScopeDto
{
    [ProtoMember(1)] public required string Key { get; init; }
    [ProtoMember(2)] public required string Value { get; init; }
}

/// <summary>
/// Scope configuration for feature registration
/// </summary>
[ProtoContract]
public record ScopeConfigurationDto
{
    /// <summary>
    /// No initializer here; protobuf-net sends an empty list as nothing, so a receiver may find
    /// Scopes null.
    /// </summary>
    [ProtoMember(1)] public required List<ScopeDefinitionDto> Scopes { get; init; }

    [ProtoMember(2)] public string? HierarchyResolver { get; init; }
}

/// <summary>
/// Individual scope definition
/// </summary>
[ProtoContract]
public record ScopeDefinitionDto
{
    [ProtoMember(1)] public required string Key { get; init; }

    /// <summary>
    /// Null means the scope has no provider configured.
    /// </summary>
    [ProtoMember(2)] public ScopeProviderDto? Provider { get; init; }
}

/// <summary>
/// Scope value provider configuration
/// </summary>
[ProtoContract]
public record ScopeProviderDto
{
    [ProtoMember(1)] public required string Type { get; init; }
}
