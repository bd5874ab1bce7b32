/*
 * Runs the CLI through the Tool helper in a fresh folder for each test and checks its exit code,
 * its printed output and the files it leaves behind. Several tests chain commands: feature init
 * lays out schemas/<name>, Tool.WriteMigration adds a migration file there, and migration list or
 * deploy --dry-run then reads them back. The last test points --server at a loopback port that is
 * expected to be closed to see how a failed schema download is reported.
 */
namespace Settings.Tests;

/// <summary>
/// The commands that work on local files only.
/// </summary>
public class CommandTests
{
    [Fact]
    public void FeatureInit_WritesSchemaMetadataAndMigrationsFolder()
    {
        var work = Tool.NewFolder();

        // A zero exit code shows that init itself succeeded; the file checks below show the layout
        // that later commands read.
        var (exitCode, output) = Tool.Run(work, "feature", "init", "-n", "payments");

        Assert.Equal(0, exitCode);
        Assert.Contains("Feature 'payments' initialized successfully", output);
        var feature = Path.Combine(work, "schemas", "payments");
        Assert.Contains("\"isEnabled\"", File.ReadAllText(Path.Combine(feature, "schema.json")));
        Assert.True(File.Exists(Path.Combine(feature, "metadata.json")));
        Assert.True(Directory.Exists(Path.Combine(feature, "migrations")));
    }

    [Fact]
    public void MigrationList_ListsMigrationFiles_AndReportsAnEmptyFolder()
    {
        var work = Tool.NewFolder();
        // Two features: one gets a migration, while the other keeps its empty migrations folder to
        // reach the "No migrations found" case.
        Tool.Run(work, "feature", "init", "-n", "payments");
        Tool.Run(work, "feature", "init", "-n", "empty");
        Tool.WriteMigration(Path.Combine(work, "schemas", "payments"));

        var listed = Tool.Run(work, "migration", "list", "-fp", "schemas/payments").Output;
        var empty = Tool.Run(work, "migration", "list", "-fp", "schemas/empty").Output;

        Assert.Contains("Found 1 migrations:", listed);
        Assert.Contains("001_m1.json", listed);
        Assert.Contains("ID: m1", listed);
        Assert.Contains("Up: 1 operations", listed);
        Assert.Contains("No migrations found", empty);
    }

    [Fact]
    public void DeployDryRun_AcceptsAFeatureMadeByInit()
    {
        var work = Tool.NewFolder();
        Tool.Run(work, "feature", "init", "-n", "payments");
        Tool.WriteMigration(Path.Combine(work, "schemas", "payments"));

        // The dry run reads init's default metadata.json, which must therefore hold the scope
        // global and the tag new-feature for these assertions to pass.
        var (exitCode, output) = Tool.Run(work, "deploy", "-fp", "schemas/payments", "-e", "dev", "--dry-run");

        Assert.Equal(0, exitCode);
        Assert.Contains("Scopes: global", output);
        Assert.Contains("Tags: new-feature", output);
        Assert.Contains("[OK] 001_m1.json", output);
        Assert.Contains("Dry run completed - no changes were made", output);
    }

    [Fact]
    public void Deploy_ExitsNonZero_OnAMissingOptionOrAFailedDeploy()
    {
        var work = Tool.NewFolder();
        Directory.CreateDirectory(Path.Combine(work, "bare"));

        // Without -e the parser rejects the command before any handler runs; with -e but no
        // schema.json the handler fails, and Program.Main returns the 1 it set in
        // Environment.ExitCode.
        var missingOption = Tool.Run(work, "deploy", "-fp", "bare");
        var missingSchema = Tool.Run(work, "deploy", "-fp", "bare", "-e", "dev");

        Assert.NotEqual(0, missingOption.ExitCode);
        Assert.Contains("Option '--environment' is required.", missingOption.Output);
        Assert.Equal(1, missingSchema.ExitCode);
        Assert.Contains("ERROR: schema.json not found", missingSchema.Output);
    }

    [Fact]
    public async Task SchemaDownloads_ReportTheCause_WhenTheServerIsDown()
    {
        var work = Tool.NewFolder();
        // Nothing is expected to listen on port 1 of loopback, so every connection attempt fails.
        const string down = "http://127.0.0.1:1";

        var output = Tool.Run(work, "generate-package", "-e", "dev", "-n", "Acme.Settings", "--server", down).Output;

        Assert.Contains($"Generation failed: Failed to download schemas from {down}:", output);
        // ThrowsAsync requires exactly InvalidOperationException, not a derived type, so the
        // provider's failure type is pinned here.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new Settings.Generator.FeatureSchemaProvider().GetAllAsync("dev", down));
    }
}
