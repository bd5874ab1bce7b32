using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Request to register features with their static definitions
/// </summary>
[ProtoContract]
public record RegisterFeaturesRequest
{
    /// <summary>
    /// The environment name (e.g., Development, Staging, Production)
    /// </summary>
    [ProtoMember(1)] public required string Environment { get; init; }

    /// <summary>
    /// List of features to register with their definitions
    /// </summary>
    [ProtoMember(2)] public required List<FeatureRegistrationDto> Features { get; init; }
}

/// <summary>
/// Response from feature registration
/// </summary>
[ProtoContract]
public record RegisterFeaturesResponse
{
    /// <summary>
    /// Whether the registration was successful overall
    /// </summary>
    [ProtoMember(1)] public required bool IsSuccess { get; init; }

    /// <summary>
    /// Overall status message
    /// </summary>
    [ProtoMember(2)] public required string Message { get; init; }

    /// <summary>
    /// Individual results for each feature
    /// </summary>
    [ProtoMember(3)] public List<FeatureRegistrationResult> Results { get; init; } = new();
}
