/*
 * Builds server URLs with exactly one slash after the configured base. The channel Beta gives the
 * base plus download/Beta/, with the channel escaped.
 */
using BulkPDF_Business_Core.Classes;

namespace BulkPDF_Business_Core.License;

public enum VersionChannel
{
    Stable,
    Beta
}

public static class VersionHelper
{
    internal static string ServerUrl => IniConfiguration.Instance.ServerUrl.TrimEnd('/') + "/";

    public static string GetCrossPlatformChannelVersionUrl(string versionChannel)
        => ServerUrl + "download/" + Uri.EscapeDataString(versionChannel) + "/";

    public static string GetCrossPlatformUpdateFileName() => "BulkPDFBusiness_CrossPlatform.zip";
}
