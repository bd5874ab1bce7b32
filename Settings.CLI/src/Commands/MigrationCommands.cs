/*
 * Manages per-feature schema migrations stored as numbered JSON files in a feature's migrations
 * folder. "migration generate" sends the feature's current schema.json to the settings server,
 * which builds the migration against the chosen environment, and saves the returned MigrationDto
 * as the next numbered file. "migration list" reads those files back in name order and prints each
 * one's ID and operation counts. Both paths serialize with DefaultValueDtoJsonConverter, so list
 * reads files with the same converter that generate used to write them.
 */
using System.CommandLine;
using System.Text.Json;
using Settings.CLI.Converters;
using Settings.Client.Management;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.CLI.Commands;

public static class MigrationCommands
{
    public static Command CreateMigrationCommands()
    {
        var command = new Command("migration", "Migration management commands");

        command.AddCommand(CreateGenerateCommand());
        command.AddCommand(CreateListCommand());

        return command;
    }

    private static Command CreateGenerateCommand()
    {
        var command = new Command("generate", "Generate migration for schema changes");

        var featurePathOption = new Option<DirectoryInfo>(aliases: new[] { "--feature-path", "-fp" },
            description: "Path to feature directory")
        { IsRequired = true };

        var environmentOption = new Option<string>(aliases: new[] { "--environment", "-e" },
            description: "Environment for comparison",
            getDefaultValue: () => "dev");

        command.AddOption(featurePathOption);
        command.AddOption(environmentOption);

        // The lambda binds positionally, so (featurePath, server, environment) must stay in the
        // same order as featurePathOption, Program.ServerOption, environmentOption.
        command.SetHandler(async (featurePath, server, environment) =>
        {
            await GenerateMigration(featurePath, server, environment);
        }, featurePathOption, Program.ServerOption, environmentOption);

        return command;
    }

    private static Command CreateListCommand()
    {
        var command = new Command("list", "List all migrations for a feature");

        var featurePathOption = new Option<DirectoryInfo>(aliases: new[] { "--feature-path", "-fp" },
            description: "Path to feature directory")
        { IsRequired = true };

        command.AddOption(featurePathOption);

        command.SetHandler(async (featurePath) =>
        {
            await ListMigrations(featurePath);
        }, featurePathOption);

        return command;
    }

    private static async Task GenerateMigration(DirectoryInfo featurePath, string server, string environment)
    {
        try
        {
            Console.WriteLine($"Generating migration for feature at: {featurePath.FullName}");

            var schemaFile = new FileInfo(Path.Combine(featurePath.FullName, "schema.json"));
            var metadataFile = new FileInfo(Path.Combine(featurePath.FullName, "metadata.json"));
            var migrationsDir = new DirectoryInfo(Path.Combine(featurePath.FullName, "migrations"));

            // Both files must exist before the server is contacted, although only schema.json is
            // read here; the content of metadata.json is not used.
            if (!schemaFile.Exists)
            {
                Console.WriteLine($"ERROR: schema.json not found");
                return;
            }

            if (!metadataFile.Exists)
            {
                Console.WriteLine($"ERROR: metadata.json not found");
                return;
            }

            // The feature name sent to the server is the directory's own name, not the namespace
            // stored in metadata.json, so renaming the folder changes which feature is compared.
            var featureName = featurePath.Name;
            var currentSchemaJson = await File.ReadAllTextAsync(schemaFile.FullName);

            Console.WriteLine($"Feature: {featureName}");
            Console.WriteLine($"Environment: {environment}");
            Console.WriteLine($"Server: {server}");
            Console.WriteLine();

            // The client is disposed when the method exits, including on the early returns and
            // when an exception reaches the catch below.
            using var client = new SettingsManagementClient(server);

            var response = await client.GenerateMigrationAsync(featureName, environment, currentSchemaJson);

            // A success flag without a migration body also counts as failure, since there would be
            // nothing to save.
            if (!response.IsSuccess || response.Migration == null)
            {
                Console.WriteLine($"ERROR: Failed to generate migration: {response.Message}");
                return;
            }

            Console.WriteLine($"Migration generated successfully");
            Console.WriteLine($"Migration ID: {response.MigrationId}");
            Console.WriteLine($"Operations: {response.Migration.UpOperations.Count} Up, {response.Migration.DownOperations.Count} Down");

            if (response.Suggestions.Any())
            {
                Console.WriteLine($"Suggestions:");
                foreach (var suggestion in response.Suggestions)
                {
                    Console.WriteLine($"   - {suggestion}");
                }
            }

            // The folder is created only after a usable migration has come back, so a failed
            // request leaves no new directory.
            if (!migrationsDir.Exists)
            {
                migrationsDir.Create();
            }

            // A name whose text before the first underscore is not an integer counts as 0, and an
            // empty folder yields 0 through DefaultIfEmpty. So the first migration gets 1, and a
            // stray "notes.json" does not shift the numbering.
            var existingMigrations = migrationsDir.GetFiles("*.json").OrderBy(f => f.Name).ToList();
            // The number follows the highest existing prefix, so after deleting 002 of 001..003 the
            // next file still gets 004.
            var nextNumber = existingMigrations.Select(f => int.TryParse(f.Name.Split('_')[0], out var n) ? n : 0).DefaultIfEmpty().Max() + 1;

            // D3 pads to at least three digits, so 4 becomes "004_<id>.json" and name order
            // matches numeric order through 999.
            var migrationFileName = $"{nextNumber:D3}_{response.MigrationId}.json";
            var migrationFilePath = Path.Combine(migrationsDir.FullName, migrationFileName);

            // The file is written indented, with the same converter that ListMigrations uses to
            // read it back.
            var migrationJson = JsonSerializer.Serialize(response.Migration, new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters = { new DefaultValueDtoJsonConverter() }
            });
            await File.WriteAllTextAsync(migrationFilePath, migrationJson);

            Console.WriteLine();
            Console.WriteLine($"Migration saved: {migrationFileName}");
            Console.WriteLine($"File: {migrationFilePath}");
            Console.WriteLine();
            Console.WriteLine($"Next steps:");
            Console.WriteLine($"   1. Review the migration: {migrationFileName}");
            Console.WriteLine($"   2. Run: settings deploy --feature-path {featurePath.FullName} --environment dev");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR: Error generating migration: {ex.Message}");
        }
    }

    private static async Task ListMigrations(DirectoryInfo featurePath)
    {
        try
        {
            Console.WriteLine($"Listing migrations for feature at: {featurePath.FullName}");

            var migrationsDir = new DirectoryInfo(Path.Combine(featurePath.FullName, "migrations"));

            if (!migrationsDir.Exists)
            {
                Console.WriteLine($"ERROR: Migrations directory not found");
                return;
            }

            // Sorting by name follows the zero-padded numeric prefix, so the lowest-numbered
            // migration is printed first.
            var migrationFiles = migrationsDir.GetFiles("*.json").OrderBy(f => f.Name).ToList();

            if (migrationFiles.Count == 0)
            {
                Console.WriteLine($"No migrations found");
                return;
            }

            Console.WriteLine($"Found {migrationFiles.Count} migrations:");
            Console.WriteLine();

            foreach (var migrationFile in migrationFiles)
            {
                // Catching JsonException per file lets one malformed file be marked without hiding
                // the rest. Other errors, such as read failures, still reach the outer catch and
                // end the listing.
                try
                {
                    var json = await File.ReadAllTextAsync(migrationFile.FullName);
                    // Property names must match MigrationDto exactly; files saved by generate use
                    // the same DTO names.
                    var migration = JsonSerializer.Deserialize<MigrationDto>(json, new JsonSerializerOptions
                    {
                        Converters = { new DefaultValueDtoJsonConverter() }
                    });

                    // A file containing JSON null deserializes to null and is skipped without
                    // output.
                    if (migration != null)
                    {
                        Console.WriteLine($"   {migrationFile.Name}");
                        Console.WriteLine($"     ID: {migration.MigrationId}");
                        // A missing operation list prints as 0 operations instead of failing.
                        Console.WriteLine($"     Up: {migration.UpOperations?.Count ?? 0} operations");
                        Console.WriteLine($"     Down: {migration.DownOperations?.Count ?? 0} operations");
                        Console.WriteLine();
                    }
                }
                catch (JsonException)
                {
                    Console.WriteLine($"   {migrationFile.Name} (ERROR: invalid JSON)");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR: Error listing migrations: {ex.Message}");
        }
    }
}
