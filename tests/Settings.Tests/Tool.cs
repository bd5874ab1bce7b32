/*
 * Launches the built settings tool through `dotnet` in a chosen folder and returns its exit code
 * with stdout and stderr text. Run builds its start info through StartInfo, NewFolder makes a
 * fresh temp folder to run in, and WriteMigration writes a migration JSON into an existing
 * migrations subfolder.
 */
using System.Diagnostics;

namespace Settings.Tests;

/// <summary>
/// Runs the built `settings` tool (or the server stand-in) as its own process, as a user would.
/// </summary>
internal static class Tool
{
    public static (int ExitCode, string Output) Run(string workingDirectory, params string[] args)
    {
        using var process = Process.Start(StartInfo(workingDirectory, Path.Combine(AppContext.BaseDirectory, "settings.dll"), args))!;
        // Stderr is drained in the background while stdout is read, so neither pipe can fill and
        // stall the child.
        var errors = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Stderr text is appended after all stdout text, not interleaved.
        return (process.ExitCode, output + errors.Result);
    }

    public static ProcessStartInfo StartInfo(string workingDirectory, string program, IEnumerable<string> args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // ArgumentList passes each item as its own argument, so values with spaces need no
        // quoting.
        start.ArgumentList.Add(program);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        return start;
    }

    public static string NewFolder() => Directory.CreateTempSubdirectory("settings-cli-").FullName;

    /// <summary>
    /// A migration file as `migration generate` saves it.
    /// </summary>
    public static void WriteMigration(string featureFolder, string id = "m1") =>
        File.WriteAllText(Path.Combine(featureFolder, "migrations", $"001_{id}.json"), $$"""
            {"MigrationId":"{{id}}","UpOperations":[{"Type":"AddField","FieldName":"isEnabled"}],
             "DownOperations":[{"Type":"RemoveField","FieldName":"isEnabled"}]}
            """);
}
