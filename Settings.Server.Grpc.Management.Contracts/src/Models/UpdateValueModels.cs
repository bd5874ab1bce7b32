/*
 * Defines the protobuf-net messages for updating one feature value, keyed by feature, environment
 * and a single scope, and the reply reporting the outcome; the ProtoMember numbers are the wire
 * tags, so changing them breaks existing clients.
 */
using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Request to update a feature value
/// </summary>
[ProtoContract]
public record UpdateValueRequest
{
    [ProtoMember(1)] public required string FeatureName { get; init; }
    [ProtoMember(2)] public required string Environment { get; init; }
    [ProtoMember(3)] public required ScopeDto Scope { get; init; }
    /// <summary>
    /// Maps version numbers to JSON content, so one request can carry several versions.
    /// </summary>
    [ProtoMember(4)] public required VersionedDataDto Data { get; init; }
}

/// <summary>
/// Response from updating a feature value
/// </summary>
[ProtoContract]
public record UpdateValueResponse
{
    [ProtoMember(1)] public required bool IsSuccess { get; init; }
    [ProtoMember(2)] public required string Message { get; init; }

    /// <summary>
    /// These three are optional, unlike IsSuccess and Message, so callers must handle null.
    /// </summary>
    [ProtoMember(3)] public string? ValueId { get; init; }

    [ProtoMember(4)] public int? Version { get; init; }

    [ProtoMember(5)] public DateTime? UpdatedAt { get; init; }
}
