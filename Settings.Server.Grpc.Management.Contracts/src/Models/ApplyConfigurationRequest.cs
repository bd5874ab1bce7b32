using ProtoBuf;
using System.Collections.Generic;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Запрос на применение конфигурации
/// </summary>
[ProtoContract]
public record ApplyConfigurationRequest
{
    /// <summary>
    /// Данные окружений для применения
    /// </summary>
    [ProtoMember(1)]
    public required List<EnvironmentDto> Environments { get; init; }
}
