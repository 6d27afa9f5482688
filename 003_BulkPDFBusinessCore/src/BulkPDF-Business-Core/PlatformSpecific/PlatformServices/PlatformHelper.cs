/*
 * Holds the replaceable platform helper that core code uses, and opens files or URLs through the
 * shell, logging any failure and returning false.
 */
using System.Diagnostics;

namespace BulkPDF_Business_Core.PlatformSpecific.PlatformServices;

public static class PlatformHelper
{
    public static BasicPlatformHelper Current { get; set; } = new();

    public static bool TryOpenFileOrUrl(string fileOrUrl)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(fileOrUrl) { UseShellExecute = true });
            return true;
        }
        catch (Exception exception)
        {
            Logging.Error(exception, nameof(TryOpenFileOrUrl));
            return false;
        }
    }
}
