/*
 * Writes an SDK-style netstandard2.1 project file named after the package into the output
 * directory. It fills the package id, version, author and description from the options and
 * references the three Settings.Client packages at one shared version, pulling in the source
 * generator package only as an analyzer.
 */
using System.IO;
using System.Security;

namespace Settings.Generator.Generators;

public class ProjectFileGenerator : IProjectFileGenerator
{
    public async Task CreateAsync(string outputDir, string packageName, GenerationOptions options, List<string> generatedFiles)
    {
        // Author and description are escaped, so "&" or "<" in them keeps the file valid XML.
        var basePackagesVersion = options.BasePackagesVersion ?? "1.0.*";
        // A null BasePackagesVersion means all three references use the floating range 1.0.*. The
        // CreateNuGetPackage flag is written as lowercase "true" or "false".
        var csproj = $@"<Project Sdk=""Microsoft.NET.Sdk"">
  <PropertyGroup>
    <TargetFramework>netstandard2.1</TargetFramework>
    <LangVersion>latest</LangVersion>
    <PackageId>{packageName}</PackageId>
    <Version>{options.PackageVersion}</Version>
    <Authors>{SecurityElement.Escape(options.Author)}</Authors>
    <Description>{SecurityElement.Escape(options.Description)}</Description>
    <GeneratePackageOnBuild>{options.CreateNuGetPackage.ToString().ToLower()}</GeneratePackageOnBuild>
    <ImplicitUsings>enable</ImplicitUsings>
    <Nullable>enable</Nullable>
    <ManagePackageVersionsCentrally>false</ManagePackageVersionsCentrally>
  </PropertyGroup>

  <ItemGroup>
    <PackageReference Include=""Settings.Client.Abstractions"" Version=""{basePackagesVersion}"" />
    <PackageReference Include=""Settings.Client"" Version=""{basePackagesVersion}"" />
    <PackageReference Include=""Settings.Client.SourceGenerator"" Version=""{basePackagesVersion}"" OutputItemType=""Analyzer"" ReferenceOutputAssembly=""false"" />
  </ItemGroup>
</Project>";
        // For example, outputDir "out" and package "My.Settings" give out/My.Settings.csproj;
        // WriteAllTextAsync replaces any existing file.
        var csprojPath = Path.Combine(outputDir, packageName + ".csproj");
        await File.WriteAllTextAsync(csprojPath, csproj);
    }
}
