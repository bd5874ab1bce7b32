namespace Settings.Server.Grpc.Management.Contracts.Models;
/// <summary>
/// Each ProtoMember number identifies its field on the wire, so keep existing numbers fixed and
/// never reuse a removed one. Renaming a property does not affect the wire format.
/// </summary>
[global::ProtoBuf.ProtoContract()]
public record GenerateMigrationResponse : global::System.IEquatable<GenerateMigrationResponse>
{
    [global::ProtoBuf.ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    [global::ProtoBuf.ProtoMember(2)]
    public required string Message { get; init; }

    [global::ProtoBuf.ProtoMember(3)]
    public string? MigrationId { get; init; }

    [global::ProtoBuf.ProtoMember(4)]
    public Settings.Server.Grpc.Management.Contracts.Models.MigrationDto? Migration { get; init; }

    /// <summary>
    /// Protobuf sends an empty list as no field at all. The initializer makes such a message read
    /// back as an empty list rather than null.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5)]
    public global::System.Collections.Generic.List<string> Suggestions { get; init; } = new();

}
[global::ProtoBuf.ProtoContract()]
public record GetFeatureRequest : global::System.IEquatable<GetFeatureRequest>
{
    [global::ProtoBuf.ProtoMember(1)]
    public required string Environment { get; init; }

    [global::ProtoBuf.ProtoMember(2)]
    public required string FeatureName { get; init; }

    /// <summary>
    /// Nullable so that an absent version stays null instead of reading back as 0. An explicit 0 is
    /// still sent.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3)]
    public int? Version { get; init; }

}
[global::ProtoBuf.ProtoContract()]
public record GetFeatureResponse : global::System.IEquatable<GetFeatureResponse>
{
    [global::ProtoBuf.ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    [global::ProtoBuf.ProtoMember(2)]
    public required string Message { get; init; }

    [global::ProtoBuf.ProtoMember(3)]
    public FeatureInfoDto? Feature { get; init; }

}
[global::ProtoBuf.ProtoContract()]
public record GetFeaturesRequest : global::System.IEquatable<GetFeaturesRequest>
{
    [global::ProtoBuf.ProtoMember(1)]
    public required string Environment { get; init; }

}
[global::ProtoBuf.ProtoContract()]
public record GetFeaturesResponse : global::System.IEquatable<GetFeaturesResponse>
{
    [global::ProtoBuf.ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    [global::ProtoBuf.ProtoMember(2)]
    public required string Message { get; init; }

    /// <summary>
    /// As with Suggestions, a response with no features reads back as an empty list.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3)]
    public global::System.Collections.Generic.List<Settings.Server.Grpc.Management.Contracts.Models.FeatureInfoDto> Features { get; init; } = new();

}
[global::ProtoBuf.ProtoContract()]
public record MigrationDto : global::System.IEquatable<MigrationDto>
{
    /// <summary>
    /// The `required` modifier binds only code that builds these objects. A decoded message missing
    /// a field leaves it at its default.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1)]
    public required string MigrationId { get; init; }

    [global::ProtoBuf.ProtoMember(2)]
    public required global::System.Collections.Generic.List<Settings.Server.Grpc.Management.Contracts.Models.MigrationOperationDto> UpOperations { get; init; }

    [global::ProtoBuf.ProtoMember(3)]
    public required global::System.Collections.Generic.List<Settings.Server.Grpc.Management.Contracts.Models.MigrationOperationDto> DownOperations { get; init; }

}
[global::ProtoBuf.ProtoContract()]
public record MigrationOperationDto : global::System.IEquatable<MigrationOperationDto>
{
    [global::ProtoBuf.ProtoMember(1)]
    public required string Type { get; init; }

    [global::ProtoBuf.ProtoMember(2)]
    public required string FieldName { get; init; }

    [global::ProtoBuf.ProtoMember(3)]
    public string? NewFieldName { get; init; }

    [global::ProtoBuf.ProtoMember(4)]
    public Settings.Server.Grpc.Management.Contracts.Models.DefaultValueDto? DefaultValue { get; init; }

    [global::ProtoBuf.ProtoMember(5)]
    public string? FieldDescription { get; init; }

    [global::ProtoBuf.ProtoMember(6)]
    public string? FieldType { get; init; }

    [global::ProtoBuf.ProtoMember(7)]
    public string? Format { get; init; }

    [global::ProtoBuf.ProtoMember(8)]
    public global::System.Collections.Generic.List<string>? EnumValues { get; init; }

}
