using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Окружение
/// </summary>
[ProtoContract]
public record EnvironmentDto
{
    /// <summary>
    /// Код окружения
    /// </summary>
    [ProtoMember(1)]
    public required string Code { get; init; }

    /// <summary>
    /// Отображаемое имя окружения
    /// </summary>
    [ProtoMember(2)]
    public required string DisplayName { get; init; }
}
