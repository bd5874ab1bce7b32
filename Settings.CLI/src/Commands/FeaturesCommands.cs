/*
 * Scaffolds a new feature folder on disk. CreateFeatureCommands builds the "feature" parent
 * command, and CreateInitCommand declares the init options and binds their parsed values to
 * InitializeFeature. InitializeFeature creates the folders, writes a starter schema.json and
 * metadata.json, and prints follow-up commands. Any failure is printed and sets the process exit
 * code to 1 instead of propagating.
 */
using System.CommandLine;

namespace Settings.CLI.Commands;

public static class FeaturesCommands
{
    public static Command CreateFeatureCommands()
    {
        var command = new Command("feature", "Feature management commands");

        command.AddCommand(CreateInitCommand());

        return command;
    }

    private static Command CreateInitCommand()
    {
        var command = new Command("init", "Initialize a new feature");

        // IsRequired makes the parser reject the command before the handler runs, so
        // InitializeFeature never receives an absent name from the command line.
        var featureNameOption = new Option<string>(
            aliases: new[] { "--name", "-n" },
            description: "Feature name (e.g., payment_processor)")
        { IsRequired = true };

        // The relative default resolves against the current working directory, so a run from the
        // repository root writes under ./schemas/<name>.
        var outputOption = new Option<DirectoryInfo>(
            aliases: new[] { "--output", "-o" },
            description: "Output directory",
            getDefaultValue: () => new DirectoryInfo("schemas"));

        var descriptionOption = new Option<string>(
            aliases: new[] { "--description", "-desc" },
            description: "Feature description",
            getDefaultValue: () => "Feature configuration");

        command.AddOption(featureNameOption);
        command.AddOption(outputOption);
        command.AddOption(descriptionOption);

        // The lambda's parameters are filled positionally from the options listed after it, so
        // that list must stay in the order name, output, description.
        command.SetHandler(async (featureName, outputDir, description) =>
        {
            await InitializeFeature(featureName, outputDir, description);
        }, featureNameOption, outputOption, descriptionOption);

        return command;
    }

    private static async Task InitializeFeature(string featureName, DirectoryInfo outputDir, string description)
    {
        try
        {
            // DirectoryInfo.Create also makes missing parent directories and does nothing when the
            // folder already exists, so init can run against an existing feature folder without
            // failing here.
            var featureDir = new DirectoryInfo(Path.Combine(outputDir.FullName, featureName));
            featureDir.Create();

            var migrationsDir = new DirectoryInfo(Path.Combine(featureDir.FullName, "migrations"));
            migrationsDir.Create();

            // The starter schema holds a single required boolean, isEnabled, defaulting to false.
            // The @default and @namespace members use the verbatim prefix because they are C#
            // keywords; the serializer writes them without the @.
            var initialSchema = new
            {
                type = "object",
                required = new[] { "isEnabled" },
                properties = new
                {
                    isEnabled = new
                    {
                        type = "boolean",
                        @default = false,
                        description = "Enable/disable feature"
                    }
                }
            };

            var schemaFile = new FileInfo(Path.Combine(featureDir.FullName, "schema.json"));
            var schemaJson = System.Text.Json.JsonSerializer.Serialize(initialSchema, new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = true
            });
            // WriteAllTextAsync replaces any existing file, so re-running init over a feature
            // discards edits to schema.json; metadata.json below is overwritten the same way.
            await File.WriteAllTextAsync(schemaFile.FullName, schemaJson);

            // The casts give the null members a type, which anonymous types require; they
            // serialize as JSON null. Property names are written exactly as spelled, since no
            // naming policy is set.
            var metadata = new
            {
                @namespace = featureName,
                scopeConfig = new { scopes = new[] { new { key = "global" } } },
                environmentOverrides = new
                {
                    rules = new[]
                    {
                        new { environment = "default", value = (object?)null }
                    },
                    fallback = (string?)null
                },
                tags = new[] { "new-feature" },
                owner = "your-team@company.example",
                description = description
            };

            var metadataFile = new FileInfo(Path.Combine(featureDir.FullName, "metadata.json"));
            var metadataJson = System.Text.Json.JsonSerializer.Serialize(metadata, new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = true
            });
            await File.WriteAllTextAsync(metadataFile.FullName, metadataJson);

            Console.WriteLine($"Feature '{featureName}' initialized successfully");
            Console.WriteLine($"Directory: {featureDir.FullName}");
            Console.WriteLine($"Files created:");
            Console.WriteLine($"   - schema.json (initial schema)");
            Console.WriteLine($"   - metadata.json (metadata)");
            Console.WriteLine($"   - migrations/ (migrations folder)");
            Console.WriteLine();
            Console.WriteLine($"Next steps:");
            Console.WriteLine($"   1. Edit schema.json to define your feature configuration");
            Console.WriteLine($"   2. Run: settings migration generate --feature-path ./schemas/{featureName}");
            Console.WriteLine($"   3. Run: settings deploy --feature-path ./schemas/{featureName} --environment dev");
        }
        catch (Exception ex)
        {
            // Folders or files created before the failing step are left in place.
            Console.WriteLine($"ERROR: Error initializing feature: {ex.Message}");
            Environment.ExitCode = 1;
        }
    }
}
