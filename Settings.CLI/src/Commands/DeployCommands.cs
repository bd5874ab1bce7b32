/*
 * Defines the "deploy" command, which reads a feature directory (schema.json, metadata.json and a
 * migrations folder of JSON files), checks it locally and registers it with a settings server for
 * one environment. The handler passes the parsed options to DeployFeature, which runs the steps in
 * a fixed order: structure check, metadata load, schema parse, migration load, an optional dry-run
 * stop, and then ExecuteDeployment through SettingsManagementClient. Each step returns a small
 * private result record that DeployFeature inspects to decide whether to stop. --force lets schema
 * and migration failures through, but not a missing file. The outcome is reported through
 * Environment.ExitCode: 0 for a dry run or a successful registration, 1 otherwise.
 */
using Settings.CLI.Converters;
using Settings.Client.Management;
using Settings.Server.Grpc.Management.Contracts.Models;
using System.CommandLine;
using System.Text.Json;

namespace Settings.CLI.Commands;

/// <summary>
/// Команды для развертывания feature в окружениях
/// </summary>
public static class DeployCommands
{
    /// <summary>
    /// Builds the "deploy" command with its four own options and wires the handler; the caller must
    /// add the returned command to the root.
    /// </summary>
    public static Command CreateDeployCommands()
    {
        var deployCommand = new Command("deploy", "Deploy schema and migrations to environment");

        var featurePathOption = new Option<DirectoryInfo>(
            ["--feature-path", "-fp"],
            "Path to feature directory") { IsRequired = true };

        var environmentOption = new Option<string>(
            ["--environment", "-e"],
            "Target environment") { IsRequired = true };

        var dryRunOption = new Option<bool>(
            ["--dry-run", "-d"],
            "Analyze changes without deploying");

        var forceOption = new Option<bool>(
            ["--force", "-f"],
            "Force deployment even if validation fails");

        deployCommand.AddOption(featurePathOption);
        deployCommand.AddOption(environmentOption);
        deployCommand.AddOption(dryRunOption);
        deployCommand.AddOption(forceOption);

        // SetHandler binds values by position, so the option list after the lambda must stay in
        // the same order as the lambda parameters; the server value comes from
        // Program.ServerOption, which is defined on Program rather than added to this command.
        deployCommand.SetHandler(
            async (featurePath, environment, server, dryRun, force) =>
            {
                // The handler returns no value, so the result is passed out through the process
                // exit code.
                Environment.ExitCode = await DeployFeature(featurePath, environment, server, dryRun, force);
            },
            featurePathOption, environmentOption, Program.ServerOption, dryRunOption, forceOption);

        return deployCommand;
    }

    private static async Task<int> DeployFeature(
        DirectoryInfo featurePath,
        string environment,
        string server,
        bool dryRun,
        bool force)
    {
        // Any exception from file reads, JSON deserialization or the client call lands in the
        // catch below, prints its message and yields exit code 1.
        try
        {
            // Print header
            PrintDeploymentHeader(featurePath, environment, server, dryRun);

            // Validate feature structure
            var structureResult = ValidateFeatureStructure(featurePath);
            if (!structureResult.IsValid)
            {
                PrintValidationErrors(structureResult.Errors);
                return 1;
            }

            // Load and display metadata
            var metadata = await LoadMetadata(structureResult.MetadataFile);
            // The feature name is the directory's own name, e.g. a feature path of
            // features/billing registers the feature "billing".
            var featureName = featurePath.Name;
            PrintFeatureInfo(featureName, metadata);

            // Load and validate schema
            var schemaResult = await LoadAndValidateSchema(structureResult.SchemaFile);
            if (!schemaResult.IsValid)
            {
                PrintSchemaValidationError(schemaResult.Error!);
                // With --force the run continues with text that did not parse; SchemaContent is
                // filled on both branches of LoadAndValidateSchema, so it is still available for
                // deployment.
                if (!force) return 1;
            }

            // Load migrations
            var migrationsResult = await LoadMigrations(structureResult.MigrationsDir);
            // Printed before the validity check, so the per-file list also appears when the
            // command stops on migration errors.
            PrintMigrationsInfo(migrationsResult);

            // With --force this can continue with an empty migrations list, e.g. when the
            // migrations folder is missing.
            if (!migrationsResult.IsValid && !force)
            {
                PrintMigrationErrors(migrationsResult.Errors, featurePath);
                return 1;
            }

            // Handle dry run
            if (dryRun)
            {
                // The dry run stops only after every local check has run, so it reports the same
                // failures as a real run; with --force it can still return 0 after failed checks.
                PrintDryRunComplete();
                return 0;
            }

            // Execute deployment
            var deployResult = await ExecuteDeployment(
                server, environment, featureName, schemaResult.SchemaContent!,
                migrationsResult.Migrations, metadata);

            PrintDeploymentResult(deployResult);
            return deployResult.IsSuccess ? 0 : 1;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR: {ex.Message}");
            return 1;
        }
    }

    #region Private Methods - Validation

    /// <summary>
    /// Only schema.json and metadata.json are required here; the migrations folder is located but
    /// not checked, and its absence is reported later by LoadMigrations, where --force can bypass
    /// it.
    /// </summary>
    private static StructureValidationResult ValidateFeatureStructure(DirectoryInfo featurePath)
    {
        var schemaFile = new FileInfo(Path.Combine(featurePath.FullName, "schema.json"));
        var metadataFile = new FileInfo(Path.Combine(featurePath.FullName, "metadata.json"));
        var migrationsDir = new DirectoryInfo(Path.Combine(featurePath.FullName, "migrations"));

        var errors = new List<string>();

        if (!schemaFile.Exists)
        {
            errors.Add("schema.json not found");
        }

        if (!metadataFile.Exists)
        {
            errors.Add("metadata.json not found");
        }

        return new StructureValidationResult
        {
            IsValid = errors.Count == 0,
            SchemaFile = schemaFile,
            MetadataFile = metadataFile,
            MigrationsDir = migrationsDir,
            Errors = errors
        };
    }

    /// <summary>
    /// Property names are matched case-insensitively; a file holding the JSON literal null yields
    /// null, and malformed JSON throws into DeployFeature's catch.
    /// </summary>
    private static async Task<FeatureMetadataDto?> LoadMetadata(FileInfo metadataFile)
    {
        var json = await File.ReadAllTextAsync(metadataFile.FullName);
        return JsonSerializer.Deserialize<FeatureMetadataDto>(json, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        });
    }

    /// <summary>
    /// Checks only that the file is well-formed JSON, not that it is a valid schema; read errors
    /// are not caught here and propagate to DeployFeature.
    /// </summary>
    private static async Task<SchemaValidationResult> LoadAndValidateSchema(FileInfo schemaFile)
    {
        var schemaContent = await File.ReadAllTextAsync(schemaFile.FullName);

        try
        {
            JsonDocument.Parse(schemaContent);
            return new SchemaValidationResult { IsValid = true, SchemaContent = schemaContent };
        }
        catch (JsonException ex)
        {
            return new SchemaValidationResult { IsValid = false, SchemaContent = schemaContent, Error = ex.Message };
        }
    }

    /// <summary>
    /// Fills a MigrationsLoadResult step by step; the two early returns leave TotalFiles at 0 and
    /// add exactly one error.
    /// </summary>
    private static async Task<MigrationsLoadResult> LoadMigrations(DirectoryInfo migrationsDir)
    {
        var result = new MigrationsLoadResult();

        if (!migrationsDir.Exists)
        {
            result.Errors.Add("Migrations directory not found");
            return result;
        }

        // Files are applied in name order under the default string comparer, e.g. 001_init.json
        // before 002_add_field.json.
        var migrationFiles = migrationsDir.GetFiles("*.json")
            .OrderBy(f => f.Name)
            .ToList();

        if (migrationFiles.Count == 0)
        {
            result.Errors.Add("No migration files found");
            return result;
        }

        // Set only once files exist, which is what lets PrintMigrationsInfo stay silent after the
        // early returns.
        result.TotalFiles = migrationFiles.Count;

        foreach (var migrationFile in migrationFiles)
        {
            result.FileNames.Add(migrationFile.Name);

            var content = await File.ReadAllTextAsync(migrationFile.FullName);
            // Deserialize returns null only for the JSON literal null; malformed JSON throws
            // JsonException, which is not caught here and aborts the whole command. Unlike
            // metadata, property names here are matched case-sensitively, and
            // DefaultValueDtoJsonConverter is registered for this read.
            var migration = JsonSerializer.Deserialize<MigrationDto>(content, new JsonSerializerOptions
            {
                Converters = { new DefaultValueDtoJsonConverter() }
            });

            if (migration is not null)
            {
                result.Migrations.Add(migration);
            }
            else
            {
                result.FailedFiles.Add(migrationFile.Name);
            }
        }

        // A file that deserializes to null is listed as failed but does not invalidate the result
        // on its own: with 3 files and 1 null, 2 migrations load and IsValid stays true.
        if (result.Migrations.Count == 0)
        {
            result.Errors.Add("No valid migrations loaded");
        }

        return result;
    }

    #endregion

    #region Private Methods - Deployment

    /// <summary>
    /// Sends one feature registration to the server and reduces the server's batch response to a
    /// single RegistrationResult.
    /// </summary>
    private static async Task<RegistrationResult> ExecuteDeployment(
        string server,
        string environment,
        string featureName,
        string schemaContent,
        List<MigrationDto> migrations,
        FeatureMetadataDto? metadata)
    {
        // The client is disposed when this method returns, including when the call throws.
        using var client = new SettingsManagementClient(server);

        // Rebuilds every migration and each of its up and down operations as new objects carrying
        // the same field values.
        var contractsMigrations = migrations.Select(m =>
            new MigrationDto
            {
                MigrationId = m.MigrationId,
                UpOperations = m.UpOperations.Select(op =>
                    new MigrationOperationDto
                    {
                        Type = op.Type,
                        FieldName = op.FieldName,
                        FieldType = op.FieldType,
                        NewFieldName = op.NewFieldName,
                        DefaultValue = op.DefaultValue,
                        FieldDescription = op.FieldDescription,
                        Format = op.Format,
                        EnumValues = op.EnumValues
                    }).ToList(),
                DownOperations = m.DownOperations.Select(op =>
                    new MigrationOperationDto
                    {
                        Type = op.Type,
                        FieldName = op.FieldName,
                        FieldType = op.FieldType,
                        NewFieldName = op.NewFieldName,
                        DefaultValue = op.DefaultValue,
                        FieldDescription = op.FieldDescription,
                        Format = op.Format,
                        EnumValues = op.EnumValues
                    }).ToList()
            }).ToList();

        var feature = new FeatureRegistrationDto
        {
            FeatureName = featureName,
            JsonSchema = schemaContent,
            Migrations = contractsMigrations,
            Metadata = metadata
        };

        // The feature is sent as a one-element collection, so Results[0] refers to this feature.
        var result = await client.RegisterFeaturesAsync(environment, [feature]);

        // Success needs the overall call, a non-empty Results list and the first entry to succeed;
        // e.g. overall success with no results gives IsSuccess false and the top-level Message,
        // while a failed first entry gives its own message.
        return new RegistrationResult
        {
            IsSuccess = result.IsSuccess && result.Results.Count > 0 && result.Results[0].IsSuccess,
            Message = result.IsSuccess && result.Results.Count > 0
                ? result.Results[0].Message
                : result.Message,
            SchemaVersion = result.Results.FirstOrDefault()?.Version
        };
    }

    #endregion

    #region Private Methods - Console Output

    /// <summary>
    /// Echoes the resolved inputs before any file is touched.
    /// </summary>
    private static void PrintDeploymentHeader(DirectoryInfo featurePath, string environment, string server, bool dryRun)
    {
        Console.WriteLine($"Deploying feature from: {featurePath.FullName}");
        Console.WriteLine($"Environment: {environment}");
        Console.WriteLine($"Server: {server}");
        Console.WriteLine($"Dry run: {dryRun}");
        Console.WriteLine();
    }

    private static void PrintValidationErrors(List<string> errors)
    {
        foreach (var error in errors)
        {
            Console.WriteLine($"ERROR: {error}");
        }
    }

    /// <summary>
    /// Prints the scope keys, then hierarchy, tags and owner only when each is present.
    /// </summary>
    private static void PrintFeatureInfo(string featureName, FeatureMetadataDto? metadata)
    {
        Console.WriteLine($"Feature: {featureName}");
        Console.WriteLine($"Scopes: {string.Join(", ", metadata.ScopeConfig.Scopes.Select(s => s.Key))}");

        if (metadata.ScopeConfig.HierarchyResolver is not null)
        {
            Console.WriteLine($"Hierarchy: {metadata.ScopeConfig.HierarchyResolver}");
        }

        if (metadata.Tags.Count > 0)
        {
            Console.WriteLine($"Tags: {string.Join(", ", metadata.Tags)}");
        }

        if (!string.IsNullOrEmpty(metadata.Owner))
        {
            Console.WriteLine($"Owner: {metadata.Owner}");
        }
    }

    private static void PrintSchemaValidationError(string error)
    {
        Console.WriteLine($"ERROR: Schema validation failed: {error}");
    }

    /// <summary>
    /// Prints nothing when no migration files were found, since those cases are reported through
    /// the error list instead.
    /// </summary>
    private static void PrintMigrationsInfo(MigrationsLoadResult result)
    {
        if (result.TotalFiles > 0)
        {
            Console.WriteLine($"Loading {result.TotalFiles} migration(s)...");

            foreach (var fileName in result.FileNames)
            {
                // A file is marked ERROR when it deserialized to null, OK otherwise.
                var status = result.FailedFiles.Contains(fileName) ? "ERROR" : "OK";
                Console.WriteLine($"   [{status}] {fileName}");
            }

            Console.WriteLine($"Loaded {result.Migrations.Count} migration(s)");
        }
    }

    /// <summary>
    /// Prints the migration errors followed by a hint showing the command line for generating a
    /// first migration.
    /// </summary>
    private static void PrintMigrationErrors(List<string> errors, DirectoryInfo featurePath)
    {
        foreach (var error in errors)
        {
            Console.WriteLine($"ERROR: {error}");
        }

        Console.WriteLine("TIP: Create initial migration first:");
        Console.WriteLine($"   settings migration generate --feature-path {featurePath.FullName}");
    }

    private static void PrintDryRunComplete()
    {
        Console.WriteLine();
        Console.WriteLine("Dry run completed - no changes were made");
        Console.WriteLine("TIP: Remove --dry-run flag to perform actual deployment");
    }

    /// <summary>
    /// On success prints the version from the first server result, which may be empty when the
    /// server returned none.
    /// </summary>
    private static void PrintDeploymentResult(RegistrationResult result)
    {
        Console.WriteLine();
        Console.WriteLine("Deploying to server...");
        Console.WriteLine();

        if (result.IsSuccess)
        {
            Console.WriteLine("Deployment successful!");
            Console.WriteLine($"Schema version: {result.SchemaVersion}");
        }
        else
        {
            Console.WriteLine($"ERROR: Deployment failed: {result.Message}");
        }
    }

    #endregion

    #region Private DTOs

    /// <summary>
    /// Result of ValidateFeatureStructure; the file and folder paths are filled even when IsValid
    /// is false.
    /// </summary>
    private record StructureValidationResult
    {
        public required bool IsValid { get; init; }
        public required FileInfo SchemaFile { get; init; }
        public required FileInfo MetadataFile { get; init; }
        public required DirectoryInfo MigrationsDir { get; init; }
        public List<string> Errors { get; init; } = [];
    }

    /// <summary>
    /// Result of LoadAndValidateSchema; Error is set only when parsing failed.
    /// </summary>
    private record SchemaValidationResult
    {
        public required bool IsValid { get; init; }
        public required string SchemaContent { get; init; }
        public string? Error { get; init; }
    }

    /// <summary>
    /// Mutable accumulator filled by LoadMigrations; TotalFiles has a setter because it is assigned
    /// after construction.
    /// </summary>
    private record MigrationsLoadResult
    {
        public int TotalFiles { get; set; }
        public List<string> FileNames { get; init; } = [];
        public List<string> FailedFiles { get; init; } = [];
        public List<MigrationDto> Migrations { get; init; } = [];
        public List<string> Errors { get; init; } = [];
        /// <summary>
        /// Valid only with no errors and at least one loaded migration.
        /// </summary>
        public bool IsValid => Errors.Count == 0 && Migrations.Count > 0;
    }

    /// <summary>
    /// Single-feature view of the server response built by ExecuteDeployment.
    /// </summary>
    private record RegistrationResult
    {
        public required bool IsSuccess { get; init; }
        public required string Message { get; init; }
        public int? SchemaVersion { get; init; }
    }

    #endregion
}
