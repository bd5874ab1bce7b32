/*
 * Turns feature schemas into a generated C# class library on disk. GenerateProjectAsync walks the
 * schemas in order and builds one settings record per schema through GenerateRecord. Only after
 * every record is built does it write the enum files, the JSON context, the metadata, the
 * extension methods and the project file, because the enum table and the class-name lists are
 * filled while records are built. The enum table is shared by all schemas, so the first feature to
 * register an enum name keeps it. Property text comes from PropertyGenerator, and nested record
 * text reaches the type mappers through GenerateNestedRecordDelegated.
 */
using Settings.Generator.Formatting;
using Settings.Generator.Generators;
using Settings.Generator.TypeMapping;
using Settings.Generator.Utils;
using System.Text;
using System.Text.Json;

namespace Settings.Generator;

/// <summary>
/// Handles the generation of C# code from feature schemas and manages the output directory structure.
/// </summary>
public class CodeGenerator : ICodeGenerator
{
    private readonly ITypeMapper _typeMapper;
    private readonly IPropertyGenerator _propertyGenerator;
    private readonly INestedRecordGenerator _nestedRecordGenerator;
    private readonly IEnumGenerator _enumGenerator = new EnumGenerator();
    private readonly IJsonContextGenerator _jsonContextGenerator = new JsonContextGenerator();
    private readonly IMetadataGenerator _metadataGenerator = new MetadataGenerator();
    private readonly IExtensionMethodsGenerator _extensionMethodsGenerator = new ExtensionMethodsGenerator();
    private readonly IProjectFileGenerator _projectFileGenerator = new ProjectFileGenerator();
    /// <summary>
    /// Field initializers run before the constructor body, so this formatter is already set when
    /// the constructor hands it to the nested record and property generators.
    /// </summary>
    private readonly IDefaultValueFormatter _defaultValueFormatter = new DefaultValueFormatter();

    /// <summary>
    /// The nested record generator and the property generator each get their own TypeMapper, and
    /// both mappers hold the same callback. The callback reads _nestedRecordGenerator only when it
    /// is invoked, so it resolves once construction has finished.
    /// </summary>
    public CodeGenerator()
    {
        // Initialize TypeMapper with delegate (breaks circular dependency)
        _nestedRecordGenerator = new NestedRecordGenerator(
            new TypeMapper(GenerateNestedRecordDelegated),
            _defaultValueFormatter);

        _typeMapper = new TypeMapper(GenerateNestedRecordDelegated);
        _propertyGenerator = new PropertyGenerator(_typeMapper, _defaultValueFormatter);
    }

    /// <summary>
    /// A type mapper calls this when it needs nested record text. The nested generator's own mapper
    /// holds this same callback, so nesting can recurse level by level.
    /// </summary>
    private string GenerateNestedRecordDelegated(string className, JsonElement properties, JsonElement schemaRoot)
    {
        return _nestedRecordGenerator.Generate(className, properties, schemaRoot);
    }

    /// <summary>
    /// Generates a complete class library project with models, providers, and feature settings.
    /// </summary>
    /// <param name="schemas">Array of feature schemas to process</param>
    /// <param name="options">Generation options including namespace and output settings</param>
    /// <returns>A task representing the asynchronous operation, containing the generation result</returns>
    public async Task<GenerationResult> GenerateProjectAsync(FeatureSchemaInfo[] schemas, GenerationOptions options)
    {
        // Any exception becomes a failed result that carries only the exception message. This
        // covers a null schemas array, malformed schema JSON, a non-integer Version and any I/O
        // error. Files already written stay on disk.
        try
        {
            if (schemas.Length == 0)
            {
                return new GenerationResult
                {
                    IsSuccess = false,
                    ErrorMessage = "No schemas provided for generation"
                };
            }

            var packageName = options.PackageName;
            // Output goes to OutputDirectory/PackageName/v{PackageVersion}; for example, version
            // 1.2.0 gives the folder v1.2.0. CreateDirectory also succeeds when the folder exists,
            // so older files there are overwritten by name or left as they are.
            var versionFolder = "v" + options.PackageVersion;

            var outputDir = Path.Combine(options.OutputDirectory, packageName, versionFolder);
            Directory.CreateDirectory(outputDir);

            var modelsDir = Path.Combine(outputDir, "Models");
            var providersDir = Path.Combine(outputDir, "Providers");
            var enumsDir = Path.Combine(outputDir, "Enums");
            Directory.CreateDirectory(modelsDir);
            Directory.CreateDirectory(providersDir);
            Directory.CreateDirectory(enumsDir);

            var generatedFiles = new List<string>();
            // This is the shared enum table, keyed by enum type name and holding the values and
            // the feature that registered them. GenerateRecord and PropertyGenerator fill it
            // across all schemas, and it is written out only after the schema loop.
            var generatedEnums = new Dictionary<string, (List<string> Values, string FeatureName)>();
            // This list collects every feature record name plus the nested record names each
            // record reports, and is later handed to the JSON context generator.
            var allGeneratedClasses = new List<string>();
            var featuresMetadata = new List<Generators.FeatureMetadata>();

            // Generate feature settings classes
            foreach (var schema in schemas)
            {
                // JsonDocument.Parse throws on invalid JSON, which ends the whole run with a
                // failed result.
                var element = JsonDocument.Parse(schema.SchemaJson).RootElement;
                var nestedClassNames = new List<string>();
                var recordCode = GenerateRecord(schema, element, options.Namespace + ".Models", generatedEnums, schema.FeatureName, nestedClassNames);
                // The file name and the class name share the PascalCase feature name followed by
                // Settings, so each model file is named after its record.
                var modelFileName = $"{NamingHelper.ToPascalCase(schema.FeatureName)}Settings.cs";
                await File.WriteAllTextAsync(Path.Combine(modelsDir, modelFileName), recordCode);
                generatedFiles.Add($"Models/{modelFileName}");

                var className = $"{NamingHelper.ToPascalCase(schema.FeatureName)}Settings";
                allGeneratedClasses.Add(className);
                allGeneratedClasses.AddRange(nestedClassNames);

                // Collect metadata
                var allowedScopes = new List<string> { "global" }; // Default
                // Scopes default to global and are replaced only when the metadata value is a
                // List<string>; a null, a missing key or any other type keeps the default.
                if (schema.Metadata.TryGetValue("allowedScopeKeys", out var scopes))
                {
                    if (scopes is List<string> scopeList)
                    {
                        allowedScopes = scopeList;
                    }
                }

                // int.Parse makes a Version such as 1.0 throw and fail the run, and GenerateRecord
                // parses the version the same way.
                featuresMetadata.Add(new Generators.FeatureMetadata
                {
                    FeatureName = schema.FeatureName,
                    Version = int.Parse(schema.Version),
                    ClassName = className,
                    AllowedScopeKeys = allowedScopes
                });
            }

            // Generate enum files
            foreach (var kvp in generatedEnums)
            {
                // Each key in the enum table becomes both the enum type name and its file name,
                // and every enum lives in the .Enums namespace.
                var enumCode = _enumGenerator.Generate(kvp.Key, kvp.Value.Values, options.Namespace + ".Enums");
                var enumFileName = $"{kvp.Key}.cs";
                await File.WriteAllTextAsync(Path.Combine(enumsDir, enumFileName), enumCode);
                generatedFiles.Add($"Enums/{enumFileName}");
            }

            // Generate JSON context file
            var jsonContextCode = _jsonContextGenerator.Generate(allGeneratedClasses, options.Namespace);
            await File.WriteAllTextAsync(Path.Combine(outputDir, "SettingsJsonContext.cs"), jsonContextCode);
            generatedFiles.Add("SettingsJsonContext.cs");

            // Generate FeaturesMetadata file
            var metadataCode = _metadataGenerator.Generate(featuresMetadata, options.Namespace);
            await File.WriteAllTextAsync(Path.Combine(outputDir, "FeaturesMetadata.cs"), metadataCode);
            generatedFiles.Add("FeaturesMetadata.cs");

            // Generate SettingsClientExtensions.cs
            var extensionsCode = _extensionMethodsGenerator.Generate(featuresMetadata, options.Namespace);
            await File.WriteAllTextAsync(Path.Combine(outputDir, "SettingsClientExtensions.cs"), extensionsCode);
            generatedFiles.Add("SettingsClientExtensions.cs");

            // The project file generator receives the relative paths of all the files written
            // above.
            await _projectFileGenerator.CreateAsync(outputDir, packageName, options, generatedFiles);

            return new GenerationResult
            {
                IsSuccess = true,
                ProjectPath = outputDir,
                GeneratedFiles = generatedFiles
            };

        }
        catch (Exception ex)
        {
            return new GenerationResult
            {
                IsSuccess = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Generates a single C# record class from a feature schema.
    /// </summary>
    private string GenerateRecord(FeatureSchemaInfo featureSchema, JsonElement schemaRoot, string namespaceName, 
        Dictionary<string, (List<string> Values, string FeatureName)> generatedEnums, string currentFeatureName, List<string> nestedClassNames)
    {
        var className = NamingHelper.ToPascalCase(featureSchema.FeatureName) + "Settings";
        
        // A schema without a properties object yields a bare positional record with no usings and
        // no FeatureSettings attribute. It also adds nothing to nestedClassNames or
        // generatedEnums.
        if (!schemaRoot.TryGetProperty("properties", out var properties))
        {
            return $"namespace {namespaceName};{Environment.NewLine}{Environment.NewLine}public record {className};";
        }

        var nestedClasses = new List<string>();
        // Set by any enum property, new or shared with an earlier feature, to decide whether this
        // record's file needs the Enums using directive.
        var hasEnums = false;
        // Both prefixes are built from the schema's feature name, because the caller passes it as
        // currentFeatureName too. The first prefixes clashing enum names, and the second is passed
        // on to PropertyGenerator as its featureClassPrefix.
        var featureNamePascal = NamingHelper.ToPascalCase(currentFeatureName);
        var featureClassPrefix = NamingHelper.ToPascalCase(featureSchema.FeatureName);
        
        // First pass: collect enums from all properties
        foreach (var prop in properties.EnumerateObject())
        {
            // Only string entries count: nulls, numbers and empty strings are dropped, so a
            // property whose enum holds no non-empty strings is not treated as an enum here.
            if (prop.Value.TryGetProperty("enum", out var enumArray) && enumArray.ValueKind == JsonValueKind.Array)
            {
                var enumValues = enumArray.EnumerateArray()
                    .Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : null)
                    .Where(e => !string.IsNullOrEmpty(e))
                    .Select(e => e!)
                    .ToList();

                if (enumValues.Count > 0)
                {
                    hasEnums = true;
                    var propertyName = NamingHelper.ToPascalCase(prop.Name);
                    var baseEnumName = propertyName;

                    // Suppose an earlier feature registered Mode as [a, b]. If this feature's
                    // property is also [a, b], in that order, the existing enum is reused. An
                    // order such as [b, a], or any other list, counts as different and is
                    // registered under the PascalCase feature name followed by Mode, unless that
                    // key already exists.
                    if (generatedEnums.ContainsKey(baseEnumName))
                    {
                        var existingEnumValues = generatedEnums[baseEnumName].Values;
                        if (existingEnumValues.SequenceEqual(enumValues))
                        {
                            continue;
                        }
                        else
                        {
                            var prefixedEnumName = featureNamePascal + baseEnumName;
                            if (!generatedEnums.ContainsKey(prefixedEnumName))
                            {
                                generatedEnums[prefixedEnumName] = (enumValues, currentFeatureName);
                            }
                            continue;
                        }
                    }
                    
                    // A name not yet in the table is registered unprefixed and tagged with the
                    // current feature.
                    var enumName = baseEnumName;
                    if (!generatedEnums.ContainsKey(enumName))
                    {
                        generatedEnums[enumName] = (enumValues, currentFeatureName);
                    }
                }
            }
        }

        var sb = new StringBuilder();
        
        sb.AppendLine("using System.Text.Json.Serialization;");
        sb.AppendLine("using Settings.Client.Abstractions;");
        sb.AppendLine();
        
        if (hasEnums)
        {
            // The Enums namespace is derived by swapping .Models for .Enums; for example,
            // Acme.Models becomes Acme.Enums.
            sb.AppendLine($"using {namespaceName.Replace(".Models", ".Enums")};");
            sb.AppendLine();
        }
        
        sb.AppendLine($"namespace {namespaceName};");
        sb.AppendLine();
        // Add FeatureSettings attribute
        var versionInt = int.Parse(featureSchema.Version);
        // The attribute carries the raw feature name and the integer version, so a non-numeric
        // Version throws and fails the run.
        sb.AppendLine($"[FeatureSettings(\"{featureSchema.FeatureName}\", {versionInt})]");
        sb.Append($"public record {className}");
        sb.AppendLine();
        sb.AppendLine("{");

        // Second pass: generate property signatures (this will add nested classes)
        var propertyCodes = new List<string>();
        // In this second pass PropertyGenerator may add more enum keys, and it appends nested
        // record code to nestedClasses and the nested names to nestedClassNames.
        foreach (var prop in properties.EnumerateObject())
        {
            var propertyCode = _propertyGenerator.Generate(prop.Name, prop.Value, schemaRoot, 
                generatedEnums, featureNamePascal, nestedClasses, nestedClassNames, featureClassPrefix);
            if (propertyCode != null)
            {
                propertyCodes.Add(propertyCode);
            }
        }

        // Property blocks are separated by one blank line.
        sb.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, propertyCodes));

        sb.AppendLine("}");

        // Nested records follow the closing brace; under the file-scoped namespace they become
        // top-level records in the same namespace.
        if (nestedClasses.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, nestedClasses));
        }

        return sb.ToString();
    }
}
