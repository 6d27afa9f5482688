namespace BulkPDF_Business_Core.License;

public enum VersionChannel
{
    Stable,
    Beta
}

public static class VersionHelper
{
    public static string GetCrossPlatformChannelVersionUrl(string versionChannel) => throw new NotImplementedException();

    public static string GetCrossPlatformUpdateFileName() => throw new NotImplementedException();
}
