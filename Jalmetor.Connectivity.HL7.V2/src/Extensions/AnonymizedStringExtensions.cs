/*
 * Turns nullable strings and integers into log text that hides their content: with anonymization
 * on, which is the default, any present value prints as ..., while null prints as null and an
 * empty string as "", so missing and blank data stay visible.
 */
using System.Globalization;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class AnonymizedStringExtensions
{
    internal static string ToAnonymizedString(this string? value, bool performAnonymization = true)
    {
        string returnable;
        if (value == null)
        {
            returnable = "null";
        }
        else if (string.IsNullOrEmpty(value))
        {
            returnable = "\"\"";
        }
        else if (performAnonymization)
        {
            returnable = "...";
        }
        else
        {
            returnable = "\"" + value + "\"";
        }
        return returnable;
    }
    
    internal static string ToAnonymizedString(this int? value, bool performAnonymization = true)
    {
        string returnable;
        if (value == null)
        {
            returnable = "null";
        }
        else if (performAnonymization)
        {
            returnable = "...";
        }
        else
        {
            // Invariant culture keeps the digits free of locale grouping, so 1234 prints as 1234.
            returnable = value.Value.ToString(CultureInfo.InvariantCulture) ?? "";
        }
        return returnable;
    }
}
