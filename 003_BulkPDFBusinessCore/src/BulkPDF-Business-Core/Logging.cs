/*
 * Appends one line per entry to an XML-styled log file in the working directory, and can pack all
 * matching log files into a zip. One lock serializes every write and the zip creation. The first
 * write in the process appends an Info entry STARTAPPLICATION before its own entry. IOExceptions
 * while writing are swallowed.
 */
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security;
using BulkPDF_Business_Core.Enums;

namespace BulkPDF_Business_Core;

public static class Logging
{
    private static readonly object WriteLock = new();
    private static bool started;

    public static string LogFilePath => Path.Combine(StaticHelperCore.WorkingDirectoryPath, "BulkPDF.log.xml");

    /// <summary>
    /// A call from GetDeviceId in BasicPlatformHelper.cs logs BasicPlatformHelper.GetDeviceId.
    /// </summary>
    public static void Step([CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        => Write(LogLevel.Step, Path.GetFileNameWithoutExtension(filePath) + "." + memberName);

    public static void Debug(object value) => Write(LogLevel.Debug, value?.ToString() ?? "null");

    public static void Info(string message) => Write(LogLevel.Info, message);

    public static void Warning(string message) => Write(LogLevel.Warning, message);

    public static void Error(Exception exception) => Write(LogLevel.Error, exception?.ToString() ?? "null");

    public static void Error(Exception exception, string message) => Write(LogLevel.Error, message + ": " + exception);

    public static void Error(string message) => Write(LogLevel.Error, message);

    /// <summary>
    /// Append writes each entry straight to the file, so nothing is pending and this returns a
    /// completed task.
    /// </summary>
    public static Task FlushAsync() => Task.CompletedTask;

    public static async Task CreateCompleteLogZipAsync(string zipPath, CancellationToken cancellationToken)
    {
        await FlushAsync();
        await Task.Run(() =>
        {
            lock (WriteLock)
            {
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
                using var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
                // Holding the lock keeps writes out while the files are read. Cancellation is
                // checked before each file, so a cancelled run stops before adding the next one.
                foreach (var logFile in Directory.GetFiles(StaticHelperCore.WorkingDirectoryPath, "BulkPDF.log*.xml"))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    archive.CreateEntryFromFile(logFile, Path.GetFileName(logFile));
                }
            }
        }, cancellationToken);
    }

    private static void Write(LogLevel level, string message)
    {
        try
        {
            lock (WriteLock)
            {
                if (!started)
                {
                    started = true;
                    Append(LogLevel.Info, "STARTAPPLICATION");
                }

                Append(level, message);
            }
        }
        catch (IOException)
        {
        }
    }

    private static void Append(LogLevel level, string message)
    {
        // Escaping <, >, &, quotes and apostrophes, and writing CR and LF as character references,
        // keeps each entry on one line; a\nb becomes a&#10;b.
        var text = SecurityElement.Escape(message).Replace("\r", "&#13;").Replace("\n", "&#10;");
        File.AppendAllText(LogFilePath, $"<entry time=\"{DateTime.Now:O}\" level=\"{level}\">{text}</entry>{Environment.NewLine}");
    }
}
