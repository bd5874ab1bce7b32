/*
 * Describes a batch run: shared global defaults plus a list of packages, each with a name,
 * optional description and version, tags and a match-all flag.
 */
using Settings.Client.Management;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Settings.Generator;

public class PackageGenerationConfig
{
    public GlobalOptions? GlobalOptions { get; set; }

    public List<PackageConfig> Packages { get; set; } = new();
}

public class PackageConfig
{
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public string? Version { get; set; }

    public List<string> Tags { get; set; } = new();

    public bool MatchAll { get; set; } = false;
}

public class GlobalOptions
{
    /// <summary>
    /// These defaults differ from GenerationOptions, whose namespace and output directory default
    /// to other values.
    /// </summary>
    public string Namespace { get; set; } = "Settings.Generated";

    public string Author { get; set; } = "Settings Generator";

    public string OutputDirectory { get; set; } = "./generated-packages";
}
