using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Запрос на экспорт конфигурации
/// </summary>
[ProtoContract]
public record ExportConfigurationRequest
{
    /// <summary>
    /// Включать ли удаленные окружения в выгрузку
    /// </summary>
    [ProtoMember(1)]
    public bool IncludeDeleted { get; init; }
}
