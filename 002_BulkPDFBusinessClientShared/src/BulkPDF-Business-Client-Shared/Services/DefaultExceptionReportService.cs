/*
 * Builds an exception report from the message, the log written since the last application start,
 * and a support mail link and code taken from the license manager.
 */
using System.Linq;

using BulkPDF_Business_Core;
using BulkPDF_Business_Core.License;

namespace BulkPDF_Business_Client_Shared.Services;

public sealed class DefaultExceptionReportService : IExceptionReportService
{
    private readonly string startApplicationTag;

    public DefaultExceptionReportService(string startApplicationTag = "STARTAPPLICATION")
    {
        this.startApplicationTag = startApplicationTag;
    }

    public ExceptionReport CreateReport(string exceptionMessage)
    {
        var supportCode = LicenseManager.Instance.SupportCode;

        return new ExceptionReport
        {
            ExceptionText = CreateExceptionText(exceptionMessage),
            MailTarget = CreateMailTarget(supportCode),
            SaveSupportZipContent = ClientText.Get("SaveSupportZip"),
            SaveSupportZipToolTip = ClientText.Get("ContactSupportWithTheCurrentProgramLog"),
            SupportCode = supportCode
        };
    }

    private string CreateExceptionText(string exceptionMessage)
    {
        // Four line breaks separate the message from the log section header.
        return exceptionMessage
            + Environment.NewLine
            + Environment.NewLine
            + Environment.NewLine
            + Environment.NewLine
            + "Log since application start:"
            + Environment.NewLine
            + ReadFullLogSinceApplicationStart();
    }

    private static string CreateMailTarget(string supportCode)
    {
        // The subject carries the support code in brackets. EscapeDataString percent-encodes its
        // spaces and brackets for use in the mailto query.
        var subject = "BulkPDF Business Error [" + supportCode + "]";
        return "mailto:" + "support@vendor-site.example" + "?subject=" + Uri.EscapeDataString(subject);
    }

    private string ReadFullLogSinceApplicationStart()
    {
        try
        {
            // Blocks until buffered log entries reach the file, so the newest lines are included
            // in the read below.
            Logging.FlushAsync().GetAwaiter().GetResult();

            if (!File.Exists(Logging.LogFilePath))
                return string.Empty;

            var logContent = File.ReadAllText(Logging.LogFilePath);
            // A blank tag disables the search. Otherwise the last occurrence marks the most recent
            // start.
            var startIndex = string.IsNullOrWhiteSpace(this.startApplicationTag)
                ? -1
                : logContent.LastIndexOf(this.startApplicationTag, StringComparison.Ordinal);
            var logSinceStart = startIndex >= 0 ? logContent.Substring(startIndex) : logContent;
            // Example: a log of lines a, STARTAPPLICATION, b, c is cut at the tag. Skip drops the
            // tag line, leaving b, c, and Reverse yields c then b, newest first. Without a tag
            // match the whole log is reversed and nothing is skipped.
            var lines = logSinceStart.Split(Environment.NewLine, StringSplitOptions.None)
                .Skip(startIndex >= 0 ? 1 : 0)
                .Reverse();
            return string.Join(Environment.NewLine, lines);
        }
        catch (Exception ex)
        {
            Logging.Error(ex);
            return string.Empty;
        }
    }
}
