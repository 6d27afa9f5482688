namespace BulkPDF_Business_Core.Configuration.Recovery;

public sealed class ConfigurationRepairDocument
{
    public IReadOnlyList<ConfigurationFileReference> References => throw new NotImplementedException();

    public bool HasChanges => throw new NotImplementedException();

    public static ConfigurationRepairDocument Read(string filePath, string baseDirectory, string? encryptionPassword)
        => throw new NotImplementedException();

    public void Apply(ConfigurationFileReference reference, string path, FileValidationResult validation)
        => throw new NotImplementedException();

    public void RemoveMissingElements(ConfigurationFileReference reference, FileValidationResult validation)
        => throw new NotImplementedException();

    public Configuration20211011 LoadConfiguration() => throw new NotImplementedException();

    public ConfigurationBestEffortLoadResult LoadConfigurationBestEffort() => throw new NotImplementedException();

    public void SaveAtomically() => throw new NotImplementedException();
}
