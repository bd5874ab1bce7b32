using ProtoBuf;
using System.Collections.Generic;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Ответ на запрос экспорта конфигурации
/// </summary>
[ProtoContract]
public record ExportConfigurationResponse
{
    /// <summary>
    /// Успешность выполнения
    /// </summary>
    [ProtoMember(1)]
    public required bool IsSuccess { get; init; }

    /// <summary>
    /// Сообщение о результате выполнения
    /// </summary>
    [ProtoMember(2)]
    public required string Message { get; init; }

    /// <summary>
    /// Окружения
    /// </summary>
    [ProtoMember(3)]
    public List<EnvironmentDto> Environments { get; init; } = [];
}
