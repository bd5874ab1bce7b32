namespace Settings.Generator;

/// <summary>
/// Downloads schemas, optionally narrows them by features and tags, and hands them to the
/// generator; failures come back as a result rather than an exception.
/// </summary>
public class PackageGeneratorService
{
    private readonly ISchemaDownloader _schemaDownloader;
    private readonly ISchemaGenerator _schemaGenerator;

    public PackageGeneratorService(
        ISchemaDownloader schemaDownloader,
        ISchemaGenerator schemaGenerator)
    {
        _schemaDownloader = schemaDownloader;
        _schemaGenerator = schemaGenerator;
    }

    /// <summary>
    /// Generate package from server
    /// </summary>
    public async Task<GenerationResult> GeneratePackageAsync(
        string environment,
        string serverUrl,
        GenerationOptions options,
        string[]? features = null,
        string[]? tags = null,
        bool matchAllTags = false)
    {
        // Any exception, from download or generation, is turned into a failed result carrying only
        // its message.
        try
        {
            // Download schemas from server
            SchemaInfo[] schemas;
            // Download schemas: all schemas if no features specified, otherwise only the requested features
            if (features == null || features.Length == 0)
            {
                // Get all schemas (filtering by tags will be applied later if specified)
                schemas = await _schemaDownloader.DownloadSchemasAsync(environment, serverUrl, null);
                // The downloader also returns an empty array on a failure the server reports, so
                // this message covers that case as well as a truly empty environment.
                if (schemas.Length == 0)
                {
                    return new GenerationResult
                    {
                        IsSuccess = false,
                        ErrorMessage = $"No schemas found in environment '{environment}'"
                    };
                }

                Console.WriteLine($"📋 Found {schemas.Length} schemas in environment '{environment}'");
            }
            else
            {
                // The downloader still fetches every feature and filters by exact name on its
                // side, so names that differ only in case are not found.
                schemas = await _schemaDownloader.DownloadSchemasAsync(
                    environment, serverUrl, features);

                if (schemas.Length == 0)
                {
                    return new GenerationResult
                    {
                        IsSuccess = false,
                        ErrorMessage = $"No schemas found for features: {string.Join(", ", features)}"
                    };
                }

                // Requested names that were not found are not reported; only the ones that loaded
                // are listed.
                Console.WriteLine($"📋 Loaded {schemas.Length} schemas: {string.Join(", ", schemas.Select(s => s.FeatureName))}");
            }

            // Filter by tags if specified
            if (tags != null && tags.Length > 0)
            {
                // Tags are applied after the feature filter, so with both set a schema must pass
                // both.
                schemas = FilterSchemasByTags(schemas, tags, matchAllTags);
                Console.WriteLine($"🏷️ Filtered by tags [{string.Join(", ", tags)}] ({(matchAllTags ? "match all" : "match any")}): {schemas.Length} schemas");

                // When every schema is filtered out, this returns a failure and the generator is
                // never called.
                if (schemas.Length == 0)
                {
                    return new GenerationResult
                    {
                        IsSuccess = false,
                        ErrorMessage = $"No schemas match the specified tags: {string.Join(", ", tags)}"
                    };
                }
            }

            // Generate project
            var result = await _schemaGenerator.GenerateProjectAsync(schemas, options);

            if (result.IsSuccess)
            {
                Console.WriteLine($"Package generated successfully!");
                Console.WriteLine($"📦 Project: {result.ProjectPath}");
                // PackagePath stays null when no NuGet package was built, for example when
                // CreateNuGetPackage is false.
                if (result.PackagePath != null)
                {
                    Console.WriteLine($"📦 NuGet Package: {result.PackagePath}");
                }
                Console.WriteLine($"📄 Generated files: {result.GeneratedFiles.Count}");
            }

            // A failed generator result is returned as is, without printing anything to the
            // console.
            return result;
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
    /// Filter schemas by tags
    /// </summary>
    /// <param name="schemas">Schemas to filter</param>
    /// <param name="tags">Tags to filter by</param>
    /// <param name="matchAll">If true, schema must have ALL tags; if false, schema must have ANY tags</param>
    /// <returns>Filtered schemas</returns>
    private static SchemaInfo[] FilterSchemasByTags(SchemaInfo[] schemas, string[] tags, bool matchAll)
    {
        // Tags are compared ignoring case. With tags [a, b], a schema tagged [A] passes in any
        // mode but fails in all mode.
        return schemas.Where(schema =>
        {
            // A schema with no "tags" entry never matches, not even in match-any mode.
            if (!schema.Metadata.TryGetValue("tags", out var tagsObj))
                return false;

            // Convert tags to List for easier processing
            if (!(tagsObj is List<string> schemaTags) || schemaTags.Count == 0)
                return false;

            // Check if schema has required tags
            if (matchAll)
            {
                // Schema must have ALL specified tags
                return tags.All(tag => schemaTags.Any(st =>
                    st.Equals(tag, StringComparison.OrdinalIgnoreCase)));
            }
            else
            {
                // Schema must have ANY of the specified tags
                return tags.Any(tag => schemaTags.Any(st =>
                    st.Equals(tag, StringComparison.OrdinalIgnoreCase)));
            }
        }).ToArray();
    }
}
