/*
 * Contract for mapping a JSON Schema property to a C# type and nullability, recording nested
 * classes.
 */
using System.Text.Json;

namespace Settings.Generator.TypeMapping;

public interface ITypeMapper
{
    (string CSharpType, bool IsNullable) GetCSharpType(
        JsonElement propertySchema,
        string propertyName,
        List<string> nestedClasses,
        List<string> nestedClassNames,
        string featureClassPrefix = "");
}
