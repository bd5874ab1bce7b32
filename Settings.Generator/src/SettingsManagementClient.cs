/*
 * Wraps a single gRPC channel to the settings server and exposes the management calls the tools
 * need: reading and batch registering feature schemas, generating a migration, and applying or
 * exporting the environment configuration. The constructor opens the channel for the given address
 * and creates code-first proxies for the features, migrations and configuration services on it, so
 * all three share one connection. Each public method copies its arguments into a contract request
 * and sends it through CallAsync. The caller owns the instance, and disposing it closes the
 * channel under every proxy.
 */
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using ProtoBuf.Grpc.Client;
using Settings.Server.Grpc.Management.Contracts.Models;
using Settings.Server.Grpc.Management.Contracts.Services;

namespace Settings.Client.Management;

/// <summary>
/// gRPC client of the settings server's management API. Each call builds the contract request and
/// returns the contract response; a failed call is logged when a logger is given and rethrown.
/// </summary>
public class SettingsManagementClient : IDisposable
{
    /// <summary>
    /// Every service proxy below is created on this channel, so it must stay open for as long as
    /// any call is made; it is closed only in Dispose.
    /// </summary>
    private readonly GrpcChannel _channel;
    private readonly ILogger? _logger;
    private readonly IFeaturesService _features;
    private readonly IMigrationsService _migrations;
    private readonly IConfigurationService _configuration;

    public SettingsManagementClient(string serverUrl, ILogger? logger = null)
    {
        _channel = GrpcChannel.ForAddress(serverUrl);
        _logger = logger;
        _features = _channel.CreateGrpcService<IFeaturesService>();
        _migrations = _channel.CreateGrpcService<IMigrationsService>();
        _configuration = _channel.CreateGrpcService<IConfigurationService>();
    }

    public Task<GetFeaturesResponse> GetFeaturesAsync(string environment) =>
        CallAsync(nameof(GetFeaturesAsync), () => _features.GetAllAsync(new GetFeaturesRequest { Environment = environment }));

    /// <summary>
    /// version is sent as given, so null leaves it unset in the request rather than sending a
    /// number.
    /// </summary>
    public Task<GetFeatureResponse> GetFeatureAsync(string featureName, string environment, int? version = null) =>
        CallAsync(nameof(GetFeatureAsync), () => _features.GetAsync(new GetFeatureRequest
        {
            FeatureName = featureName,
            Environment = environment,
            Version = version
        }));

    public Task<RegisterFeaturesResponse> RegisterFeaturesAsync(string environment, List<FeatureRegistrationDto> features) =>
        CallAsync(nameof(RegisterFeaturesAsync), () => _features.BatchRegisterAsync(new RegisterFeaturesRequest
        {
            Environment = environment,
            Features = features
        }));

    public Task<GenerateMigrationResponse> GenerateMigrationAsync(string featureName, string environment, string jsonSchema) =>
        CallAsync(nameof(GenerateMigrationAsync), () => _migrations.GenerateMigrationAsync(new GenerateMigrationRequest
        {
            FeatureName = featureName,
            Environment = environment,
            JsonSchema = jsonSchema
        }));

    public Task<ApplyConfigurationResponse> ApplyConfigurationAsync(List<EnvironmentDto> environments) =>
        CallAsync(nameof(ApplyConfigurationAsync), () => _configuration.ApplyConfigurationAsync(new ApplyConfigurationRequest
        {
            Environments = environments
        }));

    public Task<ExportConfigurationResponse> ExportConfigurationAsync(bool includeDeleted) =>
        CallAsync(nameof(ExportConfigurationAsync), () => _configuration.ExportConfigurationAsync(new ExportConfigurationRequest
        {
            IncludeDeleted = includeDeleted
        }));

    /// <summary>
    /// The delegate is invoked inside the try, so an exception thrown while building the request or
    /// starting the call is caught as well as one from the awaited response. operation is used only
    /// as the Operation value of the log entry.
    /// </summary>
    private async Task<T> CallAsync<T>(string operation, Func<Task<T>> call)
    {
        try
        {
            return await call();
        }
        catch (Exception ex)
        {
            // With no logger the null-conditional skips logging, and the exception still goes on.
            _logger?.LogError(ex, "{Operation} failed", operation);
            // A bare throw keeps the original exception and its stack trace for the caller.
            throw;
        }
    }

    /// <summary>
    /// Only the channel needs disposing; the proxies hold no resources of their own here.
    /// </summary>
    public void Dispose() => _channel.Dispose();
}
