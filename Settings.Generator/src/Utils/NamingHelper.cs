/*
 * Converts text to PascalCase by splitting on hyphens, underscores and spaces, then upper-casing
 * each part's first letter and lower-casing the rest with the invariant culture. For example,
 * "user_ID" becomes UserId and "camelCase" becomes Camelcase.
 */
using System.Text;

namespace Settings.Generator.Utils;

public static class NamingHelper
{
    public static string ToPascalCase(this string input)
    {
        // Null, empty or whitespace-only input is returned unchanged.
        if (string.IsNullOrWhiteSpace(input))
        {
            return input;
        }

        var words = input.Split(new[] { '-', '_', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var sb = new StringBuilder();
        
        foreach (var word in words)
        {
            if (word.Length > 0)
            {
                sb.Append(char.ToUpper(word[0], System.Globalization.CultureInfo.InvariantCulture));
                if (word.Length > 1)
                {
                    sb.Append(word.Substring(1).ToLower(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }
        
        return sb.ToString();
    }
}
