/*
 * Holds integer counts of environments for each sync outcome, serialized by protobuf-net, with
 * every count defaulting to zero.
 */
using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Результат синхронизации окружений
/// </summary>
[ProtoContract]
public record EnvironmentsSync
{
    /// <summary>
    /// Field numbers here start at 3, and renumbering any of them breaks wire compatibility with
    /// existing peers.
    /// </summary>
    [ProtoMember(3)]
    public int Added { get; init; }

    [ProtoMember(4)]
    public int Updated { get; init; }

    [ProtoMember(5)]
    public int Deleted { get; init; }

    [ProtoMember(6)]
    public int Restored { get; init; }

    [ProtoMember(7)]
    public int Unchanged { get; init; }
}
