using System.Text.Json;
using Settings.Generator;

namespace Settings.Tests;

/// <summary>
/// The commands that call the settings server, against the stand-in; each test keeps to an
/// environment of its own.
/// </summary>
[Collection("server")]
public class ServerTests(ServerFixture server)
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test gets a fresh folder
    /// while all of them share one server.
    /// </summary>
    private readonly string _work = Tool.NewFolder();

    private (int ExitCode, string Output) Run(params string[] args) => Tool.Run(_work, [.. args, "--server", server.Url]);

    /// <summary>
    /// init, migration generate and deploy of one feature with the given tags.
    /// </summary>
    private void DeployFeature(string environment, string name, string tag)
    {
        Run("feature", "init", "-n", name);
        var metadata = Path.Combine(_work, "schemas", name, "metadata.json");
        // Swaps init's default tag new-feature for the given one, which the package tests later
        // filter on.
        File.WriteAllText(metadata, File.ReadAllText(metadata).Replace("new-feature", tag));
        Run("migration", "generate", "-fp", $"schemas/{name}", "-e", environment);
        // Only the deploy is asserted; if init or generate failed, it shows up here as a failed
        // deploy.
        Assert.Contains("Deployment successful!", Run("deploy", "-fp", $"schemas/{name}", "-e", environment).Output);
    }

    [Fact]
    public void SetupImportThenExport_WritesTheEnvironmentsBack()
    {
        // setup import is given no path, so the test relies on it reading config.json from the
        // working folder.
        File.WriteAllText(Path.Combine(_work, "config.json"),
            """{"environments":[{"code":"dev","displayName":"Development"},{"code":"prod","displayName":"Production"}]}""");

        var imported = Run("setup", "import").Output;
        var exported = Run("setup", "export", "-o", "exported.json").Output;

        Assert.Contains("Server setup completed successfully!", imported);
        Assert.Contains("Added: 2", imported);
        Assert.Contains("Environments: 2", exported);
        var environments = JsonDocument.Parse(File.ReadAllText(Path.Combine(_work, "exported.json")))
            .RootElement.GetProperty("environments").EnumerateArray()
            .Select(e => $"{e.GetProperty("code")}={e.GetProperty("displayName")}");
        // The exported environments must match the imported ones in both order and display name.
        Assert.Equal(["dev=Development", "prod=Production"], environments);
    }

    [Fact]
    public void MigrationGenerate_SavesNumberedMigrations_ThatListAndDeployRead()
    {
        Run("feature", "init", "-n", "payments");

        // Generating a migration registers nothing, so the second call finds the same difference
        // against the server and is saved under the next number, 002_.
        var first = Run("migration", "generate", "-fp", "schemas/payments", "-e", "migration-env").Output;
        var second = Run("migration", "generate", "-fp", "schemas/payments", "-e", "migration-env").Output;

        // The first migration adds isEnabled on the way up, and its single down operation undoes
        // it.
        Assert.Contains("Operations: 1 Up, 1 Down", first);
        Assert.Contains("Migration saved: 002_", second);
        var json = File.ReadAllText(Directory.GetFiles(Path.Combine(_work, "schemas/payments/migrations"), "001_*.json").Single());
        Assert.Contains("\"Type\": \"AddField\"", json);
        Assert.Contains("\"FieldName\": \"isEnabled\"", json);
        // DefaultValueDtoJsonConverter writes the typed fields it has and leaves out a null string.
        Assert.Contains("\"BoolValue\": false", json);
        Assert.DoesNotContain("StringValue", json);
        Assert.Contains("Up: 1 operations", Run("migration", "list", "-fp", "schemas/payments").Output);
        Assert.Contains("[OK] 001_", Run("deploy", "-fp", "schemas/payments", "-e", "migration-env", "--dry-run").Output);
    }

    [Fact]
    public async Task Deploy_RegistersTheFeature_AndDryRunRegistersNothing()
    {
        Run("feature", "init", "-n", "payments");
        Run("migration", "generate", "-fp", "schemas/payments", "-e", "deploy-env");

        // The download after the dry run returns an empty list, which shows the dry run registered
        // nothing in deploy-env.
        var dryRun = Run("deploy", "-fp", "schemas/payments", "-e", "deploy-env", "--dry-run");
        var afterDryRun = await new SchemaDownloader().DownloadSchemasAsync("deploy-env", server.Url);
        var deployed = Run("deploy", "-fp", "schemas/payments", "-e", "deploy-env");

        Assert.Equal(0, dryRun.ExitCode);
        Assert.Empty(afterDryRun);
        Assert.Equal(0, deployed.ExitCode);
        Assert.Contains("Deployment successful!", deployed.Output);
        // The first real deploy registers the feature as schema version 1.
        Assert.Contains("Schema version: 1", deployed.Output);
    }

    [Fact]
    public void GeneratePackage_WritesThePackageOfTheDeployedFeature()
    {
        DeployFeature("package-env", "payments", "b");

        var output = Run("generate-package", "-e", "package-env", "-n", "Acme.Settings", "-o", "out").Output;

        Assert.Contains("Package generated successfully!", output);
        // With no version given, the package goes under v1.0.0 and its project gets Version 1.0.*.
        var package = Path.Combine(_work, "out/Acme.Settings/v1.0.0");
        Assert.Contains("[FeatureSettings(\"payments\", 1)]", File.ReadAllText(Path.Combine(package, "Models/PaymentsSettings.cs")));
        Assert.Contains("AllowedScopeKeys = new[] { \"global\" }", File.ReadAllText(Path.Combine(package, "FeaturesMetadata.cs")));
        Assert.Contains("Version=\"1.0.*\"", File.ReadAllText(Path.Combine(package, "Acme.Settings.csproj")));
    }

    [Fact]
    public void GeneratePackage_SplitsCommaSeparatedTags()
    {
        DeployFeature("tags-env", "payments", "b");

        // "x,b" is split into x and b. With match-any, payments' tag b is enough; with --match-all
        // both tags are required, so no schema matches and the failure lists them as "x, b".
        var matchAny = Run("generate-package", "-e", "tags-env", "-n", "Acme.Settings", "-o", "out", "-t", "x,b").Output;
        var matchAll = Run("generate-package", "-e", "tags-env", "-n", "Acme.Settings", "-o", "out", "-t", "x,b", "--match-all").Output;

        Assert.Contains("Package generated successfully!", matchAny);
        Assert.Contains("Generation failed: No schemas match the specified tags: x, b", matchAll);
    }

    [Fact]
    public void GeneratePackages_GeneratesEachPackageOfTheConfig()
    {
        DeployFeature("packages-env", "payments", "a");
        DeployFeature("packages-env", "shipping", "b");
        File.WriteAllText(Path.Combine(_work, "packages.json"), """
            {"globalOptions":{"namespace":"Acme","outputDirectory":"out"},
             "packages":[{"name":"Payments.Settings","tags":["a"]},{"name":"Shipping.Settings","tags":["b"],"version":"2.0.0"}]}
            """);

        // Each package keeps only the features carrying its tag. Payments.Settings has no version
        // and goes under v1.0.0; Shipping.Settings gives 2.0.0, and the -bpv value 2.0.* appears
        // as its project's Version.
        var output = Run("generate-packages", "-c", "packages.json", "-e", "packages-env", "-bpv", "2.0.*").Output;

        Assert.Contains("Summary: 2 succeeded, 0 failed", output);
        // Each Models folder holds only its own feature's file, which shows the tag filter split
        // the two features.
        Assert.Equal(["PaymentsSettings.cs"], Directory.GetFiles(Path.Combine(_work, "out/Payments.Settings/v1.0.0/Models")).Select(Path.GetFileName));
        Assert.Equal(["ShippingSettings.cs"], Directory.GetFiles(Path.Combine(_work, "out/Shipping.Settings/v2.0.0/Models")).Select(Path.GetFileName));
        Assert.Contains("Version=\"2.0.*\"", File.ReadAllText(Path.Combine(_work, "out/Shipping.Settings/v2.0.0/Shipping.Settings.csproj")));
    }

    [Fact]
    public async Task SchemaDownloader_DownloadsOneFeatureAtTheGivenVersion()
    {
        DeployFeature("download-env", "payments", "a");
        // Adding the limit property and deploying again registers version 2, so the server now
        // holds two versions of payments.
        File.WriteAllText(Path.Combine(_work, "schemas/payments/schema.json"),
            """{"type":"object","properties":{"isEnabled":{"type":"boolean"},"limit":{"type":"integer"}}}""");
        Run("migration", "generate", "-fp", "schemas/payments", "-e", "download-env");
        Assert.Contains("Schema version: 2", Run("deploy", "-fp", "schemas/payments", "-e", "download-env").Output);

        // Asking for version "1" explicitly must return the older schema, without limit, rather
        // than the latest one.
        var schema = await new SchemaDownloader().DownloadSchemaAsync("payments", "1", "download-env", server.Url);

        Assert.Equal("payments", schema.FeatureName);
        Assert.Equal("1", schema.Version);
        Assert.DoesNotContain("limit", schema.SchemaJson);
        // The cast shows that the tags in Metadata come back as a List<string>, here holding the
        // tag a set by DeployFeature.
        Assert.Equal(["a"], (List<string>)schema.Metadata["tags"]);
    }
}
