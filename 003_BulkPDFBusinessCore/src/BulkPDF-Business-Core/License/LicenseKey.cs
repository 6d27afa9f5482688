namespace BulkPDF_Business_Core.License;

public sealed class LicenseKey
{
    public LicenseKey(string keyString)
    {
        KeyString = keyString;
    }

    public string KeyString { get; }

    public static bool HasValidKeyStructure(string keyString) => throw new NotImplementedException();
}
