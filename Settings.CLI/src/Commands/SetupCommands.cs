/*
 * Moves a list of environments, each a code and a display name, between a local JSON file and a
 * settings server reached through SettingsManagementClient, exposed as "setup import" and "setup
 * export". Import reads the file into ServerConfig, maps each entry to EnvironmentDto, sends the
 * whole list in one ApplyConfigurationAsync call and prints the sync counts the server returns.
 * Export asks the server for its environments, maps them back to EnvironmentConfig and writes
 * indented camelCase JSON that import can read again. Both handlers catch every exception and
 * print its message to the console instead of throwing.
 */
using System.CommandLine;
using System.Text.Json;
using Settings.Client.Management;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.CLI.Commands;

/// <summary>
/// Setup команды - импорт/экспорт конфигурации
/// </summary>
public static class SetupCommands
{
    public static Command CreateSetupCommand()
    {
        var setup = new Command("setup", "Setup and configuration management");

        setup.AddCommand(CreateImportCommand());
        setup.AddCommand(CreateExportCommand());

        return setup;
    }

    private static Command CreateImportCommand()
    {
        // Defaults to config.json in the working directory, the same default export writes to, so
        // export followed by import with no options round-trips through one file.
        var configOption = new Option<FileInfo>(
            aliases: ["--config", "-c"],
            getDefaultValue: () => new FileInfo("./config.json"),
            description: "Path to config.json"
        );

        var command = new Command("import", "Import configuration to server");
        command.Add(configOption);

        // Handler parameters are bound positionally to the symbols listed after the lambda, here
        // the config file and then the shared server option from Program.
        command.SetHandler(async (config, server) =>
        {
            await ImportConfiguration(config, server);
        },
        configOption,
        Program.ServerOption);

        return command;
    }

    private static Command CreateExportCommand()
    {
        var outputOption = new Option<FileInfo>(
            aliases: ["--output", "-o"],
            getDefaultValue: () => new FileInfo("./config.json"),
            description: "Output file path"
        );

        // When true, the server is also asked for environments it has marked deleted; the default
        // is false.
        var includeDeletedOption = new Option<bool>(
            ["--include-deleted"],
            () => false,
            "Include deleted environments"
        );

        var command = new Command("export", "Export current server configuration");
        command.Add(outputOption);
        command.Add(includeDeletedOption);

        command.SetHandler(async (output, includeDeleted, server) =>
        {
            await ExportConfiguration(output, includeDeleted, server);
        },
        outputOption,
        includeDeletedOption,
        Program.ServerOption);

        return command;
    }

    private static async Task ImportConfiguration(FileInfo config, string server)
    {
        try
        {
            // A missing file is reported and the method returns without contacting the server.
            if (!config.Exists)
            {
                Console.WriteLine($"Configuration file not found: {config.FullName}");
                Console.WriteLine("Create config.json with environments section");
                return;
            }

            Console.WriteLine($"Loading configuration from: {config.FullName}");
            Console.WriteLine($"Server: {server}");
            Console.WriteLine();

            var configJson = await File.ReadAllTextAsync(config.FullName);
            // Case-insensitive matching lets import read the camelCase keys export writes, such as
            // "environments" and "displayName", as well as PascalCase keys; malformed JSON throws
            // and lands in the catch below.
            var setupConfig = JsonSerializer.Deserialize<ServerConfig>(configJson, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // Covers a null result, a null list and an empty list, so the server is never called
            // with zero environments.
            if (setupConfig?.Environments == null || setupConfig.Environments.Count == 0)
            {
                Console.WriteLine("No environments defined in config.json");
                return;
            }

            Console.WriteLine($"Syncing {setupConfig.Environments.Count} environment(s)...");
            Console.WriteLine();

            using var client = new SettingsManagementClient(server);

            // Only Code and DisplayName are copied, and the full list goes in one call; the server
            // decides per environment what to add, delete or restore.
            var environments = setupConfig.Environments.Select(e => new EnvironmentDto
            {
                Code = e.Code,
                DisplayName = e.DisplayName
            }).ToList();

            var result = await client.ApplyConfigurationAsync(environments);

            if (result?.IsSuccess == true)
            {
                Console.WriteLine("Server setup completed successfully!");
                Console.WriteLine();

                if (result.EnvironmentsSync != null)
                {
                    Console.WriteLine("Environments:");
                    var sync = result.EnvironmentsSync;
                    // Zero counts are skipped, so a reply with Added 2 and Unchanged 3 prints just
                    // those two lines.
                    if (sync.Added > 0) Console.WriteLine($"   Added: {sync.Added}");
                    if (sync.Deleted > 0) Console.WriteLine($"   Deleted: {sync.Deleted}");
                    if (sync.Restored > 0) Console.WriteLine($"   Restored: {sync.Restored}");
                    if (sync.Unchanged > 0) Console.WriteLine($"   Unchanged: {sync.Unchanged}");
                    Console.WriteLine();
                }

                Console.WriteLine("Server is ready to use!");
            }
            else
            {
                Console.WriteLine($"Setup failed: {result!.Message}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex.Message}");
        }
    }

    private static async Task ExportConfiguration(FileInfo output, bool includeDeleted, string server)
    {
        try
        {
            Console.WriteLine($"Server: {server}");
            Console.WriteLine($"Exporting configuration (include deleted: {includeDeleted})...");
            Console.WriteLine();

            using var client = new SettingsManagementClient(server);
            var result = await client.ExportConfigurationAsync(includeDeleted);

            if (!result.IsSuccess)
            {
                Console.WriteLine($"Export failed: {result.Message}");
                return;
            }

            // Entries keep the order the server returned them in, and only code and display name
            // are written.
            var config = new ServerConfig
            {
                Environments = result.Environments.Select(e => new EnvironmentConfig
                {
                    Code = e.Code,
                    DisplayName = e.DisplayName
                }).ToList()
            };

            // Produces the keys "environments", "code" and "displayName", which import accepts
            // through its case-insensitive read.
            var json = JsonSerializer.Serialize(config, new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            // Replaces any existing file at the path; a write failure goes to the catch before the
            // summary is printed.
            await File.WriteAllTextAsync(output.FullName, json);

            Console.WriteLine($"✓ Configuration exported successfully!");
            Console.WriteLine($"  File: {output.FullName}");
            Console.WriteLine($"  Environments: {result.Environments.Count}");

            if (result.Environments.Count > 0)
            {
                Console.WriteLine();
                Console.WriteLine("Exported environments:");
                foreach (var env in result.Environments)
                {
                    Console.WriteLine($"  - {env.Code}: {env.DisplayName}");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex.Message}");
        }
    }
}

/// <summary>
/// Конфигурация сервера
/// </summary>
public class ServerConfig
{
    /// <summary>
    /// The initializer keeps the list non-null when the JSON omits "environments"; an explicit null
    /// still yields null, which import's check handles.
    /// </summary>
    public List<EnvironmentConfig> Environments { get; set; } = [];
}

/// <summary>
/// Конфигурация окружения
/// </summary>
public class EnvironmentConfig
{
    /// <summary>
    /// Empty-string defaults keep these non-null when an entry omits them; such entries are still
    /// sent on import.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}
