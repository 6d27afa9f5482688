/*
 * Builds the support ZIP of logs: the chosen path is trimmed, gets environment variables expanded
 * and a .zip extension, its folder is created, and Logging.CreateCompleteLogZipAsync writes the
 * archive.
 */
using BulkPDF_Business_Core;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultSupportPackageService : ISupportPackageService
{
    public string NormalizeSupportZipOutputPath(string selectedPath)
    {
        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return string.Empty;
        }

        var expandedPath = Environment.ExpandEnvironmentVariables(selectedPath.Trim());

        // The check ignores case: report.ZIP is kept as it is, and report becomes report.zip.
        return expandedPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
            ? expandedPath
            : expandedPath + ".zip";
    }

    public Task CreateSupportZipAsync(string outputPath, CancellationToken cancellationToken = default)
    {
        var normalizedOutputPath = NormalizeSupportZipOutputPath(outputPath);

        // The method is not async, so this exception is thrown straight to the caller instead of
        // being stored in a task.
        if (string.IsNullOrWhiteSpace(normalizedOutputPath))
        {
            throw new ArgumentException("Output path must not be empty.", nameof(outputPath));
        }

        var directoryPath = Path.GetDirectoryName(normalizedOutputPath);

        // A bare file name has no directory part, so no folder is created.
        if (!string.IsNullOrWhiteSpace(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        return Logging.CreateCompleteLogZipAsync(normalizedOutputPath, cancellationToken);
    }
}
