namespace BulkPDF_Business_Core.Configuration.Recovery;

public static class ConfigurationFileValidator
{
    public static FileValidationResult Validate(ConfigurationFileReference reference, string path, string? password)
        => throw new NotImplementedException();
}
