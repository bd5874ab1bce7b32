using Settings.Generator;

namespace Settings.Tests;

public class GeneratorTests
{
    [Fact]
    public async Task SchemaGenerator_WritesRecordsEnumsAndProjectForTwoSchemas()
    {
        var output = Directory.CreateTempSubdirectory("settings-generator-").FullName;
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
        schemas[0].Metadata["allowedScopeKeys"] = new List<string> { "global", "tenant" };

        var result = await new SchemaGenerator().GenerateProjectAsync(schemas,
            new GenerationOptions { PackageName = "Acme.Settings", Namespace = "Acme", OutputDirectory = output });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(
            ["Models/BillingSettings.cs", "Models/ShippingSettings.cs", "Enums/Mode.cs", "Enums/ShippingMode.cs",
             "SettingsJsonContext.cs", "FeaturesMetadata.cs", "SettingsClientExtensions.cs"],
            result.GeneratedFiles);
        var billing = File.ReadAllText(Path.Combine(result.ProjectPath!, "Models/BillingSettings.cs"));
        Assert.Contains("[FeatureSettings(\"billing\", 3)]", billing);
        Assert.Contains("public required string Currency { get; init; }", billing);
        Assert.Contains("public Mode Mode { get; init; } = Mode.Slow;", billing);
        Assert.Contains("public BillingLimitsObject Limits { get; init; }", billing);
        Assert.Contains("public int MaxItems { get; init; } = 10;", billing);
        // The second feature's enum of the same name but other values gets the feature prefix.
        Assert.Contains("public ShippingMode Mode { get; init; } = ShippingMode.Sea;",
            File.ReadAllText(Path.Combine(result.ProjectPath!, "Models/ShippingSettings.cs")));
        Assert.Contains("public enum ShippingMode\n{\n    Air,\n    Sea\n}",
            File.ReadAllText(Path.Combine(result.ProjectPath!, "Enums/ShippingMode.cs")).ReplaceLineEndings("\n"));
        Assert.True(File.Exists(Path.Combine(result.ProjectPath!, "Acme.Settings.csproj")));
        // The lookup methods of a non-global scope return the model records, so they import the Models namespace.
        var extensions = File.ReadAllText(Path.Combine(result.ProjectPath!, "SettingsClientExtensions.cs"));
        Assert.Contains("using Acme.Models;", extensions);
        Assert.Contains("public static async Task<BillingSettings?> GetBillingSettingsByTenantAsync(", extensions);
    }
}
