/*
 * Feeds SchemaGenerator schemas held in memory and reads back the files it writes into a new
 * temporary folder, with no CLI or server involved. The first test covers two features whose enums
 * share a name but not their values, required and default handling, nested object records and the
 * scope lookup methods. The second covers an enum shared by two features, objects two levels deep,
 * typed defaults and a project description that needs XML escaping. Most assertions match exact
 * lines of generated source, so changes to the generator's formatting show up here.
 */
using System.Xml.Linq;
using Settings.Generator;

namespace Settings.Tests;

public class GeneratorTests
{
    [Fact]
    public async Task SchemaGenerator_WritesRecordsEnumsAndProjectForTwoSchemas()
    {
        var output = Directory.CreateTempSubdirectory("settings-generator-").FullName;
        // Every schema of this test gets Version "3", which comes out as the 3 in the
        // FeatureSettings attribute checked below.
        SchemaInfo Schema(string name, string json) => new() { FeatureName = name, Version = "3", SchemaJson = json };
        var schemas = new[]
        {
            Schema("billing", """
                {"type":"object","required":["currency","mode"],"properties":{
                  "currency":{"type":"string"},
                  "mode":{"type":"string","enum":["fast","slow"],"default":"slow"},
                  "limits":{"type":"object","properties":{"max_items":{"type":"integer","default":10}}}}}
                """),
            Schema("shipping", """
                {"type":"object","properties":{"mode":{"type":"string","enum":["air","sea"],"default":"sea"}}}
                """)
        };
        // A non-global scope key, tenant, is what yields the GetBillingSettingsByTenantAsync
        // lookup asserted at the end.
        schemas[0].Metadata["allowedScopeKeys"] = new List<string> { "global", "tenant" };

        var result = await new SchemaGenerator().GenerateProjectAsync(schemas,
            new GenerationOptions { PackageName = "Acme.Settings", Namespace = "Acme", OutputDirectory = output });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        // Assert.Equal on the list checks order too: both models first, then both enums, then the
        // context, metadata and extensions files. Billing's enum keeps the plain name Mode, while
        // shipping's clashing one becomes ShippingMode.
        Assert.Equal(
            ["Models/BillingSettings.cs", "Models/ShippingSettings.cs", "Enums/Mode.cs", "Enums/ShippingMode.cs",
             "SettingsJsonContext.cs", "FeaturesMetadata.cs", "SettingsClientExtensions.cs"],
            result.GeneratedFiles);
        var billing = File.ReadAllText(Path.Combine(result.ProjectPath!, "Models/BillingSettings.cs"));
        Assert.Contains("[FeatureSettings(\"billing\", 3)]", billing);
        // currency is required and has no default, so it gets the required modifier.
        Assert.Contains("public required string Currency { get; init; }", billing);
        // mode is also listed as required, yet with its default of slow it gets an initializer
        // instead of the required modifier.
        Assert.Contains("public Mode Mode { get; init; } = Mode.Slow;", billing);
        // The nested limits object becomes a record named from the feature, the property and
        // Object, and its max_items field turns up in the same file as MaxItems with default 10.
        Assert.Contains("public BillingLimitsObject Limits { get; init; }", billing);
        Assert.Contains("public int MaxItems { get; init; } = 10;", billing);
        // The second feature's enum of the same name but other values gets the feature prefix.
        Assert.Contains("public ShippingMode Mode { get; init; } = ShippingMode.Sea;",
            File.ReadAllText(Path.Combine(result.ProjectPath!, "Models/ShippingSettings.cs")));
        // Line endings are normalized so that the exact text matches on systems that write CRLF.
        Assert.Contains("public enum ShippingMode\n{\n    Air,\n    Sea\n}",
            File.ReadAllText(Path.Combine(result.ProjectPath!, "Enums/ShippingMode.cs")).ReplaceLineEndings("\n"));
        // The project file is named after PackageName, not after Namespace.
        Assert.True(File.Exists(Path.Combine(result.ProjectPath!, "Acme.Settings.csproj")));
        // The lookup methods of a non-global scope return the model records, so they import the Models namespace.
        var extensions = File.ReadAllText(Path.Combine(result.ProjectPath!, "SettingsClientExtensions.cs"));
        Assert.Contains("using Acme.Models;", extensions);
        Assert.Contains("public static async Task<BillingSettings?> GetBillingSettingsByTenantAsync(", extensions);
    }

    [Fact]
    public async Task SchemaGenerator_WritesCompilableCodeForSharedEnumsDeepObjectsAndTypedDefaults()
    {
        var output = Directory.CreateTempSubdirectory("settings-generator-").FullName;
        // Version "1" here, which the FeatureSettings attribute would show as 1.
        SchemaInfo Schema(string name, string json) => new() { FeatureName = name, Version = "1", SchemaJson = json };
        // billing mixes the cases checked below: an integer enum, an int8 with a negative default,
        // a nullable date-time with a string default, a uuid array with a default, and an object
        // nested two levels. shipping repeats billing's mode enum with the same values.
        var schemas = new[]
        {
            Schema("billing", """
                {"type":"object","properties":{
                  "mode":{"type":"string","enum":["fast","slow"]},
                  "retries":{"type":"integer","enum":[1,2,3]},
                  "level":{"type":"integer","format":"int8","default":-3},
                  "starts_at":{"type":["string","null"],"format":"date-time","default":"2026-01-01T00:00:00Z"},
                  "ids":{"type":"array","items":{"type":"string","format":"uuid"},"default":["6f9619ff-8b86-d011-b42d-00c04fc964ff"]},
                  "limits":{"type":"object","properties":{"retry":{"type":"object","properties":{"count":{"type":"integer"}}}}}}}
                """),
            Schema("shipping", """{"type":"object","properties":{"mode":{"type":"string","enum":["fast","slow"]}}}""")
        };

        var result = await new SchemaGenerator().GenerateProjectAsync(schemas, new GenerationOptions
        {
            PackageName = "Acme.Settings", Namespace = "Acme", OutputDirectory = output, Description = "Fast & <safe> settings"
        });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        string Read(string file) => File.ReadAllText(Path.Combine(result.ProjectPath!, file));
        var billing = Read("Models/BillingSettings.cs");
        // An integer enum is no enum type, an int8 is signed, and string defaults of parsed types are parsed.
        Assert.Contains("public int Retries { get; init; }", billing);
        Assert.Contains("public sbyte Level { get; init; } = -3;", billing);
        // The type array with "null" makes the property nullable, and its string default is parsed
        // into a DateTimeOffset rather than assigned as text.
        Assert.Contains("public DateTimeOffset? StartsAt { get; init; } = DateTimeOffset.Parse(\"2026-01-01T00:00:00Z\");", billing);
        // Each item of the array default is parsed with Guid.Parse inside a collection
        // initializer.
        Assert.Contains("public List<Guid> Ids { get; init; } = new() { Guid.Parse(\"6f9619ff-8b86-d011-b42d-00c04fc964ff\") };", billing);
        // An object two levels down gets its own record, listed in the serialization context.
        Assert.Contains("public BillingRetryObject Retry { get; init; }", billing);
        Assert.Contains("public record BillingRetryObject", billing);
        // The nested record also needs its own JsonSerializable entry, or the context would not
        // cover it.
        Assert.Contains("[JsonSerializable(typeof(BillingRetryObject))]", Read("SettingsJsonContext.cs"));
        // The second feature shares the first one's enum, and still imports its namespace.
        Assert.Contains("using Acme.Enums;", Read("Models/ShippingSettings.cs"));
        var project = XDocument.Parse(Read("Acme.Settings.csproj"));
        Assert.Equal("Fast & <safe> settings", project.Descendants("Description").Single().Value);
        // The generated project sets LangVersion to latest.
        Assert.Equal("latest", project.Descendants("LangVersion").Single().Value);
    }
}
