namespace BulkPDF_Business_Core.Configuration.Recovery;

public static class LegacyConfigurationFileRepair
{
    public static void ReplaceUniqueReference(string configFilePath, string brokenFilePath, string replacementFilePath)
        => throw new NotImplementedException();
}
