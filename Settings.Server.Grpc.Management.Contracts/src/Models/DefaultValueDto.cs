using ProtoBuf;
using System;

namespace Settings.Server.Grpc.Management.Contracts.Models;

/// <summary>
/// Значение настройки по умолчанию для версии
/// </summary>
[ProtoContract]
public record DefaultValueDto
{
    /// <summary>
    /// Строковое значение, если настройка типа String
    /// </summary>
    [ProtoMember(1)]
    public string? StringValue { get; init; }

    /// <summary>
    /// Целочисленное значение, если настройка типа Int
    /// </summary>
    [ProtoMember(2)]
    public int? IntValue { get; init; }

    /// <summary>
    /// Булево значение, если настройка типа Bool
    /// </summary>
    [ProtoMember(3)]
    public bool? BoolValue { get; init; }

    /// <summary>
    /// Значение с плавающей точкой, если настройка типа Double
    /// </summary>
    [ProtoMember(4)]
    public double? DoubleValue { get; init; }

    /// <summary>
    /// True when at least one typed field is set. It does not check that only one is set, or that
    /// the set one matches the setting's type. Zero, false and an empty string all count as values.
    /// </summary>
    public bool HasValue()
    {
        if (StringValue != null)
            return true;
        if (IntValue.HasValue)
            return true;
        if (BoolValue.HasValue)
            return true;
        if (DoubleValue.HasValue)
            return true;
        return false;
    }
}
