/*
 * Looks up client interface strings in this assembly's Properties.Resources.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultTextResourceService : ITextResourceService
{
    private const string ResourceBaseName = "BulkPDF_Business_Client_Shared.Properties.Resources";

    private static readonly ResourceManager ResourceManager = new(
        ResourceBaseName,
        typeof(DefaultTextResourceService).Assembly);

    public string GetString(string key, CultureInfo? culture = null)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return string.Empty;
        }

        // Falls back to the current UI culture; a key with no entry returns the key itself, so a
        // missing translation shows its key instead of blank text.
        return ResourceManager.GetString(key, culture ?? CultureInfo.CurrentUICulture) ?? key;
    }
}
