/*
 * Defines the protobuf-net message shapes for a gRPC management service: requests and responses
 * for reading an environment's features, and a response to generating a migration, which carries
 * up and down lists of field operations. Every response pairs a required IsSuccess flag with a
 * Message.
 */
using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

[ProtoContract]
public record GenerateMigrationResponse
{
    /// <summary>
    /// ProtoMember numbers are the wire tags, so renumbering or reusing one breaks messages
    /// exchanged with peers built from the older contract.
    /// </summary>
    [ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    [ProtoMember(2)]
    public required string Message { get; init; }

    [ProtoMember(3)]
    public string? MigrationId { get; init; }

    [ProtoMember(4)]
    public MigrationDto? Migration { get; init; }

    /// <summary>
    /// Initialized to an empty list, so a response built or received without suggestions reads as
    /// empty rather than null.
    /// </summary>
    [ProtoMember(5)]
    public List<string> Suggestions { get; init; } = new();
}

[ProtoContract]
public record GetFeatureRequest
{
    [ProtoMember(1)]
    public required string Environment { get; init; }

    [ProtoMember(2)]
    public required string FeatureName { get; init; }

    /// <summary>
    /// Nullable, so a request that omits the version can be told apart from one asking for version
    /// 0.
    /// </summary>
    [ProtoMember(3)]
    public int? Version { get; init; }
}

[ProtoContract]
public record GetFeatureResponse
{
    [ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    [ProtoMember(2)]
    public required string Message { get; init; }

    [ProtoMember(3)]
    public FeatureInfoDto? Feature { get; init; }
}

[ProtoContract]
public record GetFeaturesRequest
{
    [ProtoMember(1)]
    public required string Environment { get; init; }
}

[ProtoContract]
public record GetFeaturesResponse
{
    [ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    [ProtoMember(2)]
    public required string Message { get; init; }

    [ProtoMember(3)]
    public List<FeatureInfoDto> Features { get; init; } = new();
}

[ProtoContract]
public record MigrationDto
{
    [ProtoMember(1)]
    public required string MigrationId { get; init; }

    [ProtoMember(2)]
    public required List<MigrationOperationDto> UpOperations { get; init; }

    [ProtoMember(3)]
    public required List<MigrationOperationDto> DownOperations { get; init; }
}

[ProtoContract]
public record MigrationOperationDto
{
    [ProtoMember(1)]
    public required string Type { get; init; }

    [ProtoMember(2)]
    public required string FieldName { get; init; }

    [ProtoMember(3)]
    public string? NewFieldName { get; init; }

    [ProtoMember(4)]
    public DefaultValueDto? DefaultValue { get; init; }

    [ProtoMember(5)]
    public string? FieldDescription { get; init; }

    [ProtoMember(6)]
    public string? FieldType { get; init; }

    [ProtoMember(7)]
    public string? Format { get; init; }

    /// <summary>
    /// Unlike the list fields in the responses, this one has no initializer, so it stays null when
    /// absent.
    /// </summary>
    [ProtoMember(8)]
    public List<string>? EnumValues { get; init; }
}
