/*
 * Contract for turning a JSON Schema property into a C# type name and nullability, with separate
 * mappers for string, integer and number formats.
 */
using System.Text.Json;

namespace Settings.Generator.TypeMapping;

public interface IModelTypeMapper
{
    (string CSharpType, bool IsNullable) GetCSharpType(JsonElement propertySchema, string propertyName, List<string> nestedClasses, List<string> nestedClassNames, string featureClassPrefix = "");
    string MapStringType(JsonElement propertySchema);
    string MapIntegerType(JsonElement propertySchema);
    string MapNumberType(JsonElement propertySchema);
}
