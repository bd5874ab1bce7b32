using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Result of feature registration operation
/// </summary>
[ProtoContract]
public record FeatureRegistrationResult
{
    /// <summary>
    /// Whether the operation succeeded
    /// </summary>
    [ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    /// <summary>
    /// Operation message (success or error description)
    /// </summary>
    [ProtoMember(2)]
    public required string Message { get; init; }

    /// <summary>
    /// Feature name (if successful)
    /// </summary>
    [ProtoMember(3)]
    public required string FeatureName { get; init; }

    /// <summary>
    /// Schema version registered (if successful)
    /// </summary>
    [ProtoMember(4)]
    public int? Version { get; init; }

    /// <summary>
    /// Feature ID in database (if successful)
    /// </summary>
    [ProtoMember(5)]
    public string? FeatureId { get; init; }
}
