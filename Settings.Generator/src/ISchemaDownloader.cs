/*
 * Contract for fetching schemas from a server per environment: one feature at a version, or many,
 * optionally filtered.
 */
using Settings.Client.Management;
using Settings.Server.Grpc.Management.Contracts;
using System.Text.Json;

namespace Settings.Generator;

public interface ISchemaDownloader
{
    Task<SchemaInfo> DownloadSchemaAsync(string featureName, string version, string environment, string serverUrl);
    Task<SchemaInfo[]> DownloadSchemasAsync(string environment, string serverUrl, string[]? featureFilter = null);
}
