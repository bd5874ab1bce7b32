using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Represents versioned data (version -> JSON content)
/// </summary>
[ProtoContract]
public record VersionedDataDto
{
    /// <summary>
    /// Dictionary of version to JSON content string
    /// </summary>
    [ProtoMember(1)] 
    public Dictionary<int, string> Data { get; init; } = new();
}
