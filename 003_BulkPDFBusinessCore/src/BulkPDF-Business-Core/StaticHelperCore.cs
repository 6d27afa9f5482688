/*
 * Shared paths, version text and a log-and-continue wrapper used across the core.
 */
using System.Reflection;
using BulkPDF_Business_Core.PlatformSpecific.PlatformServices;

namespace BulkPDF_Business_Core;

public static class StaticHelperCore
{
    /// <summary>
    /// CreateDirectory does nothing if the folder already exists, so each access also makes sure
    /// the folder exists.
    /// </summary>
    public static string WorkingDirectoryPath
        => Directory.CreateDirectory(Path.Combine(PlatformHelper.Current.ApplicationDataDirectoryPath, "BulkPDF Business")).FullName;

    /// <summary>
    /// ToString(3) keeps major.minor.build, such as 2.4.1; an assembly without a version gives
    /// 0.0.0.
    /// </summary>
    public static string Version
        => typeof(StaticHelperCore).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    public static IReadOnlyList<string> SelectableDefaultDateformats { get; } =
        ["dd.MM.yyyy", "MM/dd/yyyy", "yyyy-MM-dd", "dd.MM.yyyy HH:mm", "yyyy-MM-dd HH:mm:ss"];

    /// <summary>
    /// The N format gives 32 hex digits without hyphens.
    /// </summary>
    public static string GetNewTempPDFFilePath()
        => Path.Combine(Path.GetTempPath(), "BulkPDF_" + Guid.NewGuid().ToString("N") + ".pdf");

    public static void TryCatchLogAndIgnore(Action action)
    {
        try
        {
            action();
        }
        catch (Exception exception)
        {
            Logging.Error(exception);
        }
    }
}
