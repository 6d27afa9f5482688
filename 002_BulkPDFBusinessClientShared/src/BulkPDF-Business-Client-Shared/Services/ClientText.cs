/*
 * Static access to localized strings through one shared resource service; Format fills a looked-up
 * template with arguments using the current culture.
 */
using System.Globalization;

namespace BulkPDF_Business_Client_Shared.Services;

public static class ClientText
{
    private static readonly DefaultTextResourceService TextResourceService = new();

    public static string Get(string key)
        => TextResourceService.GetString(key);

    public static string Format(string key, params object[] arguments)
        => string.Format(CultureInfo.CurrentCulture, Get(key), arguments);
}
