/*
 * SchemaInfo holds one downloaded feature schema: its name, its version as text, the raw schema
 * JSON and a metadata dictionary. GenerationResult reports either success, with the project path,
 * optional package path and generated files, or failure with an error message.
 */
using Settings.Server.Grpc.Management.Contracts.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Settings.Generator;

/// <summary>
/// Information about a schema from server
/// </summary>
public class SchemaInfo
{
    public string FeatureName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string SchemaJson { get; set; } = string.Empty;
    /// <summary>
    /// Tag filtering reads the "tags" entry and drops the schema unless that value is a non-empty
    /// List&lt;string&gt;.
    /// </summary>
    public Dictionary<string, object> Metadata { get; set; } = new();
}

/// <summary>
/// Generation result
/// </summary>
public class GenerationResult
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ProjectPath { get; set; }
    public string? PackagePath { get; set; }
    public List<string> GeneratedFiles { get; set; } = new();
}
