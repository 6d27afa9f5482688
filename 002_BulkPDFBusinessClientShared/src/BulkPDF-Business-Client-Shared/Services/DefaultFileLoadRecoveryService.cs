/*
 * Supports recovery when a configuration references a file that failed to load. It renders the
 * exception as text and builds a prompt naming the missing path. It classifies the failure by
 * exception type and hands rewriting of the broken path in the configuration file to a repair
 * routine once all three paths are non-blank.
 */
using BulkPDF_Business_Core.Configuration.Recovery;
using BulkPDF_Business_Core.CustomExceptions;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultFileLoadRecoveryService : IFileLoadRecoveryService
{
    public string CreateExceptionText(FileCouldNotBeLoadedException exception)
        => exception?.ToString() ?? string.Empty;

    public string CreateMissingFilePrompt(FileCouldNotBeLoadedException exception)
    {
        // A null exception or blank path shows "Unknown file" in the prompt.
        var brokenPath = string.IsNullOrWhiteSpace(exception?.FilePath) ? "Unknown file" : exception.FilePath;
        return $"The configuration references a file that could not be loaded:{Environment.NewLine}{brokenPath}{Environment.NewLine}{Environment.NewLine}Select a replacement file and try loading the configuration again?";
    }

    public FileLoadRecoverySourceKind GetSourceKind(FileCouldNotBeLoadedException exception)
        => exception switch
        {
            FileCouldNotBeLoadedPDFException => FileLoadRecoverySourceKind.Pdf,
            FileCouldNotBeLoadedSpreadsheetException => FileLoadRecoverySourceKind.DataSource,
            _ => FileLoadRecoverySourceKind.Unknown
        };

    public void ReplaceBrokenPathInConfiguration(string configFilePath, string brokenFilePath, string replacementFilePath)
    {
        // All three arguments are validated first, so a blank path throws before the configuration
        // file is touched.
        if (string.IsNullOrWhiteSpace(configFilePath))
            throw new ArgumentException("Configuration file path must not be empty.", nameof(configFilePath));

        if (string.IsNullOrWhiteSpace(brokenFilePath))
            throw new ArgumentException("Broken file path must not be empty.", nameof(brokenFilePath));

        if (string.IsNullOrWhiteSpace(replacementFilePath))
            throw new ArgumentException("Replacement file path must not be empty.", nameof(replacementFilePath));

        LegacyConfigurationFileRepair.ReplaceUniqueReference(configFilePath, brokenFilePath, replacementFilePath);
    }
}
