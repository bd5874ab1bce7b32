using System.CommandLine;
using Settings.CLI.Commands;

namespace Settings.CLI;

/// <summary>
/// Entry point of the `settings` tool: the root command with the global --server option and the
/// command groups.
/// </summary>
public static class Program
{
    /// <summary>
    /// Settings server address, bound by every command that calls the server.
    /// </summary>
    public static readonly Option<string> ServerOption = new(
        "--server", () => "http://localhost:5000", "Settings server URL");

    public static async Task<int> Main(string[] args)
    {
        var root = new RootCommand("Settings toolchain: feature schemas, migrations, deployment and package generation")
        {
            FeaturesCommands.CreateFeatureCommands(),
            MigrationCommands.CreateMigrationCommands(),
            DeployCommands.CreateDeployCommands(),
            GenerateCommands.CreateGeneratePackageCommand(),
            GenerateCommands.CreateGeneratePackagesCommand(),
            SetupCommands.CreateSetupCommand()
        };
        root.AddGlobalOption(ServerOption);

        // A handler reports failure through Environment.ExitCode, which InvokeAsync does not return.
        var exitCode = await root.InvokeAsync(args);
        return exitCode != 0 ? exitCode : Environment.ExitCode;
    }
}
