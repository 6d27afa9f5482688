/*
 * Writes one .eml message per data row by giving ProcessRows a path builder and a per-row writer.
 * Each message's subject, body and recipients come from the configured letter, evaluated for that
 * row, and the row's PDF is attached when it already exists on disk.
 */
using BulkPDF_Business_Core.Configuration;
using MimeKit;

namespace BulkPDF_Business_Core.DocumentClasses;

public static partial class DocumentFillerService
{
    public static void FillMailAndSave(
        Configuration20211011 configuration,
        Action<int, int, string>? progressCallback,
        Func<bool>? shouldCancelCallback,
        Action<ProcessedFilesInformation>? info = null)
    {
        Logging.Step();
        // Throws before any row is processed when no letter is configured.
        var letter = configuration.Letter ?? throw new InvalidOperationException("No serial letter is configured.");
        ProcessRows(configuration, progressCallback, shouldCancelCallback, null, info,
            (_, rowIndex) => Path.ChangeExtension(GetPdfFilePath(configuration, rowIndex), ".eml"),
            (rowIndex, filePath) =>
            {
                var body = new BodyBuilder { TextBody = letter.Body.GetValue(configuration, rowIndex) };
                var pdfFilePath = GetPdfFilePath(configuration, rowIndex);
                // The attachment is skipped silently, so the PDFs must already be generated for
                // them to be included.
                if (File.Exists(pdfFilePath))
                    body.Attachments.Add(pdfFilePath);
                using var message = new MimeMessage { Subject = letter.Subject.GetValue(configuration, rowIndex), Body = body.ToMessageBody() };
                // The recipient value may hold several addresses; text that cannot be parsed makes
                // InternetAddressList.Parse throw.
                message.To.AddRange(InternetAddressList.Parse(letter.Recipient.GetValue(configuration, rowIndex)));
                message.WriteTo(filePath);
            });
    }
}
