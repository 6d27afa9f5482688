/*
 * Wraps a key string and checks its shape: five groups of five ASCII letters or digits joined by
 * hyphens, 29 characters in all. Null fails.
 */
using System.Text.RegularExpressions;

namespace BulkPDF_Business_Core.License;

public sealed class LicenseKey
{
    public LicenseKey(string keyString)
    {
        KeyString = keyString;
    }

    public string KeyString { get; }

    public static bool HasValidKeyStructure(string keyString)
        => keyString != null && Regex.IsMatch(keyString, "^[A-Za-z0-9]{5}(-[A-Za-z0-9]{5}){4}$");
}
