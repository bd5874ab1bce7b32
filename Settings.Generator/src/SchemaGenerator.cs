/*
 * Turns an array of JSON Schema feature descriptions into a C# source project on disk: one
 * settings record per schema, one file per enum, a JSON serializer context, a metadata class,
 * extension methods and a project manifest. GenerateProjectAsync drives the run; for each schema
 * it parses the JSON and calls GenerateRecord, which first registers that feature's enums in a
 * dictionary shared across all schemas and then emits each property through GenerateProperty.
 * Types are mapped by GetCSharpType, MapJsonTypeToCSharp and the object and array helpers, which
 * add nested records and their names to lists owned by the current schema. Enum files, the context
 * and the metadata are written only after every schema is processed, because they need names
 * gathered from all of them. Any exception is caught and returned as a failed GenerationResult
 * carrying its message.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using Settings.Generator.Generators;
using Settings.Generator.Utils;

namespace Settings.Generator;

/// <summary>
/// Keeps no state between calls apart from the five generator collaborators; every tracking
/// collection is local to GenerateProjectAsync, so each call starts with an empty enum registry.
/// </summary>
public class SchemaGenerator : ISchemaGenerator
{
    /// <summary>
    /// The collaborators are created along with each SchemaGenerator and only ever receive data
    /// already gathered by GenerateProjectAsync.
    /// </summary>
    private readonly IEnumGenerator _enumGenerator = new EnumGenerator();
    private readonly IJsonContextGenerator _jsonContextGenerator = new JsonContextGenerator();
    private readonly IMetadataGenerator _metadataGenerator = new MetadataGenerator();
    private readonly IExtensionMethodsGenerator _extensionMethodsGenerator = new ExtensionMethodsGenerator();
    private readonly IProjectFileGenerator _projectFileGenerator = new ProjectFileGenerator();

    /// <summary>
    /// Writes files under OutputDirectory/PackageName/v{PackageVersion} and returns that folder
    /// plus the paths relative to it, always with forward slashes. Files are written one at a time
    /// and awaited in order, so a failure part way through leaves the files already written on disk
    /// while the result carries only the exception message.
    /// </summary>
    public async Task<GenerationResult> GenerateProjectAsync(SchemaInfo[] schemas, GenerationOptions options)
    {
        try
        {
            // An empty array returns before anything touches the disk; a null array throws on
            // Length and is reported through the catch below.
            if (schemas.Length == 0)
            {
                return new GenerationResult
                {
                    IsSuccess = false,
                    ErrorMessage = "No schemas provided for generation"
                };
            }

            var packageName = options.PackageName;
            
            // For OutputDirectory "out", PackageName "MyPkg" and PackageVersion "1.0.0" this gives
            // out/MyPkg/v1.0.0 with the platform separator; running again with the same values
            // reuses the folder and overwrites files of the same name.
            var outputDir = Path.Combine(options.OutputDirectory, packageName, $"v{options.PackageVersion}");
            Directory.CreateDirectory(outputDir);

            // Создаем папки для организации файлов
            var modelsDir = Path.Combine(outputDir, "Models");
            var providersDir = Path.Combine(outputDir, "Providers");
            var enumsDir = Path.Combine(outputDir, "Enums");
            // CreateDirectory also creates missing parents and does nothing when the folder
            // already exists.
            Directory.CreateDirectory(modelsDir);
            Directory.CreateDirectory(providersDir);
            Directory.CreateDirectory(enumsDir);

            // Track generated files with their relative paths
            var generatedFiles = new List<string>();

            // Track generated enums: name -> (values, featureName that generated it)
            var generatedEnums = new Dictionary<string, (List<string> values, string featureName)>();

            // Track all generated model classes for JsonContext generation
            var allGeneratedClasses = new List<string>();
            
            // Track features metadata for metadata generation
            var featuresMetadata = new List<FeatureMetadata>();

            // Generate models for each feature schema
            foreach (var schema in schemas)
            {
                // Disposed at the end of each iteration, which returns its pooled buffers.
                using var schemaJson = JsonDocument.Parse(schema.SchemaJson);
                // The root element is only valid while schemaJson is undisposed, so GenerateRecord
                // must finish with it inside this iteration; malformed JSON throws here and ends
                // the whole run through the catch.
                var schemaRoot = schemaJson.RootElement;
                
                // Track nested classes created for this feature
                var nestedClassNames = new List<string>();
                
                // The feature name goes in both through schema and as currentFeatureName, so the
                // enum prefix and the nested-record prefix come from the same PascalCase name.
                // generatedEnums is shared by every iteration, so a later schema sees enums
                // registered by earlier ones and schema order decides which feature keeps an
                // unprefixed enum name.
                var recordCode = GenerateRecord(schema, schemaRoot, $"{options.Namespace}.Models", generatedEnums, schema.FeatureName, nestedClassNames);
                var modelFileName = $"{NamingHelper.ToPascalCase(schema.FeatureName)}Settings.cs";
                var modelPath = Path.Combine(modelsDir, modelFileName);

                await File.WriteAllTextAsync(modelPath, recordCode);
                // Paths are recorded relative to outputDir, in the form the project file generator
                // receives them.
                generatedFiles.Add($"Models/{modelFileName}");
                
                // Track the main settings class name
                var settingsClassName = $"{NamingHelper.ToPascalCase(schema.FeatureName)}Settings";
                // These names feed only the JsonContext generator; enum types are not added to
                // this list.
                allGeneratedClasses.Add(settingsClassName);
                
                // Add all nested classes collected during generation
                allGeneratedClasses.AddRange(nestedClassNames);
                
                // Extract scope keys from metadata
                var scopeKeys = new List<string> { "global" };
                // Only a value that is a List<string> replaces the default; a missing key or any
                // other type stored under it leaves the single "global" scope.
                if (schema.Metadata.TryGetValue("allowedScopeKeys", out var scopeKeysObj) && 
                    scopeKeysObj is List<string> scopeKeysList)
                {
                    scopeKeys = scopeKeysList;
                }
                
                // Collect metadata for this feature
                featuresMetadata.Add(new FeatureMetadata
                {
                    FeatureName = schema.FeatureName,
                    Version = int.Parse(schema.Version),
                    ClassName = $"{NamingHelper.ToPascalCase(schema.FeatureName)}Settings",
                    AllowedScopeKeys = scopeKeys
                });
            }

            // Generate enum files
            foreach (var enumDef in generatedEnums)
            {
                // Runs after all schemas, so each dictionary key is written once whichever feature
                // registered it; the key is both the type name and the file name.
                var enumCode = _enumGenerator.Generate(enumDef.Key, enumDef.Value.values, $"{options.Namespace}.Enums");
                var enumFileName = $"{enumDef.Key}.cs";
                var enumPath = Path.Combine(enumsDir, enumFileName);

                await File.WriteAllTextAsync(enumPath, enumCode);
                generatedFiles.Add($"Enums/{enumFileName}");
            }

            // Generate SettingsJsonContext for optimal JSON serialization performance
            var jsonContextCode = _jsonContextGenerator.Generate(allGeneratedClasses, options.Namespace);
            // allGeneratedClasses holds each feature's settings class followed by the nested
            // records created for it, in schema order.
            var jsonContextPath = Path.Combine(outputDir, "SettingsJsonContext.cs");
            await File.WriteAllTextAsync(jsonContextPath, jsonContextCode);
            generatedFiles.Add("SettingsJsonContext.cs");

            // Generate FeaturesMetadata for non-reflection feature discovery
            var metadataCode = _metadataGenerator.Generate(featuresMetadata, options.Namespace);
            // FeaturesMetadata and the extension methods are built from the same list, one entry
            // per schema in input order.
            var metadataPath = Path.Combine(outputDir, "FeaturesMetadata.cs");
            await File.WriteAllTextAsync(metadataPath, metadataCode);
            generatedFiles.Add("FeaturesMetadata.cs");

            // Generate ExtensionMethods for easier feature access
            var extensionCode = _extensionMethodsGenerator.Generate(featuresMetadata, options.Namespace);
            var extensionPath = Path.Combine(outputDir, "SettingsClientExtensions.cs");
            await File.WriteAllTextAsync(extensionPath, extensionCode);
            generatedFiles.Add("SettingsClientExtensions.cs");

            // Create package manifest
            await _projectFileGenerator.CreateAsync(outputDir, packageName, options, generatedFiles);

            // ProjectPath is the versioned folder, not OutputDirectory.
            return new GenerationResult
            {
                IsSuccess = true,
                ProjectPath = outputDir,
                GeneratedFiles = generatedFiles
            };
        }
        catch (Exception ex)
        {
            // Exceptions from parsing, int.Parse, numeric conversion or file IO all end here; only
            // Message is kept, not the exception type or stack trace.
            return new GenerationResult
            {
                IsSuccess = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Builds the whole text of one model file: usings, namespace, a FeatureSettings-attributed
    /// record with one init-only property per top-level schema property, then the nested records
    /// after it. It makes two passes over the properties: the first registers enums in
    /// generatedEnums so that the second, through GenerateProperty, resolves every enum type name
    /// against a complete registry.
    /// </summary>
    private string GenerateRecord(SchemaInfo schema, JsonElement schemaRoot, string namespaceName, Dictionary<string, (List<string> values, string featureName)> generatedEnums, string currentFeatureName, List<string> nestedClassNames)
    {
        var className = NamingHelper.ToPascalCase(schema.FeatureName) + "Settings";

        // A schema without a properties key yields only a namespace line and an empty record
        // declaration, with no usings and no FeatureSettings attribute.
        if (!schemaRoot.TryGetProperty("properties", out var properties))
        {
            // Generate minimal record if no properties
            return $"namespace {namespaceName};{Environment.NewLine}{Environment.NewLine}public record {className};";
        }

        // Nested record definitions generated for object properties
        var nestedClasses = new List<string>();
        // Set by any enum property, new or shared with an earlier feature, to decide whether this
        // file needs the Enums using.
        var hasEnums = false;

        // First pass: collect all enums that will be generated for this feature
        // This ensures nested classes can find their enums even if properties are processed out of order
        var prefix = NamingHelper.ToPascalCase(currentFeatureName);
        // prefix and featureClassPrefix hold the same value because GenerateProjectAsync passes
        // schema.FeatureName as currentFeatureName; the first names enum conflicts, the second
        // nested records.
        var featureClassPrefix = NamingHelper.ToPascalCase(schema.FeatureName);
        foreach (var prop in properties.EnumerateObject())
        {
            if (prop.Value.TryGetProperty("enum", out var enumElement) && enumElement.ValueKind == JsonValueKind.Array)
            {
                // Non-string entries and empty strings are dropped, so ["a", 1, ""] yields just
                // ["a"]; an enum with no surviving values is typed like an ordinary property.
                var enumValues = enumElement.EnumerateArray()
                    .Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : null)
                    .Where(e => !string.IsNullOrEmpty(e))
                    .Select(e => e!)
                    .ToList();

                if (enumValues.Count > 0)
                {
                    hasEnums = true;
                    // Determine enum type name (will be generated in GenerateProperty)
                    var enumTypeName = NamingHelper.ToPascalCase(prop.Name);
                    // Worked case: an earlier feature registered Mode with [fast, slow], and this
                    // feature, with prefix Billing, has a property whose name converts to Mode
                    // with [on, off]. The values differ, so the enum is registered as BillingMode,
                    // which GenerateProperty later picks because Mode's values do not match.
                    var resolvedEnumTypeName = enumTypeName;
                    
                    // Check for conflicts
                    if (generatedEnums.ContainsKey(enumTypeName))
                    {
                        // SequenceEqual compares in order, so ["a","b"] and ["b","a"] count as
                        // different and the later feature gets a prefixed name.
                        if (generatedEnums[enumTypeName].values.SequenceEqual(enumValues))
                        {
                            // A shared enum registered by an earlier feature adds no new entry.
                            continue; // Skip, already generated
                        }
                        // Conflict - will be resolved in GenerateProperty
                        resolvedEnumTypeName = prefix + enumTypeName;
                    }
                    
                    // Pre-register the enum so nested classes can find it
                    if (!generatedEnums.ContainsKey(resolvedEnumTypeName))
                    {
                        // If the resolved name is already taken, the existing entry is kept and
                        // this feature's values are not stored; the earlier registration wins.
                        generatedEnums[resolvedEnumTypeName] = (enumValues, currentFeatureName);
                    }
                }
            }
        }

        var sb = new StringBuilder();
        
        // using statements
        sb.AppendLine("using System.Text.Json.Serialization;");
        sb.AppendLine("using Settings.Client.Abstractions;");
        sb.AppendLine();
        
        // Only import Enums namespace if we have enums
        if (hasEnums)
        {
            // Turns the Models namespace passed in into the sibling namespace of the enum files,
            // so App.Models becomes App.Enums.
            sb.AppendLine($"using {namespaceName.Replace(".Models", ".Enums")};");
            sb.AppendLine();
        }
        
        // namespace
        sb.AppendLine($"namespace {namespaceName};");
        sb.AppendLine();
        
        // Add FeatureSettings attribute
        var version = int.Parse(schema.Version);
        // schema.Version must parse as an integer or int.Parse throws and the run fails; the
        // feature name is emitted as an escaped literal so quotes or backslashes in it stay inside
        // the string.
        sb.AppendLine($"[FeatureSettings({ToCSharpStringLiteral(schema.FeatureName)}, {version})]");
        
        // record
        sb.Append($"public record {className}");
        sb.AppendLine();
        sb.AppendLine("{");

        var propertyDeclarations = new List<string>();

        // Properties
        foreach (var prop in properties.EnumerateObject())
        {
            // Nested records found while typing a property are appended to nestedClasses, and
            // their names to nestedClassNames, which GenerateProjectAsync later hands to the
            // JsonContext generator.
            var propDecl = GenerateProperty(prop.Name, prop.Value, schemaRoot, generatedEnums, prefix, nestedClasses, nestedClassNames, featureClassPrefix);
            if (propDecl != null)
            {
                propertyDeclarations.Add(propDecl);
            }
        }
        
        // Declarations are separated by one blank line; an empty properties object leaves just an
        // empty line between the braces.
        sb.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, propertyDeclarations));

        sb.AppendLine("}");
        
        // Append nested record definitions after the main class
        if (nestedClasses.Count > 0)
        {
            sb.AppendLine();
            // Nested records go into the same file as separate top-level records, not nested
            // types, in the order they finished generating, so a deeper record comes before the
            // one containing it.
            sb.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, nestedClasses));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Produces one property declaration: an optional XML summary, JsonPropertyName with the
    /// original key, then public [required] Type Name { get; init; } with an optional initializer.
    /// Enum types are resolved from generatedEnums, which GenerateRecord filled beforehand; every
    /// other type comes from GetCSharpType.
    /// </summary>
    private string? GenerateProperty(
        string propertyName, 
        JsonElement propertySchema, 
        JsonElement schemaRoot, 
        Dictionary<string, (List<string> values, string featureName)> generatedEnums, 
        string featurePrefix, 
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix) // Feature name prefix for nested class names
    {
        var propName = NamingHelper.ToPascalCase(propertyName);

        // Determine type first
        string? enumTypeName = null;
        if (propertySchema.TryGetProperty("enum", out var enumElement) && 
            enumElement.ValueKind == JsonValueKind.Array)
        {
            var enumValues = enumElement.EnumerateArray()
                .Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : null)
                .Where(e => !string.IsNullOrEmpty(e))
                .Select(e => e!)
                .ToList();

            if (enumValues.Count > 0)
            {
                // Determine enum type name: simple PascalCase if registered with the same values, otherwise prefixed
                enumTypeName = propName;
                // The simple name wins only if it is registered with exactly these values;
                // otherwise the prefixed name is tried, and if that is not registered either, the
                // simple name is used regardless.
                if (!generatedEnums.TryGetValue(enumTypeName, out var existingEnum) ||
                    !existingEnum.values.SequenceEqual(enumValues))
                {
                    enumTypeName = featurePrefix + propName;
                }
                
                // Fall back to the simple name if the prefixed one was not registered
                if (!generatedEnums.ContainsKey(enumTypeName))
                {
                    enumTypeName = propName;
                }
            }
        }

        // Use the enum type if we have one
        string csharpType;
        bool isNullable;
        // Enum properties are never nullable, so a type array containing "null" has no effect on
        // them and they get no "= null" initializer.
        if (enumTypeName != null)
        {
            csharpType = enumTypeName;
            isNullable = false;
        }
        else
        {
            (csharpType, isNullable) = GetCSharpType(propertySchema, propName, nestedClasses, nestedClassNames, featureClassPrefix);
        }

        // Handle default values
        // Properties with defaults should not be required and should be initialized
        var isRequired = IsRequired(propertyName, schemaRoot);
        // isRequired looks for the original JSON key in the root schema's required array, not for
        // the PascalCase name.
        var hasDefaultValue = propertySchema.TryGetProperty("default", out var defaultValueElement);
        
        // Build property declaration

        var sb = new StringBuilder();
        
        // Description as XML comment
        if (propertySchema.TryGetProperty("description", out var descriptionElement) && 
            descriptionElement.ValueKind == JsonValueKind.String)
        {
            sb.AppendLine($"    /// <summary>");
            // Each description line becomes its own /// line, so multi-line descriptions stay
            // inside the comment.
            foreach (var line in SplitCommentLines(descriptionElement.GetString()))
            {
                sb.AppendLine($"    /// {line}");
            }
            sb.AppendLine($"    /// </summary>");
        }

        // JsonPropertyName attribute to preserve original JSON property name
        sb.AppendLine($"    [JsonPropertyName({ToCSharpStringLiteral(propertyName)})]");

        // Property with init-only setter
        sb.Append($"    public ");
        
        // Required properties go first (C# 11 syntax)
        // Properties with default values should not be required
        if (isRequired && !isNullable && !hasDefaultValue)
        {
            // A key listed in required with type "string" and no default gives required string
            // Name; adding "null" to its type array or giving it a default drops required.
            sb.Append($"required ");
        }
        
        sb.Append($"{csharpType} {propName} {{ get; init; }}");

        // Default value initialization
        // If property has a default, always initialize it (required properties can still have defaults in JSON)
        if (hasDefaultValue)
        {
            // The enum type is passed only for enum properties, so only they get EnumType.Member
            // defaults; when the formatter returns null, no initializer is written.
            var defaultValueString = GetDefaultValueString(defaultValueElement, csharpType, enumTypeName != null ? csharpType : null);
            if (defaultValueString != null)
            {
                sb.Append($" = {defaultValueString};");
            }
        }
        else if (isNullable)
        {
            // Nullable without default still needs initialization
            sb.Append($" = null;");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns the C# type text and whether the schema admitted null. A missing type, a JSON null
    /// type or a type array holding only "null" give object?; ["integer","null"] maps its first
    /// non-null entry and appends ?, giving int?. Apart from these object? cases, only the
    /// type-array form marks a property nullable.
    /// </summary>
    private (string type, bool isNullable) GetCSharpType(
        JsonElement propertySchema, 
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix = "")
    {
        if (!propertySchema.TryGetProperty("type", out var typeElement))
        {
            return ("object?", true);
        }

        // Handle type as array (e.g., ["string", "null"])
        if (typeElement.ValueKind == JsonValueKind.Array)
        {
            // Entries must be strings or JSON null; GetString throws for other kinds, and the
            // catch in GenerateProjectAsync reports it.
            var types = typeElement.EnumerateArray()
                .Select(t => t.GetString())
                .ToList();

            var hasNull = types.Contains("null");
            // With several non-null entries, such as ["string","integer"], only the first is
            // mapped.
            var primaryType = types.FirstOrDefault(t => t != "null");

            if (primaryType == null)
            {
                return ("object?", true);
            }

            var mappedType = MapJsonTypeToCSharp(primaryType, propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix);
            return hasNull ? ($"{mappedType}?", true) : (mappedType, false);
        }

        // GetString returns null for a JSON null and throws for numbers, objects or arrays.
        var typeString = typeElement.GetString();
        if (typeString == null)
        {
            return ("object?", true);
        }
        return (MapJsonTypeToCSharp(typeString, propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix), false);
    }

    private string MapJsonTypeToCSharp(
        string jsonType, 
        JsonElement propertySchema, 
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix)
    {
        // Unknown type names fall back to non-nullable object; a plain "null" type string also
        // lands there.
        return jsonType switch
        {
            "string" => MapStringType(propertySchema),
            "integer" => MapIntegerType(propertySchema),
            "number" => MapNumberType(propertySchema),
            "boolean" => "bool",
            "array" => GetArrayType(propertySchema, nestedClasses, nestedClassNames, featureClassPrefix, propertyName),
            "object" => GetObjectType(propertySchema, propertyName, nestedClasses, nestedClassNames, featureClassPrefix),
            _ => "object"
        };
    }

    private string MapStringType(JsonElement propertySchema)
    {
        // Unrecognised formats keep string; a format that is not a JSON string makes GetString
        // throw.
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString();
            return format switch
            {
                "date-time" => "DateTimeOffset",
                "date" => "DateOnly",
                "time" => "TimeOnly",
                "duration" => "TimeSpan",
                "timespan" => "TimeSpan",
                "uuid" => "Guid",
                "guid" => "Guid",
                _ => "string"
            };
        }
        return "string";
    }

    private string MapIntegerType(JsonElement propertySchema)
    {
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString();
            // Without a recognised format every integer becomes int; int8 maps to sbyte.
            return format switch
            {
                "int32" => "int",
                "int64" => "long",
                "int16" => "short",
                "int8" => "sbyte",
                "byte" => "byte",
                _ => "int"
            };
        }
        return "int";
    }

    private string MapNumberType(JsonElement propertySchema)
    {
        if (propertySchema.TryGetProperty("format", out var formatElement))
        {
            var format = formatElement.GetString();
            // double is the result for both a missing and an unknown format.
            return format switch
            {
                "float" => "float",
                "double" => "double",
                "decimal" => "decimal",
                _ => "double"
            };
        }
        return "double";
    }

    /// <summary>
    /// Only objects that declare a properties key get a generated record; any other object schema
    /// becomes object.
    /// </summary>
    private string GetObjectType(
        JsonElement propertySchema, 
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix)
    {
        // Check if it's an object with properties (nested object)
        if (propertySchema.TryGetProperty("properties", out var propertiesElement))
        {
            // Create a nested record class name with feature name prefix
            var nestedClassName = featureClassPrefix + propertyName + "Object";
            // Feature prefix Billing and property Address give BillingAddressObject. The nested
            // record is generated first, which recursively adds any deeper records, and only then
            // is this one appended, so children precede parents in both lists.
            var nestedClassCode = GenerateNestedRecord(nestedClassName, propertiesElement, propertySchema, nestedClasses, nestedClassNames, featureClassPrefix);
            nestedClasses.Add(nestedClassCode);
            nestedClassNames.Add(nestedClassName);
            return nestedClassName;
        }
        
        return "object";
    }

    /// <summary>
    /// Maps items through GetCSharpType under the name &lt;property&gt;Item, so object items of an
    /// array property Tags in feature Billing become BillingTagsItemObject and the type is
    /// List&lt;BillingTagsItemObject&gt;. The item nullability flag is discarded, but a nullable
    /// item type keeps its ? in the text, as in List&lt;string?&gt;; arrays without items become
    /// List&lt;object&gt;.
    /// </summary>
    private string GetArrayType(
        JsonElement propertySchema,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix,
        string arrayPropertyName = "")
    {
        if (propertySchema.TryGetProperty("items", out var itemsElement))
        {
            // Pass the array property name to nested objects/enums for proper naming
            var itemTypeName = string.IsNullOrEmpty(arrayPropertyName) ? "Item" : arrayPropertyName + "Item";
            var (itemType, _) = GetCSharpType(itemsElement, itemTypeName, nestedClasses, nestedClassNames, featureClassPrefix);
            return $"List<{itemType}>";
        }
        return "List<object>";
    }

    /// <summary>
    /// Emits the record for one object property. Here schemaRoot is that object's own schema, so
    /// IsRequired reads the object's required array rather than the root's. Properties are typed
    /// only through GetCSharpType and defaults are formatted without an enum type name, so an enum
    /// keyword at this level gives the underlying JSON type.
    /// </summary>
    private string GenerateNestedRecord(string className, JsonElement properties, JsonElement schemaRoot, List<string> nestedClasses, List<string> nestedClassNames, string featureClassPrefix)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"public record {className}");
        sb.AppendLine("{");

        var propertyDeclarations = new List<string>();

        foreach (var prop in properties.EnumerateObject())
        {
            var propName = NamingHelper.ToPascalCase(prop.Name);
            // Deeper levels add their records to the same lists, with the same feature prefix.
            var (csharpType, isNullable) = GetCSharpType(prop.Value, propName, nestedClasses, nestedClassNames, featureClassPrefix);
            
            // Handle required, default, and nullable
            // Properties with defaults should not be required
            var isRequired = IsRequired(prop.Name, schemaRoot);
            var hasDefaultValue = prop.Value.TryGetProperty("default", out var defaultValueElement);
            
            // Build property declaration

            var propSb = new StringBuilder();
            
            if (prop.Value.TryGetProperty("description", out var descriptionElement) && 
                descriptionElement.ValueKind == JsonValueKind.String)
            {
                propSb.AppendLine($"    /// <summary>");
                foreach (var line in SplitCommentLines(descriptionElement.GetString()))
                {
                    propSb.AppendLine($"    /// {line}");
                }
                propSb.AppendLine($"    /// </summary>");
            }

            // JsonPropertyName attribute to preserve original JSON property name
            propSb.AppendLine($"    [JsonPropertyName({ToCSharpStringLiteral(prop.Name)})]");

            // Property with init-only setter
            propSb.Append($"    public ");
            
            // Required properties go first (C# 11 syntax)
            // Properties with default values should not be required
            if (isRequired && !isNullable && !hasDefaultValue)
            {
                propSb.Append($"required ");
            }
            
            propSb.Append($"{csharpType} {propName} {{ get; init; }}");

            // Default value initialization
            // If property has a default, always initialize it (required properties can still have defaults in JSON)
            if (hasDefaultValue)
            {
                var defaultValueString = GetDefaultValueString(defaultValueElement, csharpType);
                if (defaultValueString != null)
                {
                    propSb.Append($" = {defaultValueString};");
                }
            }
            else if (isNullable)
            {
                propSb.Append($" = null;");
            }

            propertyDeclarations.Add(propSb.ToString());
        }

        sb.AppendLine(string.Join(Environment.NewLine + Environment.NewLine, propertyDeclarations));
        sb.AppendLine("}");

        return sb.ToString();
    }

    /// <summary>
    /// True only when the given schema has a required array containing this exact key; a missing or
    /// non-array required gives false, and a non-string, non-null entry makes GetString throw.
    /// </summary>
    private bool IsRequired(string propertyName, JsonElement schemaRoot)
    {
        if (!schemaRoot.TryGetProperty("required", out var requiredElement))
        {
            return false;
        }

        if (requiredElement.ValueKind != JsonValueKind.Array)
        {
            return false;
        }

        return requiredElement.EnumerateArray().Any(r => r.GetString() == propertyName);
    }

    /// <summary>
    /// Turns a JSON default into initializer text chosen by JSON kind and target type. Enum
    /// defaults become EnumType.Member, with the member name from NamingHelper.ToPascalCase; an
    /// object default becomes new() whatever it contains, and an undefined kind returns null so no
    /// initializer is written.
    /// </summary>
    private string? GetDefaultValueString(JsonElement defaultValue, string typeName, string? enumTypeName = null)
    {
        // Handle enum default values
        if (enumTypeName != null && defaultValue.ValueKind == JsonValueKind.String)
        {
            var enumValue = defaultValue.GetString();
            var constantName = NamingHelper.ToPascalCase(enumValue ?? "");
            return $"{enumTypeName}.{constantName}";
        }

        return defaultValue.ValueKind switch
        {
            JsonValueKind.String => FormatStringDefault(defaultValue, typeName),
            JsonValueKind.Number => FormatNumberDefault(defaultValue, typeName),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            JsonValueKind.Null => "null",
            JsonValueKind.Array => FormatArrayDefault(defaultValue, typeName),
            JsonValueKind.Object => "new()",
            _ => null
        };
    }

    /// <summary>
    /// The ? is trimmed so nullable date, time and Guid types still get a Parse call, which runs
    /// when the generated code executes: a Guid? default becomes Guid.Parse("..."). Any other type,
    /// string included, gets the escaped literal itself.
    /// </summary>
    private string FormatStringDefault(JsonElement defaultValue, string typeName)
    {
        var stringValue = ToCSharpStringLiteral(defaultValue.GetString());
        
        return typeName.TrimEnd('?') switch
        {
            "DateTimeOffset" => $"DateTimeOffset.Parse({stringValue})",
            "DateTime" => $"DateTime.Parse({stringValue})",
            "DateOnly" => $"DateOnly.Parse({stringValue})",
            "TimeOnly" => $"TimeOnly.Parse({stringValue})",
            "TimeSpan" => $"TimeSpan.Parse({stringValue})",
            "Guid" => $"Guid.Parse({stringValue})",
            _ => stringValue
        };
    }

    private static string ToCSharpStringLiteral(string? value)
    {
        var sb = new StringBuilder("\"");
        foreach (var c in value ?? string.Empty)
        {
            switch (c)
            {
                case '\\': sb.Append("\\\\"); break;
                case '"': sb.Append("\\\""); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\0': sb.Append("\\0"); break;
                default:
                    if (char.IsControl(c) || c == '\u2028' || c == '\u2029')
                    {
                        // x4 pads to four digits, and a char never exceeds FFFF, so four digits
                        // always suffice.
                        sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        return sb.Append('"').ToString();
    }

    /// <summary>
    /// Splits on every sequence C# counts as a line break, so no part of a description can fall
    /// outside a /// line. "\r\n" comes first because Split tries the separators in array order at
    /// each position, making CRLF one break instead of two. Empty entries are kept, so blank lines
    /// stay as empty /// lines, and null yields one empty line.
    /// </summary>
    private static string[] SplitCommentLines(string? text)
    {
        return (text ?? string.Empty).Split(
            new[] { "\r\n", "\r", "\n", "\u0085", "\u2028", "\u2029" },
            StringSplitOptions.None);
    }

    /// <summary>
    /// Matches the exact type text with no ? trimming, so only non-nullable numeric types get typed
    /// literals: long 5 gives 5L, float 1.5 gives 1.5f, decimal 2.5 gives 2.5m. Other types,
    /// nullable ones included, get the raw JSON number text; the Get calls throw when the value
    /// does not fit, such as 1.5 for int.
    /// </summary>
    private string FormatNumberDefault(JsonElement defaultValue, string typeName)
    {
        return typeName switch
        {
            "long" => $"{defaultValue.GetInt64()}L",
            "byte" => $"(byte){defaultValue.GetByte()}",
            "short" => $"(short){defaultValue.GetInt16()}",
            "float" => $"{defaultValue.GetSingle().ToString(CultureInfo.InvariantCulture)}f",
            "int" => defaultValue.GetInt32().ToString(),
            "double" => defaultValue.GetDouble().ToString(CultureInfo.InvariantCulture),
            "decimal" => $"{defaultValue.GetDecimal().ToString(CultureInfo.InvariantCulture)}m",
            _ => defaultValue.ToString()
        };
    }

    /// <summary>
    /// Builds a target-typed collection initializer such as new() { 1, 2 }; an empty JSON array
    /// gives plain new(), and null, object or nested-array items are left out.
    /// </summary>
    private string FormatArrayDefault(JsonElement defaultValue, string typeName)
    {
        if (defaultValue.GetArrayLength() > 0)
        {
            var items = new List<string>();
            
            // A list counts as an enum list when its type text contains none of these substrings,
            // so List<Color> does and List<string> does not; the test is case-sensitive and runs
            // over the whole type text.
            var isEnumList = typeName.StartsWith("List<") && 
                            !typeName.Contains("string") && 
                            !typeName.Contains("int") && 
                            !typeName.Contains("double") && 
                            !typeName.Contains("bool") &&
                            !typeName.Contains("object") &&
                            !typeName.Contains("Guid") &&
                            !typeName.Contains("Date") &&
                            !typeName.Contains("Time");
            // Strips List< and the closing >, so List<Guid> yields Guid, which then selects the
            // Parse wrapper for string items.
            var innerType = typeName.StartsWith("List<") ? typeName.Substring(5, typeName.Length - 6) : typeName;
            
            foreach (var item in defaultValue.EnumerateArray())
            {
                if (item.ValueKind == JsonValueKind.String)
                {
                    if (isEnumList)
                    {
                        var enumValue = item.GetString();
                        var constantName = NamingHelper.ToPascalCase(enumValue ?? "");
                        items.Add($"{innerType}.{constantName}");
                    }
                    else
                    {
                        items.Add(FormatStringDefault(item, innerType));
                    }
                }
                else if (item.ValueKind == JsonValueKind.Number)
                {
                    // Numbers are copied as their raw JSON text, without the suffixes
                    // FormatNumberDefault adds.
                    items.Add(item.ToString());
                }
                else if (item.ValueKind == JsonValueKind.True)
                {
                    items.Add("true");
                }
                else if (item.ValueKind == JsonValueKind.False)
                {
                    items.Add("false");
                }
            }
            return $"new() {{ {string.Join(", ", items)} }}";
        }
        return "new()";
    }
}
