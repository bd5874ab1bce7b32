using ProtoBuf.Grpc.Configuration;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.Server.Grpc.Management.Contracts.Services;

/// <summary>
/// Service for configuration management operations
/// </summary>
[Service]
public interface IConfigurationService
{
    /// <summary>
    /// Exports the current configuration for the specified environment
    /// </summary>
    Task<ExportConfigurationResponse> ExportConfigurationAsync(ExportConfigurationRequest request);

    /// <summary>
    /// Applies a configuration update for the specified environment
    /// </summary>
    Task<ApplyConfigurationResponse> ApplyConfigurationAsync(ApplyConfigurationRequest request);
}
