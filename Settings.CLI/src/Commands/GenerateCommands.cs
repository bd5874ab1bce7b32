/*
 * Builds settings NuGet packages from schemas fetched for one environment. "generate-package"
 * makes a single package from command-line options. "generate-packages" reads a packages.json list
 * and builds each entry in turn with one shared PackageGeneratorService. Both handlers take the
 * server address from Program.ServerOption, map their inputs onto GenerationOptions and pass the
 * tag filter to GeneratePackageAsync. Errors are printed rather than thrown, and a package whose
 * result reports failure is counted while the remaining entries still run.
 */
using System.CommandLine;
using System.Text.Json;
using Settings.Generator;

namespace Settings.CLI.Commands;

public static class GenerateCommands
{
    public static Command CreateGeneratePackageCommand()
    {
        var environmentOption = new Option<string>(
            aliases: ["--environment", "-e"],
            description: "Environment to generate package for") { IsRequired = true };

        var packageNameOption = new Option<string>(
            aliases: ["--package-name", "-n"],
            description: "Name of the generated package") { IsRequired = true };

        // Each value after --tags becomes one array element; GeneratePackage splits each on commas.
        var tagsOption = new Option<string[]>(
            aliases: ["--tags", "-t"],
            description: "Filter schemas by tags (comma-separated)");

        var matchAllOption = new Option<bool>(
            aliases: ["--match-all"],
            getDefaultValue: () => false,
            description: "Require schemas to have ALL specified tags (default: any)");

        var versionOption = new Option<string>(
            aliases: ["--version", "-v"],
            getDefaultValue: () => "1.0.0",
            description: "Package version");

        var outputOption = new Option<string>(
            aliases: ["--output", "-o"],
            getDefaultValue: () => "./generated",
            description: "Output directory for generated package");

        // The collection initializer adds each listed option to the command; the server value is
        // bound separately from Program.ServerOption in SetHandler.
        var command = new Command("generate-package", "Generate NuGet package from schemas")
        {
            environmentOption,
            packageNameOption,
            tagsOption,
            matchAllOption,
            versionOption,
            outputOption
        };

        // The seven values bind positionally, so the symbols after the lambda must keep the same
        // order as its parameters, with the server option last.
        command.SetHandler(async (environment, packageName, tags, matchAll, version, outputDir, server) =>
        {
            await GeneratePackage(environment, packageName, tags, matchAll, version, outputDir, server);
        }, environmentOption, packageNameOption, tagsOption, matchAllOption,
            versionOption, outputOption, Program.ServerOption);

        return command;
    }

    public static Command CreateGeneratePackagesCommand()
    {
        var configFileOption = new Option<FileInfo>(aliases: ["--config", "-c"],
            description: "Path to packages.json configuration file") { IsRequired = true };

        var environmentOption = new Option<string>(
            aliases: ["--environment", "-e"],
            description: "Environment to generate packages for") { IsRequired = true };

        // The null default, rather than a version string, lets GeneratePackages tell an omitted
        // override apart and fall back to the version in packages.json.
        var versionOption = new Option<string>(aliases: ["--package-version", "-pv"],
            getDefaultValue: () => null,
            description: "Override package version (defaults to version from packages.json)");

        // Stays null when omitted and is passed through unchanged as
        // GenerationOptions.BasePackagesVersion.
        var basePackagesVersionOption = new Option<string>(
            aliases: ["--base-packages-version", "-bpv"],
            getDefaultValue: () => null,
            description: "Version for base packages (Settings.Client.*), use *-* for latest pre-release");

        var command = new Command("generate-packages", "Generate multiple packages from configuration")
        {
            configFileOption,
            environmentOption,
            versionOption,
            basePackagesVersionOption
        };

        command.SetHandler(async (config, environment, packageVersion, basePackagesVersion, server) =>
        {
            await GeneratePackages(config, environment, packageVersion, basePackagesVersion, server);
        }, configFileOption, environmentOption, versionOption, basePackagesVersionOption, Program.ServerOption);

        return command;
    }

    private static async Task GeneratePackage(string environment, string packageName, string[] tags,
        bool matchAll, string version, string outputDir, string server)
    {
        try
        {
            // For example, "--tags a,b -t ' c '" arrives as ["a,b", " c "] and becomes
            // ["a","b","c"], and empty pieces such as in "a,,b" are dropped. Without --tags the
            // value stays null, and if every piece is empty it becomes an empty array; in both
            // cases the tag line below is skipped.
            tags = tags?.SelectMany(tag => tag.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToArray()!;
            Console.WriteLine($"📦 Generating package: {packageName}");
            Console.WriteLine($"Environment: {environment}");
            Console.WriteLine($"🔗 Server: {server}");
            if (tags != null && tags.Length > 0)
            {
                Console.WriteLine($"🏷️ Tags: {string.Join(", ", tags)} ({(matchAll ? "match all" : "match any")})");
            }

            Console.WriteLine();

            var schemaDownloader = new SchemaDownloader();
            var schemaGenerator = new SchemaGenerator();
            var packageGenerator = new PackageGeneratorService(schemaDownloader, schemaGenerator);

            // The namespace comes from the package name, so "Billing" gives "Billing.Generated".
            // Author, Description and BasePackagesVersion keep their GenerationOptions defaults on
            // this path.
            var options = new GenerationOptions
            {
                PackageName = packageName,
                PackageVersion = version,
                OutputDirectory = outputDir,
                Namespace = $"{packageName}.Generated",
            };

            var result = await packageGenerator.GeneratePackageAsync(environment, server, options, tags: tags, matchAllTags: matchAll);

            if (result.IsSuccess)
            {
                Console.WriteLine();
                Console.WriteLine($"Package generated successfully!");
                Console.WriteLine($"📦 Project: {result.ProjectPath}");

                // PackagePath can be null even on success, so only the project path is printed
                // every time.
                if (result.PackagePath != null)
                {
                    Console.WriteLine($"📦 NuGet: {result.PackagePath}");
                }
            }
            else
            {
                Console.WriteLine($"Generation failed: {result.ErrorMessage}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex.Message}");
        }
    }

    private static async Task GeneratePackages(FileInfo config, string environment, string? packageVersion,
        string? basePackagesVersion, string server)
    {
        try
        {
            // A missing file is reported and the method returns before anything is generated.
            if (!config.Exists)
            {
                Console.WriteLine($"Configuration file not found: {config.FullName}");
                return;
            }

            Console.WriteLine($"📋 Loading configuration from: {config.FullName}");

            var json = await File.ReadAllTextAsync(config.FullName);
            // Case-insensitive matching lets packages.json use camelCase keys such as "packages"
            // for the Packages property.
            var packagesConfig = JsonSerializer.Deserialize<PackageGenerationConfig>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // Treats a document that is JSON null, a missing "packages" key and an empty list the
            // same way.
            if (packagesConfig == null || packagesConfig.Packages == null || packagesConfig.Packages.Count == 0)
            {
                Console.WriteLine("No packages defined in configuration");
                return;
            }

            Console.WriteLine($"📦 Found {packagesConfig.Packages.Count} package(s) to generate");
            Console.WriteLine($"Environment: {environment}");
            Console.WriteLine($"🔗 Server: {server}");

            if (!string.IsNullOrEmpty(packageVersion))
            {
                Console.WriteLine($"📌 Package version override: {packageVersion}");
            }

            if (!string.IsNullOrEmpty(basePackagesVersion))
            {
                Console.WriteLine($"📌 Base packages version: {basePackagesVersion}");
            }

            Console.WriteLine();

            var schemaDownloader = new SchemaDownloader();
            var schemaGenerator = new SchemaGenerator();
            var packageGenerator = new PackageGeneratorService(schemaDownloader, schemaGenerator);

            // A missing globalOptions section falls back to a GlobalOptions instance with its
            // default values. Its OutputDirectory, Namespace and Author then apply to every
            // package.
            var globalOptions = packagesConfig.GlobalOptions ?? new GlobalOptions();
            var successCount = 0;
            var failureCount = 0;

            foreach (var package in packagesConfig.Packages)
            {
                Console.WriteLine($"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━");
                Console.WriteLine($"📦 Generating: {package.Name}");

                if (package.Tags.Count > 0)
                {
                    Console.WriteLine($"🏷️ Tags: {string.Join(", ", package.Tags)} ({(package.MatchAll ? "match all" : "match any")})");
                }

                // A --package-version value overrides every entry; otherwise each entry's own
                // Version is used, and "1.0.0" only when both are null. For example, no override
                // and Version "2.1.0" gives "2.1.0".
                var versionToUse = packageVersion ?? package.Version ?? "1.0.0";

                // Namespace joins the global namespace and the package name, so "Org.Settings" and
                // "Billing" give "Org.Settings.Billing". Description falls back to a generated
                // sentence when the entry has none.
                var options = new GenerationOptions
                {
                    PackageName = package.Name,
                    PackageVersion = versionToUse,
                    OutputDirectory = globalOptions.OutputDirectory,
                    Namespace = $"{globalOptions.Namespace}.{package.Name}",
                    Author = globalOptions.Author,
                    Description = package.Description ?? $"Generated settings package: {package.Name}",
                    BasePackagesVersion = basePackagesVersion
                };

                // An exception thrown here leaves the loop for the outer catch, which skips the
                // later packages and the summary. Only a failed result is counted and lets the
                // loop continue.
                var result = await packageGenerator.GeneratePackageAsync(environment, server, options, tags: package.Tags.ToArray(), matchAllTags: package.MatchAll);

                if (result.IsSuccess)
                {
                    successCount++;
                    Console.WriteLine($"{package.Name} generated successfully!");

                    if (result.PackagePath != null)
                    {
                        Console.WriteLine($"   📦 {result.PackagePath}");
                    }
                }
                else
                {
                    failureCount++;
                    Console.WriteLine($"{package.Name} failed: {result.ErrorMessage}");
                }

                Console.WriteLine();
            }

            Console.WriteLine($"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━");
            Console.WriteLine($"📊 Summary: {successCount} succeeded, {failureCount} failed");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error processing configuration: {ex.Message}");
        }
    }
}
