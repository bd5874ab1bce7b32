using ProtoBuf;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Ответ на запрос применения конфигурации
/// </summary>
[ProtoContract]
public record ApplyConfigurationResponse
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
    /// Результат синхронизации окружений
    /// </summary>
    [ProtoMember(3)]
    public EnvironmentsSync? EnvironmentsSync { get; init; }
}
